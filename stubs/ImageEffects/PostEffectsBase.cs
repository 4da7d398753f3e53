// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects; the real package can't be had here). Nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>Base of camera image effects: Start and OnEnable check the resources; an effect that reports no support disables itself.</summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public partial class PostEffectsBase : MonoBehaviour
    {
        protected bool supportHDRTextures = true;
        protected bool supportDX11;
        protected bool isSupported = true;

        public virtual bool CheckResources()
        {
            Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
            return isSupported;
        }

        protected void Start()
        {
            CheckResources();
        }

        protected void OnEnable()
        {
            isSupported = true;
        }

        protected bool CheckSupport()
        {
            return CheckSupport(false);
        }

        protected bool CheckSupport(bool needDepth)
        {
            isSupported = true;
            supportHDRTextures = true;
            supportDX11 = false;
            return true;
        }

        protected bool CheckSupport(bool needDepth, bool needHdr)
        {
            return CheckSupport(needDepth);
        }

        protected void ReportAutoDisable()
        {
            Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
        }

        protected void NotSupported()
        {
            enabled = false;
            isSupported = false;
        }

        protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
        {
            if (s == null)
            {
                enabled = false;
                return null;
            }
            if (m2Create != null && m2Create.shader == s)
            {
                return m2Create;
            }
            Material material = new Material(s);
            material.hideFlags = HideFlags.DontSave;
            return material;
        }
    }

    /// <summary>Bloom settings (nothing is rendered).</summary>
    public partial class BloomOptimized : PostEffectsBase
    {
        public enum Resolution
        {
            Low = 0,
            High = 1
        }

        public enum BlurType
        {
            Standard = 0,
            Sgx = 1
        }

        [Range(0f, 1.5f)]
        public float threshold = 0.25f;
        [Range(0f, 2.5f)]
        public float intensity = 0.75f;
        [Range(0.25f, 5.5f)]
        public float blurSize = 1f;
        public Resolution resolution = Resolution.Low;
        [Range(1, 4)]
        public int blurIterations = 1;
        public BlurType blurType = BlurType.Standard;
        public Shader fastBloomShader;

        public override bool CheckResources()
        {
            CheckSupport(false);
            return isSupported;
        }
    }
}
