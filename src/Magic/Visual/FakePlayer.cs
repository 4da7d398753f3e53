/*
 * Places a marker on the ground under the main camera, or at the camera itself when isCenter is
 * set, at a fixed z and tilted to the surface normal. Start turns the object off during play, so
 * the marker only works in the editor.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class FakePlayer : MonoBehaviour
    {

        public bool isCenter;


        private float distance;
        public float distanceMax;

        public LayerMask groundOnly;

        Renderer rd;
        public float z = 0.1001f;

        void Start()
        {
            gameObject.SetActive(!Application.isPlaying);
            rd = GetComponent<Renderer>();
        }

        // Update is called once per frame
        void Update()
        {
            Vector3 cameraPos = ArtSettingManager.MainCamera.transform.position;
            RaycastHit2D hit = Physics2D.Raycast(cameraPos, Vector2.down, distanceMax, groundOnly);
            // distance is only refreshed when not centered. In center mode the stored value is
            // ignored, because isCenter alone passes the test below.
            if (!isCenter)
                distance = Vector2.Distance(cameraPos, hit.point);

            if (distance > 0 || isCenter)
            {
                transform.position =isCenter ? new Vector3(cameraPos.x, cameraPos.y, z) : new Vector3(hit.point.x, hit.point.y, z);

                // A flat ground normal of (0, 1) gives atan2 = 90°, and 90 − 90 = 0, so the marker
                // stays upright.
                float angle = Mathf.Atan2(hit.normal.y, hit.normal.x) * Mathf.Rad2Deg - 90;
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                rd.enabled = true;
            }
            else
            {
                rd.enabled = false;
            }
        }
    }
}
