/*
 * Holds the per-character state of a 2D character controller: movement, jump, slope, bonus, skin
 * and online fields, plus lazily found references to wall checks, the one-way collider handler,
 * fight components, the arrow icon and the life bar. Awake finds components, applies animator
 * override layers and resets the movement flags inside one try block. Start registers the
 * character online, caches the wall colliders and attaches a ground-collision listener that stays
 * disabled until the character is ejected. Each frame, Update runs the animation, timer and
 * animator checks only for offline or locally owned instances, and applies a network graphics
 * offset on remote copies. The scale, collider, animator speed, grounded timer and flip timer
 * steps run for every instance. FixedUpdate applies online sync values, then the force accumulated
 * this frame, then any external force, and clears U-turn timestamps that have gone stale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Visual;
using Magic.StateMachine;
using UnityEngine;
using Spine.Unity;
using Rewired;
using System.Linq;

public partial class Custom2DController : CustomBehavior, PrefabPool.IPooled, IPunObservable
{
    #region Statut Controller Variables
    public bool canDie = true;
    private bool generateFightZones = true;
    private MagicUtility.Handle<float> scaleRatio = new MagicUtility.Handle<float>(1);
    private bool canPerformUturn;
    /// <summary>
    /// Holds the Time.time at which a U-turn began, or 0 for none. FixedUpdate resets it once more
    /// than MAX_PERFORMUTURN_TIME has passed. For example, a value of 10.0 is cleared on the first
    /// fixed step after Time.time passes 11.0.
    /// </summary>
    private float performUturn;
    public NoParamDelegate OnDeathEvent;
    public NoParamDelegate OnEnterStrongStun;
    public NoParamDelegate OnExitStrongStun;
    public NoParamDelegate OnUnspawn;
    private GameObject arrowIcon;
    private GameObject lifeBar;
    /// <summary>
    /// Backing flag for LastHitWasStun. The getter clears it lazily, and LasHitWaitAndStun sets it
    /// again when that coroutine ends.
    /// </summary>
    private bool lastHitWasStun;
    private bool ejected;
    public float minHorizontalChangeSide = .35f;
    public bool debugDraws = true;
    /// <summary>
    /// -1 means the ID has not been read yet. The first read of UniquePlayerPrefabID replaces it
    /// with the serialized uniquePlayerPrefabID.
    /// </summary>
    private int currentUniquePlayerPrefabID = -1;  // Unique identifier (usefull for example when memory is set for players to be separate players from AIs)
    protected BoneFollower[] colliderBoneFollowers;
    protected BoxCollider2D wallFrontCollider,wallBackCollider;
    protected GameObject lastGround;
    public bool canPowerUpInAir = true;
    protected bool enableInputs = true;
    protected bool damageReceiverBlockedChanges = false;
    protected bool willNeverMove = false;
    /// <summary>
    /// Signed timer. A positive value counts seconds spent grounded and a negative value counts
    /// seconds spent airborne. UpdateTimeSinceGrounded resets it to zero whenever the grounded
    /// state flips.
    /// </summary>
    protected float timeSinceGrounded;
    /// <summary>
    /// Stays null until the first read of Wallchecks fills it from the children.
    /// </summary>
    private WallCheck[] wallchecks = null;
    protected List<KeyValuePair<string, MagicVar>> controllerModifiedProperties = new List<KeyValuePair<string, MagicVar>>();
    protected List<KeyValuePair<string, MagicVar>> fightModifiedProperties = new List<KeyValuePair<string, MagicVar>>();
    private ContactPoint2D[] allContacts = new ContactPoint2D[1];
    private List<Behaviour> behaviourBuffer = new List<Behaviour>();
    public bool updateAnimationParam = true;
    protected float oldAnimatorSpeed = 1;

    private bool hasSpeedAnimParam = false;

    protected List<KeyValuePair<AnimationClip, AnimationClip>> overridedAnims = new List<KeyValuePair<AnimationClip, AnimationClip>>();

    private List<KeyValuePair<AnimationClip, AnimationClip>> anims = new List<KeyValuePair<AnimationClip, AnimationClip>>();

    protected Coroutine lastHitStun;
    /// <summary>
    /// Longest time, in seconds, that LasHitWaitAndStun waits for an animator state tagged "Hit"
    /// before marking the stun anyway.
    /// </summary>
    protected const float MAX_WAIT_ANIM = .5f;
    protected bool hitStarted;
    /// <summary>
    /// Longest time, in seconds, that a PerformUturn timestamp stays set before FixedUpdate clears
    /// it.
    /// </summary>
    private const float MAX_PERFORMUTURN_TIME = 1f;
    private float inversedGravity;
    /// <summary>
    /// Awake reads at most three entries. Entries 0, 1 and 2 become the weights of animator layers
    /// 1, 2 and 3, and each one present turns on its matching alwaysPlayingOverride bool.
    /// </summary>
    public float[] playOverrideAnim;
    private Transform leftFootTransform;
    private Transform rightFootTransform;


    public GameObject LastKiller { get; set; }
    public WallCheck WallFrontComp { get; set; }
    public WallCheck WallBackComp { get; set; }

    public OneWayColliderHandler OneWayColliderHandler
    {
        get
        {
            return oneWayColliderHandler;
        }

        set
        {
            oneWayColliderHandler = value;
        }
    }

    /// <summary>
    /// Sorts the wall checks into front and back by their isFront flag and skips destroyed or null
    /// entries. When several checks share the same flag, the last one in the array wins.
    /// </summary>
    public virtual void OnEnable()
    {
        if (Wallchecks == null)
        {
            Wallchecks = GetComponentsInChildren<WallCheck>();
        }
        if (Wallchecks != null)
        {
            for (int i = 0; i < Wallchecks.Length; i++)
            {
                if (Wallchecks[i])
                {
                    if (Wallchecks[i].isFront)
                    {
                        WallFrontComp = Wallchecks[i];
                    }
                    else
                    {
                        WallBackComp = Wallchecks[i];
                    }
                }
            }
        }
    }

    private OneWayColliderHandler oneWayColliderHandler;

    /// <summary>
    /// Resolves the handler in a fixed order: keep the cached one, else search the children, else
    /// add one to physicCol's object. It then binds this controller to the handler only if the
    /// handler has none yet. Awake calls it before the rest of its setup.
    /// </summary>
    private void InitOneWayCollider()
    {
        if (oneWayColliderHandler == null)
        {
            oneWayColliderHandler = GetComponentInChildren<OneWayColliderHandler>();
        }

        // Without a physicCol there is no object to add the handler to, so the reference stays
        // null.
        if (oneWayColliderHandler == null && physicCol)
        {
            oneWayColliderHandler = physicCol.gameObject.AddComponent<OneWayColliderHandler>();
        }

        // An existing controller binding is kept rather than overwritten.
        if(oneWayColliderHandler && !oneWayColliderHandler.controller)
        {
            oneWayColliderHandler.controller = this;
        }
    }

    /// <summary>
    /// The array is cached after the first read, so children added later are not seen unless the
    /// setter replaces it.
    /// </summary>
    protected WallCheck[] Wallchecks
    {
        get
        {
            if (wallchecks == null)
            {
                wallchecks = GetComponentsInChildren<WallCheck>();
            }
            return wallchecks;
        }

        set
        {
            wallchecks = value;
        }
    }

    private EnemyFight fightEprivate;
    public EnemyFight FightE
    {
        get { return fightEprivate; }
        set { fightEprivate = value; }
    }

    private Controller2DFightComponent fight2Dprivate;
    /// <summary>
    /// Casts the base Fight component the first time and caches the result. If Fight is not a
    /// Controller2DFightComponent, the cast throws, the error message is logged and null is
    /// returned. While the cache is null, the cast is retried on every read.
    /// </summary>
    public Controller2DFightComponent Fight2D
    {
        get
        {
            try
            {
                if (!fight2Dprivate)
                {
                    fight2Dprivate = (Controller2DFightComponent)Fight;
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogError(e.Message);
            }
            return fight2Dprivate;
        }

        set
        {
            fight2Dprivate = value;
        }
    }
    private PlayerFight fightPprivate;
    /// <summary>
    /// Same lazy cast as Fight2D, but a failed cast returns null without logging anything. Because
    /// nothing is cached on failure, the cast is retried on every read.
    /// </summary>
    public PlayerFight FightP
    {
        get 
        {
            try
            {
                if (!fightPprivate) { fightPprivate = (PlayerFight)Fight; }
                return fightPprivate;
            }
            catch (Exception)
            {
                return null;
            }           
        }

        set { fightPprivate = value; }
    }

    private PlayerControllerCustom playerController;
    /// <summary>
    /// Returns this instance when its runtime type derives from PlayerControllerCustom, and null
    /// otherwise. The cast is cached after the first success.
    /// </summary>
    public PlayerControllerCustom PlayerController
    {
        get
        {
            if (playerController == null && this is PlayerControllerCustom)
            {
                playerController = (PlayerControllerCustom)this;
            }
            return playerController;
        }
    }

    private AI2DController ai2DController;
    /// <summary>
    /// Returns this instance when its runtime type derives from AI2DController, and null otherwise,
    /// using the same caching as PlayerController.
    /// </summary>
    public AI2DController Ai2DController
    {
        get
        {
            if (ai2DController == null && this is AI2DController)
            {
                ai2DController = (AI2DController)this;
            }
            return ai2DController;
        }
    }

    public AnimatorControllerParameter[] animatorParams { get; set; }
    public CircleCollider2D GroundCheckCollider { get; set; }
    public GroundCheck GroundCheckComp { get; set; }
    public Player PlayerInput { get; set; }

    public AbilitySet LocalAbilitySets { get; set; }
    public AbilitySetPriority AbilitySetPriorityMode { get; set; }
    public float Direction { get; set; }
    public float AlignToIdentityRatio { get; set; }
    public bool WallFront { get; set; }
    public bool WallBack { get; set; }
    public bool IsGrounded { get; set; }
    public bool AlwaysGrounded { get; set; }
    public bool WasGrounded { get; set; }
    /// <summary>
    /// The first read copies the serialized uniquePlayerPrefabID, and the setter can override it
    /// for this instance. For example, with uniquePlayerPrefabID = 3, setting 7 makes reads return
    /// 7 until ResetUniquePlayerPrefabId restores 3. If the serialized value is itself -1, it is
    /// copied again on every read.
    /// </summary>
    public int UniquePlayerPrefabID
    {
        get
        {
            if (currentUniquePlayerPrefabID == -1)
            {
                ResetUniquePlayerPrefabId();
            }

            return currentUniquePlayerPrefabID;
        }

        set
        {
            currentUniquePlayerPrefabID = value;
        }
    }
    public void ResetUniquePlayerPrefabId()
    {
        currentUniquePlayerPrefabID = uniquePlayerPrefabID;
    }
    public bool CanPerformUturn
    {
        get
        {
            return canPerformUturn;
        }

        set
        {
            canPerformUturn = value;
        }
    }

    /// <summary>
    /// Prevent controller to flip for a period of time
    /// </summary>
    public float NoUturnTime { get; set; }
    /// <summary>
    /// Prevent controller to call the method uturn logic
    /// </summary>
    public float NoCanFlipTime { get; set; }
    /// <summary>
    /// If Set to false the controller can move no matter its movement direction.
    /// </summary>
    public bool CanChooseToMove { get; set; }
    public bool CanFlipCharacter { get; set; }
    public float JumpWallDirection { get; set; }
    public bool AlwaysUpdateDesiredSpeedX { get; set; }
    public float DesiredSpeedX { get; set; }
    public float LastAverageAngle { get; set; }
    public float CurrentXAnimMovementRatio { get; set; }
    public float CurrentYAnimMovementRatio { get; set; }
    public float LastDistanceToGround { get; set; }
    public float LastAvrgDistanceToGround { get; set; }
    public ColliderDistance2D LastHitToGround { get; set; }
    public bool Slide { get; set; }
    public bool Pushed { get; set; }
    public float SlideForceSign { get; set; }
    public bool DisabledGravity { get; set; }
    public bool UseSecondaryGround { get; set; }
    public bool Invisible { get; set; }
    public bool SkipNextLandingAnim { get; set; }
    public bool Frozen { get; set; }
    public bool GenerateFightZones
    {
        get
        {
            return generateFightZones;
        }

        set
        {
            generateFightZones = value;
        }
    }
    public float PerformUturn
    {
        get
        {
            return performUturn;
        }

        set
        {
            performUturn = value;
        }
    }
    public MagicUtility.Handle<float> ScaleRatio
    {
        get
        {
            return scaleRatio;
        }

        set
        {
            scaleRatio = value;
        }
    }
    /// <summary>
    /// Searches only when no icon is cached and more than one hardware device is active. It looks
    /// for a child tagged "PlayerArrow" under the player's underworldSoul when one exists, and
    /// under this transform otherwise. The child it finds is returned but not stored, so the search
    /// repeats on each read. With a single device, the stored field is returned, which may be null.
    /// </summary>
    public GameObject ArrowIcon
    {
        get
        {
            if (!arrowIcon && PlayerNetSpawner.ActiveHardwareCount > 1)
            {
                if (PlayerController && PlayerController.underworldSoul)
                {
                    for (int ii = 0; ii < PlayerController.underworldSoul.transform.childCount; ii++)
                    {
                        if (PlayerController.underworldSoul.transform.GetChild(ii).gameObject.CompareTag("PlayerArrow"))
                        {
                            return PlayerController.underworldSoul.transform.GetChild(ii).gameObject;
                        }
                    }
                }
                else
                {
                    for (int ii = 0; ii < Transform.childCount; ii++)
                    {
                        if (Transform.GetChild(ii).gameObject.CompareTag("PlayerArrow"))
                        {
                            return Transform.GetChild(ii).gameObject;
                        }
                    }
                }
            }
            return arrowIcon;
        }

        set
        {
            arrowIcon = value;
        }
    }
    /// <summary>
    /// Returns the first direct child tagged "LifeBar" when no bar is stored. That child is not
    /// stored either, so the search repeats on each read until the setter assigns one.
    /// </summary>
    public GameObject LifeBar
    {
        get
        {
            if (!lifeBar)
            {
                for (int i = 0; i < Transform.childCount; i++)
                {
                    if (Transform.GetChild(i).gameObject.CompareTag("LifeBar"))
                    {
                        return Transform.GetChild(i).gameObject;
                    }
                }
            }
            return lifeBar;
        }

        set
        {
            lifeBar = value;
        }
    }
    public Vector3 normalScale { get; set; }
    public Vector3 lastScale { get; set; }
    /// <summary>
    /// Reading this has a side effect: once no animator state tagged "Hit" is active, the flag and
    /// hitStarted are cleared. Setting true restarts LasHitWaitAndStun, which sets the flag again
    /// when it ends. For example, if the Hit state starts 0.2 s after the set, a read at 0.1 s
    /// returns false, yet the flag turns true again at 0.2 s.
    /// </summary>
    public bool LastHitWasStun
    {
        get
        {
            //does the stun animation has finish to play ?
            if (lastHitWasStun && !IsAnimatorStateWithTagActive("Hit"))
            {
                hitStarted = false;
                lastHitWasStun = false;
            }
            return lastHitWasStun;
        }

        set
        {
            if (value)
            {
                lastHitWasStun = true;
                if (lastHitStun != null)
                {
                    // Stops the previous waiter so that only one coroutine can set hitStarted and
                    // the flag later.
                    StopCoroutine(lastHitStun);
                }
                lastHitStun = StartCoroutine(LasHitWaitAndStun());
            }
            else
            {
                hitStarted = false;
                lastHitWasStun = false;
            }
        }
    }
    /// <summary>
    /// Adds Time.deltaTime each frame until a "Hit"-tagged state is active or about MAX_WAIT_ANIM
    /// seconds have passed. It then marks the hit as started and the stun as set, whether or not
    /// the state ever appeared.
    /// </summary>
    private IEnumerator LasHitWaitAndStun()
    {
        float time = 0;
        while (time < MAX_WAIT_ANIM && !IsAnimatorStateWithTagActive("Hit"))
        {
            time += Time.deltaTime;
            yield return null;
        }
        hitStarted = true;
        lastHitWasStun = true;
    }

    /// <summary>
    /// Outside game modes that imply PvP this is always true. In PvP it is false while an animator
    /// state tagged "Hit" is active.
    /// </summary>
    public bool PVPCanMoveHit
    {
        get
        {
            return !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() || !IsAnimatorStateWithTagActive("Hit");
        } 
    }

    /// <summary>
    /// Reads true only while the flag is set, the character is airborne, and either a "Hit"-tagged
    /// state or the "Thrown" state machine state is active. After landing it reads false even
    /// though the field stays set.
    /// </summary>
    public bool Ejected
    {
        get
        {
            return ejected && !GetIsGrounded() && (IsAnimatorStateWithTagActive("Hit") || stateMachine.IsStateActive("Thrown"));
        }

        set
        {
            // The EjectedHit animator bool is written only for players and only when the value
            // changes.
            if (GetIsPlayer() && value != ejected)
            {
                Animator.SetBool("EjectedHit", value);
            }
            ejected = value;
            // The ground collision listener runs only while ejected, so OnCollisionWithGround is
            // raised only during an ejection.
            if (groundCollidingEnumerator)
            {
                groundCollidingEnumerator.enabled = ejected;
            }
        }
    }
    /// <summary>
    /// The setter cannot turn inputs on while WillNeverMove is true. For example, with
    /// WillNeverMove set, assigning true stores false.
    /// </summary>
    public bool EnableInputs
    {
        get
        {
            return enableInputs;
        }
        set
        {
            enableInputs = value && !WillNeverMove;
        }
    }
    /// <summary>
    /// The setter overwrites enableInputs with the opposite of the new value. Clearing
    /// WillNeverMove therefore turns inputs back on even if they had been disabled before.
    /// </summary>
    public bool WillNeverMove
    {
        get
        {
            return willNeverMove;
        }

        set
        {
            willNeverMove = value;
            enableInputs = !value;
        }
    }
    public CollidingEnumerator groundCollidingEnumerator { get; set; }

    #endregion

    #region Various vars
    [Header("Custom2D controller ---------- ")]
    public Transform groundCheck;   //The bottom point of the character sprite.
    public GameObject colliders;  //container for all collider
    public NearCliffCheck nearCliffCheck;    //Component that check for edges

    public GameObject[] gameObjectsToFlip;  //Objects who should be flipped when flipping the character

    public Collider2D damageReceiverCollider; // To disable the receiving damages 

    public InputHandler inputHandler;

    public CastShadowModifier[] shadows;

    public GameObject onlyGraphicPrefab;
    public GameObject onlyGraphicPrefabUI;

    public PlayerIA playerAI;

    [FxName]public string fxLumeHealthOnPlayer;
    [FxName]public string fxLumePowerUpOnPlayer;
    [FxName]public string fxLumeCheckpointOnPlayer;
    [Header("Lumes")]
    public float lumeHealthGainMultiplier = 10;
    public float lumePowerUpGainMultiplier = 10;

    public GameObject fluidEffectorGameObject; //Fluid effector

    [Header("Slopes variables")]
    public float compensateSlopeRatio;
    public float compensateSlopeYRatio;
    public List<Transform> slopeChecks;
    public AnimationCurve slopeRatioPerAngle;
    public CircleCollider2D physicCircleCol;

    [Header("Behavior")]
    public float xOffsetOtherEnemiesAttackDistance;
    #endregion

    #region MultiPlayer
    [Header("MultiPlayer")]
    public SkinData[] allSkinData=new SkinData[] { new SkinData() { Name = "Normal", skinColor = Color.white }, new SkinData() { Name = "Second", skinColor = Color.red }, new SkinData() { Name = "Third", skinColor = Color.blue }, new SkinData() { Name = "Fourth", skinColor = Color.green }};

    protected int currentSkinID;
    protected Texture lastColorIdTexture;
    /// <summary>
    /// PlayerPrefab have to be in a special folder labeled _PlayerPrefabs
    /// across the whole project an uniquePlayerPrefabID should be unique. 
    /// It could be the folder number path = asset@__0_@_PlayerPrefabs@_PlayerPrefab_X. Use Magic/ExportPlayerPrefabHierarchy
    /// </summary>
    public int uniquePlayerPrefabID;
    public Sprite UIspritePortrait;
    #endregion

    #region Bonuses
    protected float damageBonusRatio = 1;  //ratio values for the bonuses
    protected float damageReceiveBonusRatio = 1;
    protected float gravityBonusRatio = 1;
    protected float speedBonusRatio = 1;
    protected MagicUtility.Handle<float> sizeBonusRatio = new MagicUtility.Handle<float>(1);
    protected List<BonusGraphic> currentBonusGraphics = new List<BonusGraphic>();


    //Timed bonuses
    protected Coroutine damageBonus; //each bonus coroutines
    protected float damageBonusRemainingTime;
    protected Coroutine DamageReceiveBonus;
    protected float damageReceiveBonusRemainingTime;
    protected Coroutine invincibleBonus;
    protected float invincibleBonusRemainingTime;
    protected Coroutine gravityBonus;
    protected float gravityBonusRemainingTime;
    protected Coroutine speedBonus;
    protected float speedBonusRemainingTime;
    protected Coroutine sizeBonus;
    protected float sizeBonusRemainingTime;
    protected Coroutine lastScaleUpCoroutine;

    protected float timeLeft;
    #endregion

    #region Other variables/flag/events
    protected PlayerControllerCustom childController;
    protected bool getOutOfControlled;    //To see if the controller is need to properly unselect itself
    protected PlayerControllerCustom controllingPlayer;    //To stock the controller of the controller who controls it (i.e the one who is printing the controller?)
    [Header("Other")]
    public bool isControlled;  //For controller of player type but under control
    public bool isPlayer;   //Flag that says it's controlled by the player
    public bool isControllable;    //Flag that says it can be controlled (by a player)
    public bool isTransformation;  //Flag that says it's a transformation (maybe we could maybe rework it to *is the transformer*)
    public int playerIdInputs;   //The player id for inputs from rewired input manager

    public bool canBeStunned;
    public string graphicsMovableBoneName;
    protected Coroutine freezeAnim;
    protected Coroutine freezePhysic;
    protected float freezeCd;
    #endregion

    #region Jump Variables
    [Header("Jump variables")]
    public bool canAvoidObstacle = true;    //first tell if the controller should check for an obstacle in a wall
    public JumpValues[] jumpValues;     //different variations of jump resumed by those values
    /// <summary>
    /// Awake starts AvailableJumps at this value minus one, so the default of 2 gives 1.
    /// </summary>
    public int maxPossibleJumps = 2;    //Max number of possible jump

    [Range(0, 1)]
    public float xDirectionChangeMalusRatioJumps = .1f;  //Modifying X-direction when jumping

    public float beginGlidPosX;
    public float endGlidPosX;
    private bool needsetGlidPos = true;

    private bool isJumping;

    protected bool gliding = false;
    protected float glidingCD;

    public int availableJumps; //Tell how many jumps can be made

    protected float jumpDuration;
    protected MagicTimer jumpDurationTimer;
    private float allJumpRatio = 1;
    private float runSpeedModifiedByJumpRatio = 1;
    protected float timeSinceNotGrounded;
    protected float chargedJumpRatio = 1;
    protected Quaternion currentJumpRotation = Quaternion.identity;

    public float gravityInertiaSpeed = 2;
    public float gravityInertiaDampingSpeed = 2;
    protected float gravityInertiaDamping = 0;
    protected float effectiveCustomGravity;

    protected bool startedJumpAnim = false;

    protected float jumpForceRandomRatioX = 1;  //Ratio set by animation events on x axis
    protected float jumpForceRandomRatioY = 1;  //Ratio set by animation events on y axis

    protected Coroutine landingCoroutine; // Reference called when entering Landing State

    public float movingGroundIntertiaDamping = .25f;
    private float movingGroundIntertiaJumpRatio = 0;

    #endregion

    #region Online
    public bool shouldTriggerPlayerOnlineStart = true;
    public int updateTransformEveryNetTicks = 10;
    public bool OnGUIDebugInfo = false;
    public bool isControllerInUse = true;  //tell if at the moment the controller is controlled by an inputmanager. Usefull online for AIs or when changing controllers
    public bool isInSlowMotionOnline = false;
    WaitForSeconds slowAnimOnHitWait;
    public const float onlineSlowMotionSpeed = .1f;
    private const float onlineSlowMoDuration = .1f;
    private const float onlineSlowMoCooldown = .35f;
    private float lastOnlineSlowMotion = 0;

    private Queue<PlayerStateData> jitterBuffer=new Queue<PlayerStateData>();

    private float latencyFromOwner;
    private Vector3 temp;

    // to interpolate error offset
    private Vector2 positionDifference;
    private float rotDifference;
    private float oldAnimSpeed;
    private BoneFollower[] boneFollowerRefs;

    private Coroutine SlowMotionAttackCoroutine;
    #endregion

    #region Physic
    [Header("physics variables")]
    public float walkSpeed = .5f;
    public float maxWalkSpeedX = 4.0f;
    public float runSpeed = .5f;
    public float maxRunSpeedX = 4;
    public float maxSpeedY = 4.0f;
    public float maxSpeedRatio_GravityInertia = .1f;
    public float customGravity = 1;
    public float maxSlopeAngle = 60;
    public float maxSlopeColliderOffset = 2;
    private Vector2 gravityDirection = Vector2.down;

    public float animationForceXValue = 500;
    public float animationForceYValue = 1000;

    public float slippyGroundedInertia = .95f;
    public float slippyGroundedHalfTurnInertia = .91f;
    public float slippyInAirInertia = .96f;
    public float slippyInAirHalfTurnInertia = .5f;

    public float forceMultiplier=1;
    private Vector2 groundMovement = Vector2.zero;
    private Vector2 groundVelocity = Vector2.zero;
    public Transform physicCol;
    protected Vector2 forceThisFrame = Vector2.zero;
    public Vector2 visualCenterOffset;
    public GameObject characterColliderGameObject;
    protected float lastSlipperySpeedFactor = 1;
    /// <summary>
    /// NaN means the baseline gravity has not been captured yet. Awake copies customGravity only
    /// while this is NaN, so later changes to customGravity do not move the baseline.
    /// </summary>
    protected float initialCustomGravity = float.NaN;
    public bool invertXMovement;
    private Collider2D[] physicColComp;
    private bool lastGroundWasSlippy;
    #endregion

    #region Ground Detection
    // Used to smoothly modify the rotation when the character is above ground
    public bool classicStickToGround = true;
    // Align to ground speed
    public float alignToGroundSpeed = 5;

    // Utils
    // Raycast to simulate distance from foot, is better for evaluating character position
    // relative to ground than method which just use a point cast like there
    public bool raycastForStickToGround = true;
    //How far from foot is allowed to stick to ground by calculating Raycast to each foot
    public float maxDistanceToGround = .3f;
    #endregion

    #region Various Components
    // Skeleton Reference
    protected Spine.Unity.SkeletonUtility skeletonUtility;
    public bool alignToGround;
    // Always go to max angle depending of ground
    public bool alwaysMaxYAngle;
    public bool slopeForceIsAverageAngle;
    #endregion

    #region Extra Physic Variables
    protected bool addForceExternal;
    protected float externalAddForceX;

    protected int lastPhysicLayer;
    protected float timeSinceFastFall;
    #endregion

    /// <summary>
    /// The whole setup sits in one try block. An exception logs the message and stack trace, and
    /// every step after the failing one is skipped, leaving its fields at their defaults.
    /// </summary>
    protected override void Awake()
    {
        try
        {
            base.Awake();
            InitOneWayCollider();
            // Animator parameters are read only once. The speedX lookup further down depends on
            // this cache.
            if(Animator && animatorParams == null)
                animatorParams = Animator.parameters;
            if (groundCheck)
            {
                GroundCheckComp = groundCheck.GetComponent<GroundCheck>();
                GroundCheckCollider = groundCheck.GetComponent<CircleCollider2D>();
            }

       

            // Reads graphics without a null check, so a missing graphics object throws here and
            // ends the rest of Awake through the catch.
            if (pixelShaderPresetsComponent == null)
            {
                pixelShaderPresetsComponent = graphics.GetComponent<PixelShaderPresets>();
            }

            if (colliders && colliderBoneFollowers == null)
            {
                colliderBoneFollowers = colliders.GetComponentsInChildren<BoneFollower>(true);
            }

            if (!AnimationEventHandler)
            {
                AnimationEventHandler = graphics.GetComponent<AnimationEventsHandler>();
            }

            if (physicCol)
            {
                PhysicColComp = physicCol.GetComponents<Collider2D>();
                if (nearCliffCheck == null)
                {
                    //Place the near cliff check to prevent the controller from falling by itself
                    nearCliffCheck = physicCol.gameObject.GetOrAddComponent<NearCliffCheck>();
                }
            }
            // An ID of -1 means this character has no Rewired player. Any other value fetches that
            // player from ReInput.
            if (playerIdInputs != -1)
            {
                PlayerInput = ReInput.players.GetPlayer(playerIdInputs);
            }

            if (stateMachine == null)
            {
                stateMachine = GetComponent<StateMachine>();
            }
            //Init override anim (anyclip anim)
            if (playOverrideAnim.Length > 0 && Animator)
            {
                Animator.SetBool("alwaysPlayingOverride", true);
                Animator.SetLayerWeight(1, playOverrideAnim[0]);
            }
            if (playOverrideAnim.Length > 1 && Animator)
            {
                Animator.SetBool("alwaysPlayingOverride2", true);
                Animator.SetLayerWeight(2, playOverrideAnim[1]);
            }
            if (playOverrideAnim.Length > 2 && Animator)
            {
                Animator.SetBool("alwaysPlayingOverride3", true);
                Animator.SetLayerWeight(3, playOverrideAnim[2]);
            }


            // The jump timer is set up with the first jump variation's maximum duration. With an
            // empty jumpValues array it keeps its previous value.
            if (jumpValues.Length > 0)
            {
                jumpDurationTimer = MagicTimer.Init(this, jumpValues[0].jumpMaximumDuration, false, jumpDurationTimer);
            }
            if (float.IsNaN(initialCustomGravity))
            {
                initialCustomGravity = customGravity;
            }
            // A zero vector means normalScale was never set, so the current local scale becomes
            // the reference. A scale assigned before Awake is kept.
            if (normalScale == Vector3.zero)
            {
                normalScale = Transform.localScale;
            }

            if (LocalAbilitySets == null)
            {
                LocalAbilitySets = new AbilitySet();
            }
            // Must come after the parameter cache above, since it needs both the Animator and
            // animatorParams to be present.
            hasSpeedAnimParam = Animator && animatorParams != null && MagicAnimation.HasParameter(Animator, animatorParams, AnimToHashCode.speedX);
            LocalAbilitySets.InitAbilitySet(null);
            CanFlipCharacter = true;
            CanPerformUturn = true;
            PerformUturn = 0;
            AvailableJumps = maxPossibleJumps - 1;
            IsJumping = false;
            IsGrounded = false;
            Jumped = false;
            WallFront = false;
            IsDead = false;
            CanChooseToMove = true;
            Direction = 1;
            LastAverageAngle = 0;
            CurrentXAnimMovementRatio = 1;
            CurrentYAnimMovementRatio = 1;
            jumpForceRandomRatioX = 1;
            jumpForceRandomRatioY = 1;
            JumpWallDirection = 1;
            IsInObstacleTrigger = false;
            AlwaysUpdateDesiredSpeedX = false;
            AlignToIdentityRatio = 1;
            ResetGravityInertia();
            // For players only, UpdateSlideCheck runs every 2 seconds, starting 2 seconds after
            // Awake.
            if (isPlayer)
            {
                InvokeRepeating("UpdateSlideCheck", 2, 2);
            }
           
            lastScale = Transform.localScale;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("Error occured during Custom2DController Awake: " + e.Message + " | " + e.StackTrace);
        }
    }
    

    // Use this for initialization
    protected virtual void Start()
    {
        // Like Awake, the setup runs in a try block that logs the message and stack trace, and
        // skips the remaining steps after a failure.
        try
        {
            StartOnline();
            // The online spawn is reported only while connected to Photon and only when
            // shouldTriggerPlayerOnlineStart is set.
            if (PhotonNetwork.connected && shouldTriggerPlayerOnlineStart)
            {
                PlayerNetSpawner.PlayerSpawnedOnline(this);
            }
            // Takes the first front and the first back wall check. Each collider is null when no
            // check of that side exists or the check has no BoxCollider2D.
            if (Wallchecks != null)
            {
                WallCheck wallFront = Wallchecks.Where(wall => wall.isFront).FirstOrDefault();
                wallFrontCollider = wallFront != null ? wallFront.GetComponent<BoxCollider2D>() : null;
                WallCheck wallBack = Wallchecks.Where(wall => !wall.isFront).FirstOrDefault();
                wallBackCollider = wallBack != null ? wallBack.GetComponent<BoxCollider2D>() : null;
            }
            SetCollidersBoneFollowersToFixedUpdate(false);
            if (!playerAI)
            {
                playerAI = GetComponent<PlayerIA>();
            }
            if (characterColliderGameObject)
            {
                CharacterCollider = characterColliderGameObject.GetComponentsInChildren<Collider2D>();
            }

            // The listener reacts only to collisions, not triggers, with objects on groundLayer.
            // The mask is that single layer bit, for example groundLayer 8 gives 1 << 8 = 256. It
            // starts disabled and is enabled only through the Ejected setter.
            Collider2D colliderPhysics = GetPhysCol();
            if(colliderPhysics)
            {
                groundCollidingEnumerator = colliderPhysics.gameObject.GetOrAddComponent<CollidingEnumerator>();
                groundCollidingEnumerator.mask = 1 << groundLayer;
                groundCollidingEnumerator.needToBePlayerOrControlled = false;
                groundCollidingEnumerator.onTrigger = false;
                groundCollidingEnumerator.onCollision = true;
                groundCollidingEnumerator.testRootObject = false;
                groundCollidingEnumerator.StartCollisionEvent += OnCollisionWithGround;
                groundCollidingEnumerator.enabled = false;
            }

            // Writes the parameter only once the Animator is initialized.
            if (Animator && Animator.isInitialized)
            {
                Animator.SetBool(AnimToHashCode.alwaysGrounded, AlwaysGrounded);
            }
            UseGravityInertia = true;
            NoUturnTime = 0;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("Error occured during Custom2DController Start: " + e.Message + " | " + e.StackTrace);
        }
    }
    /// <summary>
    /// Offline instances and the owner's instance run the animation-parameter, timer and animator
    /// checks. A remote copy of an online character only smooths its graphics toward the network
    /// position. The steps after the branch run for every instance.
    /// </summary>
    protected virtual void Update()
    {
        if (!PlayerNetSpawner.isOnline || MyPhotonView.isMine)
        {
            UpdateAnimationParameters();
            UpdateTimeValues();
            AnimatorChecks();
        }
        else if (!MyPhotonView.isMine)
        {
            UpdateNetworkErrorGraphicsOffset();
        }
        UpdateScale();
        UpdateCharacterCollider();
        UpdateAnimatorSpeed();
        UpdateFluidEffector();
        UpdateTimeSinceGrounded();

        UpdateCanFlip();

        DoublePlayerCheck();
    }

    /// <summary>
    /// Counts down by frame time and stops once the value is zero or below, so it can end slightly
    /// negative. For example, 0.05 with a 0.02 s frame time goes to 0.03, then 0.01, then -0.01,
    /// and stays there.
    /// </summary>
    private void UpdateCanFlip()
    {
        if (NoCanFlipTime > 0)
            NoCanFlipTime -= Time.deltaTime;
    }
    
    /// <summary>
    /// Only disables the character collider, for player-controlled or controlled characters while
    /// airborne. This method never turns it back on.
    /// </summary>
    public virtual void UpdateCharacterCollider()
    {
        //disable character collider if the player jumps
        if (GetIsPlayerOrControlled() && !GetIsGrounded())
        {
            EnableCharacterCollider(false);
        }
    }

    /// <summary>
    /// A change of grounded state first snaps the opposite-signed value to zero, so each phase
    /// counts from zero. For example, landing at -0.3 with a 0.02 s frame time gives 0 and then
    /// 0.02.
    /// </summary>
    public void UpdateTimeSinceGrounded()
    {
        if (GetIsGrounded())
        {
            if(timeSinceGrounded<0)
            {
                timeSinceGrounded = 0;
            }
            timeSinceGrounded += Time.deltaTime;
        }
        else
        {
            if (timeSinceGrounded > 0)
            {
                timeSinceGrounded = 0;
            }
            timeSinceGrounded -= Time.deltaTime;
        }
    }
    /// <summary>
    /// Online sync values are applied before the forces. forceThisFrame gathers the forces added
    /// since the last physics step; they are applied once and then cleared, so none carries over to
    /// the next step.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (PlayerNetSpawner.isOnline)
        {
            ApplyOnlineSyncValues();
        }
        RigidB2D.AddForce(forceThisFrame);
        forceThisFrame = Vector2.zero;
        ExternalAddForce();
        // A U-turn timestamp older than MAX_PERFORMUTURN_TIME is treated as stale and reset to
        // zero.
        if (PerformUturn > 0 && Time.time - PerformUturn > MAX_PERFORMUTURN_TIME)
        {
            PerformUturn = 0;
        }
    }
    protected virtual void LateUpdate()
    {
    }
    /// <summary>
    /// If the animator has stopped (speed of zero or less) while the character is not Frozen, the
    /// animation is unfrozen. The freeze cooldown also counts down here, which happens only on
    /// offline or owned instances.
    /// </summary>
    private void AnimatorChecks()
    {
        if (!Frozen && Animator.speed <= 0)
        {
            UnFreezeAnimation();
        }
        if (freezeCd > 0)
            freezeCd -= Time.deltaTime;
    }
    #region UpdatesAndSorting

    private void UpdateFluidEffector()
    {
    }

    #endregion
}
