/*
 * Holds one object's screen-look settings, edited in the Inspector: lens filter, hotspot,
 * exposure, LUT, skybox, shadow, blur, vignette, 2D fluid and camera shake. Each group has an
 * enable flag that its fields name in ShowOnCondition. The component also runs in edit mode and
 * needs a FogSetting on the same object, which it finds lazily. The shadow gradient texture and
 * the ramp render texture are built on first access, sized from the ramp of the ArtSettingManager
 * singleton. Start clamps the blur inputs and derives the background blur values, and Reset copies
 * defaults from the manager's default ArtSetting.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
	[RequireComponent(typeof(FogSetting))]
	[ExecuteInEditMode]
	public class ArtSetting : MonoBehaviour
	{
		public bool enableLensFilter;

		[ShowOnCondition("enableLensFilter", false)]
		public Color topColor;

		[ShowOnCondition("enableLensFilter", false)]
		public Color bottomColor;

		[Space]
		public bool enableHotspot;

		[ShowOnCondition("enableHotspot", false)]
		public Color hotspotColor;

		[Space]
		public bool enableExposure;

		[ShowOnCondition("enableExposure", false)]
		public float exposure = 1f;

		[Space]
		[HideInInspector]
		public string basedOnTempTex = string.Empty;

		public bool enableLUT;

		[ShowOnCondition("enableLUT", false)]
		public Texture2D lutTexture;

		public bool enableSkybox;

		[ShowOnCondition("enableSkybox", false)]
		public float sunRadius;

		[ShowOnCondition("enableSkybox", false)]
		public float sunIntensity;

		[ShowOnCondition("enableSkybox", false)]
		public Color sunColor;

		[ShowOnCondition("enableSkybox", false)]
		public float x;

		[ShowOnCondition("enableSkybox", false)]
		public float y;

		[ShowOnCondition("enableSkybox", false)]
		public float z;

		[ShowOnCondition("enableSkybox", false)]
		public Color skyColor;

		[ShowOnCondition("enableSkybox", false)]
		public Color horizonColor;

		[ShowOnCondition("enableSkybox", false)]
		public float smoothHorizon;

		[ShowOnCondition("enableSkybox", false)]
		public float levelHorizon;

		[Space]
		public bool enableShadow;

		[ShowOnCondition("enableShadow", false)]
		public float shadowIntensity = 2f;

		[ShowOnCondition("enableShadow", false)]
		public float shadowIntensityOffset;

		[ShowOnCondition("enableShadow", false)]
		public Gradient shadowGradient;

		[ShowOnCondition("enableShadow", false)]
		public Vector2 scrollShadowSpeed;

		[Space]
		public bool enableBlur;

		[ShowOnCondition("enableBlur", false)]
		public bool blurAll;

		[ShowOnCondition("enableBlur", false)]
		public float backgroundBlur = 0.1f;

		[ShowOnCondition("enableBlur", false)]
		public float blurMultiplier = 1f;

		public bool enableVignetage;

		[ShowOnCondition("enableVignetage", false)]
		public VignetageCamera.eSetting vignetagePreset = VignetageCamera.eSetting.Neutral;

		[HideInInspector]
		public VignetageCamera.Setting vignetagePresetData;

		public bool enableFluid2D;

		[ShowOnCondition("enableFluid2D", false)]
		[ColorUsage(false)]
		public Color colorBlendFluid2D = new Color(0.5f, 0.5f, 0.5f, 0f);

		[HideInInspector]
		public float backBlurOffset;

		[HideInInspector]
		public float nearBackBlurOffset;

		[HideInInspector]
		public float foreBlurOffset;

		[HideInInspector]
		public float nearBlurOffset;

		[HideInInspector]
		public int backBlurIteration;

		[HideInInspector]
		public int nearBackBlurIteration;

		[HideInInspector]
		public int foreBlurIteration;

		[HideInInspector]
		public int nearBlurIteration;

		private const float minOffsetBackground = 0.25f;

		private const float maxOffsetBackground = 0.7f;

		private const int minIterationBackground = 2;

		private const int maxIterationBackground = 2;

		[Header("Camera Shake")]
		public bool enableCameraShake;

		[ShowOnCondition("enableCameraShake", false)]
		public BrownianMotion.PositionMoveParams positionMoveParams;

		[ShowOnCondition("enableCameraShake", false)]
		public BrownianMotion.RotationMoveParams rotationMoveParams;

		[Space]
		[Header("Advanced")]
		public AnimationCurve blendCurve;

		public float duration;

		public int priority;

		private bool? _isFullSetting;

		private Texture2D _shadowGradientTexture2D;

		private RenderTexture _shadowRampRt;

		private FogSetting _fogSetting;

		[HideInInspector]
		public bool callUpdate = true;

		public bool isFullSetting
		{
			get
			{
				if (!_isFullSetting.HasValue)
				{
					// The result is cached on the first read. It is true only when all eight
					// listed flags are on, and enableVignetage and enableCameraShake are not
					// counted. The cache is only assigned here, so later flag changes do not alter
					// what this returns.
					_isFullSetting = enableLensFilter && enableHotspot && enableExposure && enableLUT && enableSkybox && enableShadow && enableBlur && enableFluid2D;
				}
					
				if (!_isFullSetting.HasValue)
				{
					return false;
				}
				
				return _isFullSetting.GetValueOrDefault();
			}
		}

		public Texture2D shadowGradientTexture2D
		{
			get
			{
				if (!_shadowGradientTexture2D)
				{
					// The width is taken from the manager's ShadowRampRt so that the gradient
					// texture matches the ramp it is blitted into. It is built once, and later
					// edits to shadowGradient do not rebuild it.
					_shadowGradientTexture2D = ShaderTool.GradientToTexture2D(shadowGradient, SingletonMagic<ArtSettingManager>.singleton.ShadowRampRt.width);
				}
				return _shadowGradientTexture2D;
			}
		}

		public RenderTexture shadowGradRt
		{
			get
			{
				if (!_shadowRampRt)
				{
					// Copying the manager ramp's descriptor gives the same size and format.
					// Reading shadowGradientTexture2D on the next line may create that texture
					// first.
					_shadowRampRt = new RenderTexture(SingletonMagic<ArtSettingManager>.singleton.ShadowRampRt.descriptor);
					Graphics.Blit(shadowGradientTexture2D, _shadowRampRt);
				}
				return _shadowRampRt;
			}
		}

		public FogSetting fogSetting
		{
			get
			{
				if (!_fogSetting)
				{
					_fogSetting = GetComponent<FogSetting>();
				}
				return _fogSetting;
			}
		}

		public float LastBlend { get; set; }

		private void Start()
		{
			UpdateBlurParams();
			if (lutTexture)
			{
				Update3DLut();
			}
		}

		private void Reset()
		{
			// Reset runs when the component is added or reset in the editor. It puts the object on
			// layer 11 with the ArtSetting tag and takes the LUT, shadow gradient and fogZ from
			// the manager's default setting.
			gameObject.layer = 11;
			gameObject.tag = "ArtSetting";
			lutTexture = SingletonMagic<ArtSettingManager>.singleton._artsettingDefault.lutTexture;
			shadowGradient = SingletonMagic<ArtSettingManager>.singleton._artsettingDefault.shadowGradient;
			// The fogSetting getter fetches the FogSetting that RequireComponent guarantees on
			// this object.
			fogSetting.fogZ = SingletonMagic<ArtSettingManager>.singleton._artsettingDefault.fogSetting.fogZ;
		}

		private static void Update3DLut()
		{
		}

		public void Convert(Texture2D temp2DTex)
		{
			if (temp2DTex)
			{
				// This product is overwritten on the next line, so lutSize ends up as the texture
				// height. For example, a 256x16 strip gives lutSize 16.
				int lutSize = temp2DTex.width * temp2DTex.height;
				lutSize = temp2DTex.height;
				// When the dimensions are invalid, basedOnTempTex is cleared before returning.
				if (!ValidDimensions(temp2DTex))
				{
					MagicDebug.DebugLogWarning("The given 2D texture " + temp2DTex.name + " cannot be used as a 3D LUT.", null);
					basedOnTempTex = string.Empty;
					return;
				}
				Color[] pixels = temp2DTex.GetPixels();
				Color[] lutColors = new Color[pixels.Length];
				// The loops rearrange the strip into the 3D order i + j*size + k*size*size. Slice
				// k occupies columns k*size to k*size+size-1, and the row is flipped because
				// GetPixels starts at the bottom row. With size 16, i=1, j=0 and k=2, the target
				// index is 513 and the source index is 2*16+1+15*256 = 3873.
				for (int i = 0; i < lutSize; i++)
				{
					for (int j = 0; j < lutSize; j++)
					{
						for (int k = 0; k < lutSize; k++)
						{
							int flippedRow = lutSize - j - 1;
							lutColors[i + j * lutSize + k * lutSize * lutSize] = pixels[k * lutSize + i + flippedRow * lutSize * lutSize];
						}
					}
				}
			}
			else
			{
				MagicDebug.DebugLogError("Couldn't color correct with 3D LUT texture. Image Effect will be disabled.", null);
			}
		}

		public bool ValidDimensions(Texture2D tex2d)
		{
			if (!tex2d)
			{
				return false;
			}
			int height = tex2d.height;
			// The height must equal the floored square root of the width. A 256x16 strip passes,
			// while 256x32 fails. A width of 300 needs height 17.
			if (height != Mathf.FloorToInt(Mathf.Sqrt(tex2d.width)))
			{
				return false;
			}
			return true;
		}

		private void UpdateBlurParams()
		{
			// With the clamps in place, the offset stays between 0.25 and 0.7. For example,
			// backgroundBlur 0.1 gives an offset of 0.295. Both iteration bounds are 2, so
			// backBlurIteration is always 2.
			backgroundBlur = Mathf.Clamp01(backgroundBlur);
			blurMultiplier = Mathf.Clamp(blurMultiplier, 0.1f, 1f);
			backBlurOffset = Mathf.Lerp(minOffsetBackground, maxOffsetBackground, backgroundBlur);
			backBlurIteration = Mathf.RoundToInt(Mathf.Lerp(minIterationBackground, maxIterationBackground, backgroundBlur));
		}
	}
}
