/*
 * Blends camera look settings from ArtSetting assets and pushes the result onto camera components,
 * a skybox material and shader globals. These settings cover lens filter colors, blur, exposure,
 * shadow, fog and LUT ramps, skybox values and camera noise. Each LateUpdate casts a ray at the
 * screen centre, collects ArtSettingSphere hits and sorts them by z. It then folds each sphere's
 * setting over a base setting into the START slot of paired two-entry arrays, using the END slot
 * to hold the incoming layer. Timed direct settings queued by AddDirectArtSetting are folded on
 * top, then ApplyArtSettingToComponent writes START out. Camera and effect components are found
 * lazily through cached static properties, and Start chooses which effects run from the quality
 * level.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;

namespace Magic.Visual {

    /// <summary>
    /// ExecuteInEditMode makes Awake, Start and LateUpdate run in the editor too, which is why
    /// LateUpdate checks Application.isPlaying before advancing the timed direct settings.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(ArtSetting))]
    [RequireComponent(typeof(ArtSettingScene))]
    public class ArtSettingManager : SingletonMagic<ArtSettingManager> {
        #region presets
        /// <summary>
        /// Each private array here has two slots indexed by START (0) and END (1): START
        /// accumulates the blended result and END holds the setting being blended in. Awake
        /// allocates them all at length 2.
        /// </summary>
        [Header("Global")]
        private Color[] topColor;
        private Color[] bottomColor;
        private Color[] hotspotColor;
        private float[] backBlurOffset;
        private float[] blurMultiplier;
        private bool[] blurAll;
        private int[] backBlurInteration;
        private float[] exposure;
        public Shader skyboxShader;
        /// <summary>
        /// The material whose sun, sky and horizon properties ApplyArtSettingToComponent writes;
        /// VisualSetting and OnAllSceneLoaded assign it as RenderSettings.skybox.
        /// </summary>
        public Material skyBox;
        private float[] sunRadius;
        private float[] sunIntensity;
        private Color[] sunColor;
        private float[] x;
        private float[] y;
        private float[] z;
        private Color[] skyColor;
        private Color[] horizonColor;
        private float[] smoothHorizon;
        private float[] levelHorizon;

        [Header("Shadow")]
        public float shadowSpeed;
        public float shadowDistorsion;

        private float[] shadowIntensity;
        private float[] shadowIntensityOffset;
        private Vector2[] scrollShadowSpeed;
        /// <summary>
        /// Added to the blended scroll speed each time a shadow-enabled layer is blended, so two
        /// such layers add it twice.
        /// </summary>
        public Vector2 shadowScrollSpeed;
        private Texture2D[] shadowGradient2D;
        private Texture2D[] fogGradient2D;
        private Texture2D[] LUT2D;
        /// <summary>
        /// 1024x32 target created in Start and handed to AmplifyColor as its LUT; LateUpdate
        /// overwrites it when layers change, and OnDisable releases it.
        /// </summary>
        private RenderTexture LUTRt;

        private bool[] enableExposure;
        private bool[] enableLensFilter;
        private bool[] enableHotspot;
        private bool[] enableLUT;
        private bool[] enableShadow;
        private bool[] enableSkybox;
        private bool[] enableFog;
        private bool[] enableBlur;
        private bool[] enableRandomMotion;
        private bool[] enableVignetage;
        private bool[] enableCameraShake;
        /// <summary>
        /// Camera noise parameters per slot; Awake creates both with noise enabled, and
        /// BrownianCopyParams forces the enable flags to true on every copy.
        /// </summary>
        private BrownianMotion.PositionMoveParams[] positionMoveParams;
        private BrownianMotion.RotationMoveParams[] rotationMoveParams;

        [HideInInspector]
        public static float backGroundZdistance;
        [HideInInspector]
        public float foreGroundZdistance;
        [HideInInspector]
        public float nearForeGroundZdistance;
        const float backGroundZdistanceDefault = 10;
        const float foreGroundZdistanceDefault = -5;
        const float nearForeGroundZdistanceDefault = -15;


        [HideInInspector]
        public ArtSettingScene.eBlurMode blurMode;
        const ArtSettingScene.eBlurMode blurModeDefault = ArtSettingScene.eBlurMode.background;
        [NonSerialized]
        [HideInInspector]
        public List<ArtSetting> artsettings;
        /// <summary>
        /// Fixed buffer for Physics2D.RaycastNonAlloc, so at most 10 sphere hits are seen per frame
        /// and any further overlaps are dropped.
        /// </summary>
        RaycastHit2D[] hits;

        private List<ArtSettingSphere> artSettingSpheres;

        /// <summary>
        /// Per-frame sphere intensities from ArtSettingSphere.GetIntensity, kept index-aligned with
        /// artsettings.
        /// </summary>
        List<float> blends;
        /// <summary>
        /// Last frame's layers: entry 0 is the base setting at blend 1 and the rest mirror the
        /// sphere layers. Null means the next LateUpdate rebuilds everything, which
        /// OnAllSceneLoaded and ForceUpdateArtsetting use.
        /// </summary>
        List<LayerArtsetting> lastArtsettingLayers;
        public class LayerArtsetting {
            public ArtSetting artsetting;
            public float blend;
        }

        /// <summary>
        /// A timed overlay. LateUpdate evaluates animationCurve at (now - startTime) * durationInv,
        /// or 1 minus that when playing backward, and uses the result as the blend weight.
        /// durationInv stores 1/duration so that step is a multiply.
        /// </summary>
        public struct DirectArtsettingData {
            public ArtSetting artsetting;
            public int priority;
            public AnimationCurve animationCurve;
            public float durationInv;
            public float startTime;
            public float endTime;
            public bool isPlayingForward;
            public bool isStopAtEndTime;

        }

        public List<DirectArtsettingData> directArtsettings;
        /// <summary>
        /// Set in LateUpdate and read by ApplyArtSettingToComponent; while false, only the
        /// per-frame shadow and hotspot updates run.
        /// </summary>
        bool artsettingLayerChanged = false;



        #endregion


        /// <summary>
        /// When true, quality drives Start's component setup. It also makes LateUpdate and the
        /// direct-setting methods return early unless quality is Full, EverythingButNotBloom or
        /// EverythingButNotBlur.
        /// </summary>
        public bool useQualitySetting = true;
        public enum eQualitySetting
        {
            Nothing,
            BlurOnly,
            EverythingButNotBlur,
            EverythingButNotBloom,
            Full
        }
        public eQualitySetting quality = eQualitySetting.Full;


        // reference
        private static GameObject _cameraCompositing;
        /// <summary>
        /// Cached lookup of the GameObject holding a BackgroundFromRT; the scene search repeats on
        /// each get until one is found.
        /// </summary>
        public static GameObject CameraCompositing {
            get {
                if (_cameraCompositing) {
                    return _cameraCompositing;
                }

                BackgroundFromRT a = GameObject.FindObjectOfType<BackgroundFromRT>();
                if (a) {
                    _cameraCompositing = a.gameObject;
                }

                return _cameraCompositing;
            }
            set {
                _cameraCompositing = value;
            }
        }

        private static BrownianMotion _brownianMotion;
        /// <summary>
        /// Read on first use from the BrownianMotionReference component on the depth-of-field
        /// background camera, so DepthOfFieldComponent and that component must exist by then.
        /// </summary>
        public static BrownianMotion BrownianMotionReference {
            get {
                if (_brownianMotion == null) {
                    _brownianMotion = DepthOfFieldComponent.backgroundCamera.GetComponent<BrownianMotionReference>().brownianMotion;
                }
                return _brownianMotion;
            }
            set {
                _brownianMotion = value;
            }
        }

        private static GameObject _mainCamera;
        /// <summary>
        /// Picks the first MainCamera-tagged object that also carries a DepthOfField component; the
        /// getter stays null, and searches again next time, while none qualifies.
        /// </summary>
        public static GameObject MainCamera {
            get {
                if (_mainCamera != null) {
                    return _mainCamera;
                }

                GameObject[] mis_camaras = GameObject.FindGameObjectsWithTag("MainCamera");
                foreach (var item in mis_camaras) {
                    if (item.GetComponent<DepthOfField>() != null) {
                        _mainCamera = item;
                        break;
                    }
                }

                return _mainCamera;
            }
            set {
                if (value == null) {
                    GameObject[] mis_camaras = GameObject.FindGameObjectsWithTag("MainCamera");
                    foreach (var item in mis_camaras) {
                        if (item.GetComponent<DepthOfField>() != null) {
                            _mainCamera = item;
                            break;
                        }
                    }
                }
                _mainCamera = value;
                if (!mainCameraComponent) {
                    Magic.Helpers.MagicDebug.DebugLogError(value.name + " Must have a Camera Component.");
                }
            }
        }

        static Camera _mainCameraComponent;
        /// <summary>
        /// Not cached in effect: every get re-reads the Camera component whenever MainCamera
        /// resolves, and returns the last stored value otherwise.
        /// </summary>
        public static Camera mainCameraComponent {
            get {
                if (MainCamera != null) {
                    _mainCameraComponent = MainCamera.GetComponent<Camera>();
                }
                return _mainCameraComponent;
            }
            set {
                _mainCameraComponent = value;
            }
        }

        private static BlurPostProcess backBlurComponent;
        /// <summary>
        /// This and the three blur accessors below cache the BlurPostProcess of the matching
        /// depth-of-field camera, so DepthOfFieldComponent must resolve on first access.
        /// </summary>
        public static BlurPostProcess BackBlurComponent {
            get {
                if (backBlurComponent == null ) {
                    backBlurComponent = DepthOfFieldComponent.backgroundCamera.GetComponent<BlurPostProcess>();
                }
                return backBlurComponent;
            }
            set {
                backBlurComponent = value;
            }
        }

        private static BlurPostProcess nearBackBlurComponent;
        public static BlurPostProcess NearBackBlurComponent {
            get {
                if (nearBackBlurComponent == null) {
                    nearBackBlurComponent = DepthOfFieldComponent.nearBackgroundCamera.GetComponent<BlurPostProcess>();
                }
                return nearBackBlurComponent;
            }
            set {
                nearBackBlurComponent = value;
            }
        }

        private static BlurPostProcess foreBlurComponent;
        public static BlurPostProcess ForeBlurComponent {
            get {
                if (foreBlurComponent == null) {
                    foreBlurComponent = DepthOfFieldComponent.foregroundCamera.GetComponent<BlurPostProcess>();
                }
                return foreBlurComponent;
            }
            set {
                foreBlurComponent = value;
            }
        }

        private static BlurPostProcess nearBlurComponent;
        public static BlurPostProcess NearBlurComponent {
            get {
                if (nearBlurComponent == null) {
                    nearBlurComponent = DepthOfFieldComponent.nearForegroundCamera.GetComponent<BlurPostProcess>();
                }
                return nearBlurComponent;
            }
            set {
                nearBlurComponent = value;
            }
        }

        private static LensFilter _lensFilter;
        public static LensFilter LensFilter {
            get {
                if (_lensFilter == null) {
                    _lensFilter = MainCamera.GetComponent<LensFilter>();
                }
                return _lensFilter;
            }
            set {
                _lensFilter = value;
            }
        }
        AnimateShadow _animateShadow;
        /// <summary>
        /// Uses Unity's bool conversion, so a destroyed AnimateShadow is looked up again on the
        /// main camera.
        /// </summary>
        AnimateShadow AnimateShadow {
            get {
                if (!_animateShadow) {
                    _animateShadow = MainCamera.GetComponent<AnimateShadow>();
                }
                return _animateShadow;
            }
        }

        private static AmplifyColorEffect _amplifyColor;
        /// <summary>
        /// Re-fetches on every get while CameraCompositing and the singleton exist, and adds an
        /// AmplifyColorEffect to the compositing object when it has none, so reading this property
        /// can create a component.
        /// </summary>
        public static AmplifyColorEffect AmplifyColor {
            get {
                if (CameraCompositing != null && singleton != null) {
                    _amplifyColor = CameraCompositing.GetComponent<AmplifyColorEffect>();
                    if (!_amplifyColor) {
                        _amplifyColor = CameraCompositing.AddComponent<AmplifyColorEffect>();
                    }
                }
                return _amplifyColor;
            }
            set {
                _amplifyColor = value;
            }
        }

        private static DepthOfField _depthofField;
        /// <summary>
        /// Resolves DepthOfField from MainCamera once; returns null while no qualifying main camera
        /// is found.
        /// </summary>
        public static DepthOfField DepthOfFieldComponent {
            get {
                if (_depthofField == null) {
                    if (MainCamera != null) {
                        _depthofField = MainCamera.GetComponent<DepthOfField>();
                    }
                }
                return ArtSettingManager._depthofField;
            }
        }

        public ArtSetting _artsettingDefault;
        public ArtSettingScene _artsettingSceneDefault;
        /// <summary>
        /// The active ArtSettingScene wins when one exists, otherwise the one on this manager is
        /// used; the setter only replaces the manager's fallback.
        /// </summary>
        public static ArtSettingScene ArtsettingScene {
            get {
                if (ArtSettingScene.activeArtsettingScene == null) {
                    return singleton._artsettingSceneDefault;
                }
                return ArtSettingScene.activeArtsettingScene;
            }
            set {
                singleton._artsettingSceneDefault = value;
            }
        }

        /// <summary>
        /// The base layer used when no full-strength full-setting sphere covers the screen centre.
        /// </summary>
        public ArtSetting CurrentDefaultArtSetting {
            get {
                return ArtsettingScene.defaultArtSetting;
            }
        }

        /// <summary>
        /// Half-float ARGB, used by the shadow render target and shadow ramp below.
        /// </summary>
        public static RenderTextureFormat RTFormat {
            get { return RenderTextureFormat.ARGBHalf; }
        }

        private RenderTexture shadowRt;
        /// <summary>
        /// Created on first access at 256x256 with repeat wrapping; Awake publishes it as the
        /// global _ShadowRendering texture.
        /// </summary>
        public RenderTexture ShadowRt {
            get {
                if (shadowRt == null) {
                    shadowRt = new RenderTexture(256, 256, 0, ArtSettingManager.RTFormat);
                    shadowRt.wrapMode = TextureWrapMode.Repeat;
                    shadowRt.name = "shadowRt";
                    shadowRt.Create();
                }
                return shadowRt;
            }
        }

        private RenderTexture shadowRampRt;
        /// <summary>
        /// 256x1 ramp: LateUpdate blits the base setting's shadow gradient into it, then
        /// BlendArtSetting blends each enabled layer's gradient on top.
        /// </summary>
        public RenderTexture ShadowRampRt {
            get {
                if (shadowRampRt == null) {
                    shadowRampRt = new RenderTexture(256, 1, 0, ArtSettingManager.RTFormat);
                    shadowRampRt.name = "ShadowRampRt";
                    shadowRampRt.Create();
                }
                return shadowRampRt;
            }
        }

        private RenderTexture fogRampRt;
        /// <summary>
        /// Same flow as the shadow ramp but in 8-bit ARGB32; Awake publishes it as
        /// _GradientFogRendering.
        /// </summary>
        public RenderTexture FogRampRt {
            get {
                if (fogRampRt == null) {
                    fogRampRt = new RenderTexture(256, 1, 0, RenderTextureFormat.ARGB32);
                    fogRampRt.name = "fogRampRt";
                    fogRampRt.Create();
                }
                return fogRampRt;
            }
        }

        [Header("Fog")]
        public float startFog = -45;
        public float endFog = 400;

        #region properties shaders

        /// <summary>
        /// Shader property IDs resolved once in Awake so the skybox setters in
        /// ApplyArtSettingToComponent skip string lookups.
        /// </summary>
        private int _SunRadius;
        private int _SunIntensity;
        private int _SunColor;
        private int _X;
        private int _Y;
        private int _Z;
        private int _SkyColor;
        private int _HorizonColor;
        private int _SmoothHorizon;
        private int _LevelHorizon;

        #endregion

        /// <summary>
        /// Slot indices for every two-entry preset array.
        /// </summary>
        const int START = 0;
        const int END = 1;

        /// <summary>
        /// Layer mask for the centre raycast; 2048 is 1 &lt;&lt; 11, so only colliders on layer 11
        /// are hit.
        /// </summary>
        const int layerArt = 2048;

        public float exposureGlobalAdd = 0.2f;
        /// <summary>
        /// Multiplied by the active scene's shadowScale before it goes to AnimateShadow.
        /// </summary>
        public float shadowScale = 0.01f;

        /// <summary>
        /// Skips all setup while MeshBuilderV3.buildInProcess is set, leaving the arrays and lists
        /// null. Otherwise it registers this as the singleton instance and takes the default scene
        /// and base setting from the required ArtSettingScene. It then allocates every two-slot
        /// array. The shadow and fog targets become shader globals only when a GlobalEditorParam
        /// exists.
        /// </summary>
        public void Awake() {
            base.Awake();
            if (MeshBuilderV3.buildInProcess) {
                return;
            }

            this.hits = new RaycastHit2D[10];
            this.blends = new List<float>();
            this._artsettingSceneDefault = GetComponent<ArtSettingScene>();
            if (this._artsettingSceneDefault != null) {
                this._artsettingDefault = this._artsettingSceneDefault.defaultArtSetting;
            }
            _instance = this;

            artsettings = new List<ArtSetting>();
            this.directArtsettings = new List<DirectArtsettingData>();

            this.topColor = new Color[2];
            this.bottomColor = new Color[2];
            this.hotspotColor = new Color[2];
            this.backBlurOffset = new float[2];
            this.blurMultiplier = new float[2];
            this.blurAll = new bool[2];
            this.backBlurInteration = new int[2];
            this.exposure = new float[2];
            this.sunRadius = new float[2];
            this.sunIntensity = new float[2];
            this.sunColor = new Color[2];
            this.x = new float[2];
            this.y = new float[2];
            this.z = new float[2];
            this.skyColor = new Color[2];
            this.horizonColor = new Color[2];
            this.smoothHorizon = new float[2];
            this.levelHorizon = new float[2];
            this.shadowIntensity = new float[2];
            this.shadowIntensityOffset = new float[2];
            this.scrollShadowSpeed = new Vector2[2];
            this.shadowGradient2D = new Texture2D[2];
            this.fogGradient2D = new Texture2D[2];
            this.LUT2D = new Texture2D[2];

            if (GlobalParam.GlobalEditorParam != null) {
                Shader.SetGlobalTexture("_ShadowRendering", this.ShadowRt);
                Shader.SetGlobalTexture("_GradientFogRendering", this.FogRampRt);
            }
            // The fog depth globals are fixed here and not changed by any art setting.
            Shader.SetGlobalFloat("_StartFogZ", 20f);
            Shader.SetGlobalFloat("_IntensityFogZ", 0.005f);

            _SunRadius = Shader.PropertyToID("_SunRadius");
            _SunIntensity = Shader.PropertyToID("_SunIntensity");
            _SunColor = Shader.PropertyToID("_SunColor");
            _X = Shader.PropertyToID("_X");
            _Y = Shader.PropertyToID("_Y");
            _Z = Shader.PropertyToID("_Z");
            _SkyColor = Shader.PropertyToID("_SkyColor");
            _HorizonColor = Shader.PropertyToID("_HorizonColor");
            _SmoothHorizon = Shader.PropertyToID("_SmoothHorizon");
            _LevelHorizon = Shader.PropertyToID("_LevelHorizon");

            this.enableExposure = new bool[2];
            this.enableLensFilter = new bool[2];
            this.enableHotspot = new bool[2];
            this.enableLUT = new bool[2];
            this.enableShadow = new bool[2];
            this.enableSkybox = new bool[2];
            this.enableBlur = new bool[2];
            this.enableRandomMotion = new bool[2];
            this.enableFog = new bool[2];
            this.enableVignetage = new bool[2];
            this.enableCameraShake = new bool[2];
            this.positionMoveParams = new BrownianMotion.PositionMoveParams[2];
            this.positionMoveParams[0] = new BrownianMotion.PositionMoveParams { _enablePositionNoise = true };
            this.positionMoveParams[1] = new BrownianMotion.PositionMoveParams { _enablePositionNoise = true };
            this.rotationMoveParams = new BrownianMotion.RotationMoveParams[2];
            this.rotationMoveParams[0] = new BrownianMotion.RotationMoveParams { _enableRotationNoise = true };
            this.rotationMoveParams[1] = new BrownianMotion.RotationMoveParams { _enableRotationNoise = true };
        }

        /// <summary>
        /// Toggles the depth-of-field setup: DepthOfField, and CameraRatioChange and
        /// BlurPostProcess on the main camera, plus the playground camera object. When disabling,
        /// the main camera renders to the screen again (null targetTexture) with a near clip of 1.
        /// The main camera must carry CameraRatioChange and BlurPostProcess.
        /// </summary>
        void ActivateDoF(bool isActive) {
            if (DepthOfFieldComponent) {
                DepthOfFieldComponent.enabled = isActive;
            }

            if (MainCamera) {
                MainCamera.GetComponent<CameraRatioChange>().enabled = isActive;
                MainCamera.GetComponent<BlurPostProcess>().enabled = isActive;
            }

            if (DepthOfFieldComponent != null) {
                DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(isActive);
            }

            if (!isActive && mainCameraComponent) {
                mainCameraComponent.targetTexture = null;
                mainCameraComponent.nearClipPlane = 1;
            }
        }

        /// <summary>
        /// The lens filter and its top, bottom and hotspot objects follow isActive at every quality
        /// level. AmplifyColor and the playground camera's BloomOptimized follow it at every level
        /// except Nothing.
        /// </summary>
        void ActivatePostProcess(bool isActive) {
            LensFilter lensFilter = MainCamera.GetComponent<LensFilter>();
            lensFilter.enabled = isActive;
            lensFilter.bottom.gameObject.SetActive(isActive);
            lensFilter.top.gameObject.SetActive(isActive);
            lensFilter.hotspot.gameObject.SetActive(isActive);
            switch (quality)
            {
                case eQualitySetting.Nothing:
                break;
                case eQualitySetting.BlurOnly:
                case eQualitySetting.EverythingButNotBlur:
                case eQualitySetting.EverythingButNotBloom:
                case eQualitySetting.Full:
                    AmplifyColor.enabled = isActive;
                    DepthOfFieldComponent.playgroundCamera.GetComponent<BloomOptimized>().enabled = isActive;
                break;
            }
        }

        /// <summary>
        /// Applies the quality level once, then creates the LUT target and assigns it to
        /// AmplifyColor, initializes AnimateShadow and sets the skybox. With quality Nothing it
        /// returns before the LUT target exists; without a main camera it returns before the shadow
        /// and skybox setup.
        /// </summary>
        public void Start() {
            if (MeshBuilderV3.buildInProcess) {
                return;
            }
            if (useQualitySetting)
            {
                switch (quality)
                {
                    // LateUpdate also returns early at this level every frame, so no art settings
                    // are ever blended.
                    case eQualitySetting.Nothing:
                        ActivateDoF(false);
                        ActivatePostProcess(false);
                        return;
                    // LateUpdate returns early at this level too, so only the depth-of-field blur
                    // runs and no art settings are blended.
                    case eQualitySetting.BlurOnly:
                        ActivatePostProcess(false);
                        ActivateDoF(true);
                        mainCameraComponent.enabled = true;
                    break;
                    // ActivateDoF(false) deactivates the playground camera, so it is switched back
                    // on below while the main camera itself is disabled.
                    case eQualitySetting.EverythingButNotBlur:
                        ActivatePostProcess(true);
                        ActivateDoF(false);
                        mainCameraComponent.enabled = false;
                        DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(true);
                        // need to activate the playgroundCamera if you use this setting
                        DepthOfFieldComponent.playgroundCamera.farClipPlane = 800;
                        break;
                    // ActivatePostProcess(true) enables bloom, so it is switched off again
                    // afterwards; reversing these steps would leave bloom on.
                    case eQualitySetting.EverythingButNotBloom:
                        ActivateDoF(true);
                        ActivatePostProcess(true);
                        mainCameraComponent.enabled = true;
                        DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(true);
                        DepthOfFieldComponent.playgroundCamera.GetComponent<BloomOptimized>().enabled = false;
                        break;
                    case eQualitySetting.Full:
                        ActivateDoF(true);
                        ActivatePostProcess(true);
                        mainCameraComponent.enabled = true;
                        DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(true);
                        break;
                    default:
                        break;
                }
            }
            // Bilinear, clamped target marked DontSave so the editor does not store it with the
            // scene; LateUpdate blits the base LUT into it and blends layers on top.
            this.LUTRt = new RenderTexture(1024, 32, 0, RenderTextureFormat.ARGB32);
            this.LUTRt.filterMode = FilterMode.Bilinear;
            this.LUTRt.wrapMode = TextureWrapMode.Clamp;
            this.LUTRt.hideFlags = HideFlags.DontSave;
            this.LUTRt.name = "LUTRt";
            this.LUTRt.Create();

            if (AmplifyColor != null) {
                AmplifyColor.LutTexture = this.LUTRt;
            }

            if (MainCamera == null) {
                Magic.Helpers.MagicDebug.DebugLog("need MainCamera Tag");
                return;
            }

            if (AnimateShadow) {
                AnimateShadow.Initialize();
            }

            VisualSetting();
        }

        /// <summary>
        /// Paired with OnDisable, which removes the same AllScenesLoaded listener.
        /// </summary>
        private void OnEnable() {
            EventManager.AddListener(CustomMessage.AllScenesLoaded, OnAllSceneLoaded);
        }

        /// <summary>
        /// DynamicGI.UpdateEnvironment refreshes ambient lighting from the newly assigned skybox.
        /// </summary>
        void VisualSetting() {
            RenderSettings.skybox = skyBox;
            DynamicGI.UpdateEnvironment();
            RenderSettings.fog = false;
        }

        /// <summary>
        /// Queues a timed overlay that starts now in unscaled time and blends in over
        /// artsetting.duration. Calls are ignored during ScenesLoader global init, at quality
        /// levels that skip blending, or for a null setting. A zero duration makes durationInv
        /// positive infinity under float division. isFadeInOut marks the entry for removal once its
        /// end time passes, otherwise it keeps blending after the end. The same setting can be
        /// queued more than once.
        /// </summary>
        public void AddDirectArtSetting(ArtSetting artsetting, bool isFadeInOut = false) {
            if (ScenesLoader.InGlobalInit) return;
            if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom && quality != eQualitySetting.EverythingButNotBlur) return;
            if (!artsetting) {
                return;
            }
            DirectArtsettingData data = new DirectArtsettingData();
            data.artsetting = artsetting;
            data.animationCurve = artsetting.blendCurve;
            data.startTime = Time.unscaledTime;
            data.endTime = data.startTime + artsetting.duration;
            data.durationInv = 1 / artsetting.duration;
            data.priority = artsetting.priority;
            data.isPlayingForward = true;
            data.isStopAtEndTime = isFadeInOut;
            if (directArtsettings == null) {
                directArtsettings = new List<DirectArtsettingData>();
            }
            directArtsettings.Add(data);
            directArtsettings.OrderByDescendingCustom((t) => t.priority);
        }

        /// <summary>
        /// Drops the first queued entry for this setting at once, with no fade; other entries for
        /// the same setting stay. The matching struct is found first, then removed by value through
        /// List.Remove.
        /// </summary>
        public void RemoveEffectOfArtSetting(ArtSetting artsetting) {
            if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom && quality != eQualitySetting.EverythingButNotBlur) return;
            DirectArtsettingData d = new DirectArtsettingData();
            foreach (var i in directArtsettings) {
                if (i.artsetting == artsetting) {
                    d = i;
                    break;
                }
            }
            directArtsettings.Remove(d);
        }

        /// <summary>
        /// Replaces every queued entry for this setting with a backward-playing entry that is
        /// removed at its end time. Matches are collected first because a list cannot change while
        /// it is being enumerated.
        /// </summary>
        public void FadeOutDirectArtSetting(ArtSetting artsetting) {
            if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom && quality != eQualitySetting.EverythingButNotBlur) return;
            List<DirectArtsettingData> artsettingsToEffect = new List<DirectArtsettingData>();
            foreach (var i in directArtsettings) {
                if (i.artsetting == artsetting) {
                    artsettingsToEffect.Add(i);
                }
            }
            float now = Time.unscaledTime;
            foreach (var i in artsettingsToEffect) {
                DirectArtsettingData d = new DirectArtsettingData();
                d.artsetting = artsetting;
                d.animationCurve = artsetting.blendCurve;
                // A still-fading-in entry gets its start mirrored about now, so the backward curve
                // input equals the current forward input. Example: start 10, duration 2 (end 12),
                // now 11 gives forward input (11-10)*0.5 = 0.5. The new start is 11-(12-11) = 10,
                // so the backward input is 1-(11-10)*0.5 = 0.5, with no jump.
                if (now < i.endTime) {
                    d.startTime = now - (i.endTime - now);
                    d.endTime = d.startTime + i.artsetting.duration;
                }
                else {
                    // A finished fade-in starts fading out now from curve input 1.
                    d.startTime = now;
                    d.endTime = d.startTime + i.artsetting.duration;
                }
                d.durationInv = i.durationInv;
                d.priority = artsetting.priority;
                d.isPlayingForward = false;
                d.isStopAtEndTime = true;
                directArtsettings.Add(d);
                // The replacement is appended at the end of the list, so its order relative to
                // other entries changes.
                directArtsettings.Remove(i);
            }
        }

        /// <summary>
        /// Only the LUT target is released here; the shadow and fog targets are left allocated.
        /// </summary>
        private void OnDisable() {
            EventManager.RemoveListener(CustomMessage.AllScenesLoaded, OnAllSceneLoaded);

            if (LUTRt) {
                LUTRt.Release();
            }
        }

        /// <summary>
        /// Re-applies the skybox and clears the layer cache so the next LateUpdate rebuilds all
        /// blended values. It also enables Fluid2D on the main camera from the active scene's flag.
        /// </summary>
        public void OnAllSceneLoaded(System.Object param = null) {
            RenderSettings.skybox = skyBox;

            lastArtsettingLayers = null;

            Fluid2D a = MainCamera.GetComponent<Fluid2D>();
            if (a && ArtsettingScene) {
                a.enabled = ArtsettingScene.enableFluidSimulation;
            }
        }

        /// <summary>
        /// Clearing the cache is enough: LateUpdate treats a null cache as a change and rebuilds
        /// from the base setting.
        /// </summary>
        public void ForceUpdateArtsetting() {
            lastArtsettingLayers = null;
        }

        /// <summary>
        /// Collects the sphere layers under the screen centre and decides whether they differ from
        /// last frame. When they do, it rebuilds START from the base plus each layer, folds in
        /// timed direct settings during play, then writes START to the components.
        /// ApplyArtSettingToComponent relies on the change flag set in this same call.
        /// </summary>
        public void LateUpdate() {
            if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom && quality != eQualitySetting.EverythingButNotBlur) return;
            if (artsettings == null) {
                artsettings = new List<ArtSetting>();
            }
            else {
                artsettings.Clear();
            }

            // get from sphere 
            int hitCount = Physics2D.RaycastNonAlloc((Vector2)mainCameraComponent.ScreenToWorldPoint(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)), Vector2.zero, hits, float.MaxValue, layerArt);
            // The ray above starts at the world point under the screen centre with zero direction,
            // so it reports the art-layer colliders overlapping that point, up to the 10-slot
            // buffer.
            blends.Clear();

            Vector3 camPos = MainCamera.transform.position;

            // Selection sort: each pass moves the smallest z among hits[0..i] into slot i, where
            // max and maxIndex track the smallest z found. The array ends in descending z, so
            // lower-z spheres blend later, on top. Example: z 3, 1, 2 becomes 3, 2, 1. Hits
            // without a transform score float.MaxValue and end at the front.
            for (int i = hitCount - 1; i > 0; i--) {
                float max = SortHitsPredicate(hits[i]);
                int maxIndex = i;
                for (int j = i - 1; j >= 0; j--){
                    float n = SortHitsPredicate(hits[j]);
                    if (n < max){
                        max = n;
                        maxIndex = j;
                    }
                }
                RaycastHit2D swap = hits[maxIndex];
                hits[maxIndex] = hits[i];
                hits[i] = swap;
            }

            // Keeps only hits with an ArtSettingSphere and a non-null setting, appending to both
            // lists together so artsettings[i] and blends[i] describe the same sphere.
            for (int j = 0; j < hitCount; j++) {
                if (hits[j].transform == null) continue;
                ArtSettingSphere u = hits[j].transform.GetComponent<ArtSettingSphere>();
                if (u) {
                    ArtSetting a = u.artsetting;
                    if (a) {
                        artsettings.Add(a);
                        blends.Add(u.GetIntensity(camPos));
                    }
                }
            }

            // Without GlobalEditorParam the frame ends after collecting layers, so nothing is
            // blended or applied.
            if (!GlobalParam.GlobalEditorParam) {
                return;
            }

            // Searches from the last, lowest-z layer backward for a full setting at blend 1; when
            // found it becomes the base, and earlier layers in the list are ignored. Example: four
            // layers where index 2 qualifies make layer 2 the base, and blending starts at index
            // 2.
            int fullSettingIndex = -1;
            for (int i = blends.Count - 1; i >= 0; i--) {
                if (blends[i] == 1 && artsettings[i].isFullSetting) {
                    fullSettingIndex = i;
                    break;
                }
            }

            ArtSetting firstArtsetting = fullSettingIndex == -1 ? CurrentDefaultArtSetting : artsettings[fullSettingIndex];
            if (firstArtsetting == null) {
                firstArtsetting = CurrentDefaultArtSetting;
                Magic.Helpers.MagicDebug.DebugLog("First ArtSetting Null");
            }
            else if (firstArtsetting.callUpdate) {
                firstArtsetting.callUpdate = false;
                artsettingLayerChanged = true;
            }

            //check if any change
            int length = artsettings.Count - (fullSettingIndex == -1 ? 0 : fullSettingIndex) + 1;
            // length counts the base plus the layers from the base index on; 5 layers with base
            // index 2 give 5 - 2 + 1 = 4. A missing cache is seeded with the base at blend 1.
            if (lastArtsettingLayers == null) {
                lastArtsettingLayers = new List<LayerArtsetting>();
                lastArtsettingLayers.Add(new LayerArtsetting() { artsetting = firstArtsetting, blend = 1 });
                artsettingLayerChanged = true;
            }
            else {
                // Otherwise the flag is recomputed from whether the layer count matches the cache.
                artsettingLayerChanged = lastArtsettingLayers.Count != length;
            }

            // Direct settings blend into START in place each frame, so START must be rebuilt from
            // the base every frame while any are queued, or their effect would compound.
            if (directArtsettings != null && directArtsettings.Count > 0) {
                artsettingLayerChanged = true;
            }

            if (artsettingLayerChanged == false) {
                for (int i = 0; i < length - 1; i++) {
                    int index = i + (fullSettingIndex == -1 ? 0 : fullSettingIndex);
                    // A layer whose setting or blend differs from the stored one, or whose
                    // callUpdate is set, forces a rebuild.
                    if (artsettings[index] != lastArtsettingLayers[i + 1].artsetting || blends[index] != lastArtsettingLayers[i + 1].blend ||
                        artsettings[index].callUpdate) {
                        // A layer's callUpdate is consumed only when the comparison loop reaches
                        // that layer.
                        artsettings[index].callUpdate = false;
                        artsettingLayerChanged = true;
                        break;
                    }
                }
            }
            {
                // remove: the cache holds the base and one entry per layer, length in all
                while (lastArtsettingLayers.Count > length) {
                    lastArtsettingLayers.RemoveAt(lastArtsettingLayers.Count - 1);
                }
                // add
                for (int i = fullSettingIndex == -1 ? 0 : fullSettingIndex; i < artsettings.Count; i++) {
                    if (lastArtsettingLayers.Count <= i + 1) {
                        lastArtsettingLayers.Add(new LayerArtsetting() { artsetting = artsettings[i], blend = blends[i] });
                    } else {
                        lastArtsettingLayers[i+1].artsetting = artsettings[i];
                        lastArtsettingLayers[i + 1].blend = blends[i];
                    }
                }
            }

            if (artsettingLayerChanged) {
                // Rebuild: copy the base into START and blit its shadow, fog and LUT textures into
                // the render targets, then blend each layer in turn through END. BlendArtSetting
                // changes START in place, so layer order decides the result.
                this.CopyArtSettingTo(firstArtsetting, START);

                Graphics.Blit(firstArtsetting.shadowGradientTexture2D, ShadowRampRt);
                Graphics.Blit(firstArtsetting.fogSetting.fogGradientTexture2D, FogRampRt);
                Graphics.Blit(firstArtsetting.lutTexture, LUTRt);

                for (int i = fullSettingIndex == -1 ? 0 : fullSettingIndex; i < artsettings.Count; i++) {
                    this.CopyArtSettingTo(artsettings[i], END);
                    // Example for lens colors: base topColor black and a white layer at blend 0.25
                    // give 0.25 grey; a next layer at 0.5 then lerps from that grey.
                    this.BlendArtSetting(blends[i]);
                }
            }

            // Direct settings advance only in play mode; in edit mode the queue is left untouched.
            if (Application.isPlaying) {
                // blend direct artsetting
                if (directArtsettings != null) {
                    // Removes entries whose setting is gone, and stop-at-end entries past their
                    // end time; i-- keeps the loop on the element that shifted into the removed
                    // slot.
                    for (int i = 0; i < directArtsettings.Count; i++) {
                        if (directArtsettings[i].artsetting) {
                            if (directArtsettings[i].endTime <= Time.unscaledTime) {
                                if (directArtsettings[i].isStopAtEndTime) {
                                    directArtsettings.RemoveAt(i);
                                    i--;
                                    continue;
                                }
                            }
                        } else {
                            directArtsettings.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                    // The remaining entries blend in list order over the sphere result already in
                    // START.
                    for (int i = 0; i < directArtsettings.Count; i++) {
                        this.CopyArtSettingTo(directArtsettings[i].artsetting, END);
                        // The curve input is normalized time: forward uses (now - start) *
                        // durationInv, backward uses 1 minus that. Example: duration 2, start 10,
                        // now 10.5 gives 0.25 forward and 0.75 backward.
                        this.BlendArtSetting(directArtsettings[i].isPlayingForward ?
                            directArtsettings[i].animationCurve.Evaluate((Time.unscaledTime - directArtsettings[i].startTime) * directArtsettings[i].durationInv) :
                             directArtsettings[i].animationCurve.Evaluate((Time.unscaledTime - directArtsettings[i].startTime) * -directArtsettings[i].durationInv + 1));
                    }
                }
            }

            
            // Runs even when nothing changed, because the hotspot lock and shadow parameters are
            // sent every frame.
            this.ApplyArtSettingToComponent(START);

        }

        /// <summary>
        /// Sort key for the hit sort: the hit object's world z, with float.MaxValue for hits
        /// without a transform.
        /// </summary>
        float SortHitsPredicate(RaycastHit2D t) {
            if (t.transform == null) {
                return float.MaxValue;
            }
            return t.transform.position.z;
        }

        /// <summary>
        /// Loads every blendable value of an ArtSetting into one slot, without blending: START for
        /// the base, END for each layer before BlendArtSetting. Camera noise goes field by field
        /// through BrownianCopyParams.
        /// </summary>
        void CopyArtSettingTo(ArtSetting art, int layer) {
            this.enableExposure[layer] = art.enableExposure;
            this.enableLensFilter[layer] = art.enableLensFilter;
            this.enableHotspot[layer] = art.enableHotspot;
            this.enableLUT[layer] = art.enableLUT;
            this.enableShadow[layer] = art.enableShadow;
            this.enableSkybox[layer] = art.enableSkybox;
            this.enableFog[layer] = art.fogSetting.enableFog;
            this.enableBlur[layer] = art.enableBlur;
            this.enableVignetage[layer] = art.enableVignetage;
            this.topColor[layer] = art.topColor;
            this.bottomColor[layer] = art.bottomColor;
            this.hotspotColor[layer] = art.hotspotColor;
            this.backBlurOffset[layer] = art.backBlurOffset;
            this.blurMultiplier[layer] = art.blurMultiplier;
            this.blurAll[layer] = art.blurAll;
            this.backBlurInteration[layer] = art.backBlurIteration;
            this.exposure[layer] = art.exposure;
            this.shadowIntensity[layer] = art.shadowIntensity;
            this.shadowIntensityOffset[layer] = art.shadowIntensityOffset;
            this.shadowGradient2D[layer] = art.shadowGradientTexture2D;
            this.scrollShadowSpeed[layer] = art.scrollShadowSpeed;
            this.sunRadius[layer] = art.sunRadius;
            this.sunIntensity[layer] = art.sunIntensity;
            this.sunColor[layer] = art.sunColor;
            this.x[layer] = art.x;
            this.y[layer] = art.y;
            this.z[layer] = art.z;
            this.skyColor[layer] = art.skyColor;
            this.horizonColor[layer] = art.horizonColor;
            this.smoothHorizon[layer] = art.smoothHorizon;
            this.levelHorizon[layer] = art.levelHorizon;
            this.enableCameraShake[layer] = art.enableCameraShake;
            BrownianCopyParams(ref art.positionMoveParams, ref art.rotationMoveParams, ref this.positionMoveParams[layer], ref this.rotationMoveParams[layer]);

            if (layer < fogGradient2D.Length) {
                this.fogGradient2D[layer] = art.fogSetting.fogGradientTexture2D;
            }
            this.LUT2D[layer] = art.lutTexture;
        }

        /// <summary>
        /// Copies amplitude, fractal level, frequency and scale for position and rotation noise,
        /// and sets both enable flags true whatever the source flags are.
        /// </summary>
        void BrownianCopyParams(ref BrownianMotion.PositionMoveParams posSource, ref BrownianMotion.RotationMoveParams rotSource, ref BrownianMotion.PositionMoveParams posTarget, ref BrownianMotion.RotationMoveParams rotTarget) {
            posTarget._enablePositionNoise = true;
            posTarget._positionAmplitude = posSource._positionAmplitude;
            posTarget._positionFractalLevel = posSource._positionFractalLevel;
            posTarget._positionFrequency = posSource._positionFrequency;
            posTarget._positionScale = posSource._positionScale;

            rotTarget._enableRotationNoise = true;
            rotTarget._rotationAmplitude = rotSource._rotationAmplitude;
            rotTarget._rotationFractalLevel = rotSource._rotationFractalLevel;
            rotTarget._rotationFrequency = rotSource._rotationFrequency;
            rotTarget._rotationScale = rotSource._rotationScale;
        }

        /// <summary>
        /// Blends the END slot into START by the weight blend, group by group, only for groups that
        /// END enables; disabled groups leave START unchanged. Lens and hotspot colors use
        /// LerpUnclamped, so a weight outside 0..1 extrapolates, while the other values use clamped
        /// Lerp.
        /// </summary>
        void BlendArtSetting(float blend) {
            if (this.enableLensFilter[END]) {
                this.topColor[START] = Color.LerpUnclamped(this.topColor[START], this.topColor[END], blend);
                this.bottomColor[START] = Color.LerpUnclamped(this.bottomColor[START], this.bottomColor[END], blend);
            }

            if (this.enableHotspot[END]) {
                this.hotspotColor[START] = Color.LerpUnclamped(this.hotspotColor[START], this.hotspotColor[END], blend);
            }

            if (this.enableBlur[END]) {
                this.backBlurOffset[START] = Mathf.Lerp(this.backBlurOffset[START], this.backBlurOffset[END], blend);
                this.blurMultiplier[START] = Mathf.Lerp(this.blurMultiplier[START], this.blurMultiplier[END], blend);
                // blurAll takes the layer's value outright, since a bool cannot be interpolated.
                this.blurAll[START] = this.blurAll[END];
                // The iteration count is rounded: lerping 2 to 6 at 0.3 gives 3.2, stored as 3.
                this.backBlurInteration[START] = Mathf.RoundToInt(Mathf.Lerp(this.backBlurInteration[START], this.backBlurInteration[END], blend));
            }

            if (this.enableExposure[END]) {
                this.exposure[START] = Mathf.Lerp(this.exposure[START], this.exposure[END], blend);
            }

            if (this.enableShadow[END]) {
                this.shadowIntensity[START] = Mathf.Lerp(this.shadowIntensity[START], this.shadowIntensity[END], blend);
                this.shadowIntensityOffset[START] = Mathf.Lerp(this.shadowIntensityOffset[START], this.shadowIntensityOffset[END], blend);
                // Example: a lerp result of (0.1, 0) plus shadowScrollSpeed (0.05, 0) stores
                // (0.15, 0); a later shadow-enabled layer lerps from 0.15 and adds 0.05 again.
                this.scrollShadowSpeed[START] = Vector2.Lerp(this.scrollShadowSpeed[START], this.scrollShadowSpeed[END], blend) + this.shadowScrollSpeed;
            }

            if (this.enableSkybox[END]) {
                this.sunRadius[START] = Mathf.Lerp(this.sunRadius[START], this.sunRadius[END], blend);
                this.sunIntensity[START] = Mathf.Lerp(this.sunIntensity[START], this.sunIntensity[END], blend);
                this.sunColor[START] = Color.Lerp(this.sunColor[START], this.sunColor[END], blend);
                this.x[START] = Mathf.Lerp(this.x[START], this.x[END], blend);
                this.y[START] = Mathf.Lerp(this.y[START], this.y[END], blend);
                this.z[START] = Mathf.Lerp(this.z[START], this.z[END], blend);
                this.skyColor[START] = Color.Lerp(this.skyColor[START], this.skyColor[END], blend);
                this.horizonColor[START] = Color.Lerp(this.horizonColor[START], this.horizonColor[END], blend);
                this.smoothHorizon[START] = Mathf.Lerp(this.smoothHorizon[START], this.smoothHorizon[END], blend);
                this.levelHorizon[START] = Mathf.Lerp(this.levelHorizon[START], this.levelHorizon[END], blend);
            }

            GlobalEditorParam param = GlobalParam.GlobalEditorParam;

            if (this.enableShadow[END]) {
                // The ramp is first copied to a pooled temporary, so the blend reads the old ramp
                // from one texture while writing into ShadowRampRt; the temporary is returned
                // right after. The fog and LUT blocks below follow the same pattern.
                RenderTexture tempShadow = RenderTexture.GetTemporary(ShadowRampRt.descriptor);
                Graphics.Blit(this.ShadowRampRt, tempShadow);
                ShaderTool.BlendTextures(
                    tempShadow,
                    this.shadowGradient2D[END],
                    blend,
                    ShadowRampRt);
                RenderTexture.ReleaseTemporary(tempShadow);
            }

            if (this.enableFog[END]) {
                RenderTexture tempFog = RenderTexture.GetTemporary(this.FogRampRt.descriptor);
                Graphics.Blit(this.FogRampRt, tempFog);
                ShaderTool.BlendTextures(
                    tempFog,
                    this.fogGradient2D[END],
                    blend,
                    this.FogRampRt);
                RenderTexture.ReleaseTemporary(tempFog);
            }

            if (this.enableLUT[END]) {
                RenderTexture tempLUT = RenderTexture.GetTemporary(this.LUTRt.descriptor);
                Graphics.Blit(this.LUTRt, tempLUT);
                ShaderTool.BlendTextures(
                    tempLUT,
                    this.LUT2D[END],
                    blend,
                    this.LUTRt);
                RenderTexture.ReleaseTemporary(tempLUT);
            }


            if (enableCameraShake[END]) {
                positionMoveParams[START]._positionAmplitude = Mathf.Lerp(positionMoveParams[START]._positionAmplitude, positionMoveParams[END]._positionAmplitude, blend);
                // Fractal levels are truncated by the int cast: lerping 2 to 5 at 0.5 gives 3.5,
                // stored as 3.
                positionMoveParams[START]._positionFractalLevel = (int)Mathf.Lerp(positionMoveParams[START]._positionFractalLevel, positionMoveParams[END]._positionFractalLevel, blend);
                positionMoveParams[START]._positionFrequency = Mathf.Lerp(positionMoveParams[START]._positionFrequency, positionMoveParams[END]._positionFrequency, blend);
                positionMoveParams[START]._positionScale = Vector3.Lerp(positionMoveParams[START]._positionScale, positionMoveParams[END]._positionScale, blend);
                rotationMoveParams[START]._rotationAmplitude = Mathf.Lerp(rotationMoveParams[START]._rotationAmplitude, rotationMoveParams[END]._rotationAmplitude, blend);
                rotationMoveParams[START]._rotationFractalLevel = (int)Mathf.Lerp(rotationMoveParams[START]._rotationFractalLevel, rotationMoveParams[END]._rotationFractalLevel, blend);
                rotationMoveParams[START]._rotationFrequency = Mathf.Lerp(rotationMoveParams[START]._rotationFrequency, rotationMoveParams[END]._rotationFrequency, blend);
                rotationMoveParams[START]._rotationScale = Vector3.Lerp(rotationMoveParams[START]._rotationScale, rotationMoveParams[END]._rotationScale, blend);
            }
        }

        /// <summary>
        /// Pushes one slot, START from LateUpdate, to the live components. The hotspot lock and
        /// AnimateShadow parameters go every frame. Lens colors, blur, exposure, skybox values and
        /// camera noise go only when artsettingLayerChanged is set. BackBlurComponent,
        /// ArtsettingScene, AmplifyColor and BrownianMotionReference must resolve by then.
        /// </summary>
        void ApplyArtSettingToComponent(int layer) {
            // constantly set
            if (LensFilter) {
                LensFilter.LockHotSpotPosition();
            }
            if (this.AnimateShadow) {
                // The shadow scale sent is the manager's shadowScale times the active scene's;
                // 0.01 * 2 gives 0.02.
                this.AnimateShadow.UpdateParametes(this.shadowSpeed, this.shadowDistorsion,
                    this.shadowIntensity[layer], this.shadowIntensityOffset[layer], this.scrollShadowSpeed[layer].x, this.scrollShadowSpeed[layer].y, this.shadowScale * ArtsettingScene.shadowScale);
            }

            if (!this.artsettingLayerChanged) return;

            if (LensFilter) {
                LensFilter.topColor = this.topColor[layer];
                LensFilter.bottomColor = this.bottomColor[layer];
                LensFilter.hotspotColor = this.hotspotColor[layer];
                LensFilter.UpdateLens();
            }
            BackBlurComponent.iterationBlur = this.backBlurInteration[layer];
            BackBlurComponent.offset = this.backBlurOffset[layer];
            // The blur multiplier and blurAll go to the active ArtSettingScene rather than to a
            // blur component.
            ArtsettingScene.globalBlur = this.blurMultiplier[layer];
            ArtsettingScene.blurAll = this.blurAll[layer];

            AmplifyColor.Exposure = this.exposure[layer];

            this.skyBox.SetFloat(_SunRadius, this.sunRadius[layer]);
            this.skyBox.SetFloat(_SunIntensity, this.sunIntensity[layer]);
            this.skyBox.SetColor(_SunColor, this.sunColor[layer]);
            this.skyBox.SetFloat(_X, this.x[layer]);
            this.skyBox.SetFloat(_Y, this.y[layer]);
            this.skyBox.SetFloat(_Z, this.z[layer]);
            this.skyBox.SetColor(_SkyColor, this.skyColor[layer]);
            this.skyBox.SetColor(_HorizonColor, this.horizonColor[layer]);
            this.skyBox.SetFloat(_SmoothHorizon, this.smoothHorizon[layer]);
            this.skyBox.SetFloat(_LevelHorizon, this.levelHorizon[layer]);

            // Passes the BrownianMotion's move and rotate fields by ref, so that component's own
            // structs are overwritten in place.
            BrownianCopyParams(ref positionMoveParams[layer], ref rotationMoveParams[layer], ref BrownianMotionReference.move, ref BrownianMotionReference.rotate);
        }


        /// <summary>
        /// Requires AnimateShadow to resolve on the main camera; the flag goes straight to that
        /// component.
        /// </summary>
        public void SetAnimateShadowUnscaledTimeUse(bool userUnscaled) {
            this.AnimateShadow.UseUnscaledTime = userUnscaled;
        }
    }
}
