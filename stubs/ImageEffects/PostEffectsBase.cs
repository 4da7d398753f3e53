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

        protected bool CheckSupport(bool needDepth)
        {
            isSupported = true;
            supportHDRTextures = true;
            supportDX11 = false;
            return true;
        }

        protected void ReportAutoDisable()
        {
            Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
        }
    }

    /// <summary>Bloom settings (nothing is rendered).</summary>
    public partial class BloomOptimized : PostEffectsBase
    {
        public override bool CheckResources()
        {
            CheckSupport(false);
            return isSupported;
        }
    }
}
