/*
 * Blurs the frame along the camera's own x/y movement. LateUpdate turns the distance moved since
 * the previous frame into a blur direction, and OnRenderImage runs a directional blur with it and
 * composites the result through a vignette material. That material is public so VignetageCamera
 * can fetch it and push its own vignette parameters into it.
 */
namespace Magic.Visual
{
    using UnityEngine;
    using UnityStandardAssets.ImageEffects;

    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class MotionBlurCamera : PostEffectsBase
    {

        const float blur = 0.7f;
        /// <summary>
        /// Scales world units moved per frame into blur offsets, so moving 4 units gives 0.01.
        /// </summary>
        const float blurDistancePower = 0.002500f;
        /// <summary>
        /// A direction longer than this, meaning more than 6 units moved in one frame, is reset to
        /// zero in OnRenderImage.
        /// </summary>
        const float limiteBlur = 0.015f;

        public Shader vignetingTextureShader;
        public Shader directionalBlurShader;
        [HideInInspector]
        public Material m_VignetteMaterial;
        Material m_SeparableBlurMaterial;
        [HideInInspector]
        public Vector2 blurDirection;
        [HideInInspector]
        public Vector2 blurCenter;

        private Vector2 lastCameraPosition2D;
        private Transform trans;

        public void Awake()
        {
            trans = GetComponent<Transform>();
        }


        /// <summary>
        /// CheckSupport from PostEffectsBase sets isSupported. When it is false, OnRenderImage
        /// copies the frame through unchanged.
        /// </summary>
        public override bool CheckResources(){
            CheckSupport(false);

            if (m_VignetteMaterial == null)
            {
                m_VignetteMaterial = new Material(vignetingTextureShader);
            }
            if (m_SeparableBlurMaterial == null)
            {
                m_SeparableBlurMaterial = new Material(directionalBlurShader);
            }

            if (!isSupported)
                ReportAutoDisable();
            return isSupported;
        }

        void LateUpdate()
        {
            Vector3 currentPosition = trans.position;
            // On the first frame lastCameraPosition2D is still zero, so this measures the distance
            // from the origin, and the limit discards it when it exceeds 6 units.
            blurDirection = new Vector2(currentPosition.x - lastCameraPosition2D.x, currentPosition.y - lastCameraPosition2D.y) * blurDistancePower;
            lastCameraPosition2D = new Vector2(currentPosition.x, currentPosition.y);
        }


        // Called by camera to apply image effect
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (blurDirection.magnitude > limiteBlur)
                blurDirection = Vector2.zero;

            if (!CheckResources())
            {
                Graphics.Blit(source, destination);
                return;

            }

            int rtW = source.width;
            int rtH = source.height;

            // blur is the constant 0.7, so this is true and the blurred path below is the one
            // taken.
            bool isBlur = Mathf.Abs(blur) > 0f;
            RenderTexture blurMask = null;
            RenderTexture directionalBlur = null;
            if (isBlur)
            {
                blurMask = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
                if (Mathf.Abs(blur) > 0f)
                {
                    directionalBlur = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);

                    // The scaled per-frame movement becomes the directional blur's offsets.
                    m_SeparableBlurMaterial.SetVector("offsets", new Vector4(blurDirection.x, blurDirection.y, 0f, 0f));
                    Graphics.Blit(source, directionalBlur, m_SeparableBlurMaterial);
                }
                // directionalBlur becomes the vignette material's _VignetteTex, so pass 0 combines
                // the sharp source with the blurred copy into blurMask.
                m_VignetteMaterial.SetTexture("_VignetteTex", directionalBlur);
                Graphics.Blit(source, blurMask, m_VignetteMaterial, 0);
            }

            if (isBlur)
            {
                blurMask.wrapMode = TextureWrapMode.Clamp;
            }
            else
            {
                source.wrapMode = TextureWrapMode.Clamp;
            }

            // Blit result to screen
            Graphics.Blit(isBlur ? blurMask : source, destination);
            // Both temporaries are released every frame, after the final copy.
            RenderTexture.ReleaseTemporary(blurMask);
            RenderTexture.ReleaseTemporary(directionalBlur);
        }


    }
}
