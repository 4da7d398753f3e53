/*
 * Darkens the frame edges with a vignette that mixes in a blurred copy of the screen. On each
 * render the source is downsampled and blurred in several four-tap passes. The blur and the
 * current preset's values are then set on this camera's vignette material, and on
 * MotionBlurCamera's vignette material if Awake found one, before pass 0 composites the full-size
 * source. Presets are indices into settings and are copied into currentSetting by OnValidate,
 * SetPreset or SetCurrentSetting.
 */
namespace Magic.Visual
{
    using UnityEngine;
    using UnityStandardAssets.ImageEffects;

    [ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class VignetageCamera : PostEffectsBase
	{
		/// <summary>
		/// The numeric value indexes settings, so None, Neutral, Horizontal and Vertical read
		/// entries 0 to 3.
		/// </summary>
		public enum eSetting
		{
			None,
			Neutral,
			Horizontal,
			Vertical
		}

		public eSetting preset = eSetting.Horizontal;

		[System.Serializable]
		public struct Setting
		{

			public float vignetageMul;
			public float vignetageOffset;
			public float verticalRatio;
			public float yBiasScreen;
		}

		public Setting[] settings;

		private Setting currentSetting = new Setting();
		public bool isDebug = false;

		[Header("Advanced")]
		public float blurDistance = 0.5f;

		public int iteration = 2;
		/// <summary>
		/// Divides both screen sides with integer division, so 1920x1080 at 4 gives a 480x270 blur
		/// buffer. It must not be zero.
		/// </summary>
		public int resoltutionDiv = 4;

		[Header("Shader")]
		public Shader vignetingTextureShader;

		public Shader blurShader;

		private Material m_VignetteMaterial;
		private Material m_MotionMaterialOptionel;
		private Material m_SeparableBlurMaterial;

		private Vector2[] blitBuffer = new Vector2[4];

		public void Awake()
		{
			// The reference is copied once here. When it is null, UpdateMaterial skips it.
			MotionBlurCamera motion = GetComponent<MotionBlurCamera>();
			if (motion)
				m_MotionMaterialOptionel = motion.m_VignetteMaterial;
		}


        public void OnValidate()
        {
            SetPreset(preset);
        }


		public void SetPreset(eSetting setting)
		{
			currentSetting = GetSettingFromPreset(setting);
		}

		public Setting GetSettingFromPreset(eSetting setting)
		{
			// Throws when settings has no entry at this index.
			int index = (int)setting;
			return new Setting()
			{
				vignetageMul = settings[index].vignetageMul,
				vignetageOffset = settings[index].vignetageOffset,
				yBiasScreen = settings[index].yBiasScreen,
				verticalRatio = settings[index].verticalRatio
			};
		}

		public void SetCurrentSetting(Setting set)
		{
			currentSetting.vignetageMul = set.vignetageMul;
			currentSetting.vignetageOffset = set.vignetageOffset;
			currentSetting.yBiasScreen = set.yBiasScreen;
			currentSetting.verticalRatio = set.verticalRatio;
		}

		public void OnDisable()
		{
			// Clearing the references makes CheckResources create new materials on the next
			// render.
			m_SeparableBlurMaterial = m_VignetteMaterial = null;
		}

        public override bool CheckResources()
        {
			CheckSupport(false);

			if (m_VignetteMaterial == null)
			{
				m_VignetteMaterial = new Material(vignetingTextureShader);
				m_VignetteMaterial.hideFlags = HideFlags.DontSave;
			}
			if (m_SeparableBlurMaterial == null)
			{
				m_SeparableBlurMaterial = new Material(blurShader);
				m_SeparableBlurMaterial.hideFlags = HideFlags.DontSave;
			}

			if (!isSupported)
				ReportAutoDisable();
			return isSupported;
		}

		/// <summary>
		/// Taps the four diagonal corners at ±blurDistance.
		/// </summary>
		private void BlurPass(RenderTexture source, RenderTexture dest)
		{
			blitBuffer[0].x = -blurDistance;
			blitBuffer[0].y = -blurDistance;
			blitBuffer[1].x = -blurDistance;
			blitBuffer[1].y = blurDistance;
			blitBuffer[2].x = blurDistance;
			blitBuffer[2].y = blurDistance;
			blitBuffer[3].x = blurDistance;
			blitBuffer[3].y = -blurDistance;

			Graphics.BlitMultiTap(source, dest, m_SeparableBlurMaterial, blitBuffer);
		}

		// Called by camera to apply image effect
		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (!CheckResources())
			{
				Graphics.Blit(source, destination);
				return;
			}

			int w = source.width;
			int h = source.height;

			var tempRt = RenderTexture.GetTemporary(w / resoltutionDiv, h / resoltutionDiv, 0, ArtSettingManager.RTFormat);
			var finalRT = RenderTexture.GetTemporary(w / resoltutionDiv, h / resoltutionDiv, 0, ArtSettingManager.RTFormat);

			//Blit screen to rt_displace to get ready to Blur it after !
			Graphics.Blit(source, tempRt);

			// blur source texture
			for (int i = 0; i < iteration; i++)
			{
				// Each pass blurs tempRt into finalRT and copies the result back, so tempRt
				// accumulates the blur.
				BlurPass(tempRt, finalRT);

				Graphics.Blit(finalRT, tempRt);
			}

			//Apply caracteristic of Setting and blur to MotionBlurCamera
			UpdateMaterial(m_VignetteMaterial, tempRt);
			UpdateMaterial(m_MotionMaterialOptionel, tempRt);

			//We don't want to rewrite Alpha by this effect !
			Graphics.Blit(source, destination, m_VignetteMaterial, 0);

			RenderTexture.ReleaseTemporary(tempRt);
			RenderTexture.ReleaseTemporary(finalRT);
		}

		private void UpdateMaterial(Material mat, RenderTexture buffer1)
		{
			if (mat == null)
				return;
			// Maps vignetageMul in [0, 1) to an unbounded strength: 0 gives 0, 0.5 gives 1 and
			// 0.75 gives 3.
			mat.SetFloat("_Blur", 1.0f / (1.0f - currentSetting.vignetageMul) - 1.0f);
			mat.SetFloat("_BlurContrast", currentSetting.vignetageOffset);
			mat.SetFloat("_VerticalRatio", currentSetting.verticalRatio);
			// In debug mode the texture is set to null instead of the blur buffer.
			mat.SetTexture("_VignetteTex", isDebug ? null : buffer1);
			// The x center is fixed at mid-screen; only the vertical center follows the preset.
			mat.SetVector("_Center", new Vector4(0.5f, currentSetting.yBiasScreen, 0f, 0f));
		}
	}
}
