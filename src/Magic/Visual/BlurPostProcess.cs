/*
 * Blurs render textures in place by repeated four-tap passes through a lazily created material,
 * either on a texture pair passed in by the caller or on this camera's own target texture. Each
 * pass blurs into a temporary texture and copies the result back over the input, so passes
 * compound and the input is overwritten.
 */
namespace Magic.Visual
{
    using UnityEngine;

    [ExecuteInEditMode]
	public class BlurPostProcess : MonoBehaviour
	{
		public Shader blurShader;
		public int iterationBlur = 2;
		public float offset = 0.295f;
		const float OFFSET = 0.295f;
		const float iterationMul = 6f;

		Material m_Material;
		Vector2[] blitBuffer = new Vector2[4];

		RenderTexture targetRt;

		/// <summary>
		/// Built from blurShader on first use. DontSave keeps it out of saved scenes, and after
		/// OnDisable destroys it, the null check rebuilds it.
		/// </summary>
		protected Material material {
			get {
				if (m_Material == null) {
					m_Material = new Material (blurShader);
					m_Material.hideFlags = HideFlags.DontSave;
				}
				return m_Material;
			}
		}

		protected void OnDisable ()
		{
			if (m_Material) {
				DestroyImmediate (m_Material);
			}
		}

		/// <summary>
		/// Samples the four diagonal corners at (±offset, ±offset), so a larger offset widens each
		/// pass.
		/// </summary>
		void Blur (RenderTexture source, RenderTexture dest)
		{
			blitBuffer [0].x = -offset;
			blitBuffer [0].y = -offset;
			blitBuffer [1].x = -offset;
			blitBuffer [1].y = offset;
			blitBuffer [2].x = offset;
			blitBuffer [2].y = offset;
			blitBuffer [3].x = offset;
			blitBuffer [3].y = -offset;

			Graphics.BlitMultiTap (source, dest, material, blitBuffer);
		}

		public void ApplyPostProcess (RenderTexture sourceRt, RenderTexture targetRt, float resolutionAdjust)
		{
            
            RenderTexture m_RTarget = RenderTexture.GetTemporary(sourceRt.width, sourceRt.height, 0);

			//Adjust iteration according to resolution
			int iterationAdjusted = Mathf.Max(2, (int)(iterationBlur / (resolutionAdjust * iterationMul)));
			for (int i = 0; i < iterationAdjusted; i++) {
				Blur (sourceRt, m_RTarget);
				Graphics.Blit (m_RTarget, sourceRt);
			}

			// m_RTarget holds the last pass's output, which sourceRt now also contains.
			Graphics.Blit (m_RTarget, targetRt);

			RenderTexture.ReleaseTemporary (m_RTarget);
		}

		public void ApplyPostProcess ()
		{
			// The camera's target texture is looked up once and cached. Without one, the call does
			// nothing.
			if (targetRt == null) {
				targetRt = GetComponent<Camera> ().targetTexture;
				if (!targetRt)
					return;
				
			};

            if (targetRt.width == 0)
                return;
            
			var m_RTarget = RenderTexture.GetTemporary (targetRt.width, targetRt.height, 0);

			for (int i = 0; i < iterationBlur; i++) {
				Blur (targetRt, m_RTarget);

				Graphics.Blit (m_RTarget, targetRt);
			}
			RenderTexture.ReleaseTemporary (m_RTarget);
		}

	}
}
