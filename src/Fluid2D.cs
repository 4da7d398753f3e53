/*
 * Runs a grid-based 2D fluid simulation on the GPU and shows its dye on quads placed in front of a
 * followed camera. OnEnable reads the quality setting to choose the grid resolution and which
 * optional layers exist. It then creates hidden helper cameras that render masked scene layers
 * into render textures, and builds the ping-pong buffers and materials. Each OnPreRender fits
 * those cameras to the followed camera's depth and field of view, shifts and scales every buffer
 * by this transform's motion, and mixes the camera images in as dye and velocity. It then advances
 * velocity and dye with full-screen blits. OnPostRender sizes and places the display quad, and
 * OnDisable destroys what OnEnable created.
 */
using UnityEngine;
using System;

public class Fluid2D : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and read through singleton, so when several instances exist the one that awoke
    /// last is returned.
    /// </summary>
    private static Fluid2D _instance;

    /// <summary>
    /// eQuality.none has no case in OnEnable's switch, so the resolution and the three layer flags
    /// keep whatever values they already hold: 7 and false on a fresh component.
    /// </summary>
    public enum eQuality {high=0,medium=1,low=2,none=3};
    public eQuality quality = eQuality.high;

    public Texture2D velocityNoise;

    /// <summary>
    /// Number of pressure passes per frame in SolvePressure. At 0 the pressure buffer keeps its
    /// previous contents, and the gradient step still runs on them.
    /// </summary>
    [Range(0f,50f)]
    public int SolverIterations = 12;

    /// <summary>
    /// simulationSpeed becomes dt in OnPreRender, which scales advection and dye fading.
    /// </summary>
    [Header("Simulation")]
    public float simulationSpeed = 3f;

    [Header("Noise")]
    [Range(0f,200f)]
    public float velocityNoiseIntensity = 1f;

    /// <summary>
    /// Multiplied by Time.time to form the _T value sent to the noise shader.
    /// </summary>
    public float scrollNoiseSpeed = 0.1f;

    [Header("IO")]
    public float simulationZPos = 0;
    /// <summary>
    /// Local z of the front blend quad. The add quad sits 0.01 below this value.
    /// </summary>
    public float simulationFrontZpos = -2;
    /// <summary>
    /// Depth of the slab between the near and far planes of the helper cameras. The collider
    /// camera's near plane is pulled this much closer.
    /// </summary>
    public float simulationDepth = 2;

    /// <summary>
    /// An exponent, not a pixel count: the grid height is 2^n and its width 2^(n+1), so 7 gives a
    /// 256 by 128 grid.
    /// </summary>
    private int simulationResolution = 7;
    /// <summary>
    /// The same kind of exponent for the dye and helper-camera buffers, which CreateRenderTextures
    /// then makes four times larger per side.
    /// </summary>
    public int simulationRenderingResolution = 7;

    /// <summary>
    /// Scales the followed camera's distance in the near and far planes, the helper camera offset
    /// and yScreen, so the simulated area extends past the visible frustum.
    /// </summary>
    public float simulationMargin = 1.1f;

    public float erasingPower = 1f;
    public float erasingPowerFrontRendering = 0.02f;
    public float frontRenderingAlpha = 1;
    public float dtFrontMul = 2f;
    /// <summary>
    /// Added to near; farColliderDepthOffset below is added to far.
    /// </summary>
    public float nearColliderDepthOffset = 0;
    public float farColliderDepthOffset = 0;

    public float textureBlendRGBIntensity = 1f;
    public float textureAddRGBIntensity = 1f;
    public float textureAlphaIntensity = 1f;
    public float fadingBlendSpeed = 1f;
    public float fadingAddSpeed = 1f;
    public float blurOffset = 0.25f;

    /// <summary>
    /// Set each frame to 1 minus the normalized z motion, and sent to RGBAOffsetScaleXY as its
    /// scale.
    /// </summary>
    private float zoom = 1f;
    private Vector2[] blitBuffer = new Vector2[4];

    /// <summary>
    /// simulationSubstract lowers the grid exponent on medium and low quality. For example, 7 minus
    /// 1 gives a 128 by 64 grid, while the rendering buffers stay sized from
    /// simulationRenderingResolution.
    /// </summary>
    [Header("Camera Integration")]

    public int simulationSubstract = 0;

    /// <summary>
    /// Must carry a Camera component. OnEnable fetches it, and OnPreRender reads its z position and
    /// field of view each frame.
    /// </summary>
    public Transform toFollow;
    /// <summary>
    /// Added to the local z offset of every helper camera in OnPreRender.
    /// </summary>
    public float groundCameraTweaking;

    private Camera cameraToFollow;
    private GameObject simulationScreen;
    private Transform screenTrans;
    private Camera colliderCamera;
    private Camera texture_Add_Camera;
    private Camera texture_Blend_Camera;

    private Camera velocityCamera;
    private Transform colliderCameraTrans;
    private Transform texture_Blend_CameraTrans;
    private Transform texture_Add_CameraTrans;
    private Transform velocityCameraTrans;

    /// <summary>
    /// Set only from quality. Decides whether the collider camera and its texture exist and whether
    /// the collider clipping passes run.
    /// </summary>
    private bool groundEraser;

    /// <summary>
    /// Each mask picks the scene layers drawn by one helper camera: collider, blend, add and
    /// velocity in that order.
    /// </summary>
    public LayerMask colliderMask;
    public LayerMask texture_Blend_Mask;
    public LayerMask texture_Add_Mask;
    public LayerMask velocityMask;

    /// <summary>
    /// These flags are set only in OnEnable from quality. They decide which quads, cameras, buffers
    /// and materials get created.
    /// </summary>
    [Header("Rendering")]
    private bool frontLayerEnable = false;
    private bool addLayerEnable = false;

    /// <summary>
    /// Colors sent to UpdateDye for the blend and add dye buffers.
    /// </summary>
    public Color fadingBlendColor;
    public Color fadingAddColor;

    [Header("Simulation Shader")]
    public Shader Rendering_Blend_Shader;
    public Shader Rendering_Add_Shader;
    public Shader AdvectShader;
    public Shader DivergenceShader;
    public Shader PressureSolveShader;
    public Shader PressureGradientSubstractShader;
    public Shader UpdateDyeShader;
    public Shader blurShader;
    public Shader Blend2TextureShader;
    public Shader AlphaClippingShader;
    public Shader Add2TexturesShader;
    public Shader AddVelocityNoiseShader;
    public Shader velocityClippingShader;
    public Shader RGBAOffsetScaleXYShader;
    public Shader clearShader;

    [Header("Object Integration")]
    public Shader alphaClippingVelocityShader;
    /// <summary>
    /// Optional. When assigned, it clips both dye buffers and the velocity each frame with a blend
    /// weight of 1.
    /// </summary>
    public Texture2D screenMask;

    /// <summary>
    /// Frame-to-frame movement of this transform, as fractions of the simulated screen width and
    /// height.
    /// </summary>
    private Vector2 move;
    private Transform thisTrans;

    private Material rendering_Blend_Mat;
    private Material rendering_Add_Mat;
    private Material rendering_FrontBlend_Mat;
    private Material advectMat;
    private Material divergenceMat;
    private Material pressureSolveMat;
    private Material pressureGradientSubtractMat;
    private Material updateDyeMat;
    private Material velocityClippingMat;
    private Material AlphaClippingMat;
    private Material Add2TexturesMat;
    private Material AddVelocityNoiseMat;
    private Material Blend2TextureMat;
    private Material RGBAOffsetScaleXYMat;
    private Material ApplyGlobalForceMat;
    private Material clearMat;
    private Material blurMat;

    /// <summary>
    /// Two-element ping-pong pairs: each pass reads [0], writes [1], then SwapBuffer exchanges
    /// them, so [0] always holds the newest result.
    /// </summary>
    private RenderTexture[] velocityBufferRT;
    private RenderTexture[] pressureBufferRT;
    /// <summary>
    /// A single texture, because divergence is written once per frame and only read by the pressure
    /// passes.
    /// </summary>
    private RenderTexture divergenceRT;

    private RenderTexture[] rendering_Blend_Rt;
    private RenderTexture[] rendering_FrontBlend_Rt;
    private RenderTexture[] rendering_Add_Rt;
    /// <summary>
    /// Holds a copy of the velocity with noise added. It is used as the velocity field when the dye
    /// layers are advected.
    /// </summary>
    private RenderTexture[] simulNoise_RT;

    /// <summary>
    /// Render targets of the helper cameras. The sync step reads them as its clipping, dye and
    /// velocity sources.
    /// </summary>
    private RenderTexture colliderRT;
    private RenderTexture texture_Blend_RT;
    private RenderTexture texture_Add_RT;
    private RenderTexture velocityRT;

    private int simulationSizeWidth;
    private int simulationSizeHeight;

    private int renderingSizeHeight;
    private int renderingSizeWidth;

    /// <summary>
    /// Texel size of the grid, (1/width, 1/height); for a 256 by 128 grid this is (1/256, 1/128).
    /// </summary>
    private Vector2 _invResolution;
    /// <summary>
    /// One over the grid width; halved before it is sent to the divergence and gradient shaders.
    /// </summary>
    private float _RDX;

    /// <summary>
    /// Positions of this transform in the previous and current frame; their difference drives the
    /// buffer shift.
    /// </summary>
    private Vector3 lastPosition;
    private Vector3 currentPosition;

    /// <summary>
    /// World height of the simulated area at the followed camera's scaled distance.
    /// </summary>
    private float yScreen;
    private float dt;

    private float near;
    private float far;

    private Vector3 currentScreenPos;
    private Vector3 delta;

    /// <summary>
    /// Reciprocal of yScreen, used to turn world motion into screen fractions.
    /// </summary>
    private float iYScreen2;
    /// <summary>
    /// Field of view from the previous frame; its change contributes to the zoom.
    /// </summary>
    private float lastFov;
    private float currentFov;

    /// <summary>
    /// Alpha weight used when camera dye is blended into the front layer.
    /// </summary>
    public float textureAlphaIntensityFront;

    /// <summary>
    /// Returns whichever texture is currently in slot [0]. SwapBuffer moves textures between slots,
    /// so the returned object can differ from one call to the next. Returns null before the buffers
    /// exist.
    /// </summary>
    public RenderTexture GetFluid_Blend_Tex()
    {
        if (rendering_Blend_Rt != null && rendering_Blend_Rt.Length > 0)
        {
            return rendering_Blend_Rt[0];
        }
        return null;
    }
    /// <summary>
    /// Returns null whenever the front layer is off, even if a front buffer is still allocated.
    /// </summary>
    public RenderTexture GetFluid_FrontBlend_Tex()
    {
        if (!frontLayerEnable)
        {
            return null;
        }
        if (rendering_FrontBlend_Rt != null && rendering_FrontBlend_Rt.Length > 0)
        {
            return rendering_FrontBlend_Rt[0];
        }
        return null;
    }
    public RenderTexture GetFluid_Add_Tex()
    {
        if (rendering_Add_Rt != null && rendering_Add_Rt.Length > 0)
        {
            return rendering_Add_Rt[0];
        }
        return null;
    }
    /// <summary>
    /// Returns the newest velocity texture, or null before setup.
    /// </summary>
    public RenderTexture GetVeloctiyTex()
    {
        if (velocityBufferRT != null && velocityBufferRT.Length > 0){
            return velocityBufferRT[0];
        }
        return null;
    }
    /// <summary>
    /// Order matters here: the helper cameras must exist before SetupSimulation assigns their
    /// targets, and SetupSimulation must run before the clear material and the quad materials are
    /// handed out.
    /// </summary>
    void OnEnable()
	{
        thisTrans = GetComponent<Transform>();
        cameraToFollow = toFollow.GetComponent<Camera>();

        // High keeps the full resolution. Medium and low subtract simulationSubstract from the
        // exponent, so the grid shrinks while the rendering buffers keep their size.
        switch (quality)
        {
            case eQuality.high:
                simulationResolution = simulationRenderingResolution;
                groundEraser = true;
                frontLayerEnable = true;
                addLayerEnable = true;
                break;
            case eQuality.medium:
                simulationResolution = (simulationRenderingResolution - simulationSubstract);
                groundEraser = true;
                frontLayerEnable = false;
                addLayerEnable = true;
                break;
            case eQuality.low:
                simulationResolution = (simulationRenderingResolution - simulationSubstract);
                groundEraser = false;
                frontLayerEnable = false;
                addLayerEnable = false;
                break;
        }

        // HideAndDontSave keeps the screen object out of the hierarchy and out of saved scenes. It
        // is destroyed explicitly in OnDisable.
        simulationScreen = new GameObject("_SimulationScreen");
        simulationScreen.hideFlags = HideFlags.HideAndDontSave;

        screenTrans = simulationScreen.transform;
        screenTrans.SetParent(thisTrans, false);
        // Only the world z is reset here; OnPostRender sets the final z and scale every frame.
        screenTrans.position = new Vector3(screenTrans.position.x, screenTrans.position.y, 0);

        simulationScreen.layer = 11;
        GameObject go3 = null;
        if (addLayerEnable)
        {
            go3 = new GameObject("_Add");
            go3.transform.SetParent(screenTrans, false);
            // Places the add quad 0.01 below the front blend quad's z.
            go3.transform.localPosition = new Vector3(0, 0, simulationFrontZpos - .01f);
            go3.layer = 11;
        }
        GameObject go4 = null;
        if (frontLayerEnable)
        {
            go4 = new GameObject("_FrontBlend");
            go4.transform.SetParent(screenTrans, false);
            go4.transform.localPosition = new Vector3(0, 0, simulationFrontZpos);
            go4.layer = 11;
        }

        GameObject go2;

        // Unity renders cameras in ascending depth order, so the collider camera (-13) renders
        // before the blend and add cameras (-12), and those render before the velocity camera
        // (-11).
        if (groundEraser)
        {
            go2 = new GameObject("_ColliderCam");
            colliderCameraTrans = go2.transform;
            colliderCamera = SetCameraGo(go2);
            SetSimulationCameraPerspective(colliderCamera,-13, colliderMask);
            go2.hideFlags = HideFlags.HideInHierarchy;
        }

        go2 = new GameObject("_Texture_Blend_Cam");
        texture_Blend_CameraTrans = go2.transform;
        texture_Blend_Camera = SetCameraGo(go2);

		LayerMask texture_Mask = texture_Blend_Mask;

		// Without an add camera, objects on layer 27 are added to the blend camera's mask, so they
		// still reach the blend dye.
		if (!addLayerEnable)
		{
			texture_Mask = (int)texture_Mask | (1 << 27);
		}
		SetSimulationCameraPerspective(texture_Blend_Camera,-12, texture_Mask);

        // CustomClearFlag receives a delegate rather than a texture, so each call reads the
        // buffer's current slot [0].
        CustomClearFlag clearFlag_Blend = go2.AddComponent<CustomClearFlag>();
        clearFlag_Blend.GetTexture += GetFluid_Blend_Tex;
        // Overrides the allowHDR = false that SetSimulationCameraPerspective just set, for the
        // blend camera only.
        texture_Blend_Camera.allowHDR = true;

        CustomClearFlag clearFlag_Add = null;

		if (addLayerEnable)
		{
			go2 = new GameObject("_Texture_Add_Cam");
			texture_Add_CameraTrans = go2.transform;
            texture_Add_Camera = SetCameraGo(go2);
			SetSimulationCameraPerspective(texture_Add_Camera,-12, texture_Add_Mask);

            clearFlag_Add = go2.AddComponent<CustomClearFlag>();
            clearFlag_Add.GetTexture += GetFluid_Add_Tex;
            texture_Add_Camera.allowHDR = false;

            go2.hideFlags = HideFlags.HideInHierarchy;
		}

		go2 = new GameObject("_VelocityCam");
		velocityCameraTrans = go2.transform;
		velocityCamera = SetCameraGo(go2);
		SetSimulationCameraPerspective(velocityCamera,-11, velocityMask);
		go2.hideFlags = HideFlags.HideInHierarchy;


		// With an exponent of 7 this gives a 256 by 128 grid. The width is always twice the
		// height, which matches the 2:1 quad scale set in OnPostRender.
		simulationSizeHeight = (int)Mathf.Pow(2F, simulationResolution);
		simulationSizeWidth = (int)Mathf.Pow(2F, simulationResolution+1);

		renderingSizeHeight = (int)Mathf.Pow(2F, simulationRenderingResolution);
		renderingSizeWidth = (int)Mathf.Pow(2F, simulationRenderingResolution+1);
		SetupSimulation();

		// clearMat exists only after SetupSimulation has run CreateMaterials, so it is assigned
		// here rather than when the components are added.
		clearFlag_Blend.clearMat = clearMat;
        if (clearFlag_Add != null)
        {
            clearFlag_Add.clearMat = clearMat;
        }

		// Replaces the SolidColor clear set earlier, so these cameras no longer clear their own
		// targets.
		texture_Blend_Camera.clearFlags = CameraClearFlags.Nothing;
		if (texture_Add_Camera)
		{
			texture_Add_Camera.clearFlags = CameraClearFlags.Nothing;
		}

		// rendering_Blend_Mat uses the add shader when the add layer is off; see CreateMaterials.
		simulationScreen.AddComponent<MeshRenderer>().material = rendering_Blend_Mat;
		simulationScreen.AddComponent<MeshFilter>().sharedMesh = BuildQuad();
		rendering_Blend_Mat.mainTexture = GetFluid_Blend_Tex();

		if (addLayerEnable)
		{
			go3.AddComponent<MeshRenderer>().material = rendering_Add_Mat;
			go3.AddComponent<MeshFilter>().sharedMesh = BuildQuad();
			rendering_Add_Mat.mainTexture = GetFluid_Add_Tex();
		}

		if (go4 != null)
		{
			go4.AddComponent<MeshRenderer>().material = rendering_FrontBlend_Mat;
			go4.AddComponent<MeshFilter>().sharedMesh = BuildQuad();
			rendering_FrontBlend_Mat.mainTexture = GetFluid_FrontBlend_Tex();
		}
	}

	/// <summary>
	/// Render textures are destroyed first, and DestroyRenderTextures detaches the camera targets
	/// before freeing them. Destroying the screen object also removes the _Add and _FrontBlend
	/// quads parented under it.
	/// </summary>
	void OnDisable()
	{
		DestroyRenderTextures();
		_destroyMaterials();

		DestroyImmediate(simulationScreen.GetComponent<MeshFilter>().sharedMesh);

		DestroyImmediate(screenTrans.gameObject);

		if (groundEraser)
		{
			DestroyImmediate(colliderCameraTrans.gameObject);
		}

		DestroyImmediate(texture_Blend_CameraTrans.gameObject);
		if (texture_Add_CameraTrans)
		{
			DestroyImmediate(texture_Add_CameraTrans.gameObject);
		}

		DestroyImmediate(velocityCameraTrans.gameObject);

	}
	public void Awake()
	{
		_instance = this;
	}
	public static Fluid2D singleton { get { return _instance; }}

	/// <summary>
	/// worldPositionStays false makes each helper camera start at this transform's position and
	/// rotation. OnPreRender then sets only its local z.
	/// </summary>
	private Camera SetCameraGo(GameObject go)
	{
		go.transform.SetParent(transform, false);
		go.AddComponent<CameraTransparencyMode>();
		return go.AddComponent<Camera>();
	}

	/// <summary>
	/// The helper cameras clear to fully transparent black, with occlusion culling, HDR and MSAA
	/// turned off. OnEnable later overrides some of these per camera.
	/// </summary>
	private void SetSimulationCameraPerspective(Camera cam, int depth, LayerMask cullingMask)
	{
		cam.depth = depth;
		cam.cullingMask = cullingMask;
		cam.backgroundColor = new Color (0.0f, 0.0f, 0.0f, 0.0f);
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.useOcclusionCulling = false;
		cam.allowHDR = false;
		cam.allowMSAA = false;
	}

    /// <summary>
    /// Unity calls OnPreRender on scripts attached to a camera just before that camera renders, so
    /// the whole simulation step runs once per render of this camera.
    /// </summary>
    void OnPreRender(){
        // Frames with zero delta time, such as when time is paused, skip the step completely; this
        // also keeps the division in dt defined.
        if (Time.deltaTime == 0)
        {
            return;
        }
        float toFollow_Z = toFollow.position.z;
        // The offset is z times (margin minus 1), plus the tweak. With z at -10 and margin 1.1,
        // the helper cameras sit 1 unit behind this transform before groundCameraTweaking is
        // added.
        Vector3 currentCameraTweaking = new Vector3(0f, 0f, toFollow_Z * simulationMargin - toFollow_Z + groundCameraTweaking);

		currentFov = cameraToFollow.fieldOfView;
		texture_Blend_CameraTrans.localPosition = currentCameraTweaking;
		if (texture_Add_CameraTrans)
		{
			texture_Add_CameraTrans.localPosition = currentCameraTweaking;
		}

		velocityCameraTrans.localPosition = currentCameraTweaking;


		if (groundEraser)
		{
			colliderCameraTrans.localPosition = currentCameraTweaking;
			colliderCamera.fieldOfView = currentFov;
		}

		texture_Blend_Camera.fieldOfView = currentFov;
		if (texture_Add_Camera)
		{
			texture_Add_Camera.fieldOfView = currentFov;
		}
		velocityCamera.fieldOfView = currentFov;

		// With z at -10, a margin of 1.1, a depth of 2 and zero offsets, near is 11 and far is 13.
		// The collider camera's near plane becomes 11 - 2 = 9.
		near = -(toFollow_Z) * simulationMargin + nearColliderDepthOffset;
		far = ((-(toFollow_Z) * simulationMargin) + simulationDepth)+farColliderDepthOffset;

		if (groundEraser)
		{
			colliderCamera.nearClipPlane = (near - simulationDepth);
			colliderCamera.farClipPlane = far;
		}

		velocityCamera.nearClipPlane = near;
		velocityCamera.farClipPlane = far;

		texture_Blend_Camera.nearClipPlane = near;
		texture_Blend_Camera.farClipPlane = far;

		if (texture_Add_Camera)
		{
			texture_Add_Camera.nearClipPlane = near;
			texture_Add_Camera.farClipPlane = far;
		}

		// This is the frustum height at the scaled distance, 2·d·tan(fov/2). With z at -10, fov 60
		// and margin 1.1, yScreen is 10·0.577·2·1.1 ≈ 12.7.
		yScreen = -toFollow.position.z * Mathf.Tan(Mathf.Deg2Rad * (cameraToFollow.fieldOfView * .5f)) * 2 * simulationMargin;
		// The frame time cancels out, so dt equals simulationSpeed; with the default of 3, dt is 3
		// whatever the frame time.
		dt = Time.deltaTime * simulationSpeed / Time.deltaTime;

		// Buffers are first shifted and fed new camera images, and only then does the fluid step
		// run on them.
		SynchornizeSimulationWithCamera();

		ComputeSimulation();

	}

    /// <summary>
    /// The quad's scale is 2·yScreen by yScreen, so the unit quad from BuildQuad covers the
    /// simulated area. Its z is pinned to simulationZPos after rendering.
    /// </summary>
    void OnPostRender(){
        currentScreenPos = screenTrans.position;
        screenTrans.position = new Vector3(currentScreenPos.x, currentScreenPos.y, simulationZPos);
        screenTrans.localScale = new Vector3(yScreen*2,yScreen,1);
    }

	/// <summary>
	/// Converts this transform's motion since the last frame into a shift and a zoom for the
	/// buffers. It then mixes in the helper camera images, clips them, and shifts every buffer so
	/// the fluid stays fixed in the world.
	/// </summary>
	private void SynchornizeSimulationWithCamera()
	{
		currentPosition = thisTrans.position;
		
		delta = currentPosition-lastPosition;

		iYScreen2 = 1f/yScreen;

		// The width spans 2·yScreen, so x is halved. With yScreen at 12.7, a move of 1.27 in x
		// becomes 0.05, which is 5% of the texture width.
		delta.x *= iYScreen2*.5f;
		delta.y *= iYScreen2;

		float currentLastFov = currentFov-lastFov;

		// Combines z motion with the change in field of view. Both are scaled by the inverse
		// screen height, and the fov term is doubled.
		delta.z = delta.z*iYScreen2-currentLastFov*iYScreen2*2;

		move = delta;

		// Moving the camera forward by 0.127 with yScreen at 12.7 gives delta.z = 0.01, so zoom is
		// 0.99.
		zoom = 1-delta.z;

		lastPosition = currentPosition;
		lastFov = currentFov;

		// The noise pass runs only when both an intensity and a noise texture are present.
		// Otherwise simulNoise_RT keeps its last contents as the velocity used to advect the dye.
		if (velocityNoiseIntensity > 0 && velocityNoise)
		{
			AddVelocityNoise();
		}

		// Each dye layer takes in its camera's latest image first and is then advected by the
		// noisy velocity. The add layer moves 1.2 times and the front layer dtFrontMul times as
		// far as the blend layer.
		Blend2Texture(ref rendering_Blend_Rt, texture_Blend_Camera.targetTexture, textureBlendRGBIntensity,textureAlphaIntensity);
		Advect(ref rendering_Blend_Rt, ref simulNoise_RT, dt);
		if (texture_Add_Camera)
		{
			Blend2Texture(ref rendering_Add_Rt, texture_Add_Camera.targetTexture, textureAddRGBIntensity, 1);
			Advect(ref rendering_Add_Rt, ref simulNoise_RT, dt*1.2f);
		}
		if (rendering_FrontBlend_Rt != null)
		{
			// The front layer is fed from the blend camera too, with 1.1 times the RGB weight and
			// its own alpha weight.
			Blend2Texture(ref rendering_FrontBlend_Rt, texture_Blend_Camera.targetTexture, textureBlendRGBIntensity*1.1f, textureAlphaIntensityFront);
			Advect(ref rendering_FrontBlend_Rt, ref simulNoise_RT, dt*dtFrontMul);
		}

		// rendering_Add_Rt is clipped even without an add camera, because CreateRenderTextures
		// always allocates it.
		if (groundEraser)
		{
			AlphaClipping(ref rendering_Blend_Rt, colliderCamera.targetTexture, erasingPower);
			AlphaClipping(ref rendering_Add_Rt, colliderCamera.targetTexture, erasingPower);

			VelocityClipping(ref velocityBufferRT, colliderCamera.targetTexture);
		}

		if (screenMask)
		{
			AlphaClipping(ref rendering_Blend_Rt, screenMask, 1);
			AlphaClipping(ref rendering_Add_Rt, screenMask, 1);
			VelocityClipping(ref velocityBufferRT, screenMask);
		}

		// Every buffer gets the same shift and zoom so that dye and velocity stay aligned.
		RGBAOffsetScaleXY(ref rendering_Blend_Rt, zoom, move);
		if (texture_Add_Camera)
		{
			RGBAOffsetScaleXY(ref rendering_Add_Rt, zoom, move);
		}
		RGBAOffsetScaleXY(ref velocityBufferRT, zoom, move);

		if (rendering_FrontBlend_Rt != null)
		{
			RGBAOffsetScaleXY(ref rendering_FrontBlend_Rt, zoom, move);
		}
	}

	/// <summary>
	/// Derives the grid constants from the sizes OnEnable computed, allocates and clears all
	/// textures, creates the materials, and attaches the helper camera targets.
	/// </summary>
	public void SetupSimulation()
	{
		_RDX = 1f / ((float)simulationSizeWidth);
		_invResolution = new Vector2(1f / ((float)simulationSizeWidth), 1f / ((float)simulationSizeHeight));


		CreateRenderTextures();
		ResetRenderTextures();
		CreateMaterials();
		if (groundEraser)
		{
			colliderCamera.targetTexture = colliderRT;
		}
		texture_Blend_Camera.targetTexture = texture_Blend_RT;
		if (texture_Add_Camera)
		{
			texture_Add_Camera.targetTexture = texture_Add_RT;
		}
		velocityCamera.targetTexture = velocityRT;
	}
	/// <summary>
	/// Advects velocity by itself, adds the velocity camera image, and makes the field
	/// divergence-free with the divergence, pressure and gradient passes. Pressure must follow
	/// divergence because it reads divergenceRT. Dye fading runs last.
	/// </summary>
	public void ComputeSimulation()
	{
		// Target and velocity are the same pair: both are read from [0] before the blit writes
		// [1], followed by a single swap.
		Advect(ref velocityBufferRT, ref velocityBufferRT, dt);
		Add2Textures(ref velocityBufferRT, velocityCamera.targetTexture);
		ComputeDivergence();
		SolvePressure();
		SubtractPressureGradient();

		UpdateDye(rendering_Blend_Rt, fadingBlendColor, dt*fadingBlendSpeed);
		UpdateDye(rendering_Add_Rt, fadingAddColor, dt*fadingAddSpeed);
		if (frontLayerEnable)
		{
			// The front layer fades at half the rate of the blend layer.
			UpdateDye(rendering_FrontBlend_Rt, fadingBlendColor, (dt*fadingBlendSpeed)*.5f);
		}

	}
    /// <summary>
    /// Combines the buffer with an alpha source using the given blend weight, writes the result
    /// into [1], and swaps.
    /// </summary>
    private void AlphaClipping(ref RenderTexture[] rtBuffer, Texture alpha, float blend)
    {
        AlphaClippingMat.SetTexture("_MainTex", rtBuffer[0]);
		AlphaClippingMat.SetTexture("_AlphaClipping", alpha);
		AlphaClippingMat.SetFloat("_Blend", blend);

        Graphics.Blit(null, rtBuffer[1], AlphaClippingMat);
		SwapBuffer(rtBuffer);
    }
	private void VelocityClipping(ref RenderTexture[] rtBuffer, Texture alpha)
	{
		velocityClippingMat.SetTexture("_MainTex", rtBuffer[0]);
		velocityClippingMat.SetTexture("_AlphaClipping", alpha);

		Graphics.Blit(null, rtBuffer[1], velocityClippingMat);
		SwapBuffer(rtBuffer);
	}
    /// <summary>
    /// Mixes a camera image over the buffer, with separate RGB and alpha weights sent to the
    /// shader.
    /// </summary>
    private void Blend2Texture(ref RenderTexture[] rtBuffer, Texture aboveTexture, float blendRGB,float blendAlpha)
    {
        Blend2TextureMat.SetTexture("_MainTex", rtBuffer[0]);
		Blend2TextureMat.SetTexture("_TopTex", aboveTexture);
		Blend2TextureMat.SetFloat("_BlendRGB", blendRGB);
		Blend2TextureMat.SetFloat("_BlendAlpha", blendAlpha);

        Graphics.Blit(null, rtBuffer[1], Blend2TextureMat);
		SwapBuffer(rtBuffer);
    }
    private void Add2Textures(ref RenderTexture[] rtBuffer, Texture aboveTextureR)
    {
        Add2TexturesMat.SetTexture("_MainTex", rtBuffer[0]);
		Add2TexturesMat.SetTexture("_TopTex", aboveTextureR);
        Graphics.Blit(null, rtBuffer[1], Add2TexturesMat);
		SwapBuffer(rtBuffer);
    }
    /// <summary>
    /// Copies the velocity into slot [0] of the noise buffer and writes velocity plus scrolling
    /// noise into [1]. After the swap the noisy field is in [0]. The velocity buffer itself is left
    /// unchanged.
    /// </summary>
    private void AddVelocityNoise()
    {
        Graphics.Blit(velocityBufferRT[0], simulNoise_RT[0]);
		AddVelocityNoiseMat.SetTexture("_VelocityTex", simulNoise_RT[0]);
		AddVelocityNoiseMat.SetTexture("_NoiseTex", velocityNoise);

		AddVelocityNoiseMat.SetFloat("_Intensity", velocityNoiseIntensity);
		AddVelocityNoiseMat.SetFloat("_HalfIntensity", velocityNoiseIntensity*0.5f);
		AddVelocityNoiseMat.SetFloat("_T", Time.time * scrollNoiseSpeed);

		Graphics.Blit(null, simulNoise_RT[1], AddVelocityNoiseMat);
		SwapBuffer(simulNoise_RT);
    }
    /// <summary>
    /// Half a texel-space unit is added, so a zero move sends (0.5, 0.5) as the offset.
    /// </summary>
    private void RGBAOffsetScaleXY(ref RenderTexture[] bufferRT, float scale, Vector2 offset)
	{
		RGBAOffsetScaleXYMat.SetTexture("_MainTex", bufferRT[0]);
		RGBAOffsetScaleXYMat.SetVector("_XYoffset", offset+new Vector2(0.5f, 0.5f));
		RGBAOffsetScaleXYMat.SetFloat("_Scale", scale);

		Graphics.Blit(null, bufferRT[1], RGBAOffsetScaleXYMat);
		SwapBuffer(bufferRT);
	}
	/// <summary>
	/// Moves the contents of the target along the velocity buffer's field over dt_, using the grid
	/// texel size. The result is written into [1] and then swapped.
	/// </summary>
	private void Advect(ref RenderTexture[] targetBuffer_, ref RenderTexture[] velocityBuffer, float dt_)
	{
		advectMat.SetFloat("_Dt", dt_);
		advectMat.SetVector("_Invresolution", _invResolution);
		advectMat.SetTexture("_Target", targetBuffer_[0]);
		advectMat.SetTexture("_Velocity", velocityBuffer[0]);
		Graphics.Blit(null, targetBuffer_[1], advectMat);
		SwapBuffer(targetBuffer_);
	}
	private void Advect(ref RenderTexture[] targetBuffer_, RenderTexture velocityBuffer, float dt_)
	{
		advectMat.SetFloat("_Dt", dt_);
		advectMat.SetVector("_Invresolution", _invResolution);
		advectMat.SetTexture("_Target", targetBuffer_[0]);
		advectMat.SetTexture("_Velocity", velocityBuffer);
		Graphics.Blit(null, targetBuffer_[1], advectMat);
	}
	/// <summary>
	/// Written straight to divergenceRT, with no swap.
	/// </summary>
	private void ComputeDivergence()
	{
		divergenceMat.SetTexture("_Velocity", velocityBufferRT[0]);
		divergenceMat.SetFloat("_HalfRDX", .5f * _RDX);
		divergenceMat.SetVector("_Invresolution", _invResolution);

		Graphics.Blit(null, divergenceRT, divergenceMat);
	}
	/// <summary>
	/// _Alpha is minus width squared, which is -65536 for a 256-wide grid. After setup the pressure
	/// buffer is never cleared, so each frame's passes start from the previous frame's pressure.
	/// </summary>
	private void SolvePressure()
	{
		pressureSolveMat.SetTexture("_Divergence", divergenceRT);
		pressureSolveMat.SetFloat("_Alpha", -(simulationSizeWidth * simulationSizeWidth));
		pressureSolveMat.SetVector("_Invresolution", _invResolution);
		for (int i = 0; i < SolverIterations; i++)
		{
			pressureSolveMat.SetTexture("_Pressure", pressureBufferRT[0]);
			Graphics.Blit(null, pressureBufferRT[1], pressureSolveMat);
			SwapBuffer(pressureBufferRT);
		}
	}

	/// <summary>
	/// Reads the final pressure and the current velocity, writes the corrected velocity into [1],
	/// and swaps.
	/// </summary>
	private void SubtractPressureGradient()
	{
		pressureGradientSubtractMat.SetTexture("_Pressure", pressureBufferRT[0]);
		pressureGradientSubtractMat.SetTexture("_Velocity", velocityBufferRT[0]);
		pressureGradientSubtractMat.SetFloat("_HalfRDX", 0.5f * _RDX);
		pressureGradientSubtractMat.SetVector("_Invresolution", _invResolution);

		Graphics.Blit(null, velocityBufferRT[1], pressureGradientSubtractMat);
		SwapBuffer(velocityBufferRT);
	}

	private void ApplyBlur(ref RenderTexture[] bufferRT)
	{
		RenderTexture tmpRT = RenderTexture.GetTemporary(bufferRT[0].width, bufferRT[0].height, 0);

		for (int i = 0; i < 1; i++)
		{
			DownSample4x(bufferRT[0], tmpRT);

			Graphics.Blit(tmpRT, bufferRT[1]);
			SwapBuffer(bufferRT);
		}

		RenderTexture.ReleaseTemporary(tmpRT);
	}

	private void DownSample4x(RenderTexture source, RenderTexture dest)
	{
		blitBuffer[0].x = -blurOffset;
		blitBuffer[0].y = -blurOffset;

		blitBuffer[1].x = -blurOffset;
		blitBuffer[1].y = blurOffset;

		blitBuffer[2].x = blurOffset;
		blitBuffer[2].y = blurOffset;

		blitBuffer[3].x = blurOffset;
		blitBuffer[3].y = -blurOffset;

		Graphics.BlitMultiTap(source, dest, blurMat, blitBuffer);
	}

    /// <summary>
    /// Returns early while updateDyeMat is null, that is before CreateMaterials has run.
    /// </summary>
    private void UpdateDye(RenderTexture[] bufferRt, Color fadingColor, float dt_)
    {
		if (updateDyeMat == null)
		{
			return;
		}
		updateDyeMat.SetFloat("_Dt", dt_);
		updateDyeMat.SetTexture("_Dye", bufferRt[0]);
		updateDyeMat.SetColor("_Color", fadingColor);

		Graphics.Blit(null, bufferRt[1], updateDyeMat);
		SwapBuffer(bufferRt);
    }

	/// <summary>
	/// Grid-sized buffers hold velocity, pressure and divergence. Dye, noise, collider and texture
	/// buffers are four times the rendering size per side; an exponent of 7 gives 1024 by 512. The
	/// velocity camera target is twice the grid size.
	/// </summary>
	private void CreateRenderTextures()
	{
		CreateBuffer(ref velocityBufferRT, simulationSizeWidth, simulationSizeHeight);
		CreateBuffer(ref pressureBufferRT, simulationSizeWidth, simulationSizeHeight);
		CreateBuffer(ref divergenceRT, simulationSizeWidth, simulationSizeHeight);

		CreateBuffer(ref rendering_Blend_Rt,  renderingSizeWidth * 4, renderingSizeHeight * 4);
		CreateBuffer(ref rendering_Add_Rt,  renderingSizeWidth * 4, renderingSizeHeight * 4);
		CreateBuffer(ref simulNoise_RT,  renderingSizeWidth * 4, renderingSizeHeight * 4);

		if (frontLayerEnable)
		{
			CreateBuffer(ref rendering_FrontBlend_Rt,  simulationSizeWidth * 4, simulationSizeHeight * 4);
		}

		if (groundEraser)
		{
			CreateBuffer(ref colliderRT, renderingSizeWidth * 4, renderingSizeHeight * 4);
		}

		CreateBuffer(ref texture_Blend_RT,  renderingSizeWidth * 4,  renderingSizeHeight * 4);
		CreateBuffer(ref texture_Add_RT,  renderingSizeWidth * 4,  renderingSizeHeight * 4);
		CreateBuffer(ref velocityRT, simulationSizeWidth * 2,simulationSizeHeight * 2);
	}

	/// <summary>
	/// Clears every allocated texture to black. The front and collider buffers are cleared only
	/// when they exist.
	/// </summary>
	private void ResetRenderTextures()
	{
		ResetBuffer(ref velocityBufferRT);
		ResetBuffer(ref pressureBufferRT);
		ResetBuffer(ref divergenceRT);
		ResetBuffer(ref rendering_Blend_Rt);
		ResetBuffer(ref rendering_Add_Rt);

		ResetBuffer(ref simulNoise_RT);

		if (rendering_FrontBlend_Rt != null)
		{
			ResetBuffer(ref rendering_FrontBlend_Rt);
		}

		if (groundEraser)
		{
			ResetBuffer(ref colliderRT);
		}

		ResetBuffer(ref texture_Blend_RT);
		ResetBuffer(ref texture_Add_RT);
		ResetBuffer(ref velocityRT);
	}

	/// <summary>
	/// Each camera target is set to null before its texture is destroyed. Only the front array
	/// reference is nulled, which makes the null checks in the sync step and
	/// GetFluid_FrontBlend_Tex skip it.
	/// </summary>
	private void DestroyRenderTextures()
	{
		DestroyBuffer(ref velocityBufferRT);
		DestroyBuffer(ref pressureBufferRT);
		DestroyBuffer(ref divergenceRT);
		DestroyBuffer(ref rendering_Blend_Rt);
		DestroyBuffer(ref rendering_Add_Rt);

		DestroyBuffer(ref simulNoise_RT);

		if (rendering_FrontBlend_Rt != null)
		{
			DestroyBuffer(ref rendering_FrontBlend_Rt);
			rendering_FrontBlend_Rt = null;
		}

		if (groundEraser)
		{
			colliderCamera.targetTexture = null;
		}
		texture_Blend_Camera.targetTexture = null;

		if (texture_Add_Camera)
		{
			texture_Add_Camera.targetTexture = null;
		}

		velocityCamera.targetTexture = null;

		if (groundEraser)
		{
			DestroyBuffer(ref colliderRT);
		}
		DestroyBuffer(ref texture_Blend_RT);
		DestroyBuffer(ref texture_Add_RT);
		DestroyBuffer(ref velocityRT);
	}
	/// <summary>
	/// Without the add layer, the blend material takes the add shader. The front material's _Alpha
	/// is set only once, here.
	/// </summary>
	private void CreateMaterials()
	{
		if (frontLayerEnable)
		{
			CreateMaterial(ref rendering_FrontBlend_Mat,Rendering_Blend_Shader);
			rendering_FrontBlend_Mat.SetFloat("_Alpha",frontRenderingAlpha);
		}
		if (addLayerEnable)
		{
			CreateMaterial(ref rendering_Add_Mat,Rendering_Add_Shader);
			CreateMaterial(ref rendering_Blend_Mat,Rendering_Blend_Shader);
		}
		else{
			CreateMaterial(ref rendering_Blend_Mat,Rendering_Add_Shader);
		}
		CreateMaterial(ref advectMat, AdvectShader);
		CreateMaterial(ref divergenceMat, DivergenceShader);
		CreateMaterial(ref pressureSolveMat, PressureSolveShader);
		CreateMaterial(ref pressureGradientSubtractMat,PressureGradientSubstractShader);
		CreateMaterial(ref updateDyeMat, UpdateDyeShader);

		CreateMaterial(ref velocityClippingMat, velocityClippingShader);
		CreateMaterial(ref AlphaClippingMat, AlphaClippingShader);

		CreateMaterial(ref Add2TexturesMat, Add2TexturesShader);
		CreateMaterial(ref Blend2TextureMat, Blend2TextureShader);

		CreateMaterial(ref RGBAOffsetScaleXYMat, RGBAOffsetScaleXYShader);
		CreateMaterial(ref clearMat, clearShader);
		CreateMaterial(ref blurMat, blurShader);
		CreateMaterial(ref AddVelocityNoiseMat, AddVelocityNoiseShader);
	}
	/// <summary>
	/// DestroyMaterial skips null references, so materials that were never created pass through
	/// harmlessly.
	/// </summary>
	private void _destroyMaterials()
	{
		DestroyMaterial(ref rendering_Blend_Mat);

		if (rendering_FrontBlend_Mat != null)
		{
			DestroyMaterial(ref rendering_FrontBlend_Mat);
		}

		if (rendering_Add_Mat)
		{
			DestroyMaterial(ref rendering_Add_Mat);
		}

		DestroyMaterial(ref advectMat);
		DestroyMaterial(ref divergenceMat);
		DestroyMaterial(ref pressureSolveMat);
		DestroyMaterial(ref pressureGradientSubtractMat);
		DestroyMaterial(ref updateDyeMat);

		DestroyMaterial(ref velocityClippingMat);
		DestroyMaterial(ref AlphaClippingMat);

		DestroyMaterial(ref Add2TexturesMat);
		DestroyMaterial(ref Blend2TextureMat);
		DestroyMaterial(ref RGBAOffsetScaleXYMat);
		DestroyMaterial(ref ApplyGlobalForceMat);
		DestroyMaterial(ref clearMat);
		DestroyMaterial(ref blurMat);
		DestroyMaterial(ref AddVelocityNoiseMat);
	}
	/// <summary>
	/// Replaces the caller's array with two new half-float ARGB textures. They use bilinear
	/// filtering and clamp wrapping, and are marked DontSave.
	/// </summary>
	private void CreateBuffer(ref RenderTexture[] rt_, int bufferWidth_, int bufferHeight_)
	{
        rt_ = new RenderTexture[2];
		rt_[0] = new RenderTexture(bufferWidth_,bufferHeight_,0,RenderTextureFormat.ARGBHalf);
		rt_[0].filterMode = FilterMode.Bilinear;
		rt_[0].wrapMode = TextureWrapMode.Clamp;
		rt_[0].hideFlags = HideFlags.DontSave;
		rt_[0].Create();

		rt_[1] = new RenderTexture(bufferWidth_,bufferHeight_,0,RenderTextureFormat.ARGBHalf);
		rt_[1].filterMode = FilterMode.Bilinear;
		rt_[1].wrapMode = TextureWrapMode.Clamp;
		rt_[1].hideFlags = HideFlags.DontSave;
		rt_[1].Create();
	}

	private void CreateBuffer(ref RenderTexture rt_, int bufferWidth_, int bufferHeight_)
	{
		rt_ = new RenderTexture(bufferWidth_,bufferHeight_,0,RenderTextureFormat.ARGBHalf);
		rt_.filterMode = FilterMode.Bilinear;
		rt_.wrapMode = TextureWrapMode.Clamp;
		rt_.hideFlags = HideFlags.DontSave;
		rt_.Create();
	}

	/// <summary>
	/// Clears color only, not depth, to Color.black, which has an alpha of 1.
	/// </summary>
	private void ResetBuffer(ref RenderTexture[] rt_)
	{
		Graphics.SetRenderTarget(rt_[0]);
		GL.Clear(false, true, Color.black);
		Graphics.SetRenderTarget(null);

		Graphics.SetRenderTarget(rt_[1]);
		GL.Clear(false, true, Color.black);
		Graphics.SetRenderTarget(null);
	}

	private void ResetBuffer(ref RenderTexture rt_)
	{
		Graphics.SetRenderTarget(rt_);
		GL.Clear(false, true, Color.black);
		Graphics.SetRenderTarget(null);
	}

	private void DestroyBuffer(ref RenderTexture[] buffer_)
	{
		if (buffer_ != null && buffer_.Length > 0)
		{
			for (int i = 0; i < buffer_.Length; i++)
			{
				DestroyImmediate(buffer_[i]);
			}
		}
	}

	private void DestroyBuffer(ref RenderTexture buffer_)
	{
		if (buffer_ != null)
		{
			DestroyImmediate(buffer_);
		}
	}

	/// <summary>
	/// Exchanges the two slots in place. Because the array object itself is shared, the ref
	/// parameters in callers are not needed for the swap.
	/// </summary>
	private void SwapBuffer(RenderTexture[] buffer_)
	{
		RenderTexture tmp = buffer_[0];
		buffer_[0] = buffer_[1];
		buffer_[1] = tmp;
	}

	/// <summary>
	/// Creates a material only when the slot is null. Unity's overloaded == treats a destroyed
	/// material as null, so re-enabling builds fresh ones.
	/// </summary>
	private void CreateMaterial(ref Material mat_, Shader shader_)
	{
		if (mat_ == null)
		{
			mat_ = new Material(shader_);
		}
	}

	private void DestroyMaterial(ref Material mat_)
	{
		if (mat_ != null)
		{
			DestroyImmediate(mat_);
		}
	}

	/// <summary>
	/// Builds a unit quad centred on the origin, with corners at ±0.5, two triangles and UVs from 0
	/// to 1. OnPostRender scales it to the simulated area.
	/// </summary>
	public static Mesh BuildQuad()
	{
		Mesh gpgpuMesh = new Mesh();

		Vector3[] vertices_ = new Vector3[4];

		float s = -0.5f;
		float s2 = 0.5f;
		vertices_[0] = new Vector3(s, s, 0);
		vertices_[1] = new Vector3(s2, s, 0);
		vertices_[2] = new Vector3(s, s2, 0);
		vertices_[3] = new Vector3(s2, s2, 0);

		gpgpuMesh.vertices = vertices_;

		int[] indices_ = new int[6] { 0, 2, 1, 2, 3, 1 };
		gpgpuMesh.triangles = indices_;

		Vector2[] uvs_ = new Vector2[4] { new Vector2(0, 0), new Vector2(1f, 0), new Vector2(0, 1f), new Vector2(1f, 1f) };
		gpgpuMesh.uv = uvs_;

		return gpgpuMesh;
	}


	/// <summary>
	/// An editor context-menu action that clears the hide flags on the generated objects so they
	/// can be inspected. The collider camera is included only when groundEraser is set.
	/// </summary>
	[ContextMenu("UnHide Simulation Components")]
	private void UnHideSimulationGO()
	{
		if (simulationScreen)
		{
			simulationScreen.hideFlags = HideFlags.None;
		}
		if (velocityCameraTrans)
		{
			velocityCameraTrans.hideFlags = HideFlags.None;
		}
		if (texture_Blend_CameraTrans)
		{
			texture_Blend_CameraTrans.hideFlags = HideFlags.None;
		}
		if (texture_Add_CameraTrans)
		{
			texture_Add_CameraTrans.hideFlags = HideFlags.None;
		}
		if (groundEraser)
		{
			colliderCameraTrans.hideFlags = HideFlags.None;
		}
	}
   
}
