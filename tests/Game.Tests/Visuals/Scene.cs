using UnityEngine;

namespace Visuals
{
    // What the tests of this folder build in code in place of a level's scene.
    static class Scene
    {
        // An orthographic camera ten units in front of `at`, showing a 10 x 17.8 view around it.
        public static Camera Camera(Vector3 at)
        {
            var go = new GameObject("camera");
            go.tag = "MainCamera";
            go.transform.position = at + new Vector3(0f, 0f, -10f);
            var cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 5f;
            return cam;
        }
    }
}
