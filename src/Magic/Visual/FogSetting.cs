/*
 * Turns the fogZ gradient into a ramp texture as wide as the global fog ramp render texture. The
 * texture is built lazily on first read and again on every inspector edit, after which the art
 * setting manager is told to refresh.
 */
namespace Magic.Visual
{
	using UnityEngine;

	[ExecuteInEditMode]
	public class FogSetting : MonoBehaviour
    {
        public bool enableFog = false;
        [Helpers.ShowOnCondition("enableFog",false)]
        public Gradient fogZ;
        private Texture2D _fogGradientTexture2D;
        public Texture2D fogGradientTexture2D
        {
            get
            {
                if (!_fogGradientTexture2D)
                {
                    _fogGradientTexture2D = ShaderTool.GradientToTexture2D(fogZ, GlobalParam.GlobalEditorParam.fogRampRt.width);
                }
                return _fogGradientTexture2D;
            }
        }

        private ArtSetting _artSetting;

        /// <summary>
        /// Cached GetComponent lookup of the ArtSetting on this object.
        /// </summary>
        private ArtSetting artSetting
        {
            get
            {
                if (
                 !(_artSetting)
            )
                {
                    _artSetting = GetComponent<ArtSetting>();
                }
                return _artSetting;
            }
        }

        private void OnValidate()
        {
            // Rebuilding here keeps fogGradientTexture2D in step with gradient edits, since the
            // getter only builds a texture when none exists.
            _fogGradientTexture2D = ShaderTool.GradientToTexture2D(fogZ, GlobalParam.GlobalEditorParam.fogRampRt.width);
            ArtSettingManager.singleton.ForceUpdateArtsetting();
        }
    }
}
