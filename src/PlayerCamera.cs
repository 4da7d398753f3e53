/*
 * Follows one or more players with a singleton 2D camera. Each Update refreshes the followed
 * players, tracks players who have left the view, moves the zoom handlers, and builds a target
 * point from a weighted player centroid plus a directional offset and optional influence points.
 * LateUpdate turns the gap to that target into a per-axis step using the chosen easing mode, the
 * safe zone, movement multipliers and camera frames, then applies all queued movement at once.
 * Static helpers and coroutines let other systems ramp the multipliers, hold flags for a time, pin
 * or push the camera, and fade influence weights. InitializeCamera runs from Awake and on every
 * end-of-loading message and resets all of this shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Magic.Helpers;
using Magic.Visual;
using static GlobalParam;
using VelveTec;

public class PlayerCamera : SingletonNoEdit<PlayerCamera>
{
    /// <summary>
    /// Half-width of the horizontal safe zone as a fraction of the viewport width. LateUpdate
    /// multiplies it by ViewportSize.x and SafeZoneSizeRatio, so 0.1 on a 40-unit-wide view keeps
    /// the camera still while the target is within 4 units of it.
    /// </summary>
    public float minimumXFromCenter;

    /// <summary>
    /// On a camera path, GetCentroid eases each non-farthest player's weight toward this value,
    /// multiplied by zero while that player is off camera. In PvP it is also the starting weight of
    /// the first tracked player.
    /// </summary>
    [TooltipAttribute("Ratio applied on player weight when camera get center of player, for player that are not farthest on camerapath")]
    public float notFarthestPlayerWeight;

    /// <summary>
    /// Selects the easing used by GetNextHorizontalMove and GetNextVerticalMove. springStrength
    /// means something different in each mode: a time scale for Simple, a lerp factor for Lerp, a
    /// per-call step for MoveTowards, 10 / strength seconds for Damp, and a spring constant for
    /// CustomSpring.
    /// </summary>
    public MovementType movementType;

    public enum OffsetDirection
	{
		top,
		bottom,
		left,
		right,
		center,
		falling
	}

    public enum AllMov
    {
        both,
        x,
        y,
        None
    }

    public enum MovementType
    {
        Simple,
        Lerp,
        Damp,
        CustomSpring,
        MoveTowards
    }

    /// <summary>
    /// Extra point that pulls the camera target. influence is its weight against the player
    /// target's fixed weight of 1. type limits the pull to x or y; both and None pull on both axes.
    /// </summary>
    public class InfluenceTarget
    {
        public Transform influenceTarget;
        public float influence;
        public AllMov type;
    }

    /// <summary>
    /// Per-player centroid weight kept across frames, so GetCentroid can ease a weight instead of
    /// snapping it when the farthest player changes.
    /// </summary>
    public class TargetAndWeight
    {
        public Custom2DController target;
        public float weight;
    }

    /// <summary>
    /// When true, a lone player's offset is set straight to centerOffset every frame instead of
    /// following input.
    /// </summary>
    public bool AlwaysCenterOffset
	{
		get;
		set;
	}

    /// <summary>
    /// While false, the handler setters keep a handler's local z from going lower. The zoom
    /// handlers' return toward 0 also runs only while this is true.
    /// </summary>
    public bool CanDezoom
    {
        get;
        set;
    }

	[Header("Links")]
	public Camera cameraComp;
	public Camera cameraCompPlayground;
	public Magic.Visual.BrownianMotion cameraRandomMove;
	public Transform multiPlayerEffectsHandler;
    public GameObject warningPlayerOutOfCamIconPrefab;
	public Transform toolAndCineOffsetHandler;
	public Transform zoomDezoomHandler;
	public Transform cameraZoomHandler;

	[Header("FadeIn")]
	public Activable fadeInActivable;

	[Header("FadeOut")]
	public Activable fadeOutActivable;

	[Header("FadeOutThenIn")]
	public Activable fadeOutThenInActivable;

	[Header("LongFadeOutThenIn")]
	public Activable longFadeOutThenInActivable;

	[Header("NoRandomCamArtSetting")]
	public ArtSetting noRandomCamArtSetting;

	public Camera foregroundCam;

	public GameObject blackDirectArtSetting;

	public static bool FilmMode;

	/// <summary>
	/// Offsets added to the player centroid. UpdateNormalBehaviorCameraTarget eases CurrentOffset
	/// toward one of these depending on a lone player's input and motion.
	/// </summary>
	[Header("Camera offsets")]
	public Vector2 centerOffset = Vector3.zero;
	public Vector2 leftOffset = Vector3.left;
	public Vector2 rightOffset = Vector3.right;
	public Vector2 topOffset = Vector3.up;
	public Vector2 bottomOffset = Vector3.down;

	public Vector2 fallingOffset = Vector3.zero;

	/// <summary>
	/// Half-height of the vertical safe zone as a fraction of viewport height, used the same way as
	/// minimumXFromCenter.
	/// </summary>
	[Header("Camera minimum Move")]
	public float minimumYFromCenter = 20;
	/// <summary>
	/// Fraction of viewport height beyond which the target's vertical distance triggers the
	/// temporary dezoom toward maxDezoomIfYFar.
	/// </summary>
	public float minimumYFromCenterDezoom = 15;
	/// <summary>
	/// Local z that zoomDezoomHandler moves toward during that dezoom. speedDezoomIfYFar scales the
	/// step out; speedZoomIfYFar scales the step back toward 0.
	/// </summary>
	public float maxDezoomIfYFar = 10;
	public float speedDezoomIfYFar = 5;
	public float speedZoomIfYFar = 1;

	/// <summary>
	/// Per-axis follow factors multiplied into each LateUpdate step: 0 freezes that axis and 1 is
	/// full follow. The FollowX/FollowY setters write them directly, and
	/// LerpFollowXToFull/LerpFollowYToFull ramp them back to 1.
	/// </summary>
	[HideInInspector]
	public float followX = 1;
	private float followY = 1;
	private bool enabledMovementBehavior = true;
	/// <summary>
	/// Vertical field of view as it should look at 16:9. The setter stores the value, or
	/// NormalDesiredFieldOfView when given 0 or less, and writes the aspect-corrected angle into
	/// the playground camera.
	/// </summary>
	public float DesiredFieldOfView
	{
		get
		{
			return desiredFieldOfView;
		}
		set
		{
			if (value <= 0)
			{
				desiredFieldOfView = NormalDesiredFieldOfView;
			}
			else
			{
				desiredFieldOfView = value;
			}
			float f = FromDesiredFovToEffectiveFov(desiredFieldOfView, cameraCompPlayground);

			cameraCompPlayground.fieldOfView = f;
		}
	}

	/// <summary>
	/// Turns the whole follow logic on or off. Re-enabling snaps cameraPosTarget to the current
	/// position, so the camera holds still until a new target is computed rather than chasing a
	/// target left over from before it was disabled.
	/// </summary>
	public bool EnabledMovementBehavior
	{
		get
		{
			return enabledMovementBehavior;
		}
		set
		{
			if (value && !enabledMovementBehavior)
			{
				cameraPosTarget = transform.position;
			}
			enabledMovementBehavior = value;
		}
	}

	/// <summary>
	/// While false, Update and LateUpdate return immediately whenever PauseManager reports a pause.
	/// </summary>
	private bool updateWhenGameInPause;
	public bool UpdateWhenGameInPause
	{
		get
		{
			return updateWhenGameInPause;
		}
		set
		{
			updateWhenGameInPause = value;
		}
	}

	/// <summary>
	/// Directional offset currently blended into the target. It is eased each frame toward one of
	/// the offset vectors.
	/// </summary>
	public Vector3 CurrentOffset
	{
		get;
		set;
	}

	[Header("Fx")]
	[FxNameAttribute]
	public string onTeleportPlayer;

	/// <summary>
	/// Weight entries kept in step with targetControllers by GetPlayerTargets and consumed by
	/// GetCentroid.
	/// </summary>
	private List<TargetAndWeight> currentTargetsAndWeight = new List<TargetAndWeight>();

	private Vector3 normalMultiPlayerHandlerPosition = Vector3.zero;

	/// <summary>
	/// Negative means no override, and CheckOffScreenPlayers then uses the global far-apart z
	/// offset. InitializeCamera resets this and both speed overrides to -1.
	/// </summary>
	private float multiPlayerZOffsetOverrideFromTrigger = -1;
    public float MultiPlayerZOffsetOverrideFromTrigger
    {
        get
        {
            return multiPlayerZOffsetOverrideFromTrigger;
        }
        set
        {
            multiPlayerZOffsetOverrideFromTrigger = value;
        }
    }
    /// <summary>
    /// z offset that CheckOffScreenPlayers uses when all players are close together.
    /// InitializeCamera resets it to 0.
    /// </summary>
    private float multiPlayerZMinimumOffsetOverrideFromTrigger;
    public float MultiPlayerZMinimumOffsetOverrideFromTrigger
    {
        get
        {
            return multiPlayerZMinimumOffsetOverrideFromTrigger;
        }
        set
        {
            multiPlayerZMinimumOffsetOverrideFromTrigger = value;
        }
    }
    private float multiPlayerDezoomSpeedOverrideFromTrigger;
    public float MultiPlayerDezoomSpeedOverrideFromTrigger
    {
        get
        {
            return multiPlayerDezoomSpeedOverrideFromTrigger;
        }
        set
        {
            multiPlayerDezoomSpeedOverrideFromTrigger = value;
        }
    }
    private float multiPlayerZoomSpeedOverrideFromTrigger;
    public float MultiPlayerZoomSpeedOverrideFromTrigger
    {
        get
        {
            return multiPlayerZoomSpeedOverrideFromTrigger;
        }
        set
        {
            multiPlayerZoomSpeedOverrideFromTrigger = value;
        }
    }
    /// <summary>
    /// Fallback angle used by the DesiredFieldOfView setter for values of 0 or less. Filled by
    /// InitializeCamera.
    /// </summary>
    private float normalDesiredFieldOfView;
    public float NormalDesiredFieldOfView
    {
        get
        {
            return normalDesiredFieldOfView;
        }
        set
        {
            normalDesiredFieldOfView = value;
        }
    }

    /// <summary>
    /// When false, Update stops rebuilding targetControllers and farthestTargetController, leaving
    /// whatever the last rebuild or UpdatePlayerTarget produced.
    /// </summary>
    public bool GetPlayersInUpdate
    {
        get;
        set;
    }

    /// <summary>
    /// When false, Update still eases the offset but neither writes cameraPosTarget nor applies
    /// influences. LateUpdate also skips the safe zone, so a target set through SetCamTarget is
    /// followed directly.
    /// </summary>
    public bool GetCamTargetInUpdate
    {
        get;
        set;
    }

    private OffsetDirection currentOffsetDirection = OffsetDirection.center;

    /// <summary>
    /// Set by UpdateNormalBehaviorCameraTarget on each frame a vertical input keeps its timer
    /// alive. Update clears them first and stops any timer not marked again, so releasing the input
    /// restarts the delay next time.
    /// </summary>
    private bool shouldKeepTopTimer;
    private bool shouldKeepBottomTimer;

    // Camera timers
    private MagicTimer topOffsetTimer;
    /// <summary>
    /// Delays before a held down or up input moves the offset to bottomOffset or topOffset. Created
    /// in Start from timeInSecondsForBottomCamera and timeInSecondsForTopCamera.
    /// </summary>
    private MagicTimer bottomOffsetTimer;

    // camera speeds
    [Header("Camera speeds")]
    public Vector2 springStrength = new Vector2(5, 5);
    /// <summary>
    /// Per-second lerp rates for offset changes: switchOffsetSpeed for left, right and falling;
    /// centerswitchOffsetSpeed for returning to center; topBottomSwitchOffsetSpeed for top and
    /// bottom.
    /// </summary>
    public float switchOffsetSpeed = 1;
    public float centerswitchOffsetSpeed = 1;
    public float topBottomSwitchOffsetSpeed = 2;
    public float timeInSecondsForTopCamera = 1;
    public float timeInSecondsForBottomCamera = 1;

	// camera max speed.
	public float cameraMaxSpeed = 50;

    /// <summary>
    /// Rate of the per-frame lerp of each player's centroid weight toward its goal in GetCentroid.
    /// </summary>
    public float changePlayerWeightSpeed = 5.25f;

    /// <summary>
    /// Root local z captured in Awake. InitializeCamera writes it back, and the zoom handlers
    /// divide by its magnitude to turn their z distance into a 0..1 curve ratio.
    /// </summary>
    [System.NonSerialized]
	[HideInInspector]
	public float normalZValue = -45;

	/// <summary>
	/// Speed at which cameraZoomHandler returns toward local z 0 once no camera frame has been
	/// active for cameraFrameZoomMinTimeBeforeDezoom seconds.
	/// </summary>
	public float cameraFrameDezoomSpeed = 1;
	public float cameraFrameZoomSpeed = 2;
	public float cameraFrameZoomMinTimeBeforeDezoom = 2;

	/// <summary>
	/// Counted down by Update with Time.deltaTime only while above 0, so it can end slightly below
	/// 0. InitializeCamera resets it to 0.
	/// </summary>
	public float influenceCooldown
	{
		get;
		set;
	}

    /// <summary>
    /// When false, CheckOffScreenPlayers never tracks the farthest player, so the player leading
    /// the camera path is never teleported or killed for being off camera.
    /// </summary>
    public bool CameraTeleportEvenFirstPlayerOff
    {
        get;
        set;
    }

    /// <summary>
    /// When true, a player off camera for MaxTimeOffCam is sent to the Dead state instead of being
    /// teleported.
    /// </summary>
    public bool PlayerOffCamAreKilled
    {
        get;
        set;
    }

    /// <summary>
    /// Disables off-camera tracking. CleanPlayerOffCamList also drops every entry while it is set.
    /// </summary>
    public bool NoOffCamCheck
    {
        get;
        set;
    }

    /// <summary>
    /// Seconds, counted in TimeManager.SpecialDeltaTime, a player may stay off camera before being
    /// teleported or killed.
    /// </summary>
    public float MaxTimeOffCam
    {
        get;
        set;
    }

    /// <summary>
    /// Extra offset added on top of CurrentOffset when the target is built.
    /// </summary>
    public Vector3 RuntimeOffset
    {
        get;
        set;
    }

    bool canTakeInterpolateTriggerDuringCine;
	/// <summary>
	/// Reads true outside cinematics and the stored flag during one. The Real... getters below
	/// return the stored flag alone, whatever the cinematic state.
	/// </summary>
	public bool CanTakeInterpolateTriggerDuringCine
	{
		get
		{
			return !CinematicManager.isInCinematic || canTakeInterpolateTriggerDuringCine;
		}
		set
		{ 
			canTakeInterpolateTriggerDuringCine = value;
		}
	}

	bool canTakeCameraFrameDuringCine;
	public bool CanTakeCameraFrameDuringCine
	{
		get
		{
			return !CinematicManager.isInCinematic || canTakeCameraFrameDuringCine;
		}
		set
		{
			canTakeCameraFrameDuringCine = value;
		}
	}

	public bool RealCanTakeInterpolateTriggerDuringCine
	{
		get
		{
			return canTakeInterpolateTriggerDuringCine;
		}
	}

	public bool RealCanTakeCameraFrameDuringCine
	{
		get
		{
			return canTakeCameraFrameDuringCine;
		}
	}

	bool teleportOffCamPlayers;
	/// <summary>
	/// Setting false also clears the off-camera list and destroys its warning icons.
	/// TeleportOffCamPlayersNoClear writes the same field without that side effect.
	/// </summary>
	public bool TeleportOffCamPlayers
	{
		get
		{
			return teleportOffCamPlayers;
		}
		set
		{
			if(value == false)
			{
				ClearPlayerOffCamList();
			}
			teleportOffCamPlayers = value;
		}
	}

	public bool TeleportOffCamPlayersNoClear
	{
		get
		{
			return teleportOffCamPlayers;
		}
		set
		{ 
			teleportOffCamPlayers = value;
		}
	}

	/// <summary>
	/// Player the camera path favours; GetCentroid eases its weight toward 2 * (count - 1) + 1.
	/// Rebuilt by GetPlayerTargets outside PvP only.
	/// </summary>
	public Custom2DController farthestTargetController
	{
		get;
		set;
	}

    /// <summary>
    /// Latch set by a high-priority ChangeAllMovementMultiplier call; while it is set,
    /// normal-priority calls are ignored. Cleared when any multiplier coroutine finishes, and by
    /// BugCheck and InitializeCamera.
    /// </summary>
    public bool lastChangeWasHighPrio
    {
        get;
        set;
    }
    /// <summary>
    /// Influence points blended into the target by UpdateInfluenceCameraTarget. AddInfluence keeps
    /// them unique.
    /// </summary>
    public List<InfluenceTarget> allInfluences = new List<InfluenceTarget>();

	/// <summary>
	/// Evaluated at a 0..1 distance ratio to scale the easing step per axis. The Z curve serves
	/// GetZNextMove for the zoom handlers.
	/// </summary>
	public UnityEngine.AnimationCurve speedDependingOnDistX;
	public UnityEngine.AnimationCurve speedDependingOnDistY;
	public UnityEngine.AnimationCurve speedDependingOnDistZ;

	/// <summary>
	/// World-space corners of the playground camera's view on the z = 0 plane. They are refreshed
	/// at the end of each LateUpdate and by InitializeCamera, so reads during Update reflect the
	/// view after the previous frame's move.
	/// </summary>
	public Vector2 ViewportBottomLeft
	{
		get;
		private set;
	}
	public Vector2 ViewportBottomRight
	{
		get;
		private set;
	}
	public Vector2 ViewportUpLeft
	{
		get;
		private set;
	}
	public Vector2 ViewportUpRight
	{
		get;
		private set;
	}
	public Vector2 ViewportSize
	{
		get;
		private set;
	}
	public AudioListener AudioListener
	{
		get;
		set;
	}

	/// <summary>
	/// Aspect ratio at which DesiredFieldOfView is defined.
	/// </summary>
	private static float normalAspect = 16.0f / 9.0f;

	/// <summary>
	/// Time, in TimeManager.SpecialDeltaTime, since the last frame with an active CameraFrame.
	/// </summary>
	public float timeSinceNoFrames;

	/// <summary>
	/// Per-axis scale on the follow step, ramped by the ChangeAllMovementMultiplier coroutines. 0
	/// stops that axis.
	/// </summary>
	private Vector2 allMovementMultiplier = Vector2.one;

	/// <summary>
	/// Sum of every camera step requested this frame, by LateUpdate and by AddCameraMovement
	/// callers. ApplyCurrentFrameForces applies it once and zeroes it.
	/// </summary>
	private Vector2 movementToAddNextFrame = Vector2.zero;

	/// <summary>
	/// Public side flags read by SetZoomDezoomLocalPosition and SetMultiplayerLocalPosition. They
	/// keep the view edge on that side in place when zooming in.
	/// </summary>
	public bool BlockedLeft
	{
		get;
		set;
	}
	public bool BlockedUp
	{
		get;
		set;
	}
	public bool BlockedDown
	{
		get;
		set;
	}
	public bool BlockedRight
	{
		get;
		set;
	}
	/// <summary>
	/// Turns the LateUpdate safe zone on; it is ignored while railActive is true or
	/// GetCamTargetInUpdate is false.
	/// </summary>
	public bool UseSafeZone
	{
		get;
		set;
	}
	/// <summary>
	/// Scales both safe-zone radii. At 1 the full radius applies and the distance ratio reaches the
	/// curve unchanged. At 0 the zone vanishes and the curve is always read at 1.
	/// </summary>
	public float SafeZoneSizeRatio
	{
		get;
		set;
	} 
	/// <summary>
	/// While true, the safe zone is skipped and the curve ratio becomes the target distance over
	/// half the viewport on each axis.
	/// </summary>
	public bool railActive
	{
		get;
		set;
	} 
	public const float normalFollowXValue = 1f;
	private const float normalFollowYValue = 1f;


	/// <summary>
	/// Direction of the last applied camera step. A downward component below -0.1 is one of the
	/// conditions for the falling offset.
	/// </summary>
	private Vector2 lastNormalizedMovement;

	public void OnDrawGizmos()
	{
	}

	/// <summary>
	/// Shared yield instruction reused by every fixed-step coroutine here.
	/// </summary>
	UnityEngine.WaitForFixedUpdate wait = new UnityEngine.WaitForFixedUpdate();

	/// <summary>
	/// Factor applied to an off-camera player's weight in the centroid. At 0, such a player stops
	/// pulling the camera unless nobody is on camera or the game mode follows off-camera players.
	/// </summary>
	const float OFF_CAM_PLAYER_WEIGHT_MALUS = 0f;

	const float MIN_CAM_FORCE = 0.05f;

	/// <summary>
	/// Threshold reused as the stick-input dead zone and by BugCheck's stuck-multiplier test.
	/// </summary>
	const float MIN_CAM_DISTANCE_TO_COLLIDER = 0.1f;

	/// <summary>
	/// Handles of running coroutines; a non-null handle is what IsMovementChangeRunning treats as
	/// running. Starting a new one of the same kind stops the previous one first.
	/// </summary>
	private Coroutine changeAllMovementX;
	private Coroutine changeAllMovementY;
	private Coroutine changeEnabledMovement;
	private Coroutine changeTeleportOffCamPlayers;

	private CameraSwitching cameraSwitching;

	/// <summary>
	/// Whether new and existing off-camera warning icons are shown.
	/// </summary>
	private bool displayPlayerOffCameraWarning = true;

	/// <summary>
	/// normalZValue must be read before InitializeCamera, which writes it back into the root's
	/// local z.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		normalZValue = transform.localPosition.z;
		AudioListener = GetComponentInChildren<AudioListener>();
        InitializeCamera();
	}

	/// <summary>
	/// Re-runs InitializeCamera on every end-of-loading message, so each loaded level starts from a
	/// reset camera.
	/// </summary>
	public void OnEnable()
    {
        EventManager.AddListener(CustomMessage.EndOfLoading,InitializeCamera);
    }
	public void OnDisable()
	{
		EventManager.RemoveListener(CustomMessage.EndOfLoading, InitializeCamera);
	}

    /// <summary>
    /// Players seen off camera, each with seconds spent off camera and a warning icon. Time is
    /// reset to 0, not removed, when the player returns. Only entries with time above 0 count as
    /// off camera in GetCenterOfPlayers.
    /// </summary>
    private List<PlayerAndTimeOffCamera> playersAndTimeOffCamera;

    public class PlayerAndTimeOffCamera
    {
        public Custom2DController player;
        public float time;
        public GameObject warningIcon;
    }

	/// <summary>
	/// Creates the lists and offset timers that Update depends on. EnabledMovementBehavior goes
	/// through the property, so the target snaps to the current position if movement had been
	/// disabled.
	/// </summary>
	public void Start()
	{
		playersAndTimeOffCamera = new List<PlayerAndTimeOffCamera>();
		currentTargetsAndWeight = new List<TargetAndWeight>();
        CurrentOffset = centerOffset;
        topOffsetTimer = MagicTimer.Init(this, timeInSecondsForTopCamera);
        bottomOffsetTimer = MagicTimer.Init(this, timeInSecondsForBottomCamera);
        cameraComp.transform.localPosition = Vector3.zero;
        followX = 1f;
        followY = 1f;
		EnabledMovementBehavior = true;
	}
    private float desiredFieldOfView;

    /// <summary>
    /// The order of calls matters. Targets are refreshed before the off-screen checks and offsets
    /// use them. Offsets are computed before influences are blended onto the result. Timers are
    /// stopped only after UpdateNormalBehaviorCameraTarget has had its chance to mark them as kept.
    /// </summary>
    public void Update()
    {
        if (!UpdateWhenGameInPause && PauseManager.IsPaused)
        {
            return;
        }
        // Reassigning runs the setter, which recomputes the effective field of view for the
        // current screen aspect every frame.
        DesiredFieldOfView = DesiredFieldOfView;
        shouldKeepTopTimer = false;
        shouldKeepBottomTimer = false;

        if (GetPlayersInUpdate)
        {
            GetPlayerTargets();

        }

        // With nobody to follow, only stale off-camera entries are dropped. LateUpdate also skips
        // its follow step in that case.
        if (targetControllers != null && targetControllers.Count > 0)
        {
            CheckOffScreenPlayers();
            UpdateMultiplayerEffects();

            UpdateZoomDezoomHandler();

            CameraFrameZoomHandler();

			if (EnabledMovementBehavior)
            {
					UpdateNormalBehaviorCameraTarget(GetCamTargetInUpdate);
                    if (GetCamTargetInUpdate)
                    {
                        UpdateInfluenceCameraTarget();
                    }
            }
        }
        else
        {
            CleanPlayerOffCamList();
        }

		if (EnabledMovementBehavior)
        {
			// Stop Timers if needed
			if (!shouldKeepBottomTimer && bottomOffsetTimer.IsTimerStarted())
				bottomOffsetTimer.StopTimer();
			if (!shouldKeepTopTimer && topOffsetTimer.IsTimerStarted())
				topOffsetTimer.StopTimer();

            UpdateLerpFollow();
        }
        UpdateCanInfluence();
        BugCheck();
    }

    /// <summary>
    /// Recovers a frozen camera. Outside cinematics and once the first players have spawned, when
    /// an axis multiplier is at 0.1 or less and no ramp is running on that axis, it ramps the axis
    /// from 0 to 1 over 2 seconds.
    /// </summary>
    private void BugCheck()
    {
        //just in case camera is stuck
        if (!CinematicManager.isInCinematic && PlayerNetSpawner.MyInstance && PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
        {
            if (singleton.GetAllMovementMultiplier().y <= MIN_CAM_DISTANCE_TO_COLLIDER && !IsMovementChangeRunning(AllMov.y))
            {
                // Cleared first so the normal-priority ramp below is not dropped by the
                // high-priority latch.
                if (singleton.lastChangeWasHighPrio)
                {
                    singleton.lastChangeWasHighPrio = false;
                }
                ChangeAllMovementMultiplier(0f, 1f, 2f, AllMov.y);
            }
            if (singleton.GetAllMovementMultiplier().x <= MIN_CAM_DISTANCE_TO_COLLIDER && !IsMovementChangeRunning(AllMov.x))
            {
                if (singleton.lastChangeWasHighPrio)
                {
                    singleton.lastChangeWasHighPrio = false;
                }
                ChangeAllMovementMultiplier(0f, 1f, 2f, AllMov.x);
            }
        }
    }

    private void UpdateCanInfluence()
    {
        if (influenceCooldown > 0f)
        {
            influenceCooldown -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Chooses CurrentOffset from the lone player's input and motion, or eases it to centerOffset
    /// when several players are followed. When changeCamPosTarget is true it writes cameraPosTarget
    /// = centroid + CurrentOffset + RuntimeOffset.
    /// </summary>
    private void UpdateNormalBehaviorCameraTarget(bool changeCamPosTarget = true)
    {
        float horizontalInput = 0, verticalInput = 0;
        bool onlyOnePlayerStillActive = targetControllers.Count < 2 && targetControllers.Count > 0;

		Vector3 centerVector = GetCenterOfPlayers();

		if(onlyOnePlayerStillActive)
		{
			// While sliding, the slide direction stands in for horizontal input and vertical input
			// stays 0.
			if(targetControllers[0].Slide)
			{
				horizontalInput = targetControllers[0].SlideForceSign;
			} else
			{
				// Input reads as 0 while the controller's inputs are disabled or time is paused,
				// so the offset then eases back to center.
				horizontalInput = targetControllers[0].EnableInputs && !PauseManager.IsTimePaused ? targetControllers[0].inputHandler.data.horizontal : 0f;
				verticalInput = targetControllers[0].EnableInputs && !PauseManager.IsTimePaused ? targetControllers[0].inputHandler.data.vertical : 0f;
			}

			// Unless AlwaysCenterOffset is set, vertical offsets need the player grounded with
			// vertical input stronger than horizontal; input (0.3, -0.8) on the ground takes the
			// bottom branch. Everything else goes to the falling, left/right and center cases.
			if(targetControllers.Count > 0 && !AlwaysCenterOffset)
			{
				// Check player movement
				if(Mathf.Abs(verticalInput) > Mathf.Abs(horizontalInput) && targetControllers[0].IsGrounded)
				{
					// Vertical input of at least 0.1 counts as held. Weaker input eases the offset
					// back to center.
					if(Mathf.Abs(verticalInput) >= MIN_CAM_DISTANCE_TO_COLLIDER)
					{
						switch((int)Mathf.Sign(verticalInput))
						{
							case -1:
								// The first frame of a held direction only starts the timer. Until
								// the timer elapses the offset keeps easing toward center; after
								// that it eases toward bottomOffset at topBottomSwitchOffsetSpeed.
								// The up case mirrors this with topOffset.
								if(!bottomOffsetTimer.IsTimerStarted())
									bottomOffsetTimer.ResetTimer();
								else
								{
									if(bottomOffsetTimer.IsElapsed())
									{
										if(currentOffsetDirection != OffsetDirection.bottom)
											currentOffsetDirection = OffsetDirection.bottom;

										CurrentOffset = Vector3.Lerp(CurrentOffset, bottomOffset, topBottomSwitchOffsetSpeed * TimeManager.SpecialDeltaTime);
									}
									else
									{
										CurrentOffset = Vector3.Lerp(CurrentOffset, centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
									}
								}
								// Keeps Update from stopping this timer at the end of the frame.
								shouldKeepBottomTimer = true;
								break;

							case 1:
								if(!topOffsetTimer.IsTimerStarted())
									topOffsetTimer.ResetTimer();
								else
								{
									if(topOffsetTimer.IsElapsed())
									{
										if(currentOffsetDirection != OffsetDirection.top)
											currentOffsetDirection = OffsetDirection.top;

										CurrentOffset = Vector3.Lerp(CurrentOffset, topOffset, topBottomSwitchOffsetSpeed * TimeManager.SpecialDeltaTime);
									}
									else
									{
										CurrentOffset = Vector3.Lerp(CurrentOffset, centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
									}
								}
								shouldKeepTopTimer = true;
								break;
						}
					}
					else
					{
						CurrentOffset = Vector3.Lerp(CurrentOffset, centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
					}
				}
				else
				{
					bool fallingOffsetApplied = false;
					// The falling offset needs the player airborne, not sliding and moving down,
					// and the camera's own last step mostly downward (normalized y below -0.1).
					// During an Attack state it applies only for the attack set index tested on
					// the next line.
					if(!targetControllers[0].IsGrounded && !targetControllers[0].Slide)
					{
						if(targetControllers[0].RigidB2D.velocity.y < 0 && lastNormalizedMovement.y < -0.1f)
						{
							if (!targetControllers[0].stateMachine.IsStateActive("Attack") || targetControllers[0].Fight2D.CurrentAnimAttackSetIndex == 6)
							{
								currentOffsetDirection = OffsetDirection.falling;

								CurrentOffset = Vector3.Lerp(CurrentOffset, fallingOffset, switchOffsetSpeed * TimeManager.SpecialDeltaTime);

								fallingOffsetApplied = true;
							}
						}
					}
					// When no falling offset applied, horizontal input of at least 0.1 eases
					// toward leftOffset or rightOffset, and weaker input eases to center.
					if (!fallingOffsetApplied)
					{
						// Check left / right offsets
						if (Mathf.Abs(horizontalInput) >= MIN_CAM_DISTANCE_TO_COLLIDER)
						{
							if ((int)Mathf.Sign(horizontalInput) == -1)
							{
								currentOffsetDirection = OffsetDirection.left;

								CurrentOffset = Vector3.Lerp(CurrentOffset, leftOffset, switchOffsetSpeed * TimeManager.SpecialDeltaTime);

							}
							else
							{
								currentOffsetDirection = OffsetDirection.right;

								CurrentOffset = Vector3.Lerp(CurrentOffset, rightOffset, switchOffsetSpeed * TimeManager.SpecialDeltaTime);

							}
						}
						else // Centered offset
						{
							currentOffsetDirection = OffsetDirection.center;

	                        CurrentOffset = Vector3.Lerp(CurrentOffset, centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);

						}
					}
				}
			}
			else
			{
				// AlwaysCenterOffset snaps to center with no easing.
				CurrentOffset = centerOffset;
			}
		}
		else
		{
			currentOffsetDirection = OffsetDirection.center;

			CurrentOffset = Vector3.Lerp(CurrentOffset, centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
		}

		if(changeCamPosTarget)
        {
			// cameraPosTargetBeforeInfluence keeps the value from before influences are blended
			// in. z is pinned to the camera's own z so only x and y drive movement.
			cameraPosTarget = centerVector + CurrentOffset + RuntimeOffset;
			cameraPosTargetBeforeInfluence = cameraPosTarget;
			cameraPosTarget.z = transform.position.z;
        }
    }

    /// <summary>
    /// Replaces cameraPosTarget with a weighted average of itself (weight 1) and each influence
    /// point. For example, target (0, 0) with one x-only influence of weight 1 at (10, 4): the
    /// point becomes (10, 0), total weight is 2, and the result is (5, 0). The result comes from a
    /// Vector2, so its z becomes 0; LateUpdate reads only x and y.
    /// </summary>
    private void UpdateInfluenceCameraTarget()
    {
        if (allInfluences.Count > 0)
        {
            float totalWeight = 1f;

            for (int i = 0; i < allInfluences.Count; ++i)
            {
                totalWeight += allInfluences[i].influence;
            }
            Vector2 lastInfluencedTarget = 1f / totalWeight * cameraPosTarget;

            for (int i = 0; i < allInfluences.Count; ++i)
            {
                if (allInfluences[i].type == AllMov.x)
                {
                    // An x-only influence takes the target's own y, so it pulls horizontally only.
                    // The y-only branch mirrors this with x.
                    Vector2 influenceTargetToAdd = (Vector2)allInfluences[i].influenceTarget.position;
                    influenceTargetToAdd.y = cameraPosTarget.y;
                    lastInfluencedTarget += allInfluences[i].influence / totalWeight * influenceTargetToAdd;
                }
                else if (allInfluences[i].type == AllMov.y)
                {
                    Vector2 influenceTargetToAdd = (Vector2)allInfluences[i].influenceTarget.position;
                    influenceTargetToAdd.x = cameraPosTarget.x;
                    lastInfluencedTarget += allInfluences[i].influence / totalWeight * influenceTargetToAdd;
                }
                else
                {
                    lastInfluencedTarget += allInfluences[i].influence / totalWeight * (Vector2)allInfluences[i].influenceTarget.position;
                }
            }
            cameraPosTarget = lastInfluencedTarget;   
        }
    }

	/// <summary>
	/// Point the camera moves toward. Written by UpdateNormalBehaviorCameraTarget,
	/// UpdateInfluenceCameraTarget, SetCamTarget and the EnabledMovementBehavior setter.
	/// </summary>
	private Vector3 cameraPosTarget;
	private Vector3 cameraPosTargetBeforeInfluence;
	/// <summary>
	/// Copy of the target taken at the end of LateUpdate. InitializeCamera sets it to zero, which
	/// makes the next LateUpdate skip its follow step once.
	/// </summary>
	private Vector3 lastCameraTarget;
	/// <summary>
	/// Per-axis velocity carried between frames by the Damp and CustomSpring modes.
	/// </summary>
	private Vector2 camVelocity = Vector2.zero;

	/// <summary>
	/// Turns the gap between the camera and cameraPosTarget into one step per axis. The step is
	/// shaped by the safe zone or rail ratio, scaled by multipliers and follow factors, kept from
	/// overshooting, corrected by camera frames and segment blockers, then queued, capped and
	/// applied together with movement added by others.
	/// </summary>
	public void LateUpdate()
	{
        if (!UpdateWhenGameInPause && PauseManager.IsPaused)
        {
            return;
        }
        if (EnabledMovementBehavior && 
			targetControllers != null && 
			targetControllers.Count > 0 &&
           lastCameraTarget != Vector3.zero)
		{
            // During a cinematic, distances are measured from the cinematic offset handler rather
            // than from the root.
            Vector3 pos = CinematicManager.isInCinematic ? GetCinePosition() : GetPosition();
            Vector2 toMove;

			Vector2 renewedTimeMovementToCheck = (Vector2)cameraPosTarget;

			// Safe-zone radii scaled by SafeZoneSizeRatio. With a 40-unit view, minimumXFromCenter
			// 0.1 and a ratio of 0.5, the x radius is 2.
			float triggerRadiusX = (ViewportSize.x * minimumXFromCenter) * SafeZoneSizeRatio;
			float triggerRadiusY = (ViewportSize.y * minimumYFromCenter) * SafeZoneSizeRatio;

			float dezoomTriggerRadiusY = ViewportSize.y * minimumYFromCenterDezoom;

			// The safe zone applies only when this class computes its own target, the zone is on,
			// and no rail is active.
			if (GetCamTargetInUpdate && UseSafeZone && !railActive)
			{
				// Check if safe zone trigger by our target

				//X
				if (Mathf.Abs(cameraPosTarget.x - pos.x) < triggerRadiusX)
				{
					// Target within the x radius, so no horizontal move.
					toMove.x = 0;
				}
				else
				{
					// Aims at the point that would put the target on the zone edge, not at the
					// target itself. Example: radius 4, camera x 0, target x 10 gives a renewed x
					// of 6. On a 40-unit view the ratio is 6 / 20 = 0.3, so with SafeZoneSizeRatio
					// 1 the curve is read at 0.3.
					float dist = cameraPosTarget.x - pos.x;
					renewedTimeMovementToCheck.x = pos.x + (dist - (Mathf.Sign(dist) * triggerRadiusX));
					float ratio = Mathf.Abs(renewedTimeMovementToCheck.x - pos.x) / (ViewportSize.x * 0.5f);
					ratio = Mathf.Clamp(Mathf.Lerp(ratio, 1f, 1f - SafeZoneSizeRatio), 0f, 1f);

					toMove.x = GetNextHorizontalMove(pos.x, renewedTimeMovementToCheck.x, ratio);
				}

				// Y
				if (Mathf.Abs(cameraPosTarget.y - pos.y) < triggerRadiusY)
				{
					toMove.y = 0;
				}
				else
				{
					float dist = cameraPosTarget.y - pos.y;
					renewedTimeMovementToCheck.y = pos.y + (dist - (Mathf.Sign(dist) * triggerRadiusY));
					float ratio = Mathf.Clamp(Mathf.Abs(renewedTimeMovementToCheck.y - pos.y) / (ViewportSize.y * 0.5f), 0f, 1f);
					ratio = Mathf.Lerp(ratio, 1f, 1f - SafeZoneSizeRatio);

					toMove.y = GetNextVerticalMove(pos.y, renewedTimeMovementToCheck.y, ratio);


				}

				// Dezoom management if player is far and no coroutine dedicated for this camera move running.
				if(allInfluences.Count <= 0 && Mathf.Abs(cameraPosTarget.y - pos.y) > dezoomTriggerRadiusY && CameraFrame.activeFrameCount <= 0)
				{
					// Temporary dezoom when the target is far away vertically, with no influences
					// and no active camera frame. It re-arms a delay of waitBeforeZoomIfYFar
					// seconds, during which UpdateZoomDezoomHandler does not pull the handler
					// back, and steps zoomDezoomHandler's z toward maxDezoomIfYFar.
					shouldDezoomIn = waitBeforeZoomIfYFar;
					float ratio = Mathf.Clamp(Mathf.Abs(maxDezoomIfYFar - zoomDezoomHandler.localPosition.z) / Mathf.Abs(normalZValue), 0, 1);
					SetZoomDezoomLocalPosition(zoomDezoomHandler.localPosition + Vector3.forward * GetZNextMove(zoomDezoomHandler.localPosition.z, maxDezoomIfYFar, TimeManager.SpecialDeltaTime * speedDezoomIfYFar, ratio));
				}
			}
			else
			{
				// Without the safe zone the camera aims at the target directly. On a rail the
				// curve is read at distance over half the view; otherwise it is read at 1.
				Vector3 moveLeft = cameraPosTarget - pos;
                toMove.x = GetNextHorizontalMove(pos.x, cameraPosTarget.x, railActive ? Mathf.Abs(moveLeft.x) / (ViewportSize.x * 0.5f) : 1f);
				toMove.y = GetNextVerticalMove(pos.y, cameraPosTarget.y, railActive ? Mathf.Abs(moveLeft.y) / (ViewportSize.y * 0.5f) : 1f);
			}

            // A NaN follow factor would poison the whole step, so it is reset through the
            // property, which also cancels a running Y ramp.
            if (float.IsNaN(followY))
            {
                FollowY = 1;
            }
            // Step scaled by the multiplier ramps and follow factors: with allMovementMultiplier.x
            // 0.5, followX 1 and toMove.x 4, the x step is 2.
            Vector2 updatedMovement = new Vector2(allMovementMultiplier.x * followX * toMove.x, allMovementMultiplier.y * followY * toMove.y);

            // Overshoot guard. An axis whose step points away from the aim point (the renewed
            // safe-zone point or the target) is zeroed, and a step longer than the remaining gap
            // is cut to the gap. Mathf.Sign(0) is 1, so a negative step with no gap left is also
            // zeroed.
            if (updatedMovement != Vector2.zero)
            {
                Vector2 diff = renewedTimeMovementToCheck - (Vector2)pos;
                if (Mathf.Sign(diff.x) != Mathf.Sign(updatedMovement.x))
                {
                    updatedMovement.x = 0f;
                }
                else
                {
                    if (Mathf.Abs(updatedMovement.x) > Mathf.Abs(diff.x))
                    {
                        updatedMovement.x = diff.x;
                    }
                }

                if (Mathf.Sign(diff.y) != Mathf.Sign(updatedMovement.y))
                {
                    updatedMovement.y = 0f;
                }
                if (Mathf.Abs(updatedMovement.y) > Mathf.Abs(diff.y))
                {
                    updatedMovement.y = diff.y;
                }
            }

            Vector2 addCheck = Vector2.zero;
			// CAMERA FRAME
			// Check if both x and y in frame. If one of them is not, make move only on non - in frame value
			if (CanTakeCameraFrameDuringCine)
			{
				// CameraFrame and CameraSegmentBlocker may return a corrected step. Only the
				// difference is added, so the applied step equals the corrected one.
				Vector2 cameraFrameCheckValue = (Vector2)CameraFrame.CheckViewportInFrame(updatedMovement);
				cameraFrameCheckValue = CameraSegmentBlocker.CheckViewportInSegment(cameraFrameCheckValue);
				addCheck = cameraFrameCheckValue - updatedMovement;
			}

			// Add movement
			AddCameraMovement(updatedMovement + addCheck);
		}
		else
		{
			CameraFrame.CheckViewportInFrame(Vector2.zero);
		}

		// Caps the whole queued step, including pushes from AddCameraMovement callers, in world
		// units per frame. A pending (60, 80) of length 100 with the cap at 50 becomes (30, 40).
		if (movementToAddNextFrame.sqrMagnitude > cameraMaxSpeed * cameraMaxSpeed)
		{
			movementToAddNextFrame = movementToAddNextFrame.normalized * cameraMaxSpeed;
		}

		// Apply Movement
		ApplyCurrentFrameForces();

		// Refresh View values
		RefreshViewPortValues();

		// Saved last so that the zero left by InitializeCamera blocks following for exactly one
		// frame.
		lastCameraTarget = cameraPosTarget;
	}

	/// <summary>
	/// Moves multiPlayerEffectsHandler's local z toward the normal z minus multiPlayerZOffset, so a
	/// larger offset pulls the view back. It runs only when dezoom is allowed or the mode is PvP.
	/// It uses the dezoom speed when the destination z is below the current z and the zoom speed
	/// otherwise.
	/// </summary>
	private void UpdateMultiplayerEffects()
	{
		bool alwaysStepBackInPVP = (SingletonNoEdit<PlayerCamera>.singleton.CanDezoom || SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp());
		if (alwaysStepBackInPVP)
		{
			// Room left before the camera passes GlobalGameParam.maxZCamera, given its current
			// depth, the handler's present contribution and the planned offset. A negative value
			// is added to the offset so the destination stays inside the limit.
			float differenceBetweenTouchingZCameraMinMaxAndEffectiveOffset = Mathf.Abs(GlobalGameParam.singleton.maxZCamera) - (Mathf.Abs(cameraComp.transform.position.z) - Mathf.Abs(multiPlayerEffectsHandler.localPosition.z) + Mathf.Abs(normalMultiPlayerHandlerPosition.z) + multiPlayerZOffset);

			Vector3 textDestination = normalMultiPlayerHandlerPosition + (multiPlayerZOffset + (differenceBetweenTouchingZCameraMinMaxAndEffectiveOffset < 0 ? differenceBetweenTouchingZCameraMinMaxAndEffectiveOffset : 0)) * -Vector3.forward;

			float speedRatio = textDestination.z < multiPlayerEffectsHandler.localPosition.z ? multiplayerDezoomBaseSpeed : multiplayerZoomBaseSpeed;
            float effectiveSpeed = speedRatio * TimeManager.SpecialDeltaTime;

			// Remaining distance as a share of the destination z, clamped to 0..1. A destination z
			// of 0 yields NaN or infinity here: Clamp turns infinity into 1, and GetZNextMove
			// reads NaN as 0.
			float ratio = Mathf.Clamp(Mathf.Abs(textDestination.z - multiPlayerEffectsHandler.localPosition.z) / Mathf.Abs(textDestination.z), 0, 1);

			SetMultiplayerLocalPosition(multiPlayerEffectsHandler.localPosition + Vector3.forward * GetZNextMove(multiPlayerEffectsHandler.localPosition.z, textDestination.z, effectiveSpeed, ratio));
		}
	}

	/// <summary>
	/// Spread thresholds, as fractions of the viewport, used by CheckOffScreenPlayers. At or above
	/// the dezoom ratio on either axis, the far offset applies; below the zoom ratio on both axes,
	/// the close offset applies; between the two, the previous offset is kept.
	/// </summary>
	[Header("multiplayer zoom")]
	public float screenRatioMultiPlayerDezoom = 0.5f;
	public float screenRatioMultiplayerZoom = 0.25f;
	public float multiplayerDezoomBaseSpeed = 2;
	public float multiplayerZoomBaseSpeed = 0.5f;
	/// <summary>
	/// Seconds the y-far dezoom holds after its condition was last met before zoomDezoomHandler
	/// starts returning.
	/// </summary>
	public float waitBeforeZoomIfYFar = 3;

	/// <summary>
	/// Depth offset for the multiplayer handler, set by CheckOffScreenPlayers and consumed by
	/// UpdateMultiplayerEffects.
	/// </summary>
	private float multiPlayerZOffset = 0;

	/// <summary>
	/// Seconds left before the y-far dezoom may relax. Re-armed by LateUpdate while the condition
	/// holds.
	/// </summary>
	private float shouldDezoomIn;

	/// <summary>
	/// Players currently followed, rebuilt by GetPlayerTargets. Null until the first rebuild.
	/// </summary>
	private List<Custom2DController> targetControllers;

	/// <summary>
	/// Once the delay runs out, and only while dezoom is allowed, steps zoomDezoomHandler's z back
	/// toward 0 at speedZoomIfYFar. The curve ratio is |z| / |normalZValue|, so z -9 with
	/// normalZValue -45 reads the curve at 0.2.
	/// </summary>
	public void UpdateZoomDezoomHandler()
	{
		if (shouldDezoomIn <= 0)
		{
			if(CanDezoom)
			{
				float ratio = Mathf.Clamp(Mathf.Abs(0 - zoomDezoomHandler.localPosition.z) / Mathf.Abs(normalZValue), 0, 1);
				SetZoomDezoomLocalPosition(zoomDezoomHandler.localPosition + Vector3.forward * GetZNextMove(zoomDezoomHandler.localPosition.z, 0, TimeManager.SpecialDeltaTime * speedZoomIfYFar, ratio));
			}
		}
		else
		{
			shouldDezoomIn -= TimeManager.SpecialDeltaTime;
		}
	}

	/// <summary>
	/// Counts time with no active CameraFrame. After more than cameraFrameZoomMinTimeBeforeDezoom
	/// seconds of that, and only while dezoom is allowed, it steps cameraZoomHandler's z back
	/// toward 0 at cameraFrameDezoomSpeed. Any active frame resets the count.
	/// </summary>
	public void CameraFrameZoomHandler()
	{


		if (CameraFrame.activeFrameCount <= 0)
		{
			timeSinceNoFrames += TimeManager.SpecialDeltaTime;
		}
		else
		{
			timeSinceNoFrames = 0;
		}

		if (cameraZoomHandler && CameraFrame.activeFrameCount <= 0 && timeSinceNoFrames > cameraFrameZoomMinTimeBeforeDezoom)
		{
			if(CanDezoom)
			{
				float ratio = Mathf.Clamp(Mathf.Abs(0 - cameraZoomHandler.localPosition.z) / Mathf.Abs(normalZValue), 0, 1);
				SetCameraFrameZoomLocalPosition(cameraZoomHandler.localPosition + Vector3.forward * GetZNextMove(cameraZoomHandler.localPosition.z, 0, TimeManager.SpecialDeltaTime * cameraFrameDezoomSpeed, ratio));
			}
		}
	}

	bool startedLerpFollowY = false;
	float timeSinceStartedLerpFollowY = 0f;
	bool startedLerpFollowX = false;
	float timeSinceStartedLerpFollowX = 0f;


	float totalTimeLerpFollowX = 0f;
	float followXValueWhenLerpStarted = 0f;

	float totalTimeLerpFollowY = 0f;
	float followYValueWhenLerpStarted = 0f;

	/// <summary>
	/// Advances the ramps started by LerpFollowXToFull and LerpFollowYToFull. Elapsed time is added
	/// after the value is set, so the first frame returns the start value. With a 2-second ramp
	/// from 0, followY reads 0.5 on the frame where 1 second has accumulated, and the ramp ends
	/// exactly at 1.
	/// </summary>
	private void UpdateLerpFollow()
	{

		if (startedLerpFollowY)
		{
			float ratio = timeSinceStartedLerpFollowY / totalTimeLerpFollowY;
			if (ratio >= 1f)
			{
				// Since t equals normalFollowYValue (1), this sets followY to exactly the normal
				// value. The X branch does the same for followX.
				followY = Mathf.Lerp(followYValueWhenLerpStarted, normalFollowYValue, normalFollowYValue);
				startedLerpFollowY = false;
			}
			else
			{
				followY = Mathf.Lerp(followYValueWhenLerpStarted, normalFollowYValue, ratio);
                timeSinceStartedLerpFollowY += TimeManager.SpecialDeltaTime;
			}
		}

		if (startedLerpFollowX)
		{
			float ratio = timeSinceStartedLerpFollowX / totalTimeLerpFollowX;
			if (ratio >= 1f)
			{
				followX = normalFollowXValue;
				startedLerpFollowX = false;
			}
			else
			{
				followX = Mathf.Lerp(followXValueWhenLerpStarted, normalFollowXValue, ratio);
                timeSinceStartedLerpFollowX += TimeManager.SpecialDeltaTime;
			}
		}
	}

	public float FollowX
	{
		get
		{
			return followX;
		}
		set
		{
			// Writing directly cancels a running ramp so it does not overwrite the value next
			// frame. FollowY does the same.
			startedLerpFollowX = false;
            followX = value;
		}
	}
	public float FollowY
	{
		get
		{
			return followY;
		}
		set
		{
			startedLerpFollowY = false;
			followY = value;
		}
	}

	/// <summary>
	/// Rebuilds targetControllers from spawned players: only living ones in PvP, otherwise the list
	/// that also holds dead players, then filtered for null, invisible and dead. It keeps
	/// currentTargetsAndWeight in step with that list and, outside PvP, picks
	/// farthestTargetController.
	/// </summary>
	private void GetPlayerTargets()
	{
		if (PlayerNetSpawner.SpawnedPlayers == null)
		{
			return;
		}

		if (targetControllers == null)
		{
			targetControllers = new List<Custom2DController>();
		}
		targetControllers.Clear();

		List<Custom2DController> listToCheck = (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp()) ? PlayerNetSpawner.SpawnedPlayers : PlayerNetSpawner.SpawnedPlayersAndDeadPlayers;
		for (int i = 0; i < listToCheck.Count; ++i)
		{
			if (listToCheck[i] != null && !listToCheck[i].Invisible && !listToCheck[i].IsDead)
			{
				// AddUniqueList keeps a controller from being listed twice.
				MagicGameObject.AddUniqueList(targetControllers, listToCheck[i]);
			}

		}

		MagicUtility.RemoveNull(ref currentTargetsAndWeight);
		for (int i = 0; i < targetControllers.Count; ++i)
		{
			// The flag is set when the controller already has a weight entry; only controllers
			// left unflagged get a new one.
			bool shouldAdd = false;
			for (int j = 0; j < currentTargetsAndWeight.Count; ++j)
			{
				if (currentTargetsAndWeight[j].target == targetControllers[i])
				{
					shouldAdd = true;
					break;

				}
			}

			if (!shouldAdd)
			{
				// A new entry starts at 0 so its weight eases in. If the list was empty, it starts
				// at 1, or at notFarthestPlayerWeight in PvP.
				currentTargetsAndWeight.Add(new TargetAndWeight()
				{
					target = targetControllers[i],
					weight = currentTargetsAndWeight.Count <= 0 ? SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ? notFarthestPlayerWeight : 1 : 0,
				});
			}
		}

		for (int i = 0; i < currentTargetsAndWeight.Count; ++i)
		{
			// Entries for controllers no longer followed are dropped. i is stepped back so the
			// entry that shifts into that slot is not skipped.
			if (!targetControllers.ContainsCustom(currentTargetsAndWeight[i].target))
			{
				currentTargetsAndWeight.RemoveAt(i);
				i--;
			}
		}

		if (targetControllers.Count > 0)
		{
			// Find the farthest player from the middle of the camera path
			if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
			{

				// Without a camera path the method logs an error and returns, leaving
				// farthestTargetController unchanged.
				if (!CameraPath.CurrentCameraPath)
				{
					MagicDebug.DebugLogError("No CameraPath in current map ! Please set one up.");
					return;
				}

				
				//if special rule camera focused one player only !
				bool foundCamTarget = false;
				// Under this special rule, a single controlled player becomes the focus. With no
				// controlled player or several, the camera path picks as usual.
				if(SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.CameraFocusControlledSpecialRule))
				{
					List<Custom2DController> controllersWithControl = new List<Custom2DController>();
					for(int i = 0; i < targetControllers.Count; i ++)
					{
						if(targetControllers[i].GetIsControlled())
						{
							MagicGameObject.AddUniqueList(controllersWithControl, targetControllers[i]);
						}
					}
					if(controllersWithControl.Count == 1)
					{
						foundCamTarget = true;
						farthestTargetController = controllersWithControl.FirstCustom();
					}
				}
				if(!foundCamTarget)
				{
					// Path modes other than these two leave farthestTargetController as it was.
					switch (CameraPath.CurrentCameraPathMode)
					{
						case CameraPath.CameraPathMode.Farthest:
							farthestTargetController = CameraPath.CurrentCameraPath.WhoIsFarthest(targetControllers);
							break;

						case CameraPath.CameraPathMode.ClosestToFarthestPoint:
							farthestTargetController = CameraPath.CurrentCameraPath.WhoIsFarthestAndClosest(targetControllers);
							break;
					}
				}



			}
		}
		else
		{
			return;
		}

	}

	/// <summary>
	/// Passes computeWeight false, so outside queries read the stored weights without advancing
	/// their easing.
	/// </summary>
	public static Vector3 FindCurrentPlayersCenterPoint(bool usePlayerPath = true, bool nobodyOnCamMeanTakeCameraPos = false)
	{
		return SingletonNoEdit<PlayerCamera>.singleton.GetCenterOfPlayers(usePlayerPath, nobodyOnCamMeanTakeCameraPos, false);
	}

	/// <summary>
	/// Returns the point the camera centres on: the camera position or all spawned players when
	/// nobody is followed, the single player's position, or a weighted centroid of several.
	/// </summary>
	private Vector3 GetCenterOfPlayers(bool usePlayerPath = true, bool nobodyOnCamMeanTakeCameraPos = false, bool computeWeight = true)
	{
		Vector2 centroid = Vector2.zero;

		float tmpMassTotal = 0;

		// 0 controlled player
		if (targetControllers == null || targetControllers.Count <= 0)
		{
            // With nobody followed, uses the centroid of all spawned players, with nobodyOnCam
            // true so none is discounted. If the caller asked for the camera position, or no one
            // has spawned, the camera position is returned instead.
            if (!nobodyOnCamMeanTakeCameraPos && PlayerNetSpawner.SpawnedPlayers.Count > 0)
            {
                GetCentroid(PlayerNetSpawner.SpawnedPlayers, usePlayerPath, computeWeight, ref centroid, ref tmpMassTotal, true);
                return centroid;
            }
            else
            {
                return GetPosition();
            }
		}

		// 1 controlled player
		if (targetControllers.Count == 1)
		{
			// With the underworld focus on, a player's soul object stands in for the player, here
			// and in GetCentroid.
			if (GlobalGameParam.singleton.underworldSoulCameraFocus && targetControllers[0].PlayerController && targetControllers[0].PlayerController.underworldSoul)
			{
				return (Vector2)targetControllers[0].PlayerController.underworldSoul.transform.position;
			}
			//No graphic transform if PlayerController not exist
			if (PlayerNetSpawner.isOnline)
			{
				return targetControllers[0].GetGraphicsTransformPosition();
			}
			else
			{
				return targetControllers[0].GetTransformPosition();
			}
		}
		//1+ controlled players
		else
		{
            int numberOfPlayersNotOnCam = 0;
            for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
            {
                if (playersAndTimeOffCamera[i].time > 0)
                {
                    numberOfPlayersNotOnCam++;
                }
            }

            // Counts as nobody on camera when every followed player is off camera. Off-camera
            // discounts are then dropped so the total weight does not collapse to zero.
            bool nobodyOnCam = numberOfPlayersNotOnCam >= targetControllers.Count;

            if (nobodyOnCamMeanTakeCameraPos && nobodyOnCam)
            {
                centroid = GetPosition();
            }
            else
            {
                GetCentroid(targetControllers, usePlayerPath, computeWeight, ref centroid, ref tmpMassTotal, nobodyOnCam);
            }
		}
		return centroid;
	}

    /// <summary>
    /// Adds up weighted positions into centroid and weights into massTotal, then divides. On a
    /// camera path, weights ease toward 2 * (count - 1) + 1 for the farthest player and
    /// notFarthestPlayerWeight times the off-camera factor for the others. With three players and
    /// notFarthestPlayerWeight 1 they settle at 5, 1 and 1, so the leader supplies 5/7 of the
    /// centroid.
    /// </summary>
    private void GetCentroid(List<Custom2DController> controllers, bool usePlayerPath, bool computeWeight, ref Vector2 centroid, ref float massTotal, bool nobodyOnCam)
    {
        for (int i = 0; i < controllers.Count; ++i)
        {
            if (controllers[i] == null)
                continue;

            float tmpMass = 1f;

            // OffCam weigth
            bool isOffCam = false;
            for(int j = 0; j < playersAndTimeOffCamera.Count; j ++)
            {
                if(playersAndTimeOffCamera[j].player == controllers[i])
                {
                    isOffCam = playersAndTimeOffCamera[j].time > 0f;
                    break;
                }
            }
            // 0 for a player off camera while someone is on camera and the mode does not follow
            // off-camera players; 1 otherwise.
            float onCamRatio = isOffCam && !nobodyOnCam && !SingletonMagic<GlobalGameplayManager>.singleton.CameraFollowOutOfCam() ? OFF_CAM_PLAYER_WEIGHT_MALUS : 1f;

            // CameraPath weigth
            if (CameraPath.UseCameraPath && usePlayerPath)
            {
                int indexOfController = -1;
                for (int j = 0; j < currentTargetsAndWeight.Count; j++)
                {
                    if (currentTargetsAndWeight[j].target == controllers[i])
                    {
                        indexOfController = j;
                        break;
                    }
                }

                // A controller with no weight entry keeps a mass of 1.
                if (indexOfController != -1)
                {
                    if (computeWeight)
                    {
                        if(controllers[i] == farthestTargetController)
                        {
                            // The farthest player's goal grows with the player count: 3 for two
                            // players, 5 for three.
                            currentTargetsAndWeight[indexOfController].weight = Mathf.Lerp(currentTargetsAndWeight[indexOfController].weight, 2 * (controllers.Count - 1) + 1, TimeManager.SpecialDeltaTime * changePlayerWeightSpeed);
                        }
                        else
                        {
                            currentTargetsAndWeight[indexOfController].weight = Mathf.Lerp(currentTargetsAndWeight[indexOfController].weight, notFarthestPlayerWeight * onCamRatio, TimeManager.SpecialDeltaTime * changePlayerWeightSpeed);
                        }
                    }
                    tmpMass = currentTargetsAndWeight[indexOfController].weight;
                }
            }
            else
            {
                tmpMass *= onCamRatio;
            }

            // UnderworldCameraTarget
            if (GlobalGameParam.singleton.underworldSoulCameraFocus && controllers[i].PlayerController && controllers[i].PlayerController.underworldSoul)
            {
                centroid += (Vector2)controllers[i].PlayerController.underworldSoul.transform.position * tmpMass;
            }
            //No graphic transform if PlayerController not exist
            else if (PlayerNetSpawner.isOnline)
            {
                centroid += (Vector2)controllers[i].GetGraphicsTransformPosition() * tmpMass;
            }
            else
            {
                centroid += (Vector2)controllers[i].GetTransformPosition() * tmpMass;
            }
            massTotal += tmpMass;
        }
        centroid /= massTotal;
    }


    /// <summary>
    /// Recomputes the targets and the offset target immediately, outside the Update cycle, without
    /// applying influences.
    /// </summary>
    public void ForceUpdateCameraTarget()
    {
		GetPlayerTargets();
		// Update Camera offset direction
		UpdateNormalBehaviorCameraTarget();
	}

	/// <summary>
	/// Swaps a followed controller for another while keeping its accumulated weight entry.
	/// </summary>
	public void UpdatePlayerTarget(Custom2DController target, Custom2DController newTarget)
	{
		targetControllers.Remove(target);

        MagicGameObject.AddUniqueList(targetControllers, newTarget);
        foreach (TargetAndWeight t in currentTargetsAndWeight)
		{
			if (t.target == target)
			{
				t.target = newTarget;
			}
		}
	}

	// Movements
	public void SetAllMovementMultiplier(float t)
	{
		allMovementMultiplier.x = t;
		allMovementMultiplier.y = t;
	}

	public void SetAllMovementMultiplier(Vector2 t)
	{
		allMovementMultiplier = t;
	}

	public void ForceRecenterOffset()
	{

        currentOffsetDirection = OffsetDirection.center;
        CurrentOffset = centerOffset;
	}

	public int InfluencesCount()
	{
		return allInfluences.Count;
	}

	/// <summary>
	/// Returns the x step, a delta rather than a position, for the selected mode. Damp and
	/// CustomSpring carry camVelocity.x between frames and ignore ratioMax and the curve. Any other
	/// mode value falls back to Simple. GetNextVerticalMove mirrors this on y.
	/// </summary>
	private float GetNextHorizontalMove(float current, float targetX, float ratioMax)
	{
		switch (movementType)
		{
			case MovementType.Simple:
			default:
				return SimpleMovement(current, targetX, springStrength.x, ratioMax, speedDependingOnDistX);

			case MovementType.Lerp:
                return LerpMovement(current, targetX, springStrength.x, ratioMax, speedDependingOnDistX);

            case MovementType.Damp:
				return SmoothDampMovement(current, targetX, ref camVelocity.x, springStrength.x);

			case MovementType.CustomSpring:
				return CriticallyDampedSpring(current, targetX, ref camVelocity.x, springStrength.x);

            case MovementType.MoveTowards:
                return MoveToward(current, targetX, springStrength.x, ratioMax, speedDependingOnDistX);
        }
	}

	private float GetNextVerticalMove(float current, float targetY, float ratioMax)
	{
		switch (movementType)
		{
			case MovementType.Simple:
			default:
				{
					return SimpleMovement(current, targetY, springStrength.y, ratioMax, speedDependingOnDistY);
				}


			case MovementType.Lerp:
                return LerpMovement(current, targetY, springStrength.y, ratioMax, speedDependingOnDistY);

            case MovementType.Damp:
				return SmoothDampMovement(current, targetY, ref camVelocity.y, springStrength.y);

			case MovementType.CustomSpring:
				return CriticallyDampedSpring(current, targetY, ref camVelocity.y, springStrength.y);

            case MovementType.MoveTowards:
                return MoveToward(current, targetY, springStrength.y, ratioMax, speedDependingOnDistY);
        }
	}

	/// <summary>
	/// Returns the z delta for a zoom handler: SmoothStep from current toward target, with t equal
	/// to strength times the Z curve at ratio. SmoothStep clamps t to 0..1. A NaN ratio reads the
	/// curve at 0.
	/// </summary>
	public float GetZNextMove(float current, float target, float strength, float ratio)
	{
		if (float.IsNaN(ratio))
			ratio = 0;

		return Mathf.SmoothStep(current, target, strength * speedDependingOnDistZ.Evaluate(ratio)) - current;
	}

	/// <summary>
	/// t = 50 * SpecialDeltaTime * strength * curve(ratioMax), clamped to 0..1 and eased by
	/// SmoothStep. At 60 fps with strength 1 and a curve value of 0.1, t is about 0.083, which
	/// eases to about 0.02, so the step covers about 2% of the gap.
	/// </summary>
	private float SimpleMovement(float current, float target, float strength, float ratioMax, AnimationCurve curve)
	{
		return Mathf.SmoothStep(current, target, 50 * TimeManager.SpecialDeltaTime * strength * curve.Evaluate(ratioMax)) - current;
	}

    /// <summary>
    /// Moves a fixed strength * curve units per call, independent of frame time, and never passes
    /// the target.
    /// </summary>
    private float MoveToward(float current, float target, float strength, float ratioMax, AnimationCurve curve)
    {
        return Mathf.MoveTowards(current, target, strength * curve.Evaluate(ratioMax)) - current;
    }

    /// <summary>
    /// Covers strength * curve of the remaining gap per call; Lerp clamps that to the whole gap.
    /// </summary>
    private float LerpMovement(float current, float target, float strength, float ratioMax, AnimationCurve curve)
    {
        return Mathf.Lerp(current, target, strength * curve.Evaluate(ratioMax)) - current;
    }

    /// <summary>
    /// Smooth time is 10 / strength seconds, for example 2 seconds at strength 5. SmoothDamp
    /// updates velocity by reference.
    /// </summary>
    private float SmoothDampMovement(float current, float target, ref float velocity, float strength)
	{
		return Mathf.SmoothDamp(current, target, ref velocity, 10 / strength) - current;
	}

	/// <summary>
	/// Spring with stiffness strength and damping 2 * sqrt(strength), integrating velocity first
	/// and then position. Example: strength 4, gap 10, velocity 0 and dt 0.02 give acceleration 40,
	/// velocity 0.8 and a step of 0.016. A NaN or infinite velocity is reset to 0 first.
	/// </summary>
	private float CriticallyDampedSpring(float current, float target, ref float velocity, float strength)
	{
		if (float.IsNaN(velocity) || float.IsInfinity(velocity))
		{
			velocity = 0;
		}

		float	objectToMove = target - current;
		float	vtmp = objectToMove * strength;
		float	vtmp2 = -velocity * 2 * Mathf.Sqrt(strength);

		float	vtmp3 = vtmp + vtmp2;

		velocity += vtmp3 * TimeManager.SpecialDeltaTime;

		float	movement = velocity * TimeManager.SpecialDeltaTime;
		return movement;
	}

	// Refreshes values
	private void RefreshViewPortValues()
	{
		// Projects the four viewport corners onto the world plane z = 0, using the main camera's
		// distance to that plane, and stores the absolute width and height.
		float camPositionZ = Magic.Visual.ArtSettingManager.MainCamera.transform.position.z;

		ViewportBottomLeft = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0f, 0f, -camPositionZ));
		ViewportBottomRight = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1f, 0f, -camPositionZ));
		ViewportUpLeft = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0f, 1f, -camPositionZ));
		ViewportUpRight = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1f, 1f, -camPositionZ));
		ViewportSize = new Vector2(Mathf.Abs(ViewportUpRight.x - ViewportBottomLeft.x), Mathf.Abs(ViewportUpRight.y - ViewportBottomLeft.y));
	}

	// Set Transform
	public void SetPosition(Vector3 newPosition)
	{
		if (MagicGeometry.IsValid(newPosition))
			transform.position = newPosition;
	}

	/// <summary>
	/// Rejects invalid vectors and, while CanDezoom is false, keeps z from going lower. When z goes
	/// up, for each axis where the target lies toward a blocked side, the root shifts by half the
	/// size lost so that side's view edge stays put. A view shrinking from 40 to 36 wide moves the
	/// camera 2 units toward the blocked side.
	/// </summary>
	public void SetZoomDezoomLocalPosition(Vector3 newPosition)
	{
		if (MagicGeometry.IsValid(newPosition))
		{
			bool backward = newPosition.z > zoomDezoomHandler.localPosition.z;
			bool forward = newPosition.z < zoomDezoomHandler.localPosition.z;

			if (!CanDezoom && forward)
			{
				newPosition.z = zoomDezoomHandler.localPosition.z;
			}
			zoomDezoomHandler.localPosition = newPosition;

			if (backward)
			{
				Vector3 currentTargetOnCam = cameraPosTarget - GetPosition();



				// The playground camera has already moved with the handler, so these corners
				// describe the new view, while ViewportSize still holds the size from the last
				// refresh.
				Vector3 bottomLeftView = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0f, 0f, -cameraCompPlayground.transform.position.z));
				Vector3 topRightView = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1f, 1f, -cameraCompPlayground.transform.position.z));
				Vector2 currentViewportSize = new Vector2(topRightView.x - bottomLeftView.x, topRightView.y - bottomLeftView.y);

				Vector2 differenceBetweenNewandPrevious = ViewportSize - currentViewportSize;

				if (currentTargetOnCam.x > 0 && BlockedRight)
				{
					SetPosition(GetPosition() + Vector3.right * (differenceBetweenNewandPrevious.x * .5f));
				}
				else if (currentTargetOnCam.x < 0 && BlockedLeft)
				{
					SetPosition(GetPosition() + Vector3.left * (differenceBetweenNewandPrevious.x * .5f));
				}

                if (currentTargetOnCam.y > 0 && BlockedUp)
                {
                    SetPosition(GetPosition() + Vector3.up * (differenceBetweenNewandPrevious.y * .5f));
                }
				else if (currentTargetOnCam.y < 0 && BlockedDown)
                {
                    SetPosition(GetPosition() + Vector3.down * (differenceBetweenNewandPrevious.y * .5f));
                }
			}
		}
	}

	/// <summary>
	/// Unlike the other handler setters, this one has no CanDezoom clamp.
	/// </summary>
	public void SetCameraFrameZoomLocalPosition(Vector3 newPosition)
	{
		if (MagicGeometry.IsValid(newPosition))
			cameraZoomHandler.localPosition = newPosition;
	}

	/// <summary>
	/// Same rules as SetZoomDezoomLocalPosition, applied to multiPlayerEffectsHandler.
	/// </summary>
	public void SetMultiplayerLocalPosition(Vector3 newPosition)
	{
		if (MagicGeometry.IsValid(newPosition))
		{
			bool backward = newPosition.z > multiPlayerEffectsHandler.localPosition.z;
			bool forward = newPosition.z < multiPlayerEffectsHandler.localPosition.z;

            if (forward && !CanDezoom)
            {
                newPosition.z = multiPlayerEffectsHandler.localPosition.z;
            }

            multiPlayerEffectsHandler.localPosition = newPosition;

			if (backward)
			{
				Vector3 currentTargetOnCam = cameraPosTarget - GetPosition();
				Vector3 bottomLeftView = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0f, 0f, -cameraCompPlayground.transform.position.z));
				Vector3 topRightView = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1f, 1f, -cameraCompPlayground.transform.position.z));
				Vector2 currentViewportSize = new Vector2(topRightView.x - bottomLeftView.x, topRightView.y - bottomLeftView.y);

				Vector2 differenceBetweenNewandPrevious = ViewportSize - currentViewportSize;

				if (currentTargetOnCam.x > 0 && BlockedRight)
				{
					SetPosition(GetPosition() + Vector3.right * (differenceBetweenNewandPrevious.x * .5f));
				}
				else if (currentTargetOnCam.x < 0 && BlockedLeft)
				{
					SetPosition(GetPosition() + Vector3.left * (differenceBetweenNewandPrevious.x * .5f));
				}

				if (currentTargetOnCam.y > 0 && BlockedUp)
				{
					SetPosition(GetPosition() + Vector3.up * (differenceBetweenNewandPrevious.y * .5f));
				}
				else if (currentTargetOnCam.y < 0 && BlockedDown)
				{
					SetPosition(GetPosition() + Vector3.down * (differenceBetweenNewandPrevious.y * .5f));
				}
			}
		}
	}

	/// <summary>
	/// Stores the world position in the cinematic handler as a plain difference from the root's
	/// position.
	/// </summary>
	public void SetCinePosition(Vector3 newPosition)
	{
		if (toolAndCineOffsetHandler && MagicGeometry.IsValid(newPosition))
		{
			toolAndCineOffsetHandler.localPosition = newPosition - transform.position;
		}
	}
	/// <summary>
	/// While CanDezoom is false, z may only stay the same or rise.
	/// </summary>
	public void SetCineLocalPosition(Vector3 newLocalPosition)
	{
		if (toolAndCineOffsetHandler && MagicGeometry.IsValid(newLocalPosition))
		{
			if (!CanDezoom)
			{
				if(newLocalPosition.z < toolAndCineOffsetHandler.localPosition.z)
				{
					newLocalPosition.z = toolAndCineOffsetHandler.localPosition.z;
				}
			}
			toolAndCineOffsetHandler.localPosition = newLocalPosition;
		}
	}

	public Vector3 GetPosition(bool withDezoomHandler = true)
	{
		return transform.position;
	}

	public Vector3 GetCineLocalPosition()
	{
		return toolAndCineOffsetHandler.localPosition;
	}

	public Vector3 GetCinePosition()
	{
		return toolAndCineOffsetHandler.position;
	}

	public void SetRotation(Quaternion newRot)
	{
		transform.rotation = newRot;
	}

	/// <summary>
	/// RotateTowards with a 360-degree limit always reaches newRot, so this sets the handler's
	/// local rotation to newRot.
	/// </summary>
	public void SetCineRotation(Quaternion newRot)
	{
		if (toolAndCineOffsetHandler)
		{
			toolAndCineOffsetHandler.localRotation = Quaternion.RotateTowards(GetRotation(), newRot, 360);
		}
	}

	public void SetCineLocalRotation(Quaternion newLocalRot)
	{
		if (toolAndCineOffsetHandler)
		{
			toolAndCineOffsetHandler.localRotation = newLocalRot;
		}
	}

	public Quaternion GetRotation()
	{
		return transform.rotation;
	}

	public Quaternion GetCineLocalRotation()
	{
		return toolAndCineOffsetHandler.localRotation;
	}

	// Next frame forces using movement multiplier
	public static void ChangeAllMovementMultiplier(float firstVal, float neededVal, float duration, AllMov type = AllMov.both, bool highPrio = false)
	{
        // A high-priority call sets the latch below. Normal calls are then ignored until a ramp
        // finishes or BugCheck clears the latch.
        if (highPrio)
        {
            singleton.lastChangeWasHighPrio = true;
        }
        if (singleton.lastChangeWasHighPrio && !highPrio)
        {
            return;
        }
        // both is split into two per-axis coroutines so either axis can later be replaced alone.
        // None falls into the both case.
        switch (type)
        {
            case AllMov.both:
            default:
                if (singleton.changeAllMovementX != null)
                {
                    singleton.StopCoroutine(singleton.changeAllMovementX);
                }

                if (singleton.changeAllMovementY != null)
                {
                    singleton.StopCoroutine(singleton.changeAllMovementY);
                }

                singleton.changeAllMovementX = singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, AllMov.x));
                singleton.changeAllMovementY = singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, AllMov.y));
                break;

            case AllMov.x:
                if (singleton.changeAllMovementX != null)
                {
                    singleton.StopCoroutine(singleton.changeAllMovementX);
                }
                singleton.changeAllMovementX = singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, type));
                break;

            case AllMov.y:
                if (singleton.changeAllMovementY != null)
                {
                    singleton.StopCoroutine(singleton.changeAllMovementY);
                }
                singleton.changeAllMovementY = singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, type));
                break;
        }
    }

	/// <summary>
	/// Sets firstVal at once, then advances by fixedDeltaTime per fixed update; over 2 seconds at
	/// 0.02 that is 100 steps, the first at ratio 0.01. It ends on neededVal exactly, clears its
	/// handle so IsMovementChangeRunning reports false, and releases the high-priority latch.
	/// </summary>
	private static IEnumerator ChangeAllMovementMultiplierCoroutine(float firstVal, float neededVal, float duration, AllMov type = AllMov.both)
	{
		float time = 0.0f;
        EffectiveSetMultiplierValue(type, firstVal);

        while (time < duration)
		{
			time += Time.fixedDeltaTime;
			float ratio = Mathf.Clamp(time / duration, 0f, 1f);
			float effectiveValue = firstVal + ratio * (neededVal - firstVal);
			EffectiveSetMultiplierValue(type, effectiveValue);
			yield return singleton.wait;
		}

		EffectiveSetMultiplierValue(type, neededVal);

        DisableMoveMultiplierCoroutine(type);

        if (singleton.lastChangeWasHighPrio)
        {
            singleton.lastChangeWasHighPrio = false;
        }
    }

    /// <summary>
    /// A non-null handle counts as running. Handles are cleared when their coroutine ends or by
    /// StopMovementBehaviorCoroutine.
    /// </summary>
    public static bool IsMovementChangeRunning(AllMov type)
    {
        switch (type)
        {
            case AllMov.both:
            default:
                return singleton.changeAllMovementX != null || singleton.changeAllMovementY != null;
            case AllMov.x:
                return singleton.changeAllMovementX != null;
            case AllMov.y:
                return singleton.changeAllMovementY != null;
        }
    }

    /// <summary>
    /// Forgets the handle or handles for the axis, so IsMovementChangeRunning reads false for it.
    /// </summary>
    private static void DisableMoveMultiplierCoroutine(AllMov type)
    {
        switch(type)
        {
            case AllMov.both:
            default:
                singleton.changeAllMovementX = null;
                singleton.changeAllMovementY = null;
                break;
            case AllMov.x:
                singleton.changeAllMovementX = null;
                break;
            case AllMov.y:
                singleton.changeAllMovementY = null;
                break;
        }
        
    }

    /// <summary>
    /// Writes one axis and keeps the other. both writes the same value to both axes.
    /// </summary>
    private static void EffectiveSetMultiplierValue(AllMov type, float effectiveValue)
    {
        switch(type)
        {
            case AllMov.both:
            default:
                singleton.SetAllMovementMultiplier(effectiveValue);
                break;
            case AllMov.x:
                Vector2 multiplier = singleton.GetAllMovementMultiplier();
                multiplier.x = effectiveValue;
                singleton.SetAllMovementMultiplier(multiplier);
                break;
            case AllMov.y:
                multiplier = singleton.GetAllMovementMultiplier();
                multiplier.y = effectiveValue;
                singleton.SetAllMovementMultiplier(multiplier);
                break;
        }
    }

    /// <summary>
    /// Queues a step that this frame's LateUpdate applies after the speed cap.
    /// </summary>
    public void AddCameraMovement(Vector2 mov)
	{
		movementToAddNextFrame += mov;
	}

	public void ResetMovementToAddNextFrame()
	{
		movementToAddNextFrame = Vector2.zero;
	}

    /// <summary>
    /// Also records the step's direction for the falling-offset test.
    /// </summary>
    public void ApplyCurrentFrameForces()
	{
		SetPosition(GetPosition() + (Vector3)movementToAddNextFrame);
        lastNormalizedMovement = movementToAddNextFrame.normalized;
        movementToAddNextFrame = Vector2.zero;
	}

	/// <summary>
	/// While CanDezoom is false, the child camera's z may not go lower.
	/// </summary>
	public void SetCameraCompLocalPosition(Vector3 newLocalPosition)
	{
		if (cameraComp && cameraCompPlayground && MagicGeometry.IsValid(newLocalPosition))
		{
			bool forward = newLocalPosition.z < cameraComp.transform.localPosition.z;

			if (!CanDezoom && forward)
			{
				newLocalPosition.z = cameraComp.transform.localPosition.z;
			}
			cameraComp.transform.localPosition = newLocalPosition;
		}
	}
	public void SetCameraCompPosition(Vector3 newPosition)
	{
		if (cameraComp && MagicGeometry.IsValid(newPosition))
			cameraComp.transform.position = newPosition;
	}

	public void SetCameraCompLocalRotation(Quaternion newLocalRot)
	{
		if (cameraComp)
			cameraComp.transform.localRotation = newLocalRot;
	}
	public void SetCameraCompRotation(Quaternion newRot)
	{
		if (cameraComp)
			cameraComp.transform.rotation = newRot;
	}

	public Vector3 GetCameraCompPosition()
	{
		if (cameraComp)
			return cameraComp.transform.position;
		return Vector3.zero;
	}
	public Quaternion GetCameraCompRotation()
	{
		if (cameraComp)
			return cameraComp.transform.rotation;
		return Quaternion.identity;
	}

	public Vector3 GetCameraCompLocalPosition()
	{
		if (cameraComp)
			return cameraComp.transform.localPosition;
		return Vector3.zero;
	}
	public Quaternion GetCameraCompLocalRotation()
	{
		if (cameraComp)
			return cameraComp.transform.localRotation;
		return Quaternion.identity;
	}

	public GameObject GetCameraCompGo()
	{
		if (cameraComp)
			return cameraComp.gameObject;
		return null;
	}

	/// <summary>
	/// Returns 60 when no camera is linked.
	/// </summary>
	public float GetCameraCompEffectiveFieldOfView()
	{
		if (cameraComp)
			return cameraComp.fieldOfView;
		return 60f;
	}

	public void SetCameraCompEffectiveFieldOfView(float newVal)
	{
		if (cameraComp)
			cameraComp.fieldOfView = newVal;
	}

	public Vector2 GetAllMovementMultiplier()
	{
		return allMovementMultiplier;
	}

    public float GetMaxAllMovementMultiplier()
    {
        return Mathf.Max(allMovementMultiplier.x, allMovementMultiplier.y);
    }

    /// <summary>
    /// None returns 1. both returns the larger of the two axes.
    /// </summary>
    public float GetAllMovementMultiplier(AllMov allmove)
    {
        switch(allmove)
        {
            case AllMov.both:
            default:
                return GetMaxAllMovementMultiplier();
            case AllMov.x:
                return GetAllMovementMultiplier().x;
            case AllMov.y:
                return GetAllMovementMultiplier().y;
            case AllMov.None:
                return 1;
        }
    }

	public void DisableCameraComp()
	{
		if (cameraComp)
		{
			cameraComp.enabled = false;
		}
	}

	public void EnableCameraComp()
	{
		if (cameraComp)
		{
			cameraComp.enabled = true;
		}
	}
	/// <summary>
	/// Invalid vectors are ignored. While GetCamTargetInUpdate is true, Update overwrites this
	/// target on the next frame.
	/// </summary>
	public void SetCamTarget(Vector3 newTarget)
	{
		if (MagicGeometry.IsValid(newTarget))
			cameraPosTarget = newTarget;
	}

	public Vector3 GetCamTarget()
	{
		return cameraPosTarget;
	}
	public Vector3 GetCamTargetBeforeInfluence()
	{
		return cameraPosTargetBeforeInfluence;
	}

	public void AddInfluence(InfluenceTarget target)
	{
        MagicGameObject.AddUniqueList(allInfluences, target);
    }

	public void RemoveInfluence(InfluenceTarget target)
	{
		allInfluences.Remove(target);
	}

	public void ClearAllInfluences()
	{
		allInfluences.Clear();
	}

    /// <summary>
    /// Returns null without starting anything for a null target.
    /// </summary>
    public Coroutine FadeInfluence(InfluenceTarget target, float targetValue, float time, bool removeAtEnd = false, AnimationCurve curve = null)
    {
        if (target != null)
        {
            return StartCoroutine(InfluenceRun(target, targetValue, time, removeAtEnd, curve));
        }
        return null;
    }

    /// <summary>
    /// Lerps the weight from its value at start to targetValue over time seconds of Time.deltaTime,
    /// through the optional curve at normalized time. It ends on targetValue exactly and removes
    /// the influence if asked.
    /// </summary>
    private IEnumerator InfluenceRun(InfluenceTarget target, float targetValue, float time, bool removeAtEnd = false, AnimationCurve curve = null)
    {
        float currentTime = 0f;
        float baseValue = target.influence;
        while (currentTime < time)
        {
            if (curve != null)
            {
                target.influence = Mathf.Lerp(baseValue, targetValue, curve.Evaluate(currentTime / time));
            }
            else
            {
                target.influence = Mathf.Lerp(baseValue, targetValue, currentTime / time);
            }
            currentTime += Time.deltaTime;
            yield return null;
        }

        target.influence = targetValue;

        if (removeAtEnd)
        {
            RemoveInfluence(target);
        }
    }

    /// <summary>
    /// Adds noRandomCamArtSetting as a direct art setting; FadeInRandomMove fades that same setting
    /// back out.
    /// </summary>
    public void FadeOutRandomMove()
    {
        SingletonMagic<ArtSettingManager>.singleton.AddDirectArtSetting(noRandomCamArtSetting, false);
    }

    public void FadeInRandomMove()
    {
        SingletonMagic<ArtSettingManager>.singleton.FadeOutDirectArtSetting(noRandomCamArtSetting);
    }

    /// <summary>
    /// Tests against the corners cached by the last RefreshViewPortValues.
    /// </summary>
    public bool IsInCamera(Vector3 pointToTest)
    {
        return MagicGeometry.isInsideSquareV2(ViewportUpRight, ViewportUpLeft, ViewportBottomRight, pointToTest);
    }

	/// <summary>
	/// Builds a rectangle of ViewportSize times scale centred on the playground camera's x and y.
	/// Scale 1.2 on a 40 by 22.5 view tests a 48 by 27 area.
	/// </summary>
	public bool IsInCameraScaled(Vector3 pointToTest, float scale = 1f)
    {
		Vector2 viewportUpRight = new Vector2(ViewportSize.x * scale * .5f + cameraCompPlayground.transform.position.x, ViewportSize.y * scale * .5f + cameraCompPlayground.transform.position.y);
		Vector2 viewportUpLeft = new Vector2(cameraCompPlayground.transform.position.x - ViewportSize.x * scale * .5f, ViewportSize.y * scale * .5f + cameraCompPlayground.transform.position.y);
		Vector2 viewportBottomRight = new Vector2(ViewportSize.x * scale * .5f + cameraCompPlayground.transform.position.x, cameraCompPlayground.transform.position.y - ViewportSize.y * scale * .5f);
        return MagicGeometry.isInsideSquareV2(viewportUpRight, viewportUpLeft, viewportBottomRight, pointToTest);
    }

    /// <summary>
    /// Returns the camera to a level-start state. It stops shakes, influences, blocks, cinematic
    /// coroutines and fight zoom, restores every flag, timer value and handler to its default, and
    /// sends CameraInit at the end. It needs a CameraSwitching object in the scene.
    /// </summary>
    public void InitializeCamera(object obj = null)
    {
        if (!cameraSwitching)
        {
            cameraSwitching = FindObjectOfType<CameraSwitching>();
        }
        cameraSwitching.enabled = true;
        cameraSwitching.ResetChangesFromTrigger(0f);
        cameraSwitching.StopCineCoroutines(true);

        ShakeCam.ShakeCamInstance.StopCamShake();

        InfluenceCameraTrigger.StopInfluenceAll();

        StopBlockPosition();

        FightZoom.StopZoomInstant();
        ClearAllInfluences();

        followX = 1f;
        followY = 1f;
        
        CameraPath.UseCameraPath = true;
        CurrentOffset = centerOffset;
        EnabledMovementBehavior = true;
        TeleportOffCamPlayers = true;
        GetCamTargetInUpdate = true;
        AlwaysCenterOffset = false;
        GetPlayersInUpdate = true;
        displayPlayerOffCameraWarning = true;
        railActive = false;
        CanDezoom = true;
        UseSafeZone = true;
        lastChangeWasHighPrio = false;

        ClearPlayerOffCamList();
        SetAllMovementMultiplier(1f);
        SafeZoneSizeRatio = 1f;

        timeSinceNoFrames = 0f;
        influenceCooldown = 0f;

        multiPlayerZOffsetOverrideFromTrigger = -1;
        multiPlayerZMinimumOffsetOverrideFromTrigger = 0;
        multiPlayerDezoomSpeedOverrideFromTrigger = -1;
        multiPlayerZoomSpeedOverrideFromTrigger = -1;

        movementToAddNextFrame = Vector2.zero;
        RefreshViewPortValues();
        // Zero makes the next LateUpdate skip its follow step once.
        lastCameraTarget = Vector3.zero;
        camVelocity = Vector2.zero;

        // The setter also pushes the aspect-corrected angle to the playground camera.
        DesiredFieldOfView = GlobalGameParam.singleton.normalCameraFoV;

        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, normalZValue);
        SetCameraCompLocalRotation(Quaternion.identity);
        cameraComp.transform.localPosition = Vector3.zero;
        SetRotation(Quaternion.identity);
        // CanDezoom was set true above, so this reset of the handler's z to 0 is not clamped.
        SetMultiplayerLocalPosition(Vector3.zero);

        currentTargetsAndWeight.Clear();

        zoomDezoomHandler.localPosition = Vector3.zero;

        DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Clear();

        cameraZoomHandler.localPosition = Vector3.zero;

        if (toolAndCineOffsetHandler)
        {
            toolAndCineOffsetHandler.localPosition = Vector3.zero;
        }
        // If the desired value is 0 or -1, the normal angle comes from the global parameter;
        // otherwise it follows the desired value just set.
        if(DesiredFieldOfView == 0 || DesiredFieldOfView == -1)
        {
            NormalDesiredFieldOfView = GlobalGameParam.singleton.normalCameraFoV;
        }
        else
        {
            NormalDesiredFieldOfView = DesiredFieldOfView;
        }

        MaxTimeOffCam = GlobalGameParam.singleton.normalTimeBeforeDeathPlayerOffCam;
        canTakeInterpolateTriggerDuringCine = false;
        canTakeCameraFrameDuringCine = true;

        CameraTeleportEvenFirstPlayerOff = true;

        PlayerOffCamAreKilled = false;

        NoOffCamCheck = false;

        cameraComp.transform.localPosition = Vector3.zero;


        EventManager.SendMessage(CustomMessage.CameraInit);
    }

    /// <summary>
    /// Treats v as a vertical angle at 16:9, converts it to the horizontal angle that gives, and
    /// returns the vertical angle that keeps that horizontal angle at the current aspect. For 60
    /// degrees on a 4:3 screen, the horizontal angle is about 91.5 and the result about 75.2; at
    /// 16:9 it stays 60. The result is clamped to 1..360.
    /// </summary>
    internal static float FromDesiredFovToEffectiveFov(float v, Camera cameraCompL)
    {
        float aspectNow = cameraCompL.pixelWidth / (float)cameraCompL.pixelHeight;
        float vInRadian = v * Mathf.Deg2Rad;

        float desiredVHorizontalFoV = 2 * Mathf.Atan(Mathf.Tan(vInRadian * .5f) * normalAspect);
        float effectiveVFov = 2 * Mathf.Atan(Mathf.Tan(desiredVHorizontalFoV * .5f) / aspectNow);

        return Mathf.Clamp(effectiveVFov * Mathf.Rad2Deg, 1, 360);// Return Value
    }

    /// <summary>
    /// Enables or disables every Camera that GetComponentsInChildren finds under the singleton,
    /// which covers active objects only.
    /// </summary>
    public static void ActivateAllCameraComponent(bool activate)
	{
		Camera[] childrenCam = SingletonNoEdit<PlayerCamera>.singleton.GetComponentsInChildren<Camera>();
		for (int i = 0; i < childrenCam.Length; ++i)
		{
			childrenCam[i].enabled = activate;
		}


	}

	/// <summary>
	/// Camera.allCameras lists enabled cameras, so this disables all of them and then enables the
	/// given one.
	/// </summary>
	public static void ActivateOnlyThisCamera(Camera currentCamera)
	{

		foreach(Camera alreayCamFound in Camera.allCameras)
		{
			alreayCamFound.enabled = false;
		}

		currentCamera.enabled = true;


	}

	public static void ActivateOnlyNormalPlayerCamera()
	{
		if (SingletonNoEdit<PlayerCamera>.singleton.cameraComp)
		{
			foreach (Camera alreayCamFound in Camera.allCameras)
			{
				alreayCamFound.enabled = false;
			}
			SingletonNoEdit<PlayerCamera>.singleton.cameraComp.enabled = true;
		}


	}

	/// <summary>
	/// Each fixed step, until the root is within 1 unit of end in x and y or maxDuration passes,
	/// eases the child camera's local offset toward zero and queues a push for LateUpdate. With
	/// constantMvmt the push is speed units toward end; otherwise it is the gap times speed, with
	/// gaps under 10 units pushed as if 10 units away.
	/// </summary>
	public static IEnumerator MoveCameraToTargetPhysic(Vector3 end, float speed, bool constantMvmt, bool disablePlayerCollidersDuringTransition, float maxDuration)
	{
		float effectiveSpeed = speed;
		float time = 0f;
		Vector2 startToEnd = (Vector2)(end - SingletonNoEdit<PlayerCamera>.singleton.transform.position);
		while (startToEnd.sqrMagnitude > 1 && time < maxDuration)
		{
			time += Time.fixedDeltaTime;
			startToEnd = (Vector2)(end - SingletonNoEdit<PlayerCamera>.singleton.transform.position);
			{
				SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localPosition = Vector3.Lerp(SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localPosition, Vector3.zero, effectiveSpeed);

				Vector2 force = Vector2.zero;
				if(constantMvmt)
				{
					force = startToEnd.normalized * effectiveSpeed;
				} else
				{
					force = startToEnd.magnitude < 10 ? startToEnd.normalized * 10 * effectiveSpeed : startToEnd * effectiveSpeed;
				}
				SingletonNoEdit<PlayerCamera>.singleton.AddCameraMovement(force);

			}
			yield return singleton.wait;
		}
	}

	/// <summary>
	/// Stops the timed enable coroutine, forgets the multiplier ramp handles and sets both
	/// multipliers to 1.
	/// </summary>
	public static void StopMovementBehaviorCoroutine()
	{
		if (singleton.changeEnabledMovement != null)
		{
			singleton.StopCoroutine(singleton.changeEnabledMovement);
		}
		DisableMoveMultiplierCoroutine(AllMov.both);
        DisableMoveMultiplierCoroutine(AllMov.x);
        DisableMoveMultiplierCoroutine(AllMov.y);
		EffectiveSetMultiplierValue(AllMov.both, 1f);
	}
	/// <summary>
	/// Replaces any running timed enable with a new one.
	/// </summary>
	public static void EnabledMovementBehaviorTimed(bool firstVal, bool neededVal, float duration, float blendDurationAfter = 0f)
	{
		if (singleton.changeEnabledMovement != null)
		{
			singleton.StopCoroutine(singleton.changeEnabledMovement);
		}
		singleton.changeEnabledMovement = singleton.StartCoroutine(ChangeEnabledMovementCoroutine(firstVal, neededVal, duration,blendDurationAfter));
	}

	/// <summary>
	/// Holds firstVal for duration seconds, reasserting it every fixed step so other writers are
	/// overridden, then sets neededVal. With blendDurationAfter above 0 it also ramps both
	/// multipliers between 1 and 0 to match, so false then true ramps from 0 to 1.
	/// </summary>
	private static IEnumerator ChangeEnabledMovementCoroutine(bool firstVal, bool neededVal, float duration, float blendDurationAfter = 0f)
	{
		singleton.EnabledMovementBehavior = firstVal;
		float time = 0.0f;
		while (time < duration)
		{
			time += Time.fixedDeltaTime;
			{
				singleton.EnabledMovementBehavior = firstVal;
			}
			yield return singleton.wait;
		}
		singleton.EnabledMovementBehavior = neededVal;

		if (blendDurationAfter > 0)
		{
			PlayerCamera.ChangeAllMovementMultiplier(
				firstVal ? 1 : 0,
				neededVal ? 1 : 0,
				blendDurationAfter);
		}
	}

	public static void ChangeTeleportOffCamPlayers(bool firstVal, bool neededVal, float duration)
	{
		if (singleton.changeTeleportOffCamPlayers != null)
		{
			singleton.StopCoroutine(singleton.changeTeleportOffCamPlayers);
		}
		singleton.changeTeleportOffCamPlayers = singleton.StartCoroutine(ChangeTeleportOffCamPlayersCoroutine(firstVal, neededVal, duration));
	}

	/// <summary>
	/// Same hold-then-switch pattern for TeleportOffCamPlayers; a false value goes through the
	/// clearing setter each step.
	/// </summary>
	private static IEnumerator ChangeTeleportOffCamPlayersCoroutine(bool firstVal, bool neededVal, float duration)
	{
		singleton.TeleportOffCamPlayers = firstVal;
		float time = 0.0f;
		while (time < duration)
		{
			time += Time.fixedDeltaTime;
			{
				singleton.TeleportOffCamPlayers = firstVal;
			}
			yield return singleton.wait;
		}
		singleton.TeleportOffCamPlayers = neededVal;
	}

	/// <summary>
	/// Shows the black art-setting object. FadeOutCamera and StopFadeInCamera both hide it.
	/// </summary>
	public void FadeInCamera()
	{
		blackDirectArtSetting.SetActive(true);
	}

	public void StopFadeInCamera()
	{
		blackDirectArtSetting.SetActive(false);
	}

	public void FadeOutCamera()
	{
		blackDirectArtSetting.SetActive(false);
	}

	/// <summary>
	/// With gcCollect, a forced full collection runs loadingFadeTime seconds later.
	/// </summary>
	public void FadeOutThenInCamera(bool gcCollect = false)
	{
		if (fadeOutThenInActivable)
		{
			fadeOutThenInActivable.Activate();
		}
		if (gcCollect)
		{
			MagicUtility.RunAfter(this, () =>
			{
				System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
			}, GlobalGameParam.singleton.loadingFadeTime * 1);
		}
	}

	public void LongFadeOutThenInCamera()
	{
		if (longFadeOutThenInActivable)
		{
			longFadeOutThenInActivable.Activate();
		}
	}

	public void ActivateCamera()
	{
		ActivateCamera(cameraComp);
	}

	/// <summary>
	/// Also makes it ArtSettingManager.MainCamera, whose z RefreshViewPortValues reads.
	/// </summary>
	public static void ActivateCamera(Camera cam)
	{
		if (cam)
		{
			cam.gameObject.SetActive(true);
			cam.enabled = true;
			ArtSettingManager.MainCamera = cam.gameObject;
		}
	}

    /// <summary>
    /// True only while a block coroutine has started and StopBlockPosition has not run since.
    /// </summary>
    public bool IsCameraBlocked()
    {
        return blockCameraTo != null && blockCameraRunning;
    }

	public void BlockCameraPositionTo(Vector3 position, bool finalPos = false)
	{
		if (blockCameraTo != null)
		{
			StopCoroutine(blockCameraTo);
		}

		blockCameraTo = StartCoroutine(BlockPositionTo(position, finalPos));
	}

	/// <summary>
	/// Invoke finds StopBlockPosition by name, so renaming that method silently breaks this timed
	/// release.
	/// </summary>
	public void BlockCameraPositionTo(Vector3 position, float duration)
	{
		BlockCameraPositionTo(position);
        Invoke("StopBlockPosition", duration);
	}

    public void StopBlockPosition()
    {
        if (blockCameraTo != null)
        {
            StopCoroutine(blockCameraTo);
        }
        blockCameraRunning = false;
    }


	private Coroutine blockCameraTo;
	private bool blockCameraRunning = false;

	/// <summary>
	/// Sets the root position every frame until stopped. With finalPos, the child camera's local
	/// offset is reset each frame as well.
	/// </summary>
	private IEnumerator BlockPositionTo(Vector3 position, bool finalPos = false)
	{
        blockCameraRunning = true;
        while (true)
		{
			if (finalPos)
			{
				SetPosition(position);
                SetCameraCompLocalPosition(Vector3.zero);
            }
			else
			{
				SetPosition(position);
			}
			yield return null;
		}
	}

    public void StopCineCoroutines(bool goBackToOldValues = false)
    {
        if (cameraSwitching)
        {
            cameraSwitching.StopCineCoroutines(goBackToOldValues);
        }
    }

    public bool GetPlayersOffCamWarningVisibility()
    {
        return displayPlayerOffCameraWarning; 
    }

    /// <summary>
    /// Shows or hides the existing warning icons. Icons created later read the flag when they
    /// spawn.
    /// </summary>
    public void SetPlayersOffCamWarningVisibility(bool visibility)
    {
        displayPlayerOffCameraWarning = visibility;

        if (playersAndTimeOffCamera != null)
        {
            for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
            {
                if (playersAndTimeOffCamera[i].warningIcon)
                {
                    playersAndTimeOffCamera[i].warningIcon.SetActive(visibility);
                }
            }
        }
       
    }

    /// <summary>
    /// Sets multiPlayerZOffset from the players' spread and tracks each followed player's time off
    /// camera. After MaxTimeOffCam a player is killed when PlayerOffCamAreKilled is set, or else
    /// teleported beside the first other on-camera player on a safe place when
    /// TeleportOffCamPlayers is set. In cinematics or paused time it only zeroes the offset and
    /// prunes the list.
    /// </summary>
    public void CheckOffScreenPlayers()
    {
		if (targetControllers != null && targetControllers.Count > 0 && !CinematicManager.isInCinematic && !PauseManager.IsTimePaused)
		{
            // With a 40 by 22.5 view and the default ratios: players 25 units apart in x trigger
            // the far offset, 8 apart in x and 3 in y get the close offset, and 15 apart leave the
            // offset as it was.
            if (targetControllers.Count > 1)
            {
                int minY = 0, maxY = 0, minX = 0, maxX = 0;
                TordeLinGeometry.GetMinAndMaxXindex(targetControllers, ref minX, ref maxX);
                float minX1 = targetControllers[minX].transform.position.x;
                float maxX1 = targetControllers[maxX].transform.position.x;
                TordeLinGeometry.GetMinAndMaxYindex(targetControllers, ref minY, ref maxY);
                float minY1 = targetControllers[minY].transform.position.y;
                float maxY1 = targetControllers[maxY].transform.position.y;

                if (Mathf.Abs(minX1 - maxX1) >= screenRatioMultiPlayerDezoom * Mathf.Abs(ViewportSize.x) || Mathf.Abs(minY1 - maxY1) >= screenRatioMultiPlayerDezoom * Mathf.Abs(ViewportSize.y))
                {

                    // A trigger override of 0 or more wins over the global far offset; a negative
                    // or NaN value means no override.
                    if (MultiPlayerZOffsetOverrideFromTrigger >= 0 && !float.IsNaN(MultiPlayerZOffsetOverrideFromTrigger))
                        multiPlayerZOffset = MultiPlayerZOffsetOverrideFromTrigger;
                    else
                        multiPlayerZOffset = GlobalGameParam.singleton.zOffsetWhenPlayersFarFromEachOther;
                }
                else if (Mathf.Abs(minX1 - maxX1) < screenRatioMultiplayerZoom * Mathf.Abs(ViewportSize.x) && Mathf.Abs(minY1 - maxY1) < screenRatioMultiplayerZoom * Mathf.Abs(ViewportSize.y))
                {
                    multiPlayerZOffset = MultiPlayerZMinimumOffsetOverrideFromTrigger;
                }
            }
            else
            {
                multiPlayerZOffset = 0;
            }

            if (PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned && !NoOffCamCheck)
            {
                foreach (Custom2DController player in targetControllers)
                {
                    // Skips null players and, when CameraTeleportEvenFirstPlayerOff is false, the
                    // farthest player.
                    if (!CameraTeleportEvenFirstPlayerOff && (player == farthestTargetController) || player == null)
                        continue;

                    // Dead players and players in the Transform state never count as off camera.
                    bool newPlayerOffCam = (!player.IsDead && !IsInCamera(player.GetTransformPosition()) && !player.stateMachine.IsStateActive("Transform"));

                    if (newPlayerOffCam)
                    {
                        int indexOfPlayerAndTimeOffCam = -1;
                        for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
                        {
                            if (player == playersAndTimeOffCamera[i].player)
                            {
                                indexOfPlayerAndTimeOffCam = i;
                                break;
                            }
                        }
                        // The first off-camera frame only creates the entry with time 0. The icon
                        // and the timer start on the next frame.
                        if (indexOfPlayerAndTimeOffCam < 0)
                        {
                            PlayerAndTimeOffCamera tmp = new PlayerAndTimeOffCamera();
                            tmp.player = player;
                            tmp.time = 0;
                            playersAndTimeOffCamera.Add(tmp);
                        }
                        else
                        {
                            // Icon target: the point of the view rectangle closest to the player,
                            // pulled 10% back toward the camera. A camera at (0, 0) and a closest
                            // point of (20, 5) give (18, 4.5).
                            Vector3 newPos = new Bounds(GetCameraCompPosition(), ViewportSize).ClosestPoint(playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].player.transform.position);
                            Vector2 dir = (Vector2)newPos - (Vector2)transform.position;
                            Vector3 effectivePos = (Vector2)transform.position + 0.9f * dir;
                            if (playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon == null && !PlayerUI.GetPlayerUI().alwaysHideUI)
                            {
                                playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon = Instantiate(warningPlayerOutOfCamIconPrefab, new Vector3(effectivePos.x, effectivePos.y, 0), Quaternion.identity, transform);
                                PlayerUI.SetColorAndTextOfPlayer(playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon.GetComponentInChildren<Text>(), playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].player);

                                if (!displayPlayerOffCameraWarning)
                                {
                                    playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon.SetActive(false);
                                }
                            }
                            if (playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon)
                            {
                                // The icon eases toward that point at a rate of 5 per second of
                                // SpecialDeltaTime instead of snapping.
                                playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon.transform.position = Vector3.Lerp(playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon.transform.position, new Vector3(effectivePos.x, effectivePos.y, 0), TimeManager.SpecialDeltaTime * 5f);
                            }
                            if (playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].time >= MaxTimeOffCam)
                            {
                                if (PlayerOffCamAreKilled)
                                {
                                    if (playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon)
                                    {
                                        MagicGameObject.Destroy(playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon);
                                    }
                                    playersAndTimeOffCamera.RemoveAt(indexOfPlayerAndTimeOffCam);
                                    player.stateMachine.TransitionTo("Dead");
                                    // Returns at once, so the remaining players and
                                    // CleanPlayerOffCamList wait until the next frame.
                                    return;
                                }

								if (TeleportOffCamPlayers)
								{
									// Looks for the first other player inside the view and on a
									// safe place. If none qualifies, the entry stays with its time
									// no longer rising, and the search repeats every frame.
									for (int i = 0; i < targetControllers.Count; ++i)
									{
										if (targetControllers[i] == player)
											continue;

										// Check if player not offscreen
										if (IsInCamera(targetControllers[i].GetTransformPosition()))
										{
											Custom2DController targetController = targetControllers[i];

											if (targetController.IsOnSafePlace(true, false))
											{
												if (player.PlayerController && targetController.PlayerController)
												{
													player.PlayerController.TeleportPlayerTo(targetController.PlayerController);
												}
												else
												{
													// Without PlayerControllers, the player is placed
													// 2.5 units above the other one at z 0.
													player.transform.position = new Vector3(targetController.transform.position.x, targetController.transform.position.y + 2.5f, 0);
												}

												GameObject tmpFX = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx, playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon.transform.position, default(Quaternion), true);
												if (tmpFX)
												{
													MoveToGame moveInstance = tmpFX.GetComponent<MoveToGame>();
													moveInstance.SetTarget(player.transform.position);
													moveInstance.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(player.playerIdInputs));
												}

												// make player fly if always fly mode and not already in flyMode
												if (player.GetIsPlayer() && SingletonMagic<GlobalGameplayManager>.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) && !player.stateMachine.IsStateActive("FlyMode"))
												{
													player.PlayerController.CanEnterFlyMode = true;
													player.stateMachine.TransitionTo("FlyMode", true);
												}
												else if (targetController.stateMachine.IsStateActive("GrabCorner"))
												{
													PlayerState_GrabCorner playerState_GrabCorner = (PlayerState_GrabCorner)targetController.stateMachine.GetState("GrabCorner");
													if (playerState_GrabCorner != null)
													{
														playerState_GrabCorner.SetOtherPlayerAttachedToSameCorner(player.PlayerController);
													}
												}

                                                ChangePlayerData.TransferGlideSoulTo(targetController.PlayerController, player.PlayerController);


                                                player.SendMessageToStateMachine(PlayerStateMachineMessage.Teleported);

												GameObject teleportFx = FxSpawner.SpawnFx(onTeleportPlayer, player.transform.position, Quaternion.identity, true);
												if (teleportFx)
												{
													IColorHelper.ApplyColorToGameObject(PlayerUI.GetPlayerUI().GetColorOfPlayer(player.playerIdInputs), teleportFx, true, true, false);
												}

                                                if (playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon)
                                                { 
                                                    MagicGameObject.Destroy(playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon);
                                                }
                                                // The entry is removed so a later off-camera spell
                                                // starts from scratch. break ends the search for a
                                                // landing player.
                                                playersAndTimeOffCamera.RemoveAt(indexOfPlayerAndTimeOffCam);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The off-camera time grows only while it is below MaxTimeOffCam.
                                playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].time += TimeManager.SpecialDeltaTime;
                            }
                        }
                    }
                    else
                    {
                        // Back on camera: the icon is destroyed and the timer reset, but the entry
                        // stays, with time 0 so it no longer counts as off camera.
                        int indexOfPlayerAndTimeOffCam = -1;
                        for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
                        {
                            if (playersAndTimeOffCamera[i].player == player)
                            {
                                indexOfPlayerAndTimeOffCam = i;
                                break;
                            }
                        }
                        if (indexOfPlayerAndTimeOffCam >= 0)
                        {
                            if (playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon)
                            {
                                MagicGameObject.Destroy(playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].warningIcon);
                            }
                            playersAndTimeOffCamera[indexOfPlayerAndTimeOffCam].time = 0;
                        }
                    }
                }
            }
            else
            {
                ClearPlayerOffCamList();
            }
        }
        else
        {
            multiPlayerZOffset = 0;
        }
        CleanPlayerOffCamList();
    }

    /// <summary>
    /// Viewport coordinates, from cameraComp, of a point 2.5 units above each spawned player.
    /// Values in 0..1 on both axes mean the point is inside the view.
    /// </summary>
    public static List<Vector2> GetPlayerPositionsOnScreen()
    {
        List<Vector2> retVal = new List<Vector2>();

        Camera camComp = SingletonNoEdit<PlayerCamera>.singleton.cameraComp;

        Vector3 SpawnedPlayerPositionOffset = new Vector3(0, 2.5f, 0);
        foreach (Custom2DController player in PlayerNetSpawner.SpawnedPlayers)
        {
            if (!player)
            {
                continue;
            }
            Vector2 tmpPos = camComp.WorldToViewportPoint(player.GetPosition() + SpawnedPlayerPositionOffset);
            retVal.Add(tmpPos);
        }
        return retVal;
    }

    /// <summary>
    /// Clean the player off cam list. Called in Update.
    /// </summary>
    private void CleanPlayerOffCamList()
    {
        if (playersAndTimeOffCamera != null)
        {
            for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
            {
                // Drops entries, with their icons, while checks are off, UI is hidden or a
                // cinematic runs, and for players that are gone, dead, hidden, inactive, or
                // waiting for control or a trigger.
                if (NoOffCamCheck || PlayerUI.GetPlayerUI().alwaysHideUI || CinematicManager.isInCinematic || !playersAndTimeOffCamera[i].player || playersAndTimeOffCamera[i].player.IsDead || playersAndTimeOffCamera[i].player.Hidden || !playersAndTimeOffCamera[i].player.gameObject.activeInHierarchy || playersAndTimeOffCamera[i].player.stateMachine.IsStateActive("WaitForControl") || playersAndTimeOffCamera[i].player.stateMachine.IsStateActive("WaitForTrigger"))
                {
                    if (playersAndTimeOffCamera[i].warningIcon)
                    {
                        MagicGameObject.Destroy(playersAndTimeOffCamera[i].warningIcon);
                    }
                    playersAndTimeOffCamera.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Completely clear the player off cam list.
    /// </summary>

    public void ClearPlayerOffCamList()
    {
        if (playersAndTimeOffCamera != null)
        {
            for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
            {
                if (playersAndTimeOffCamera[i].warningIcon)
                {
                    MagicGameObject.Destroy(playersAndTimeOffCamera[i].warningIcon);
                }
                // Removing at i and stepping back empties the list one entry at a time, destroying
                // every icon.
                playersAndTimeOffCamera.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Starts a ramp of followY from its current value back to 1 over time seconds. The Epsilon
    /// floor avoids dividing by zero, so a time of 0 lands on 1 at the second UpdateLerpFollow
    /// call.
    /// </summary>
    public void LerpFollowYToFull(float time = 0f)
	{
		time = Mathf.Max(Mathf.Epsilon, time);
		timeSinceStartedLerpFollowY = 0f;
		startedLerpFollowY = true;
		totalTimeLerpFollowY = time;
		followYValueWhenLerpStarted = followY;
	}

	/// <summary>
	/// Same ramp for followX.
	/// </summary>
	public void LerpFollowXToFull(float time = 0f)
	{
		time = Mathf.Max(Mathf.Epsilon, time);
		timeSinceStartedLerpFollowX = 0f;
		startedLerpFollowX = true;
		totalTimeLerpFollowX = time;
		followXValueWhenLerpStarted = followX;
	}
}
