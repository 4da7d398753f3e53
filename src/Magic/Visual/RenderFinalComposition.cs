namespace Magic.Visual
{
    using UnityEngine;
    
    [ExecuteInEditMode]
	public class RenderFinalComposition : MonoBehaviour
	{
		public DepthOfField dof;
		public Shader blendRender3Textures;
		public Shader blendRender2Textures;
		Material blendMat;

		// Use this for initialization
		public void Start ()
		{
			// Full blends with the three-texture shader, medium with the two-texture shader. Low gets no material, and the
			// playground image is copied straight through.
			switch (dof.quality) {
			case DepthOfField.eDoFSetting.full:
				blendMat = new Material (blendRender3Textures);
				break;
			case DepthOfField.eDoFSetting.medium:
				blendMat = new Material (blendRender2Textures);
				break;
			case DepthOfField.eDoFSetting.low:
				blendMat = null;
				break;
			}
		}

		void OnPostRender ()
		{
			if (!dof) {
				Magic.Helpers.MagicDebug.DebugLogError ("need reference of DepthOfField Component, must be in camera Background");
				return;
			}
			// Layer textures are rebound every frame before the blend.
			if (dof && blendMat && dof.quality != DepthOfField.eDoFSetting.low) {
				if (dof.playgroundCamera) {
					blendMat.SetTexture ("_TextureA", dof.playgroundCamera.targetTexture);
				}
				if (dof.foregroundCamera) {
					blendMat.SetTexture ("_TextureB", dof.foregroundCamera.targetTexture);
				}
				// _TextureC is set only at full quality.
				if (dof.quality == DepthOfField.eDoFSetting.full && dof.nearForegroundCamera) {
					blendMat.SetTexture ("_TextureC", dof.nearForegroundCamera.targetTexture);
				}
			}

			if (blendMat) {
				// The source is null, so the material samples only the layer textures bound above.
				Graphics.Blit (null, RenderTexture.active, blendMat);
			}
			else {// in BLUR Low quality we don't have to blend anything
				Graphics.Blit (dof.playgroundCamera.targetTexture, RenderTexture.active);
			}

		}
	}
}
