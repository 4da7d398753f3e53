/*
 * Runs a camera's blur post-process on its own render target and can copy the result into another
 * camera's target. Before each render, OnPreRender fills the target by blitting the currently
 * active render texture through a material made from blitRGBAlphaReset. After the render,
 * OnPostRender runs the blur and then the optional copy. OnPreRender and OnPostRender both use the
 * material and camera that Start caches, so Start must run before the first render.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(BlurPostProcess))]
    [RequireComponent(typeof(Camera))]
    public class DepthOfFieldForegroundPass : MonoBehaviour
    {
        public DepthOfField dof;

        public Camera copyResultToCamera;

        [HideInInspector]
        public BlurPostProcess postprocessForeground;

        public Shader blitRGBAlphaReset;

        Material matBlitRGAlphaReset;

        Camera thisCam;

        public void Start()
        {
            postprocessForeground = GetComponent<BlurPostProcess>();

            thisCam = GetComponent<Camera>();
            // With Nothing, the camera does not clear its target before drawing, so the image that
            // OnPreRender blitted into the target stays underneath the camera's own drawing.
            thisCam.clearFlags = CameraClearFlags.Nothing;

            matBlitRGAlphaReset = new Material(blitRGBAlphaReset);
        }

        void OnPreRender()
        {
            // The shader reads whatever render texture is active at this moment as its _MainTex.
            // The blit below passes a null source, so this property is the shader's only input
            // texture.
            matBlitRGAlphaReset.SetTexture("_MainTex", RenderTexture.active);
            Graphics.Blit(null, thisCam.targetTexture, matBlitRGAlphaReset);
        }

        void OnPostRender()
        {
            if (postprocessForeground)
                postprocessForeground.ApplyPostProcess();

            if (copyResultToCamera)
                Graphics.Blit(thisCam.targetTexture, copyResultToCamera.targetTexture);
        }
    }
}
