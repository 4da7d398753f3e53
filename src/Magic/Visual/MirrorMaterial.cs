/*
 * Keeps a mirror shader's horizon at the object's screen height. Each late update it projects a
 * point at the object's y plus horizonOffset through the depth-of-field playground camera. It then
 * scales the viewport height by weigh, shifts it by bias and writes the result to _horizonLevel.
 * The material is fetched from the Renderer on the first update.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class MirrorMaterial : MonoBehaviour
    {


        Material mat;
        public float horizonOffset = 0;
        public float offsetTwo = 2;

        public float weigh = 1;
        float _horizon;

        public float fineTweak = 0;      


        public float bias = 0;


        void LateUpdate()
        {


            if (mat == null)
            {
                Renderer rend = GetComponent<Renderer>();
                if (rend != null)
                {
                    // Renderer.material gives this renderer its own material instance, so other
                    // renderers sharing the original material are unaffected.
                    mat = rend.material;
                }
                else
                {
                    Debug.LogError("No renderer attached to mirror! ", gameObject);
                    return;
                }
            }
            // Until the camera exists the update does nothing, and the material keeps its last
            // horizon value.
            if (ArtSettingManager.DepthOfFieldComponent == null) return;
            if (ArtSettingManager.DepthOfFieldComponent.playgroundCamera == null) return;
            // x is fixed at 0 because only the viewport y is used.
            _horizon = ArtSettingManager.DepthOfFieldComponent.playgroundCamera.WorldToViewportPoint(new Vector3(0, transform.position.y + horizonOffset,
                 transform.position.z)).y;

            // For example, viewport y 0.4 with weigh 1.5 and bias −0.1 gives 0.5.
            _horizon = _horizon * weigh + bias;

            mat.SetFloat("_horizonLevel", _horizon);

        }
    }
}
