/*
 * Runs a playable character on top of Custom2DController. Each frame, Update binds input once and
 * refreshes the life bar, the pushed idle blend, fly-mode recharge, the floating player arrow,
 * depth, power visuals and death hand-offs. FixedUpdate computes ground inertia and applies air
 * inertia. Movement states call NormalMovement or SemiFlyingMovement, which shape the stick value
 * and pass it to MovementUtility to push the rigidbody. ProcessPreset rewrites members by
 * reflection and keeps the values it first replaced, so ResetPreset, called from ResetAll, can
 * restore them. When underworldSoul is set, every force given to the player also reaches the soul,
 * and the Underworld region drives its aiming, shooting, gliding and elastic jump.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Rewired;
using VelveTec;
using Magic.Helpers;
using System.Collections;
using System.Reflection;
using Rewired.Data.Mapping;
using DarkTonic.MasterAudio;

public partial class PlayerControllerCustom : Custom2DController, ICustomAnimatorReferences
{
    [Header("Player specific -----------")]
    public TransformationManager transformationManager;
    /// <summary>
    /// Turned on or off together by IKEnable and IKDisable; null entries are skipped.
    /// </summary>
    public GameObject[] ikGameObjects;
    public Sprite[] UIspritePowerUp;
    /// <summary>
    /// Hidden again by Resurect.
    /// </summary>
    public GameObject ghostGameObject;
    /// <summary>
    /// Root of the cape. CapeCloth finds its cloth child lazily, and ActivateCape, HideAll and
    /// ShowAll switch it on and off.
    /// </summary>
    public GameObject capeGameObject;

    public DashFluidSwitcher dashFluidSwitcher;
    public GameObject cornerTriggerCheck;

    public MovementRatioPerObstacleType[] obstacleMovementRatio;

    /// <summary>
    /// Copied into AvailableAirDash by ResetAvailableAirDash. A value of zero or less means CanDash
    /// does not limit air dashes by count.
    /// </summary>
    public int maxAirDashPerJump = 0;
    /// <summary>
    /// Added per second to FlyModeRemainingTime by UpdateFlyMode while outside the FlyMode state,
    /// capped at MaxFlyModeTime.
    /// </summary>
    public float rechargeFlyModePerSecond;
    /// <summary>
    /// Backing value of IdleTypeAnimParam; UpdatePushed reads it directly to avoid the setter.
    /// </summary>
    private float idleTypeAnimParam = 0;

    [Header("Charged Jump")]
    public bool canChargeJump;
    [Magic.Helpers.ShowOnCondition("canChargeJump", false)]
    public float maxDurationToMaxChargeJump = 3f;
    [Magic.Helpers.ShowOnCondition("canChargeJump", false)]
    public float maxRatioChargeJump = 1.5f;

    /// <summary>
    /// Lerp speed per second used by XInertia to move signedXAcceleration toward the stick. Higher
    /// values reach full acceleration sooner.
    /// </summary>
    public float xAcceleration = 1f;

    /////////////////////////////////////////////////////////////////////
    //////                      Delegates
    /////////////////////////////////////////////////////////////////////
    public delegate void ActivateSpecificGPE(CharacterSpecificTrigger t);
    public event ActivateSpecificGPE ActivateSpecGPEEvent;

    /// <summary>
    /// Raises ActivateSpecGPEEvent for every subscriber; with no subscriber it does nothing.
    /// </summary>
    public void OnActivateSpecGPEEvent(CharacterSpecificTrigger t)
    {
        if (ActivateSpecGPEEvent != null)
            ActivateSpecGPEEvent(t);
    }

    /////////////////////////////////////////////////////////////////////
    //////                      Properties
    /////////////////////////////////////////////////////////////////////

    public int NextNeedRefreshWall { get; set; }

    /// <summary>
    /// Air dashes left. Refilled from maxAirDashPerJump on reset, on bounce and on every update in
    /// which the soul rests on ground.
    /// </summary>
    public int AvailableAirDash { get; set; }
    public int CurrentPowerUpIndex { get; set; }
    public IdleType IdleType { get; set; }

    /// <summary>
    /// The animator float is written only when the value changes, so assigning the same value every
    /// frame makes no animator call.
    /// </summary>
    public float IdleTypeAnimParam
    {
        get => idleTypeAnimParam; set
        {
            if (value != idleTypeAnimParam)
                Animator.SetFloat(AnimToHashCode.idleType, value);

            idleTypeAnimParam = value;
        }
    }
    /// <summary>
    /// Set to 0.5 when dropping through a one-way platform.
    /// </summary>
    public float NoStickOnWall { get; set; }


    public bool EveryStartEndAnim { get; set; }

    private bool canEnterFlyMode;
    /// <summary>
    /// Reads true only when the stored flag is set and the AlwaysFlyMode rule is active. The setter
    /// stores the flag alone.
    /// </summary>
    public bool CanEnterFlyMode { get => canEnterFlyMode && SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode); set => canEnterFlyMode = value; }
    public OnSpawnPlayer onSpawnPlayer { get; set; }
    public AirMoveTriggerParam AirMove { get; set; }
    public float MaxFlyModeTime { get; set; }
    public float FlyModeRemainingTime { get; set; }
    private List<AI2DController> lastNearlyDeadEnemy;
    /// <summary>
    /// Created on first read when null, so callers can add to it without a null check. Start
    /// replaces it and OnInstantiate clears it.
    /// </summary>
    public List<AI2DController> LastNearlyDeadEnemy
    {
        get { if (lastNearlyDeadEnemy == null) LastNearlyDeadEnemy = new List<AI2DController>(); return lastNearlyDeadEnemy; }
        set => lastNearlyDeadEnemy = value;
    }
    /// <summary>
    /// Counted down by the fixed time step in FixedUpdate. CanControlEnemy turns true once it
    /// reaches zero or below.
    /// </summary>
    public float CanControlEnemyCooldown { get; set; }
    public bool CanControlEnemy { get => CanControlEnemyCooldown <= 0; }

    /// <summary>
    /// Turning it on disables ground checks, makes every physical collider a trigger and turns the
    /// character collider off. Turning it off restores ground checks and solid colliders, but the
    /// character collider comes back only if the player is grounded at that moment.
    /// </summary>
    public bool HollywoodMode
    {
        get { return hollywoodModePriv; }
        set
        {
            hollywoodModePriv = value;
            if (hollywoodModePriv)
            {
                DisableGroundCheck();
                SetAllPhysColAsTrigger(true);
                EnableCharacterCollider(false);
            }
            else
            {
                EnableGroundCheck();
                SetAllPhysColAsTrigger(false);
                if (GetIsGrounded())
                    EnableCharacterCollider(true);
            }
        }
    }

    private Magic.Visual.ClothVerlet capeCloth;
    /// <summary>
    /// Looked up once among the cape's children and cached. It stays null while no cape object is
    /// set.
    /// </summary>
    public Magic.Visual.ClothVerlet CapeCloth
    {
        get
        {
            if (capeCloth == null && capeGameObject)
                capeCloth = capeGameObject.GetComponentInChildren<Magic.Visual.ClothVerlet>();
            return capeCloth;
        }
    }

    /// <summary>
    /// Builds a new list on each read. The spawned avatar's animator is included only while the
    /// PowerUp state is of the SpawnAvatars type and has an object to spawn. Assigning to it has no
    /// effect.
    /// </summary>
    public List<CustomAnimator> AdditionnalCustomAnimatorRefs
    {
        get
        {
            List<CustomAnimator> animators = new List<CustomAnimator>();
            PlayerStateMachine playerStateMachine = stateMachine as PlayerStateMachine;
            if (playerStateMachine != null && playerStateMachine.powerUp != null && playerStateMachine.powerUp.powerUp_Type == PlayerState_PowerUp.PowerUp_Type.SpawnAvatars && playerStateMachine.powerUp.toSpawn)
            {
                CustomAnimator spawnedAnimator = playerStateMachine.powerUp.toSpawn.GetComponentInChildren<CustomAnimator>();
                if (spawnedAnimator)
                    animators.Add(spawnedAnimator);
            }
            return animators;
        }
        set { }
    }

    public bool wallJumpDoneSinceLastGrounded { get; set; }
    /////////////////////////////////////////////////////////////////////
    //////                      Privates
    /////////////////////////////////////////////////////////////////////
    protected EnemiesManager enemiesManager;
    /// <summary>
    /// Cliff on the side behind the sprite, computed together with NearCliff in NearCliffCheck.
    /// </summary>
    protected bool nearCliffBack;
    /// <summary>
    /// Set once Update has copied the input ids of the first transformation. It stays set
    /// afterwards, so the binding happens only once.
    /// </summary>
    protected bool inputInitialised = false;
    /// <summary>
    /// Seconds the jump button has been held on the ground. UpdateChargedJump zeroes it on release.
    /// </summary>
    protected float timeSinceHoldJumpButton;
    protected bool isChargingJump = false;

    /// <summary>
    /// Current IK state. IKCheck compares it to decide whether to turn IK off or on.
    /// </summary>
    protected bool ikActivated = true;
    /// <summary>
    /// Gate read only by IKCheck before turning IK back on. SetIkCanBeActivated and
    /// SetIkCannotBeActivated switch it.
    /// </summary>
    protected bool ikCanBeActivated = true;
    [Header("Gameplay values")]
    public float grabXMaxDistance = 7.5f;
    public float grabYMaxDistance = 5;
    /// <summary>
    /// Radius used by EnemyNearPlayer. It is squared and compared with the squared distance, so no
    /// square root is taken.
    /// </summary>
    public float maxEnemiesDistanceAttacksEffects = 10;

    [Header("Graph/Anim")]
    public int IdleAnimCount = 2;
    /// <summary>
    /// Local offset of the arrow icon. Each axis is divided by the player's lossy scale before use,
    /// so the icon keeps the same world offset at any scale.
    /// </summary>
    public Vector3 teamIconOffset = new Vector3(0, 10, 0);
    public Vector3 lifeBarIconOffset = new Vector3(0, 8, 0);

    public Vector3 TeamIconOffset
    {
        // In SoulMode the offset points straight up by the soul parameters' arrow distance instead
        // of the stored value. The setter always writes teamIconOffset.
        get { if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode)) return Vector3.up * UnderworldSoulParam.singleton.arrowIconDist; return teamIconOffset; }
        set { teamIconOffset = value; }
    }

    /// <summary>
    /// Share of the drag-balancing force kept as air inertia in EffectiveAirXInertia.
    /// </summary>
    public float fallingInertiaRatio = 0.5f;
    protected bool enableAirInertia = true;

    /// <summary>
    /// Cap on the air inertia force, as a share of MaxRunSpeedX.
    /// </summary>
    public float maxInertiaXRunSpeedRatio = 0.35f;
    /// <summary>
    /// Signed ramp that follows the stick in XInertia. It is reset to zero when the stick changes
    /// side.
    /// </summary>
    protected float signedXAcceleration;
    /// <summary>
    /// Multiplier applied to the grounded stick by ApplyInteria. XInertia recomputes it every
    /// physics step while inertia is on.
    /// </summary>
    protected float currentXAccelerationRatio;
    /// <summary>
    /// Last air inertia force applied. It is cleared when air inertia is disabled.
    /// </summary>
    protected Vector2 lastAddedForceForInertia;

    /// <summary>
    /// Pending coroutine that turns the character collider back on. It is stopped before a new one
    /// starts and whenever the collider is disabled.
    /// </summary>
    protected Coroutine lastEnableCharacterColRoutine;

    /// <summary>
    /// Stick value from the previous frame, used by OnChangeSideSpeed to detect a change of side.
    /// </summary>
    protected float lastHorizontal;
    /// <summary>
    /// Whether the arrow is currently drawn upside down, so ReverseArrow runs only on change.
    /// </summary>
    protected bool reverseArrow = false;

    /// <summary>
    /// Yield instruction reused by ElasticJump on every step, so no new one is allocated per wait.
    /// </summary>
    private WaitForFixedUpdate wait = new WaitForFixedUpdate();

    [Header("XInertia")]
    public bool activateInertia;
    public bool normalPowerUps = true;

    public bool canAirDash = true;
    public float receiveForceFromPVPHitsRatio = 1;

    [Header("PowerFx")]
    public GameObject[] renderersToChangeByPowerValue;
    /// <summary>
    /// Whether the weapon power fx is on. UpdatePowerVisual uses it to toggle only on change.
    /// </summary>
    private bool powerFxOnWeaponActivated;

    public bool goOutOfTransformWhenNoRessource = true;

    /// <summary>
    /// Transform that pushes the player. UpdatePushed reads its position whenever Pushed is true.
    /// </summary>
    protected Transform pushingOrigin;
    /// <summary>
    /// Blend value IdleTypeAnimParam passes through for one frame on its way back to 0 after a
    /// push.
    /// </summary>
    protected float returnToNormalObjective;
    private const float PUSHED_ANIM_BLEND = 3000f;

    protected const bool alwaysZToZero = true;
    protected bool hollywoodModePriv;
    /// <summary>
    /// Seconds during which UpdatePowerVisual skips its checks unless forced. It is set by
    /// ActivatePowerFxOnWeapon.
    /// </summary>
    protected float noUpdateWeaponPowerupUpFxTime;

    /// <summary>
    /// Soul tethered to this player. When set, forces applied to the player are also applied to it
    /// and the Underworld region drives it; most paths check it first, so a player without a soul
    /// skips all of that.
    /// </summary>
    public SoulReferences underworldSoul;

    /// <summary>
    /// Labels passed with MasterAudio custom events for the soul's elastic jump, landing and pull.
    /// </summary>
    private const string evtLog_SoulElastic = "Soul Elasting jump";
    private const string evtLog_SoulLand = "Soul land";
    private const string evtLog_PullElastic = "Start Elasting pulling";

    /////////////////////////////////////////////////////////////////////////////////////
    //////////////                   UNITY METHOD
    /////////////////////////////////////////////////////////////////////


    protected override void Start()
    {
        // The base setup runs first. The three checks below only log a missing reference and do
        // not stop start-up.
        base.Start();
        LastNearlyDeadEnemy = new List<AI2DController>();

        enemiesManager = SingletonMagic<EnemiesManager>.singleton;
        // Direct cast: it throws if Fight is neither null nor a PlayerFight.
        FightP = (PlayerFight)Fight;

        JumpWallDirection = 1f;

        EveryStartEndAnim = true;
        AirMove = null;

        if (!groundCheck)
            Magic.Helpers.MagicDebug.DebugLog("Cannot find groundCheck in PlayerController");

        if (!Animator)
            Magic.Helpers.MagicDebug.DebugLog("Cannot find animator in PlayerController");

        if (!GroundCheckComp)
            Magic.Helpers.MagicDebug.DebugLog("Cannot find groundCheckComp in PlayerController");

        onSpawnPlayer = GetComponent<OnSpawnPlayer>();

        // lastEnableCollider starts false, so this first call does enable each character collider.
        EnableCharacterCollider(true);
    }
    protected override void Update()
    {
        base.Update();

        // Input ids are copied from the first transformation controller as soon as the manager and
        // that object exist. Until then the test repeats every frame.
        if (!inputInitialised && transformationManager && transformationManager.gameObjects != null && transformationManager.gameObjects.Count > 0 && transformationManager.gameObjects[0])
        {
            inputInitialised = true;
            UpdatePlayerInput(transformationManager.gameObjects[0].GetComponent<Custom2DController>().playerIdInputs);
        }
        // A human-driven player loses input while a cinematic runs. Only ResetAll and Resurect in
        // this class turn it back on.
        if (enableInputs && !GetIsPlayerIA() && CinematicManager.isInCinematic)
        {
            EnableInputs = false;
        }

        // The life bar is not refreshed while in the Control state or when dead.
        if (ShouldUpdateUI() && this.HealthManager != null && !IsDead)
        {
            PlayerUI.GetPlayerUI().UpdateLifeBar(this.HealthManager.CurrentLifeRatio, GetIdPlayerUI_ID(), this);
        }

        // Each call below checks its own mode or object and returns early when that is absent.
        UpdatePushed();

        UpdateFlyMode();

        UpdateArrowIcon();

        UpdateZOrdering();

        UpdateInCinematic();

        UpdatePowerVisual();
        OnChangeSideSpeed();
        CheckArrowInAir();
        CheckFlyModeInput();
        CheckTransformDeath();
        CheckChildController();
    }
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // XInertia only updates ratios that NormalMovement later reads through ApplyInteria;
        // AirXInertia applies a force right away.
        XInertia();
        AirXInertia();
        // Only counted while positive, so the value stops near zero instead of going further
        // negative.
        if (CanControlEnemyCooldown > 0)
            CanControlEnemyCooldown -= Time.fixedDeltaTime;
    }

    private void OnChangeSideSpeed()
    {
        // Sets the animator's running U-turn flag when the stick changes side or leaves neutral.
        float horizontal = inputHandler.GetAxisInputValue(InputType.horizontal);

        // Mathf.Sign returns 1 for zero, so 0.4 to 0 counts as no change while 0 to -0.3 does. The
        // second test catches 0 to 0.4, which the sign test alone misses.
        if (Mathf.Sign(lastHorizontal) != Mathf.Sign(horizontal) ||
            ((lastHorizontal == 0) && horizontal != 0))
        {
            // The U-turn flag is true only if horizontal speed is above 10 when the change
            // happens.
            if (Animator && Animator.gameObject.activeInHierarchy)
                Animator.SetBool(AnimToHashCode.uturnRun, Mathf.Abs(RigidB2D.velocity.x) > 10);
        }
        lastHorizontal = horizontal;
    }
    /// <summary>
    /// Scales the stick by the ratio from XInertia; with inertia off the value is unchanged.
    /// NormalMovement calls it only on the ground.
    /// </summary>
    private void ApplyInteria(ref float horizontal)
    {
        if (activateInertia)
        {
            horizontal = horizontal * currentXAccelerationRatio;
        }
    }
    private void XInertia()
    {
        if (activateInertia)
        {
            // Current speed over the terminal run speed maxRunSpeedX / drag, clamped to 0..1.
            // Speed 20 with maxRunSpeedX 40 and drag 1 gives 0.5.
            float runSpeedRatio = Mathf.Clamp(Mathf.Abs(RigidB2D.velocity.x) / (maxRunSpeedX / RigidB2D.drag), 0, 1);

            // A stick on the other side restarts the ramp from zero instead of lerping through the
            // old side. Since the sign of 0 is 1, releasing the stick also resets a negative ramp.
            if (Mathf.Sign(inputHandler.data.horizontal) != Mathf.Sign(signedXAcceleration))
                signedXAcceleration = 0;
            // Moves toward the raw stick by xAcceleration * dt each step. With xAcceleration 1 and
            // a 0.02 step it covers 2% of the gap.
            signedXAcceleration = Mathf.Lerp(signedXAcceleration, inputHandler.data.horizontal, xAcceleration * Time.fixedDeltaTime);

            // Averages ramp and speed ratio, then clamps the result to onlineSlowMotionSpeed..1. A
            // ramp of 0.4 with a speed ratio of 0.6 gives 0.5.
            currentXAccelerationRatio = Mathf.Clamp((Mathf.Abs(signedXAcceleration) + runSpeedRatio) * 0.5f, onlineSlowMotionSpeed, 1);
        }
    }

    /// <summary>
    /// Sets ramp and ratio at once, bypassing the lerp. With 1, the next grounded move uses the
    /// full stick value until XInertia recomputes the ratio.
    /// </summary>
    public void ForceXInertia(float value)
    {
        signedXAcceleration = value;
        currentXAccelerationRatio = value;
    }
    /// <summary>
    /// Only the ratio is zeroed. While inertia is active, XInertia recomputes it from the kept ramp
    /// on the next physics step.
    /// </summary>
    public void ResetPlayerAcceleration()
    {
        currentXAccelerationRatio = 0;
    }
    private void AirXInertia()
    {
        // Air inertia runs only for a player with an input handler, in the NormalMovement state
        // and not frozen.
        if (enableAirInertia && isPlayer && inputHandler && stateMachine.IsStateActive("NormalMovement") && !Frozen)
            EffectiveAirXInertia();
    }

    public void EffectiveAirXInertia()
    {
        // Uses the stick's size, not its side.
        float horizontal = Mathf.Abs(inputHandler.data.horizontal);

        // Under reverse gravity while walking on the roof the value is negated. It is then always
        // below 0.5, so the inertia force applies whenever airborne.
        horizontal = horizontal * (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) && WalkOnRoof() ? -1 : 1);

        // A soul stop timer counts as a released stick.
        if (underworldSoul && underworldSoul.soulModeStopMove > 0)
        {
            horizontal = 0;
        }

        // Inertia is added only in the air with the stick under half, and not after slippy ground.
        if (!IsGrounded && horizontal < 0.5f && !LastGroundWasSlippy)
        {
            // No inertia while the soul is elastic-jumping or gliding.
            if (!underworldSoul || (!underworldSoul.isElasticJumping && !underworldSoul.gliding))
            {

                // Velocity times drag times mass estimates the force needed to hold the current
                // horizontal speed against drag.
                float unitaryForceFromPlayer = RigidB2D.velocity.x * RigidB2D.drag * RigidB2D.mass;
                // Keeps the velocity's sign. The size is the force times fallingInertiaRatio,
                // capped at maxInertiaXRunSpeedRatio * MaxRunSpeedX. Speed 10, drag 2 and mass 1
                // give 20, halved to 10 with ratio 0.5; the cap is 14 for MaxRunSpeedX 40 and
                // ratio 0.35, so 10 is applied.
                lastAddedForceForInertia = new Vector2(Mathf.Sign(unitaryForceFromPlayer) * Mathf.Min(maxInertiaXRunSpeedRatio * MaxRunSpeedX, Mathf.Abs(unitaryForceFromPlayer * fallingInertiaRatio)), 0.0f);

                // Goes through the override, so an attached soul gets a share of it too.
                AddForceToRigidBody(lastAddedForceForInertia);
            }
        }
    }
    public void EnableAirXInertia(bool enable = true)
    {
        enableAirInertia = enable;
        if (!enable)
        {
            lastAddedForceForInertia = Vector3.zero;
        }
    }
    public void ReplaceArrowIcon()
    {
        // Puts the icon back at the scale-corrected offset, for example after the player's scale
        // changed.
        if (ArrowIcon)
            ArrowIcon.transform.localPosition = new Vector3(TeamIconOffset.x / Transform.lossyScale.x, TeamIconOffset.y / Transform.lossyScale.y, TeamIconOffset.z / Transform.lossyScale.z);
    }
    public bool ShouldUpdateUI()
    {
        // False while the player is in the Control state; Update then skips the life bar.
        return !stateMachine.IsStateActive("Control");
    }
    public void SpawnArrowIcon(HardwareControllerAndInfo hardware = null)
    {
        // With no hardware entry found for this player, nothing is spawned.
        if (hardware == null)
            hardware = PlayerNetSpawner.GetHardWareFromPlayer(this);

        if (hardware != null)
        {
            GameObject arrowIcon = null;
            // PvP modes use a team icon; other modes use the numbered player arrow.
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            {
                arrowIcon = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.InstantiateTeamIcon(hardware.pvpData.team);
            }
            else
            {
                arrowIcon = PlayerUI.GetPlayerUI().InstantiatePlayerArrowIcon(hardware.index);
            }

            if (arrowIcon)
            {
                // Parented to the soul when one exists, so the icon follows it; otherwise to the
                // player.
                if (PlayerController.underworldSoul)
                {
                    arrowIcon.transform.SetParent(PlayerController.underworldSoul.transform);
                }
                else
                {
                    arrowIcon.transform.SetParent(Transform);
                }
                arrowIcon.transform.localPosition = new Vector3(TeamIconOffset.x / Transform.lossyScale.x, TeamIconOffset.y / Transform.lossyScale.y, TeamIconOffset.z / Transform.lossyScale.z);
                var text = arrowIcon.GetComponentInChildren<UnityEngine.UI.Text>();
                if (text)
                {
                    // The label counts from one: hardware index 0 reads CPU1 for an AI and P1
                    // otherwise.
                    if (hardware.isAI)
                    {
                        text.text = "CPU" + (hardware.index + 1);
                    }
                    else
                    {
                        text.text = "P" + (hardware.index + 1);
                    }

                }
                ArrowIcon = arrowIcon;
            }
        }
    }
    public void SpawLifeBarIcon(HardwareControllerAndInfo hardware = null)
    {
        if (hardware == null)
            hardware = PlayerNetSpawner.GetHardWareFromPlayer(this);

        if (hardware != null)
        {
            GameObject lifebar = null;
            // A life bar is spawned only in PvP modes that allow life bars.
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeAllowLifeBars())
            {
                lifebar = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.InstantiateLifeBarIcon();
            }

            if (lifebar != null)
            {
                lifebar.transform.SetParent(graphics.transform);
                // Each axis of the offset is divided by the graphics' lossy scale, so the bar
                // keeps the same world offset.
                lifebar.transform.localPosition = new Vector3(lifeBarIconOffset.x / graphics.transform.lossyScale.x, lifeBarIconOffset.y / graphics.transform.lossyScale.y, lifeBarIconOffset.z / graphics.transform.lossyScale.z);
                TordeLinGameObject.RecursiveLink(lifebar.transform, this);

                AutoScaleSprite scale = lifebar.GetComponent<AutoScaleSprite>();
                if (scale)
                {
                    // Resizes at once instead of waiting for its own update.
                    scale.ResizeNow();
                }
                LifeBar = lifebar;
            }
        }
    }
    public void UnspawnLifeBarIcon()
    {
        if (LifeBar)
        {
            // Only destroys the object; LifeBar keeps its reference.
            MagicGameObject.DestroySelfUIObject(LifeBar);
        }

    }
    public void UnspawnArrowIcon()
    {
        // Only an icon that still has a parent is destroyed, and the reference is then cleared.
        if (ArrowIcon && ArrowIcon.transform.parent != null)
        {
            MagicGameObject.DestroySelfUIObject(ArrowIcon);
            ArrowIcon = null;
        }

    }
    public void UpdateArrowIcon()
    {
        // In adventure modes with player arrows turned off globally, the icon is left untouched.
        if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && GlobalGameParam.singleton.noArrowOnPlayersInAdventure)
        {
            return;
        }
        // The rest applies only outside PvP, when the UI is not forced hidden and the player is
        // not a forced adventure AI.
        if (!PlayerUI.GetPlayerUI().alwaysHideUI && !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && !onSpawnPlayer.forceAI_Adventure)
        {
            if (ArrowIcon && ArrowIcon.activeSelf)
            {
                // A visible icon is hidden when fewer than two hardware slots are active or a
                // cinematic runs.
                if (PlayerNetSpawner.ActiveHardwareCount < 2 || CinematicManager.isInCinematic)
                {
                    ArrowIcon.SetActive(false);
                }

                // A soul takes the icon; outside the Control state the player does. Each re-parent
                // reapplies the scaled offset and calls CheckArrowIcon.
                if (underworldSoul)
                {
                    if (ArrowIcon.transform.parent != underworldSoul)
                    {
                        ArrowIcon.transform.SetParent(underworldSoul.transform);
                        ArrowIcon.transform.localPosition = new Vector3(TeamIconOffset.x / Transform.lossyScale.x, TeamIconOffset.y / Transform.lossyScale.y, TeamIconOffset.z / Transform.lossyScale.z);
                        CheckArrowIcon();
                    }
                }
                else if (!stateMachine.IsStateActive("Control"))
                {
                    if (ArrowIcon.transform.parent != Transform)
                    {
                        ArrowIcon.transform.SetParent(Transform);
                        ArrowIcon.transform.localPosition = new Vector3(TeamIconOffset.x / Transform.lossyScale.x, TeamIconOffset.y / Transform.lossyScale.y, TeamIconOffset.z / Transform.lossyScale.z);
                        CheckArrowIcon();
                    }
                }

            }
            else if (!IsDead && gameObject.activeInHierarchy && PlayerNetSpawner.ActiveHardwareCount > 1 && !CinematicManager.isInCinematic)
            {
                // A hidden or missing icon returns when the player is alive and active, two or
                // more hardware slots are active and no cinematic runs. Spawning or showing it is
                // then reported to the state machine.
                if (ArrowIcon)
                {
                    ArrowIcon.SetActive(true);
                }
                else
                {
                    SpawnArrowIcon();

                }
                stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.SpawnedArrowIcon);
            }
        }
    }
    public override void OnInstantiate()
    {
        base.OnInstantiate();
        // Subscribes when taken from the pool; OnRelease removes the same handler, so the pair
        // stays balanced across reuse.
        PlayerNetSpawner.OnActivatedHardwareChanged += DisableColorID;
        LastNearlyDeadEnemy.Clear();
    }
    public void DisableColorID()
    {
        ApplyIDColor(false);
    }
    public override void OnRelease()
    {
        base.OnRelease();
        PlayerNetSpawner.OnActivatedHardwareChanged -= DisableColorID;
        // A slide sound still playing on the soul is stopped on release.
        if (underworldSoul)
        {
            if (underworldSoul.sounds && underworldSoul.sounds.soundDuringSlide)
                underworldSoul.sounds.soundDuringSlide.Stop();
        }
    }
    public void EmptyControlledHandling()
    {
        // Runs the real work one frame later through the helper.
        MagicUtility.RunAfterOneFrame(this, EffectiveEmptyControlledHandling);
    }
    private void EffectiveEmptyControlledHandling()
    {
        // Only in Adventure mode, and only when some controllers are waiting.
        if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure && PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Count > 0)
        {
            PlayerNetSpawner.CleanEmptyControlled();
            Custom2DController farthestController = null;
            // Starts at float.MinValue so the first eligible controller is always taken. The loop
            // keeps the farthest one by squared distance, which orders the same as distance
            // without a square root; ties keep the earlier one.
            float farthestSqrDistance = float.MinValue;
            for (int i = 0; i < PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Count; ++i)
            {
                var controller = PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers[i];
                // Skips entries that are null, have no AI controller or cannot be controlled by a
                // player now.
                if (!controller || !controller.Ai2DController || !controller.Ai2DController.CanBeCurrentlyControlledByPlayer)
                    continue;

                float sqrDistance = (controller.GetTransformPosition() - GetTransformPosition()).sqrMagnitude;
                if (sqrDistance > farthestSqrDistance)
                {
                    farthestSqrDistance = sqrDistance;
                    farthestController = controller;
                }
            }

            if (farthestController)
            {
                // Effect at the old place, then again at the destination after the move.
                FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.onTeleportControlled, farthestController.transform.position, default(Quaternion), true);
                Vector3 destination = GetPosition();
                // Drops the destination onto ground found within 50 units below; with no hit it
                // stays at the player's position.
                RaycastHit2D hit = Physics2D.Raycast(destination, Vector2.down, 50f, 1 << groundLayer);
                if (hit)
                    destination = hit.point;

                farthestController.SetPosition(destination);
                // A controlled one is sent to WaitForControl. Otherwise a controllable one that is
                // not dead is killed, with this player as killer.
                if (farthestController.GetIsControlled() && !farthestController.stateMachine.IsStateActive("WaitForControl"))
                    farthestController.stateMachine.TransitionTo("WaitForControl", null, false);
                else if (farthestController.GetIsControllable() && !farthestController.stateMachine.IsStateActive("Dead"))
                    farthestController.Death(gameObject);

                FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.onTeleportControlled, destination, default(Quaternion), true);
            }
        }
    }
    [Obsolete]
    public override void Resurect()
    {
        base.Resurect();
        // An invisible player stops after the base resurrection, so graphics stay hidden.
        if (Invisible)
            return;

        graphics.SetActive(true);
        if (ghostGameObject)
            ghostGameObject.SetActive(false);

        // The spawner entry is indexed by UniquePlayerPrefabID.
        PlayerNetSpawner.availablePlayers[UniquePlayerPrefabID].spawningInfo.Reset(false, 1f);
        IsDead = false;
        EnableInputs = true;
        Animator.SetBool("Ghost", false);
        Animator.SetBool("Dead", false);
        AnimatorPlay("Idle");
        ActivateDamageReceiver();
        EnableAllPhysCol(true);
        // Heals by float.MaxValue, then refreshes the bar from CurrentLife / maxLife.
        this.HealthManager.ApplyHeal(float.MaxValue);
        PlayerUI.GetPlayerUI().UpdateLifeBar(this.HealthManager.CurrentLife / this.HealthManager.maxLife, GetIdPlayerUI_ID(), this);
        EventManager.SendMessage(this, CustomMessage.PlayerSpawned);
    }
    public override void UnspawnRelated()
    {
        // Other transformation objects are destroyed only offline; this object itself is skipped.
        if (transformationManager && !PlayerNetSpawner.isOnline)
        {
            foreach (GameObject transformation in transformationManager.gameObjects)
            {
                if (transformation != gameObject)
                    UnityEngine.Object.Destroy(transformation);
            }
        }
        UnspawnFlyModeObject();
        UnspawnArrowIcon();
        UnspawnLifeBarIcon();

        // Fx animators tied to the animation events go back to the pool.
        if (AnimationEventHandler != null && AnimationEventHandler.attachedFxAnimators != null)
        {
            foreach (Animator fxAnimator in AnimationEventHandler.attachedFxAnimators)
            {
                if (fxAnimator != null)
                    PrefabPool.Release(fxAnimator.gameObject, false);
            }
        }
        PlayerUI.GetPlayerUI().NotFullManaFx(GetIdPlayerUI_ID());

        if (underworldSoul)
            MagicGameObject.Destroy(underworldSoul);

        // The base unspawn runs last, after everything tied to this player is removed.
        base.UnspawnRelated();
    }
    public void UnspawnFlyModeObject()
    {
        // Spawns a destroy effect where the follower stands before removing it. Without a FlyMode
        // state or follower nothing happens.
        var state = stateMachine.GetState("FlyMode") as PlayerState_FlyMode;
        if (state != null && state.objectFollowingPlayerInstance)
        {
            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.onDestroyCloud, state.objectFollowingPlayerInstance.transform.position, default(Quaternion), true);
            MagicGameObject.Destroy(state.objectFollowingPlayerInstance, false);
        }
    }
    public GameObject GetFlyModeObject()
    {
        var state = stateMachine.GetState("FlyMode") as PlayerState_FlyMode;
        if (state != null)
            return state.objectFollowingPlayerInstance;
        return null;
    }
    public override void BeforeRelease()
    {
        base.BeforeRelease();
        // Only a player removes its arrow here.
        if (isPlayer)
            UnspawnArrowIcon();

        if (underworldSoul)
            MagicGameObject.Destroy(underworldSoul.gameObject, false);

        UnspawnFlyModeObject();
    }
    /// <summary>
    /// Returns a pooled player to its spawn state: revives transformations, clears death and motion
    /// state, restores graphics and the animator, and resets presets outside PvP.
    /// </summary>
    public override void ResetAll()
    {
        base.ResetAll();
        if (onSpawnPlayer)
            onSpawnPlayer.OnReset();

        if (transformationManager && transformationManager.Controllers != null)
        {
            // Starts at index 1, so index 0 is not revived by this loop.
            for (int i = 1; i < transformationManager.Controllers.Length; ++i)
            {
                if (transformationManager.Controllers[i])
                    transformationManager.Controllers[i].IsDead = false;
            }
        }
        PlayerNetSpawner.DeadPlayers.Remove(this);
        ResetAvailableAirDash();
        ResetPlayerAcceleration();
        ReactivateGravityAndColliders();
        EnableAllPhysCol(true);
        // 1 is the neutral charged-jump multiplier.
        chargedJumpRatio = 1f;
        AnimatorPlay("Birth");
        reverseArrow = false;
        customAnimator.forceUpdateEvenNotVisible = false;
        childController = null;
        canAirDash = true;
        Ejected = false;
        ActivateDamageReceiver();

        // An animator stored in the spawner's disabledAnimators map is put back under this player
        // and removed from the map.
        if (PlayerNetSpawner.disabledAnimators.ContainsKey(gameObject))
        {
            var disabledAnimator = PlayerNetSpawner.disabledAnimators[gameObject];
            disabledAnimator.transform.SetParent(Transform, false);
            PlayerNetSpawner.disabledAnimators.Remove(gameObject);
        }
        // Every direct child of the graphics is switched back on.
        for (int i = 0; i < graphics.transform.childCount; ++i)
        {
            graphics.transform.GetChild(i).gameObject.SetActive(true);
        }
        if (Animator && Animator.isInitialized)
        {
            // Seeds the grounded and jumping flags so the animator starts in the right state.
            Animator.SetBool(AnimToHashCode.isGrounded, AlwaysGrounded || IsGrounded);
            Animator.SetBool(AnimToHashCode.isJumping, IsJumping);
        }
        // Soul physics are reset one frame later.
        MagicUtility.RunAfterOneFrame(this, InitSoul);

        // PvP keeps the current preset values; other modes restore the ones saved by the first
        // ProcessPreset.
        if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            ResetPreset();

        ResetUniquePlayerPrefabId();
        ActivatePowerFxOnWeapon(false);
        GetPhysCol().enabled = true;
        colliders.SetActive(true);
        DisabledGravity = false;
        EnableInputs = true;
        // The cape goes off now and on again next frame, when ActivateCape snaps it to the
        // player's x and y.
        ActivateCape(false);
        MagicUtility.RunAfterOneFrame(this, () => ActivateCape(true));
    }
    private void InitSoul()
    {
        // Clears soul velocity and sets grounded gravity and mass.
        if (underworldSoul && underworldSoul.rigid)
        {
            underworldSoul.rigid.velocity = Vector2.zero;
            underworldSoul.rigid.gravityScale = UnderworldSoulParam.singleton.groundedGravity;
            underworldSoul.rigid.mass = UnderworldSoulParam.singleton.groundedSoulMass;
        }
    }
    public override void FlipCharacter(bool force = false)
    {
        // Repositions the arrow right after flipping and sets NextNeedRefreshWall to 2.
        base.FlipCharacter(force);
        CheckArrowInAir();
        NextNeedRefreshWall = 2;
    }
    private void CheckFlyModeInput()
    {
        // With AlwaysFlyMode on, the controlled action input is re-enabled every frame.
        if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
            inputHandler.SetDisabledInputValue(InputType.controlledAction, DisabledType.none);
    }
    private void CheckArrowInAir()
    {
        // In the Control state the arrow is left where it is.
        if (stateMachine.IsStateActive("Control"))
            return;

        if (ArrowIcon && ArrowIcon.transform.parent)
        {
            Vector3 offset = Vector3.zero;
            bool isPvp = SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp();
            // PvP uses the full scale-corrected offset from the base point. Other modes use three
            // quarters of it, plus the visual centre offset turned by the player's rotation.
            if (isPvp)
            {
                offset = new Vector3(TeamIconOffset.x / Transform.lossyScale.x, TeamIconOffset.y / Transform.lossyScale.y, TeamIconOffset.z / Transform.lossyScale.z);
            }
            else
            {
                Vector3 scaledOffset = TeamIconOffset * 0.75f;
                offset = Transform.rotation * (Vector3)VisualCenterOffset + new Vector3(scaledOffset.x / Transform.lossyScale.x, scaledOffset.y / Transform.lossyScale.y, scaledOffset.z / Transform.lossyScale.z);
            }

            // Online the arrow starts from the graphics position, otherwise from its parent's.
            ArrowIcon.transform.position = PlayerNetSpawner.isOnline ? graphics.transform.position : ArrowIcon.transform.parent.position;
            // Reverse gravity puts the arrow below by subtracting the offset and flips it; normal
            // gravity adds the offset and unflips it. Each flip happens only on change.
            if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
            {
                ArrowIcon.transform.position -= offset;
                if (!reverseArrow)
                    ReverseArrow(true);
            }
            else
            {
                ArrowIcon.transform.position += offset;
                if (reverseArrow)
                    ReverseArrow(false);
            }

            // In PvP the life bar sits 2 units below the arrow.
            if (isPvp && LifeBar)
                LifeBar.transform.position = ArrowIcon.transform.position + Vector3.down * 2f;
        }
    }
    private void ReverseArrow(bool reverse)
    {
        // Sets the locked z rotation and each child's z rotation to 180 or 0, then records the
        // state.
        LockGamePosition lockPosition = ArrowIcon.GetComponent<LockGamePosition>();
        if (lockPosition)
            lockPosition.zRotationValue = reverse ? 180f : 0f;

        for (int i = 0; i < ArrowIcon.transform.childCount; ++i)
        {
            ArrowIcon.transform.GetChild(i).localRotation = Quaternion.Euler(0f, 0f, reverse ? 180f : 0f);
        }
        reverseArrow = reverse;
    }
    public void TeleportPlayerTo(PlayerControllerCustom otherPlayer, bool onlyInSpecialCase = false)
    {
        // In SoulMode with both souls present, this soul copies the other's position and velocity,
        // and the player is placed below it by the joint distance.
        if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode) && otherPlayer.underworldSoul && underworldSoul)
        {
            underworldSoul.transform.position = otherPlayer.underworldSoul.transform.position;
            underworldSoul.rigid.velocity = otherPlayer.underworldSoul.rigid.velocity;
            SetTransformPosition(underworldSoul.transform.position - Vector3.up * underworldSoul.joint.distance);
        }
        else
        if (!onlyInSpecialCase)
        {
            // Otherwise, unless limited to the soul case, the player moves to the other player's x
            // and y with z at 0. The visual centre height is added unless the other player is
            // flying.
            if (otherPlayer.stateMachine.IsStateActive("FlyMode"))
                SetTransformPosition(new Vector3(otherPlayer.transform.position.x, otherPlayer.transform.position.y, 0));
            else
                SetTransformPosition(new Vector3(otherPlayer.transform.position.x, otherPlayer.transform.position.y + visualCenterOffset.y, 0));
        }
    }

    public void TeleportSoulPlayerTo(Vector2 newSoulPos, Vector2 newPlayerPos)
    {
        // The player moves even when there is no soul.
        if (underworldSoul)
            underworldSoul.transform.position = newSoulPos;
        SetTransformPosition(newPlayerPos);
    }

    public void UpdateInCinematic()
    {
        if (CinematicManager.isInCinematic)
        {
            // Leaves any transformation while a cinematic runs, checked every frame.
            GoOutOfTransformation();
        }
    }
    public void UpdateZOrdering()
    {
        // A grabbed character keeps its current depth.
        if (stateMachine.IsStateActive("Grabbed"))
        {
            return;
        }

        // Each character type is pinned to its own small negative z, so overlapping characters
        // draw in a fixed order. Positions driven by animation forces are left alone.
        switch (GetPlayerPrefabType())
        {
            case PlayerPrefabType.Monkey:

                if (!AnimationEventHandler.OverrideForces())
                {
                    Vector3 pos = GetTransformPosition();
                    // Written only when different, so the position is not reset every frame.
                    if (pos.z != -0.004f)
                    {
                        SetTransformPosition(MagicGameObject.SetZ(GetTransformPosition(), -0.004f));
                    }
                }
                break;
            case PlayerPrefabType.Chifu:
                if (!AnimationEventHandler.OverrideForces())
                {
                    Vector3 pos = GetTransformPosition();
                    if (pos.z != -0.002f)
                    {
                        SetTransformPosition(MagicGameObject.SetZ(GetTransformPosition(), -0.002f));
                    }
                }
                break;
            case PlayerPrefabType.Kihong:

                if (!AnimationEventHandler.OverrideForces())
                {
                    Vector3 pos = GetTransformPosition();
                    if (pos.z != -0.003f)
                    {
                        SetTransformPosition(MagicGameObject.SetZ(GetTransformPosition(), -0.003f));
                    }
                }

                break;
            case PlayerPrefabType.SandMonk:
            case PlayerPrefabType.DragonGirl:
            // SandMonk, DragonGirl and every other type share -0.001.
            default:

                if (!AnimationEventHandler.OverrideForces())
                {
                    if (GetTransformPosition().z != -0.001f)
                        SetTransformPosition(GetTransformPosition().ChangeZ(-0.001f));
                }

                break;
        }
    }
    ////////////////////////////////////////////
    ///////     Modification Method ///////////
    ////////////////////////////////////////////
    protected virtual void MeshDirectionChooseInAttack(float horizontal)
    {
        // Flips only when U-turns are allowed and the stick points away from the sprite; a zero
        // stick does not flip.
        if (CanPerformUturn)
        {
            if (horizontal < 0 && GetSpriteDirection() > 0 || horizontal > 0 && GetSpriteDirection() < 0)
                FlipCharacter();
        }
    }

    public float GetPlayerDirection(float horizontal)
    {
        // A zero stick keeps the previous Direction; otherwise Direction takes the stick's sign.
        if (horizontal != 0)
            Direction = Mathf.Sign(horizontal);
        return Direction;
    }

    public bool AttachToCorner(CornerTrigger.CornerTriggerParam corner)
    {
        // Refused while already grabbing, playing a Hit-tagged animation or dead. The return value
        // tells the caller whether the grab started.
        if (!stateMachine.IsStateActive("GrabCorner") && !IsAnimatorStateWithTagActive("Hit") && !IsDead)
        {
            stateMachine.TransitionTo("GrabCorner", corner);
            return true;
        }
        return false;
    }
    public override void IKDisable()
    {
        ikActivated = false;
        for (int i = 0; i < ikGameObjects.Length; ++i)
        {
            if (ikGameObjects[i])
                ikGameObjects[i].SetActive(false);
        }
    }
    public override void IKEnable()
    {
        ikActivated = true;
        for (int i = 0; i < ikGameObjects.Length; ++i)
        {
            if (ikGameObjects[i])
                ikGameObjects[i].SetActive(true);
        }

    }
    public void IKCheck()
    {
        // IK turns off when airborne, sliding or parented to something. It comes back only when
        // allowed, grounded, not sliding, not grabbing a corner and unparented.
        if (ikActivated)
        {
            if (!IsGrounded || Slide || Transform.parent != null)
                IKDisable();
        }
        else
        {
            if (ikCanBeActivated && IsGrounded && !Slide && !stateMachine.IsStateActive("GrabCorner") && Transform.parent == null)
                IKEnable();

        }
    }
    public void SetIkCanBeActivated()
    {
        ikCanBeActivated = true;
    }

    public void SetIkCannotBeActivated()
    {
        ikCanBeActivated = false;
    }

    public void RemoveGroundCheckValues()
    {
        if (GroundCheckComp != null)
            GroundCheckComp.Clear();
    }
    public bool CanDash()
    {
        // Needs the Dash ability. On the ground that is enough; in the air it also needs
        // canAirDash, the AirDash ability and a dash left, unless maxAirDashPerJump is zero or
        // less. With a maximum of 1 and none left, an airborne dash is refused.
        return IsAbilityAvailable(AbilityType.Dash) &&
            (
            IsGrounded ||
            (canAirDash &&
            IsAbilityAvailable(AbilityType.AirDash) && (AvailableAirDash > 0 || !(maxAirDashPerJump > 0)))
            );
    }

    public void NearCliffCheck()
    {
        // Without a cliff checker the flags are left as they are.
        if (!nearCliffCheck)
            return;

        bool prevNearCliff = NearCliff;
        bool prevNearCliffBack = nearCliffBack;
        bool hadNearCliffAsAny = prevNearCliff || prevNearCliffBack;

        bool checkRightCliff = (nearCliffCheck.CliffRight);
        bool checkLeftCliff = (nearCliffCheck.CliffLeft);

        // Maps the right and left cliff flags to front and back by the sprite's facing.
        NearCliff = ((GetSpriteDirection() > 0 && checkRightCliff) || (GetSpriteDirection() < 0 && checkLeftCliff));
        nearCliffBack = ((GetSpriteDirection() < 0 && checkRightCliff) || (GetSpriteDirection() > 0 && checkLeftCliff));

        bool nowHaveNearCliffAsAny = NearCliff || nearCliffBack;

        // The shadow hides when any cliff first appears or while grabbing a corner, and shows
        // again on plain ground when not jumping.
        if ((!hadNearCliffAsAny && nowHaveNearCliffAsAny) || stateMachine.IsStateActive("GrabCorner"))
            DisableShadow();
        else
            if (!nowHaveNearCliffAsAny && GetIsGrounded() && !IsJumping)
            EnableShadow();

        // The animator is written only when either flag changed.
        if ((!prevNearCliff && NearCliff) || (!prevNearCliffBack && nearCliffBack) || ((prevNearCliff && !NearCliff) || (prevNearCliffBack && !nearCliffBack)))
        {

            Animator.SetBool(AnimToHashCode.nearCliff, NearCliff);
            Animator.SetBool(AnimToHashCode.nearCliffBack, nearCliffBack);

        }
    }
    //-----------------------------------------------------------------------------

    public override void AddForceToRigidBody(Vector2 force)
    {
        // The soul gets the same force times its mass and currentForceFromPlayerRatio, and while
        // pulling also times ratioPullingForceFromApplySimilarForces * drag. The player then gets
        // the plain force through the base.
        if (underworldSoul)
        {
            underworldSoul.rigid.AddForce(((underworldSoul.isPullingElastic) ? UnderworldSoulParam.singleton.ratioPullingForceFromApplySimilarForces * underworldSoul.rigid.drag : 1) *
                                          force * underworldSoul.rigid.mass * underworldSoul.currentForceFromPlayerRatio);
        }
        base.AddForceToRigidBody(force);
    }
    /// <summary>
    /// Uses an explicit ratio instead of the soul's current one. With ratio 0, as SoulSuperJump
    /// passes, only the player is pushed.
    /// </summary>
    public void AddForceToRigidBodyAndOverrideSoul(Vector2 force, float ratio)
    {
        if (underworldSoul)
        {
            underworldSoul.rigid.AddForce(force * underworldSoul.rigid.mass * ratio);
        }
        base.AddForceToRigidBody(force);
    }
    //-------------------------------------------------------------

    public void ResetAvailableAirDash()
    {
        AvailableAirDash = maxAirDashPerJump;
    }

    public override void ToPlayOnBounce()
    {
        base.ToPlayOnBounce();
        // A bounce refills air dashes.
        ResetAvailableAirDash(); // bonus!!!
    }

    public void SetIsJumping(bool value)
    {
        IsJumping = value;
    }
    public void SetJumped(bool value)
    {
        Jumped = value;
    }
    //-----------------------------------------------------------------------
    public void NormalMovement(float horizontal, int layerGround, bool ejectedPlayerCannotMove = false)
    {
        // Shapes the stick for ground and air movement and applies one push; DesiredSpeedX follows
        // the final value in every case.
        float vertical = inputHandler.data.vertical;

        // Inertia applies only on the ground, before any other shaping.
        if (IsGrounded)
            ApplyInteria(ref horizontal);

        // After a stun hit no force is applied, but DesiredSpeedX still eases toward the stick.
        if (!LastHitWasStun)
        {

            //normal move
            if (ejectedPlayerCannotMove)
                horizontal *= GlobalGameParam.singleton.ejectedPlayersCannotMoveRatio;

            // Dead zone: values under the minimum become 0.
            if (Mathf.Abs(horizontal) < GlobalGameParam.singleton.minimumHorizontalStickValueToMove)
                horizontal = 0;

            // Air attacks other than Crush scale the stick by XMoveAttackInAir. Outside attacks,
            // or in grounded attacks that are not Crush, a small non-zero value is raised to
            // minimumHorizontalMove: with minimum 0.3, 0.2 becomes 0.3 and -0.2 becomes -0.3. A
            // Crush attack gets neither.
            if (!IsGrounded && stateMachine.IsStateActive("Attack") && stateMachine.controllerPlayer.FightP.currentAttackSet.type != PlayerAttackSetType.Crush) //Air attack
                horizontal *= GlobalGameParam.singleton.XMoveAttackInAir;
            else if (!stateMachine.IsStateActive("Attack") || stateMachine.controllerPlayer.FightP.currentAttackSet.type != PlayerAttackSetType.Crush)
            {
                if (Mathf.Abs(horizontal) < GlobalGameParam.singleton.minimumHorizontalMove && horizontal != 0)
                    horizontal = Mathf.Sign(horizontal) * GlobalGameParam.singleton.minimumHorizontalMove;
            }

            if (invertXMovement)
                horizontal = -horizontal;

            // A soul stop timer zeroes both axes.
            if (underworldSoul && underworldSoul.soulModeStopMove > 0)
            {

                horizontal = 0;
                vertical = 0;
            }

            // AirMove is dropped once its trigger is missing, disabled or inactive.
            if (AirMove != null)
            {
                if (!AirMove.trigger ||
                    !AirMove.trigger.enabled ||
                    !AirMove.trigger.gameObject.activeInHierarchy)
                {
                    AirMove = null;
                }
            }
            // A gliding soul comes first, then an air-move zone, then a normal run. The first two
            // push on both axes with the vertical stick, AirMove scaling each axis by its own
            // ratio.
            if (underworldSoul && underworldSoul.gliding)
            {
                MovementUtility.AddForceXY(new Vector2(horizontal * RunSpeed, vertical * RunSpeed), this, MaxRunSpeedX, maxSpeedY);
            }
            else if (AirMove != null)
            {
                MovementUtility.AddForceXY(new Vector2(horizontal * RunSpeed * AirMove.xForceRatio, vertical * RunSpeed * AirMove.yForceRatio), this, MaxRunSpeedX, maxSpeedY);
            }
            else {
                // Ground run with slope handling. GetPlayerDirection also stores the new Direction
                // as it fills the field.
                MovementUtility.MouvementParameters parameters = new MovementUtility.MouvementParameters()
                {
                    horizontal = horizontal,
                    run = true,
                    controller = this,
                    rigidB2D = RigidB2D,
                    maxSlopeAngle = maxSlopeAngle,
                    direction = GetPlayerDirection(horizontal),
                    isJumping = IsJumping,
                    xDirectionChangeMalusRatioInJump = xDirectionChangeMalusRatioJumps,
                    runSpeed = RunSpeed,
                    maxRunSpeedX = MaxRunSpeedX,
                    maxSpeedY = maxSpeedY,
                    maxWalkSpeedX = MaxWalkSpeedX,
                    walkSpeed = walkSpeed * RunSpeedModifiedByJumpRatio,
                    compensateSlopeRatio = compensateSlopeRatio,
                    compensateSlopeYRatio = compensateSlopeYRatio,
                    slopeChecks = slopeChecks,
                    slopeRatioPerAngle = slopeRatioPerAngle,
                    useRaycast = true,
                    raycastDist = 10f
                };
                MovementUtility.AddForceX(ref parameters, debugDraws, layerGround, IsGrounded);
            }
        }

        // Eases at 15 per second of fixed time; with a 0.02 step it covers 30% of the gap per
        // call.
        DesiredSpeedX = Mathf.Lerp(DesiredSpeedX, Mathf.Abs(horizontal), Time.fixedDeltaTime * 15);
    }

    public void SemiFlyingMovement(ref float currentTimeInAirRemaning, float horizontal, float vertical, int layerGround, float ySpeedFactor)
    {
        // The remaining air time is counted down on every call, grounded or not.
        currentTimeInAirRemaning -= Time.fixedDeltaTime;

        // && binds tighter than ||: grounded with vertical at most 0.3, or air time used up, gives
        // ground movement only.
        if (IsGrounded && vertical <= 0.3f || currentTimeInAirRemaning <= 0) //on slow down
        {
            MovementUtility.MouvementParameters parameters = new MovementUtility.MouvementParameters()
            {
                horizontal = horizontal,
                run = true,
                controller = this,
                rigidB2D = RigidB2D,
                maxSlopeAngle = maxSlopeAngle,
                direction = Direction,
                isJumping = IsJumping,
                xDirectionChangeMalusRatioInJump = xDirectionChangeMalusRatioJumps,
                runSpeed = RunSpeed,
                maxRunSpeedX = MaxRunSpeedX,
                maxSpeedY = maxSpeedY,
                maxWalkSpeedX = MaxWalkSpeedX,
                walkSpeed = WalkSpeed,
                compensateSlopeRatio = compensateSlopeRatio,
                compensateSlopeYRatio = compensateSlopeYRatio,
                slopeChecks = slopeChecks,
                slopeRatioPerAngle = slopeRatioPerAngle,
                useRaycast = true,
                raycastDist = 10f
            };
            MovementUtility.AddForceX(ref parameters, debugDraws, layerGround, IsGrounded);
        }
        else
        {
            // Flying: vertical is scaled by ySpeedFactor and both axes are pushed.
            vertical *= ySpeedFactor;
            MovementUtility.FlyingMovementParameters flyingParameters = new MovementUtility.FlyingMovementParameters()
            {
                horizontal = horizontal,
                vertical = vertical,
                run = true,
                controller = this,
                rigidB2D = RigidB2D,
                runSpeed = RunSpeed,
                maxRunSpeedX = maxRunSpeedX,
                maxSpeedY = maxSpeedY,
                maxWalkSpeedX = maxWalkSpeedX,
                walkSpeed = walkSpeed
            };
            MovementUtility.AddForceXY(ref flyingParameters, false);
        }

        DesiredSpeedX = Mathf.Lerp(DesiredSpeedX, Mathf.Abs(horizontal), Time.fixedDeltaTime * 15);
    }

    //------------------------
    private void UpdatePushed()
    {
        // Chooses a pushed idle from the pusher's side, or starts the return to normal once the
        // push ends.
        if (Pushed)
        {
            // The sign is +1 when the pusher is on the left. A sprite facing the other way from
            // that sign faces the pusher and gets pushedFront.
            if (GetSpriteDirection() != Mathf.Sign(Transform.position.x - pushingOrigin.position.x))
            {
                // Going to front from a back blend above 1 resets the blend to 0 first.
                if (IdleTypeAnimParam > 1) IdleTypeAnimParam = 0;
                IdleType = global::IdleType.pushedFront;
            }
            else
            {
                IdleType = global::IdleType.pushedBack;
                if (IdleTypeAnimParam <= 1)
                {
                    IdleTypeAnimParam = 1.01f; //because if set to 1, the transition will be wrong
                }
            }
        }
        else
        {
            // On release the return target is the old type's int value minus 0.99; a type worth 2
            // gives 1.01. Normal, waiting and sliding need no return.
            if (IdleType != global::IdleType.normal && IdleType != global::IdleType.waiting && IdleType != global::IdleType.sliding)
            {
                returnToNormalObjective = (int)IdleType - 0.99f;
                IdleType = global::IdleType.normal;
            }
        }

        // A non-normal type drives the blend to its int value. In normal, a non-zero blend is set
        // to the target on one frame and to 0 on the next, once it matches within 0.01.
        if (IdleType != global::IdleType.normal)
        {
            IdleTypeAnimParam = (int)IdleType;
        }
        else
        {
            if (idleTypeAnimParam != 0)
            {
                if (Extensions.AlmostEquals(returnToNormalObjective, idleTypeAnimParam, 0.01f))
                {
                    IdleTypeAnimParam = 0;
                }
                else
                {
                    IdleTypeAnimParam = returnToNormalObjective;
                }
            }
        }
    }
    private void UpdateFlyMode()
    {
        // With recharge 0.5 per second and a maximum of 3, two seconds outside FlyMode add 1.
        if (CanEnterFlyMode && !stateMachine.IsStateActive("FlyMode") && MaxFlyModeTime > 0)
        {
            FlyModeRemainingTime = Mathf.Min(FlyModeRemainingTime + rechargeFlyModePerSecond * Time.deltaTime, MaxFlyModeTime);
        }
    }
    //-----------------------------------------------------------------------

    public override void FallFromOnWayPlatform()
    {
        // Only acts on a one-way platform with a valid best collider.
        if (GroundCheckComp.isOnOneWay)
        {
            var excludeCol = GroundCheckComp.GetBestCol(true);

            if (excludeCol != null && excludeCol.col != null)
            {
                IsGrounded = false;
                Animator.SetBool("IsGrounded", false);
                NoStickOnWall = 0.5f;

                // The collider is kept out of ground checks and ignored for 0.5 s, so the player
                // falls through.
                GroundCheckComp.excludeList.Add(excludeCol.col);
                OneWayColliderHandler.ForceIgnore(excludeCol.col, 0.5f);
            }
        }
    }

    public override void SetPushed(bool isPushed, Transform origin = null, bool disableInputs = false)
    {
        // The base always gets no origin and keeps inputs enabled, whatever the caller passed. The
        // origin is kept here for UpdatePushed, which dereferences it while Pushed is true.
        base.SetPushed(isPushed, null, false);
        pushingOrigin = origin;
    }
    /////////////////////////////////////////////////////////////////////
    //////                      Methods
    /////////////////////////////////////////////////////////////////////
    public void UpdateChargedJump()
    {
        // Charging needs a grounded, non-jumping player with inputs, the ability and time running;
        // otherwise charging stops but chargedJumpRatio keeps its value.
        if (!PauseManager.IsTimePaused && enableInputs && canChargeJump && !IsJumping && AvailableJumps >= 0 && IsGrounded)
        {
            if (inputHandler.GetInputValue(InputType.jumpHold))
            {
                isChargingJump = true;

                timeSinceHoldJumpButton += Time.deltaTime;
                // With a maximum of 1.5 over 3 s, 1.5 s held gives 1.25. Lerp already clamps its
                // factor, and the clamp keeps the ratio within 1..max.
                chargedJumpRatio = Mathf.Lerp(1, maxRatioChargeJump, timeSinceHoldJumpButton / maxDurationToMaxChargeJump);

                chargedJumpRatio = Mathf.Clamp(chargedJumpRatio, 1, maxRatioChargeJump);
            }
            else
            {
                // Releasing the button restarts the hold timer; the ratio stays at its last value.
                timeSinceHoldJumpButton = 0;
                isChargingJump = false;
            }
        }
        else
        {
            isChargingJump = false;
        }
    }

    public void UpdatePowerVisual(bool force = false)
    {
        // A pending lock counts down and skips the checks unless forced.
        if (!force && noUpdateWeaponPowerupUpFxTime > 0)
        {
            noUpdateWeaponPowerupUpFxTime -= Time.deltaTime;
            return;
        }
        // The fx turns on at 99% resource and off below it. Without force it toggles only on a
        // change of state.
        if ((force || (!powerFxOnWeaponActivated)) && FightP.CurrentPowerUpRessourceRatio >= 0.99f)
        {
            ActivatePowerFxOnWeapon(true);
        }
        else
        {
            if ((force || powerFxOnWeaponActivated) && FightP.CurrentPowerUpRessourceRatio < 0.99f)
            {
                ActivatePowerFxOnWeapon(false);
            }
        }
    }

    /// <summary>
    /// Shows or hides every power fx object. The optional time blocks unforced UpdatePowerVisual
    /// calls; the default 0 blocks none.
    /// </summary>
    public void ActivatePowerFxOnWeapon(bool enable,float forcedNoUpdateWeaponPowerupUpFxTime= 0f)
    {
        foreach (GameObject go in renderersToChangeByPowerValue)
        {
            if (go != null)
            {
                go.SetActive(enable);
            }
        }
        powerFxOnWeaponActivated = enable;
        noUpdateWeaponPowerupUpFxTime = forcedNoUpdateWeaponPowerupUpFxTime;
    }

    protected override void UpdateAnimationParameters()
    {

        base.UpdateAnimationParameters();
        // Only with a ready animator and parameter updates enabled.
        if (Animator != null && Animator.runtimeAnimatorController != null && Animator.isInitialized && updateAnimationParam)
        {
            // A NaN speed is reset to 0 before it reaches the animator.
            if (float.IsNaN(DesiredSpeedX))
                DesiredSpeedX = 0;
            Animator.SetFloat(AnimToHashCode.desiredSpeedX, enableInputs || AlwaysUpdateDesiredSpeedX ? DesiredSpeedX : 0);
            // Horizontal is sent as a magnitude, vertical keeps its sign. Both are 0 without
            // inputs or while paused.
            Animator.SetFloat(AnimToHashCode.horizontal, Mathf.Abs((enableInputs && !PauseManager.IsTimePaused) ? inputHandler.data.horizontal : 0));
            Animator.SetFloat(AnimToHashCode.vertical, (enableInputs && !PauseManager.IsTimePaused) ? inputHandler.data.vertical : 0);
        }
    }
    public void SetOnlyTransformationVisible()
    {
        // Matches slots by their string form against "Transformation": that slot gets alpha 1 and
        // every other slot 0. Nothing changes when dead.
        if (!IsDead)
        {
            if (Skeleton.skeleton != null)
            {
                foreach (Spine.Slot slot in Skeleton.skeleton.Slots)
                {
                    if (slot.ToString() == "Transformation")
                    {
                        slot.A = 1;
                    }
                    else
                    {
                        slot.A = 0;
                    }
                }
            }
        }
    }
    public void SetAllButTransformationVisible()
    {
        // Inverse of SetOnlyTransformationVisible, without the dead check.
        if (Skeleton && Skeleton.skeleton != null)
        {
            foreach (Spine.Slot slot in Skeleton.skeleton.Slots)
            {
                if (slot.ToString() == "Transformation")
                {
                    slot.A = 0;
                }
                else
                {
                    slot.A = 1;
                }
            }
        }
    }
    public void ResetSkeletonPose()
    {
        if (Skeleton && Skeleton.skeleton != null)
        {
            Skeleton.skeleton.SetToSetupPose();
        }
    }
    public void ActivateFluidEffector(bool activate = true)
    {
        // Moves the effector to the player's x and y, keeping its own z, before switching it.
        if (fluidEffectorGameObject)
        {
            fluidEffectorGameObject.transform.position = new Vector3(Transform.position.x, Transform.position.y, fluidEffectorGameObject.transform.position.z);
            fluidEffectorGameObject.SetActive(activate);
        }
    }

    private void UpdateCape()
    {
        // Keeps the cape at the player's position. The cloth copies the player's x scale size and
        // y scale but keeps its own x sign, and takes the cape root's z scale.
        if (capeGameObject)
        {
            capeGameObject.transform.position = Transform.position;

            Vector3 scale = Transform.localScale;
            scale.z = capeGameObject.transform.localScale.z;
            if (CapeCloth)
            {
                CapeCloth.transform.localScale = new Vector3(Mathf.Sign(CapeCloth.transform.localScale.x) * Mathf.Abs(scale.x), scale.y, scale.z);
            }
        }
    }
    public void ActivateCape(bool activate = true)
    {
        if (capeGameObject)
        {
            // Snaps to the player's x and y, keeping its own z.
            capeGameObject.transform.position = new Vector3(Transform.position.x, Transform.position.y, capeGameObject.transform.position.z);
            capeGameObject.SetActive(activate);
        }
    }
    public override void StartAvoidObstacle(GameObject obstacle)
    {
        base.StartAvoidObstacle(obstacle);
        // Only while running faster than 0.5 in NormalMovement, when allowed and not jumping.
        // DesiredSpeedX is read before the transition and sent to the new state afterwards.
        if (Mathf.Abs(DesiredSpeedX) > 0.5f && stateMachine.IsStateActive("NormalMovement") && canAvoidObstacle && !IsJumping)
        {
            float prevVelReal = DesiredSpeedX;
            stateMachine.TransitionTo("LD_Specific", obstacle);
            stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.SetPreviousVel, prevVelReal);

        }
    }
    //-------------------------------------------------------------------------------------
    public override void HideAll(bool hideGraphic = true)
    {
        base.HideAll(hideGraphic);

        if (capeGameObject)
        {
            capeGameObject.SetActive(false);
        }
        if (fluidEffectorGameObject)
        {
            fluidEffectorGameObject.SetActive(false);
        }
        // A heal zone from the PowerUp state is hidden along with the player.
        var state = stateMachine.GetState("PowerUp") as PlayerState_PowerUp;
        if (state != null && state.healZone != null)
            state.healZone.gameObject.SetActive(false);

        ActivateAttachedFxAnimators(false);
    }

    public override void ShowAll()
    {
        base.ShowAll();
        // The skin is re-initialised before showing the cape and effector.
        ReinitSkin();
        if (capeGameObject)
        {
            capeGameObject.SetActive(true);
        }
        if (fluidEffectorGameObject)
        {
            fluidEffectorGameObject.SetActive(true);
        }
        ActivateAttachedFxAnimators(true);
    }

    public void ActivateAttachedFxAnimators(bool activate)
    {
        if (AnimationEventHandler && AnimationEventHandler.attachedFxAnimators != null)
        {
            foreach (Animator followFx in AnimationEventHandler.attachedFxAnimators)
            {
                if (followFx)
                {
                    if (activate)
                    {
                        // When reactivating, the fx children are turned off first and back on 0.15
                        // s later, so the parent starts without them.
                        ActivateAttachedFxSubObjects(followFx.transform, false);
                        MagicUtility.RunAfter(this, () => ActivateAttachedFxSubObjects(followFx.transform, true), 0.15f, false);
                    }
                    followFx.gameObject.SetActive(activate);
                }
            }
        }
    }

    public void ActivateAttachedFxSubObjects(Transform followFx, bool activate)
    {
        for (int i = 0; i < followFx.transform.childCount; ++i)
        {
            followFx.transform.GetChild(i).gameObject.SetActive(activate);
        }
    }

    public void PowerUpChooseInput()
    {
    }

    public bool EnemyNearPlayer()
    {
        List<GameObject> allEnemies = new List<GameObject>();
        // Only enemies on the side the sprite faces are considered.
        foreach (EnemyListPerCategory enemyLists in enemiesManager.GetAllEnemiesPerCategory())
        {
            foreach (var enemy in enemyLists.fightCompList)
            {
                if ((enemy.transform.position.x - Transform.position.x).Sign() == GetSpriteDirection())
                {
                    allEnemies.Add(enemy.gameObject);
                }

            }
        }

        var closestEnemy = VisibilityUtility.GetClosestEnemy(allEnemies, Transform);
        // The closest one must lie within maxEnemiesDistanceAttacksEffects, compared squared:
        // radius 10 accepts a squared distance under 100.
        if (closestEnemy != null && (((Vector2)closestEnemy.position - (Vector2)Transform.position).SqrMagnitude() < (maxEnemiesDistanceAttacksEffects * maxEnemiesDistanceAttacksEffects)))
        {
            return true;
        }

        return false;
    }

    public List<FightComponent> GetEnemiesAroundAtRange(float range)
    {
        // Every enemy strictly inside range in 3D, z included, on either side.
        List<FightComponent> enemies = new List<FightComponent>();
        foreach (EnemyListPerCategory enemyLists in enemiesManager.GetAllEnemiesPerCategory())
        {
            foreach (FightComponent enemy in enemyLists.fightCompList)
            {
                if ((enemy.transform.position - Transform.position).sqrMagnitude < range * range)
                {
                    enemies.Add(enemy);
                }
            }
        }
        return enemies;
    }

    public void ReactivateGravityAndColliders()
    {
        // Leaving HollywoodMode restores ground checks and solid colliders before gravity returns.
        HollywoodMode = false;
        DisabledGravity = false;
    }
    public override void Death(GameObject killer = null)
    {
        // A dead player ignores further deaths.
        if (IsDead)
            return;

        // A transformed main player hands its death to the manager instead of dying itself.
        if (transformationManager != null && transformationManager.IsTransformed && !isTransformation)
        {
            transformationManager.OnDeath(killer);
        }
        else
        {
            if (canDie && !IsDead)
            {
                IsDead = true;

                stateMachine.TransitionTo("Dead", killer);
            }
            // With AlwaysFlyMode on, the fly object is removed even when canDie is false.
            if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
            {
                UnspawnFlyModeObject();
            }
        }
    }
    public void CheckChildController()
    {
        // PvP only. A child now controlled by another player is dropped; a dead child, or one at
        // zero life, kills this player with the child as killer.
        if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && childController != null)
        {
            if (childController.controllingPlayer != this)
            {
                childController = null;

                return;
            }
            if (childController.IsDead || childController.HealthManager.CurrentLifeRatio <= 0f)
            {
                Death(childController.gameObject);
            }
        }
    }
    public void CheckTransformDeath()
    {
        // A dead transformation kills the main player through the manager.
        if (isTransformation && IsDead)
        {
            if (transformationManager)
            {
                transformationManager.KillMainPlayer(gameObject);
            }
        }
    }
    public override void OnFightColliderHit(float attackValue, bool generatePowerup)
    {
        // Only a non-transformation outside PowerUp earns points on hit. Points are damage times
        // the per-damage rate: 20 damage at 0.5 gives 10.
        if (!isTransformation)
        {
            if (!stateMachine.IsStateActive("PowerUp") && generatePowerup)
            {
                FightP.AddPowerUpPoint(attackValue * FightP.powerupPointPerDamageDone);
                MultiplayerSpecialBehaviors.PlayerDealDamages(attackValue);
            }
        }
    }
    public override void OnReceiveDamage(float attackValue)
    {
        // The same point rule for damage taken, with the received rate.
        if (!isTransformation)
        {
            if (!stateMachine.IsStateActive("PowerUp"))
            {
                FightP.AddPowerUpPoint(attackValue * FightP.powerupPointPerDamageReceived);
                MultiplayerSpecialBehaviors.PlayerReceivedDamages(attackValue);
            }
        }
        // The hit event fires in every case, transformations included.
        FireOnReceiveHitEvent();
    }

    /// <summary>
    /// Last requested collider state, starting false.
    /// </summary>
    private bool lastEnableCollider = false;
    public override void EnableCharacterCollider(bool enabled)
    {
        // Acts only when the requested state changes. Disabling also stops a pending enable
        // coroutine so it cannot switch the collider back on later. The cached state updates even
        // when CharacterCollider is null.
        if (enabled != lastEnableCollider)
        {
            if (CharacterCollider != null)
            {
                if (!enabled && lastEnableCharacterColRoutine != null)
                {
                    StopCoroutine(lastEnableCharacterColRoutine);
                }
                foreach (Collider2D col in CharacterCollider)
                {
                    if (col)
                        col.enabled = enabled;
                }

            }
        }
        lastEnableCollider = enabled;
    }
    public override void EnableCharacterColliderWhenPossible()
    {
        // Turns the collider off now and starts a coroutine that turns it back on once the last
        // collider touches none of the masked layers. Any earlier wait is stopped first, so only
        // one runs.
        if (CharacterCollider != null)
        {
            EnableCharacterCollider(false);

            if (lastEnableCharacterColRoutine != null)
                StopCoroutine(lastEnableCharacterColRoutine);

            int mask = 0;
            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            {
                // Layer indexes are shifted into bit masks and OR-ed together.
                mask = (1 << LayerMask.NameToLayer("PlayerCharacterCollision")) | (1 << LayerMask.NameToLayer("CharacterCollision"));
            }
            else
            {
                // Outside PvP only CharacterCollision blocks re-enabling.
                mask = 1 << LayerMask.NameToLayer("CharacterCollision");
            }

            lastEnableCharacterColRoutine = StartCoroutine(MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(CharacterCollider.LastCustom(), mask, () =>
            {
                EnableCharacterCollider(true);
            }));
        }
    }
    public override bool GetIsPlayerIA()
    {
        // True only when an AI component exists and is active.
        return playerAI && playerAI.active;
    }
    /////////////////////////////////////////////////////////////////////
    //////                      Preset
    /////////////////////////////////////////////////////////////////////
    #region PlayersPresets

    private PlayerPropertiesPreset.PlayerModifiers controllerInitialPreset;
    public void ProcessPreset(PlayerPropertiesPreset.PlayerModifiers preset, bool saveInitialValue = true)
    {
        // A null preset changes nothing.
        if (preset == null)
            return;
        // Only the first saving call copies the preset. Each group then writes into that copy,
        // index by index, the value it overwrote, so the copy holds the original values. Later
        // calls do not save, which keeps the snapshot intact.
        if (saveInitialValue && controllerInitialPreset == null)
            controllerInitialPreset = new PlayerPropertiesPreset.PlayerModifiers(preset);
        else
            saveInitialValue = false;

        // controller
        if (preset.PlayerControllerCustomModifier.propertyNames.Length > 0)
        {
            Type t = preset.PlayerControllerCustomModifier.type;
            // Each group finds its target among the children by the modifier's type, then rewrites
            // each listed name.
            Component c = GetComponentInChildren(t);
            for (int i = 0; i < preset.PlayerControllerCustomModifier.propertyNames.Length; ++i)
            {
                var p = ProcessPresetProperty(t, c, preset.PlayerControllerCustomModifier.propertyNames[i], preset.PlayerControllerCustomModifier.propertyVarValues[i]);
                if (saveInitialValue)
                    controllerInitialPreset.PlayerControllerCustomModifier.propertyVarValues[i].SetValue(p);
            }
        }

        if (preset.PlayerFightModifier.propertyNames.Length > 0)
        {
            Type t = preset.PlayerFightModifier.type;
            Component c = GetComponentInChildren(t);
            for (int i = 0; i < preset.PlayerFightModifier.propertyNames.Length; ++i)
            {
                var p = ProcessPresetProperty(t, c, preset.PlayerFightModifier.propertyNames[i], preset.PlayerFightModifier.propertyVarValues[i]);
                if (saveInitialValue)
                    controllerInitialPreset.PlayerFightModifier.propertyVarValues[i].SetValue(p);
            }
        }
        if (preset.HealthModifier.propertyNames.Length > 0)
        {
            Type t = preset.HealthModifier.type;
            Component c = HealthManager;
            if (c)
            {
                for (int i = 0; i < preset.HealthModifier.propertyNames.Length; ++i)
                {
                    var p = ProcessPresetProperty(t, c, preset.HealthModifier.propertyNames[i], preset.HealthModifier.propertyVarValues[i]);
                    if (saveInitialValue)
                        controllerInitialPreset.HealthModifier.propertyVarValues[i].SetValue(p);
                }
            }
        }
        // Attack sets are matched by name and attacks by index. A missing set or an index out of
        // range logs a warning and is skipped.
        for (int k = 0; k < preset.AttackSetModifier.Length; ++k)
        {
            if (preset.AttackSetModifier[k].AttackModifier.propertyNames.Length == 0) continue;

            PlayerAttacksSet attackSet = FightP.attackSets.FirstOrDefault(p => p.Name == preset.AttackSetModifier[k].AttackSetName);
            if (attackSet == null)
                MagicDebug.DebugLogWarning(String.Format("Process PlayersPropertiesPreset {0}({1}) : AttackSets => AttackSet {2} doesnt exist", "", name, preset.AttackSetModifier[k].AttackSetName));
            else if (preset.AttackSetModifier[k].AttackIndex >= attackSet.attacks.Length)
                MagicDebug.DebugLogWarning(String.Format("Process EnemiesPropertiesPreset {0}({1}) : AttackSets => Attack index {2} doesnt exist in AttackSet {3}", "", name, preset.AttackSetModifier[k].AttackIndex, preset.AttackSetModifier[k].AttackSetName));
            else
            {
                PlayerAttack attack = attackSet != null ? attackSet.attacks[preset.AttackSetModifier[k].AttackIndex] : null;
                if (attack == null)
                    continue;

                for (int i = 0; i < preset.AttackSetModifier[k].AttackModifier.propertyNames.Length; ++i)
                {
                    var p = ProcessPresetProperty(typeof(PlayerAttack), attack, preset.AttackSetModifier[k].AttackModifier.propertyNames[i], preset.AttackSetModifier[k].AttackModifier.propertyVarValues[i]);
                    if (saveInitialValue)
                        controllerInitialPreset.AttackSetModifier[k].AttackModifier.propertyVarValues[i].SetValue(p);
                }
            }
        }
        if (preset.rigidbodyModifier.propertyNames.Length > 0)
        {
            Type t = preset.rigidbodyModifier.type;
            Component c = GetComponentInChildren(t);
            if (c)
            {
                for (int i = 0; i < preset.rigidbodyModifier.propertyNames.Length; ++i)
                {
                    var p = ProcessPresetProperty(t, c, preset.rigidbodyModifier.propertyNames[i], preset.rigidbodyModifier.propertyVarValues[i]);
                    if (saveInitialValue)
                        controllerInitialPreset.rigidbodyModifier.propertyVarValues[i].SetValue(p);
                }
            }
        }
        if (preset.animationEventsHandlerModifier.propertyNames.Length > 0)
        {
            Type t = preset.animationEventsHandlerModifier.type;
            Component c = GetComponentInChildren(t);
            if (c)
            {
                for (int i = 0; i < preset.animationEventsHandlerModifier.propertyNames.Length; ++i)
                {
                    var p = ProcessPresetProperty(t, c, preset.animationEventsHandlerModifier.propertyNames[i], preset.animationEventsHandlerModifier.propertyVarValues[i]);

                    if (saveInitialValue)
                        controllerInitialPreset.animationEventsHandlerModifier.propertyVarValues[i].SetValue(p);
                }
            }
        }

        if (preset.dashStateModifier.propertyNames.Length > 0)
        {
            Type t = preset.dashStateModifier.type;
            // The Dash state object itself is rewritten, not a component.
            var state = stateMachine.GetState("Dash") as PlayerState_Dash;
            if (state != null)
            {
                for (int i = 0; i < preset.dashStateModifier.propertyNames.Length; ++i)
                {
                    var p = ProcessPresetProperty(t, state, preset.dashStateModifier.propertyNames[i], preset.dashStateModifier.propertyVarValues[i]);

                    if (saveInitialValue)
                        controllerInitialPreset.dashStateModifier.propertyVarValues[i].SetValue(p);
                }
            }
        }
    }

    public void ResetPreset()
    {
        // Reapplies the snapshot without saving, restoring the values the first saving call
        // replaced. It does nothing before that call.
        if (controllerInitialPreset != null)
            ProcessPreset(controllerInitialPreset, false);
    }

    private object ProcessPresetProperty(Type componentType, object comp, string name, MagicVar value)
    {
        // A None value changes nothing and returns null, leaving the snapshot entry unset.
        if (value.IsNone)
            return null;

        // A public property with that name is preferred, then a public field. An unknown name
        // returns null.
        PropertyInfo info = componentType.GetProperty(name);
        if (info == null)
        {
            FieldInfo fInfo = componentType.GetField(name);
            if (fInfo != null)
            {
                return ProcessField(comp, fInfo, value);
            }
        }
        else
        {
            return ProcessProperty(comp, info, value);
        }
        return null;
    }

    protected object ProcessProperty(object obj, PropertyInfo info, MagicVar propValue)
    {
        // The old value is read first and returned so the caller can snapshot it. LayerMask
        // targets are built from the int value.
        object currentValue = info.GetValue(obj, null);
        object newValue = propValue.GetValue();
        if (info.PropertyType == typeof(LayerMask))
        {
            newValue = (LayerMask)propValue.intValue;
        }
        info.SetValue(obj, newValue, null);
        return currentValue;
    }

    protected object ProcessField(object obj, FieldInfo info, MagicVar fieldValue)
    {
        // Same as ProcessProperty, for fields.
        object currentValue = info.GetValue(obj);
        object newValue = fieldValue.GetValue();
        if (info.FieldType == typeof(LayerMask))
        {
            newValue = (LayerMask)fieldValue.intValue;
        }
        info.SetValue(obj, newValue);
        return currentValue;
    }
    #endregion

    /////////////////////////////////////////////////////////////////////////////////////
    //////////////                   underworld
    /////////////////////////////////////////////////////////////////////
    #region Underworld

    private float nextFadeOut;

    /// <summary>
    /// Smoothed stick size for keyboard aiming. It is reset to 0 whenever the pull state switches.
    /// </summary>
    private float lastMagn;
    public void UnderWorldSoulSpecificBehavior(float timeSinceInState)
    {
        // Order: read aim, shoot, fade arrow, elastic jump, glide, gravity, force ratio. The
        // timers count down last, by frame time.
        if (!underworldSoul || PauseManager.IsPaused)
            return;

        GetSoulDir(underworldSoul, out var dir, out var normalizedDir, out var untouchedDir, timeSinceInState);

        SoulShootShootBehavior(underworldSoul, normalizedDir, untouchedDir);
        ShootArrowFade(underworldSoul);

        SoulSuperJump(dir, untouchedDir, normalizedDir);

        SoulGlider(underworldSoul);
        UpdateSoulGravity(underworldSoul, timeSinceInState);
        UpdateSoulForcesFromPlayer(underworldSoul);

        nextFadeOut -= Time.deltaTime;

        underworldSoul.soulModeStopMove -= Time.deltaTime;
    }
    public void SoulUpdateDuringDash(float timeSinceInState)
    {
        // Dash version: no shooting, elastic jump or gliding; it does not check for pause either.
        if (!underworldSoul)
            return;

        GetSoulDir(underworldSoul, out var dir, out var normalizedDir, out var untouchedDir, timeSinceInState);
        ShootArrowFade(underworldSoul);
        UpdateSoulGravity(underworldSoul, timeSinceInState);
        UpdateSoulForcesFromPlayer(underworldSoul);

        nextFadeOut -= Time.deltaTime;

        underworldSoul.soulModeStopMove -= Time.deltaTime;
    }
    /// <summary>
    /// Reads the move stick for the soul: untouchedDir is the raw stick, dir the same clamped to
    /// length 1 and normalizedDir the aimed direction. A neutral stick keeps the last aimed
    /// direction (the facing side at first). The shoot arrow is turned to the aimed direction.
    /// </summary>
    private void GetSoulDir(SoulReferences soul, out Vector2 dir, out Vector2 normalizedDir, out Vector2 untouchedDir, float timeSinceInState)
    {
        untouchedDir = new Vector2(inputHandler.data.horizontal, inputHandler.data.vertical);
        dir = Vector2.ClampMagnitude(untouchedDir, 1f);
        // Any non-zero stick, even a tiny tilt, updates the aim.
        if (untouchedDir.sqrMagnitude > 0f)
            soul.lastShootingDir = untouchedDir.normalized;
        else if (soul.lastShootingDir == Vector2.zero)
            soul.lastShootingDir = new Vector2(GetSpriteDirection(), 0f);
        normalizedDir = soul.lastShootingDir;
        soul.shootArrow.transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(normalizedDir));
    }
    private void UpdateSoulForcesFromPlayer(SoulReferences soul)
    {
        // Overridden soul values keep their ratio. Otherwise a grounded or airborne ratio is
        // chosen.
        if (!soul.overridedValues)
        {
            if (GetIsGrounded())
                soul.currentForceFromPlayerRatio = UnderworldSoulParam.singleton.forceFromPlayerRatioOnGround;
            else
                soul.currentForceFromPlayerRatio = UnderworldSoulParam.singleton.forceFromPlayerRatioOnAir;
        }
    }
    private void UpdateSoulGravity(SoulReferences soul, float timeSinceInState)
    {
        if (!soul.gliding && !soul.overridedValues && !soul.isElasticJumping)
        {
            // Grounded gravity also holds for the first half second in the state.
            if (GetIsGrounded() || timeSinceInState < 0.5f)
                soul.rigid.gravityScale = UnderworldSoulParam.singleton.groundedGravity;
            else
                soul.rigid.gravityScale = UnderworldSoulParam.singleton.baseGravity;
        }
    }

    private void SoulGlider(SoulReferences soul)
    {
        if (CinematicManager.isInCinematic)
            return;

        // A positive glidingRatio enters gliding and turns gravity inertia off. Leaving restores
        // it only on the switch back.
        if (soul.glidingRatio > 0)
        {
            soul.gliding = true;
            // Mass is left alone while pulling, where SetIsPullingElastic owns it.
            if (!soul.isPullingElastic)
                soul.rigid.mass = soul.isElasticJumping ? UnderworldSoulParam.singleton.soulOnPlatformMass : UnderworldSoulParam.singleton.normalSoulMass;
            UseGravityInertia = false;
        }
        else
        {
            if (soul.gliding)
            {
                UseGravityInertia = true;
                soul.gliding = false;
            }
        }
    }
    private void SoulShootShootBehavior(SoulReferences soul, Vector2 normalizedDir, Vector2 untouchedDir)
    {
        if (CinematicManager.isInCinematic)
            return;

        // Time since the last shot, grown by frame time.
        soul.lastTimeShoot += Time.deltaTime;
        bool updateInput = PlayerInput.GetButton(UnderworldSoulParam.singleton.shootButton);
        bool shootHold = UnderworldSoulParam.singleton.GetShootHold(GetIdPlayerUI_ID());
        // A press always qualifies; a hold qualifies in hold-shoot mode or when no special shot is
        // alive. Either way movement stops for shootDuration.
        if (((shootHold || !soul.specialShootObject || !soul.specialShootObject.activeInHierarchy) && updateInput) || PlayerInput.GetButtonDown(UnderworldSoulParam.singleton.shootButton))
        {
            soul.soulModeStopMove = UnderworldSoulParam.singleton.shootDuration;

            // A shot fires only after the cooldown. The pose varies: suspended while
            // elastic-jumping, grounded, or falling.
            if (soul.lastTimeShoot > UnderworldSoulParam.singleton.GetShootCD(GetIdPlayerUI_ID()))
            {
                if (!IsAnimatorStateWithTagActive("Shoot"))
                {
                    if (soul.isElasticJumping)
                        AnimatorPlay(UnderworldSoulParam.singleton.suspendedShootAnimName);
                    else if (GetIsGrounded())
                        AnimatorPlay(UnderworldSoulParam.singleton.shootAnimName);
                    else
                        AnimatorPlay(UnderworldSoulParam.singleton.fallingShootAnimName);
                }
                soul.lastTimeShoot = 0;
                nextFadeOut = UnderworldSoulParam.singleton.waitBeforeArrowFade;
                // The spawned object becomes the special shot only when hold-shooting is off, so
                // holding does not refire while it stays active.
                var specialShot = SpawnUnderWorldProjectile(normalizedDir);
                if (specialShot && !shootHold)
                {
                    soul.specialShootObject = specialShot;
                }
            }
        }
        else if (updateInput)
        {
            // Holding without a qualifying shot keeps the cooldown timer at zero, so the next shot
            // waits a full cooldown after release.
            soul.lastTimeShoot = 0;
            nextFadeOut = UnderworldSoulParam.singleton.waitBeforeArrowFade;
            soul.soulModeStopMove = UnderworldSoulParam.singleton.shootDuration;
            if (!IsAnimatorStateWithTagActive("Shoot"))
            {
                if (soul.isElasticJumping)
                    AnimatorPlay(UnderworldSoulParam.singleton.suspendedShootAnimName);
                else if (GetIsGrounded())
                    AnimatorPlay(UnderworldSoulParam.singleton.shootAnimName);
                else
                    AnimatorPlay(UnderworldSoulParam.singleton.fallingShootAnimName);
            }
        }
        // The stop button holds the stop timer at one frame, which zeroes movement for this
        // update.
        if (PlayerInput.GetButton(UnderworldSoulParam.singleton.stopMovingButton))
        {
            soul.soulModeStopMove = Time.deltaTime;
        }

        // Once the stop timer drops under one frame, a shoot pose returns to suspended, idle or
        // falling.
        if (soul.soulModeStopMove < Time.deltaTime && IsAnimatorStateWithTagActive("Shoot"))
        {
            if (soul.isElasticJumping)
                AnimatorPlay(UnderworldSoulParam.singleton.shootToSuspAnimName);
            else if (GetIsGrounded())
                AnimatorPlay(UnderworldSoulParam.singleton.shootToIdleAnimName);
            else
                AnimatorPlay(UnderworldSoulParam.singleton.shootToFallAnimName);
        }
    }
    private void ShootArrowFade(SoulReferences soul)
    {
        // After the fade delay, or while pulling, alpha eases toward 0; at speed 5 with 0.02 s
        // frames it keeps 90% each frame. Otherwise alpha snaps back to 1.
        if (nextFadeOut <= 0 || soul.isPullingElastic)
        {
            if (soul.shootArrow.color.a > 0)
            {
                var c = soul.shootArrow.color;
                c.a = Mathf.Lerp(c.a, 0, Time.deltaTime * UnderworldSoulParam.singleton.arrowFadeSpeed);
                soul.shootArrow.color = c;
            }
        }
        else
        {
            if (soul.shootArrow.color.a < 1)
            {
                var c = soul.shootArrow.color;
                c.a = 1;
                soul.shootArrow.color = c;
            }
        }
    }
    private void SoulSuperJump(Vector2 dir, Vector2 untouchedDir, Vector2 normalizedDir)
    {
        var soul = underworldSoul;
        // The soul counts as grounded while anything is in its under-soul collision list.
        bool isGrounded = soul.underSoulColList.GetCollidingObjectCount() > 0;
        if (isGrounded)
        {
            // The first grounded update starts elastic mode in the else branch; later updates
            // handle pulling and release.
            if (soul.isElasticJumping)
            {
                // Stick size capped at 1 and used as the jump strength.
                var magnitude = Mathf.Min(untouchedDir.magnitude, 1);
                // Jumping is held off for 0.3 s after every update spent on the platform.
                CanJumpCd = 0.3f;
                if (soul.isPullingElastic)
                {
                    // The cancel button ends the pull without a jump and blocks a new pull for one
                    // second.
                    if (!CinematicManager.isInCinematic && PlayerInput.GetButtonDown(UnderworldSoulParam.singleton.cancelJump))
                    {
                        soul.canPullIn = 1;
                        SetIsPullingElastic(soul, false);
                    }
                    else
                        if ((UnderworldSoulParam.singleton.holdButtonToJump && !PlayerInput.GetButton(UnderworldSoulParam.singleton.holdButton)
                         || (CinematicManager.isInCinematic || !UnderworldSoulParam.singleton.holdButtonToJump && dir.y >= 0)))
                    {
                        // Reached in hold mode when the hold button is released, during a
                        // cinematic, or in stick mode once the stick y is zero or above.
                        SetIsPullingElastic(soul, false);
                        soul.rigid.velocity = Vector2.zero;
                        RigidB2D.velocity = Vector2.zero;
                        // A release under a quarter of the stick cancels without jumping.
                        if (magnitude > 0.25f)
                        {
                            CanJumpCd = 0.3f;
                            soul.canPullIn = 1;
                            MasterAudio.FireCustomEvent(soul.sounds.onElasticJump, soul.sounds.gameObject, evtLog_SoulElastic);
                            // The jump coroutine runs on the soul's own component, pushing along
                            // the stored pull direction.
                            soul.StartCoroutine(ElasticJump(soul.lastPullingDir.normalized, soul, magnitude));
                            FxSpawner.SpawnFx(UnderworldSoulParam.singleton.fxOnJump, this);
                        }
                    }
                    else
                    {
                        // Keyboard aiming smooths the magnitude at half the direction speed before
                        // steering.
                        if (InputVisual.GetLastActiveControllerType(PlayerInput) == ControllerType.Keyboard)
                        {
                            magnitude = Mathf.Lerp(lastMagn, magnitude, Time.deltaTime * UnderworldSoulParam.singleton.changeDirectionSpeed * 0.5f);
                            lastMagn = magnitude;

                            Vector2 newDir = untouchedDir;
                            // A small magnitude aims straight up; an aim pointing down uses its
                            // reverse.
                            if (magnitude < onlineSlowMotionSpeed)
                                newDir = Vector2.up;

                            if (normalizedDir.y < 0)
                                newDir = -normalizedDir;

                            soul.lastPullingDir = Vector2.Lerp(soul.lastPullingDir, newDir, Time.deltaTime * UnderworldSoulParam.singleton.changeDirectionSpeed);
                        }
                        else
                        {
                            // Stick mode pulls opposite the stick; hold mode keeps the last pull
                            // direction and eases it like the keyboard.
                            soul.lastPullingDir = UnderworldSoulParam.singleton.holdButtonToJump ? soul.lastPullingDir : -dir;
                            if (UnderworldSoulParam.singleton.holdButtonToJump)
                            {
                                var newDir = untouchedDir;
                                if (magnitude < onlineSlowMotionSpeed)
                                    newDir = Vector2.up;

                                if (normalizedDir.y < 0)
                                    newDir = -normalizedDir;

                                soul.lastPullingDir = Vector2.Lerp(soul.lastPullingDir, newDir, Time.deltaTime * UnderworldSoulParam.singleton.changeDirectionSpeed);
                            }
                        }

                        // While pulling, gravityBonusRatio takes onlineSlowMotionSpeed; every
                        // other path resets it to 1.
                        gravityBonusRatio = onlineSlowMotionSpeed;
                        soul.rigid.velocity = Vector2.zero;
                        // Two-frame timers stay alive only while this branch keeps running each
                        // update.
                        soul.canPullIn = 2f * Time.deltaTime;
                        soul.soulModeStopMove = 2f * Time.deltaTime;
                        // Soul ratio 0 pushes only the player, opposite the pull, at 25 * RunSpeed
                        // per second.
                        AddForceToRigidBodyAndOverrideSoul(Time.deltaTime*25 * RunSpeed * - soul.lastPullingDir, 0);
                        soul.JumpArrowMover.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(UnderworldSoulParam.singleton.holdButtonToJump ? soul.lastPullingDir.normalized : -soul.lastPullingDir.normalized) - 90f);
                        // The jump arrow grows to scale 2 at full tilt.
                        soul.JumpArrowMover.localScale = Vector3.one * magnitude * 2;
                        // Tether length blends from anchor to elastic-jump distance by magnitude,
                        // plus the visual centre height; 0.5 lands halfway.
                        soul.joint.distance = Mathf.Lerp(UnderworldSoulParam.singleton.anchorDistance, UnderworldSoulParam.singleton.elasticJumpAnchorDistance, magnitude) + visualCenterOffset.y;
                    }
                }
                else
                {
                    gravityBonusRatio = 1;
                    // A new pull waits until canPullIn has counted down to zero.
                    if (soul.canPullIn <= 0)
                    {
                        if (!CinematicManager.isInCinematic)
                        {

                            // Hold mode starts on the hold button; stick mode starts when the
                            // stick goes below -yTresholdJump.
                            if (UnderworldSoulParam.singleton.holdButtonToJump && PlayerInput.GetButtonDown(UnderworldSoulParam.singleton.holdButton)
                            || !UnderworldSoulParam.singleton.holdButtonToJump && dir.y < -UnderworldSoulParam.singleton.yTresholdJump)
                            {
                                soul.lastPullingDir = UnderworldSoulParam.singleton.holdButtonToJump ? untouchedDir : -dir;
                                if (UnderworldSoulParam.singleton.holdButtonToJump)
                                {
                                    // Hold mode keeps x and forces y to sqrt(1 - x²), upward: x
                                    // 0.6 gives y 0.8.
                                    var yValue = Mathf.Sqrt(1f - soul.lastPullingDir.x * soul.lastPullingDir.x);
                                    soul.lastPullingDir = (new Vector2(soul.lastPullingDir.x, yValue)).normalized;
                                }
                                SetIsPullingElastic(soul, true);
                            }
                        }
                    }
                    else
                    {
                        soul.canPullIn -= Time.deltaTime;
                    }
                }
            }
            else
            {
                // First contact plays the landing sound, starts the slide sound and enters elastic
                // mode.
                gravityBonusRatio = 1;

                MasterAudio.FireCustomEvent(soul.sounds.onSoulLand, soul.sounds.gameObject, evtLog_SoulLand);
                if (soul.sounds.soundDuringSlide)
                    soul.sounds.soundDuringSlide.Play(true);

                Animator.SetBool(AnimToHashCode.isElasticJump, true);
                soul.isElasticJumping = true;
            }
            // Air dashes refill on every grounded update.
            ResetAvailableAirDash();


            // Platform mass and gravity are set only when not pulling and not waiting.
            if (soul.canPullIn <= 0 && !soul.isPullingElastic)
            {
                soul.rigid.mass = soul.isElasticJumping ? UnderworldSoulParam.singleton.soulOnPlatformMass : UnderworldSoulParam.singleton.normalSoulMass;
                soul.rigid.gravityScale = UnderworldSoulParam.singleton.onPlatformGravity;
            }
        }
        else
        {
            gravityBonusRatio = 1;
            // Leaving the platform stops the slide sound, ends any pull, clears the wait and sets
            // normal mass and base gravity.
            if (soul.isElasticJumping)
            {
                if (soul.sounds.soundDuringSlide)
                    soul.sounds.soundDuringSlide.Stop();
                SetIsPullingElastic(soul, false);
                Animator.SetBool(AnimToHashCode.isElasticJump, false);
                soul.isElasticJumping = false;
                soul.canPullIn = 0;
                soul.rigid.mass = soul.isElasticJumping ? UnderworldSoulParam.singleton.soulOnPlatformMass : UnderworldSoulParam.singleton.normalSoulMass;
                soul.rigid.gravityScale = UnderworldSoulParam.singleton.baseGravity;
            }
        }
    }
    /// <summary>
    /// One switch for the pull pose: animator flag, arrow visibility, tether back to anchor
    /// distance, rotation frozen while pulling, soul animation, drag and mass unless overridden,
    /// base gravity on release, zeroed velocity, air dash blocked while pulling, and camera
    /// centring.
    /// </summary>
    private void SetIsPullingElastic(SoulReferences soul, bool enable)
    {
        Animator.SetBool(AnimToHashCode.isElasticJumpReady, enable);
        soul.isPullingElastic = enable;
        var c = soul.JumpArrow.color;
        c.a = enable ? 1 : 0;
        soul.JumpArrow.color = c;
        soul.joint.distance = UnderworldSoulParam.singleton.anchorDistance + visualCenterOffset.y;
        soul.rigid.constraints = enable ? RigidbodyConstraints2D.FreezeRotation : RigidbodyConstraints2D.None;
        lastMagn = 0;
        if (enable)
            soul.animationComp.Play(soul.soulPullingAnim);
        else
            soul.animationComp.Play(soul.idleAnim);
        if (!soul.overridedValues)
        {
            soul.rigid.drag = enable ? UnderworldSoulParam.singleton.dragDuringPreparation : UnderworldSoulParam.singleton.normalDrag;
            // Mass 100 while pulling; on release the platform or normal mass.
            soul.rigid.mass = enable ? 100 : soul.isElasticJumping ? UnderworldSoulParam.singleton.soulOnPlatformMass : UnderworldSoulParam.singleton.normalSoulMass;
        }

        if (!enable)
        {
            soul.rigid.gravityScale = UnderworldSoulParam.singleton.baseGravity;
        }

        soul.JumpArrowMover.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(UnderworldSoulParam.singleton.holdButtonToJump ? soul.lastPullingDir.normalized : -soul.lastPullingDir.normalized) - 90f);

        soul.rigid.velocity = Vector2.zero;

        canAirDash = !enable;

        // The arrow starts at scale zero until the pull update sizes it.
        soul.JumpArrowMover.localScale = Vector3.zero;

        if (enable)
            MasterAudio.FireCustomEvent(soul.sounds.onPullElastic, soul.sounds.gameObject, evtLog_PullElastic);

        SingletonNoEdit<PlayerCamera>.singleton.AlwaysCenterOffset = enable;
    }
    /// <summary>
    /// Adds the jump force over jumpDuration, one step per FixedUpdate, shaped by the
    /// jumpForceRatio curve at normalised time; a 0.5 s jump at 0.02 s steps takes 25 steps.
    /// </summary>
    private IEnumerator ElasticJump(Vector2 dir, SoulReferences soul, float magnitude)
    {
        float time = 0;
        Animator.SetFloat("JumpIndex", 1);
        while (time < UnderworldSoulParam.singleton.jumpDuration)
        {
            IsJumping = true;
            // Movement is blocked during the first jumpNoMoveDuration.
            if (time < UnderworldSoulParam.singleton.jumpNoMoveDuration)
            {
                underworldSoul.soulModeStopMove = 2f * Time.deltaTime;
            }
            ResetGravityInertia();


            // Hold mode pushes along dir, stick mode against it. The force is scaled by the fixed
            // step here and by the release magnitude below.
            Vector2 force = (UnderworldSoulParam.singleton.holdButtonToJump ? 1 : -1) * dir * UnderworldSoulParam.singleton.jumpForceRatio.Evaluate(time / UnderworldSoulParam.singleton.jumpDuration) * UnderworldSoulParam.singleton.jumpForce * Time.fixedDeltaTime;
            soul.rigid.AddForce(force * magnitude);
            time += Time.fixedDeltaTime;
            yield return wait;
        }
        IsJumping = false;
    }
    public GameObject SpawnUnderWorldProjectile(Vector2 dir)
    {
        // Needs both the projectile and soul prefabs; otherwise, or if the pool gives nothing,
        // returns null.
        if (UnderworldSoulParam.singleton.SoulProjectile && UnderworldSoulParam.singleton.SoulPrefab)
        {
            bool shootDependOnSpeed = SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.UWShootDependOnSpeedSpecialRule);
            Vector2 pos = underworldSoul.transform.position;
            Quaternion angle = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(dir));
            // Target distance is shootDist, plus speed times onlineSlowMotionSpeed under the speed
            // rule: shootDist 10, speed 20 and factor 0.5 give 20.
            Vector2 arrowVector = dir * (UnderworldSoulParam.singleton.shootDist + (shootDependOnSpeed ? RigidB2D.velocity.magnitude * onlineSlowMotionSpeed : 0f));
            Vector2 targetPos = pos + arrowVector;

            GameObject newComp = null;
            newComp = PrefabPool.Instantiate(UnderworldSoulParam.singleton.GetProjectile(GetIdPlayerUI_ID()), pos, angle);
            underworldSoul.sounds.ShootSound(this);

            if (newComp != null)
            {
                Projectile proj = newComp.GetComponent<Projectile>();
                if (proj)
                {
                    // Under the speed rule the initial force grows by 1% of speed: speed 20 gives
                    // 1.2.
                    TrajectoryParam param = new TrajectoryParam()
                    {
                        target = targetPos,
                        baseTrajectory = arrowVector,
                        setZToZero = false,
                        overrideTarget = false,
                        initialForceFactor = 1f + (shootDependOnSpeed ? RigidB2D.velocity.magnitude * 0.01f : 0f)
                    };

                    proj.InitTrajectoryParam(param);
                }

                FightCollider fightCollider = newComp.GetComponentInChildren<FightCollider>();
                if (fightCollider)
                {
                    // Hits from the projectile are credited to this player.
                    fightCollider.attachedGameObject = gameObject;
                }

                LaserWithInput laserInput = newComp.GetComponentInChildren<LaserWithInput>();
                if (laserInput)
                {
                    // A laser follows the player's shoot arrow.
                    laserInput.player = this;
                    laserInput.angleFollow = underworldSoul.shootArrow.transform;
                }

                if (shootDependOnSpeed)
                {
                    var autoaim = newComp.GetComponentInChildren<AutoAimProj>();
                    if (autoaim)
                    {
                        // Under the speed rule auto-aim speed gains twice the player's speed.
                        autoaim.moveSpeedBonus = RigidB2D.velocity.magnitude * 2f;
                    }
                }
                return newComp;
            }
        }
        return null;
    }
    #endregion
}
