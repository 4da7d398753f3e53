/*
 * Drives a non-player 2D character on top of Custom2DController. It keeps a target point and an
 * optional face point, and NormalMovement turns them into a direction, a speed ratio and a
 * MouvementParameters set for MovementUtility.AddForceX, then turns the sprite through
 * ChooseSpriteDirection. Character collisions work in one of two ways: toggling the
 * CharacterCollider components when the character is controlled or separatedPhysicAndCharacterCol
 * is set, otherwise switching the layer of the physics colliders. InitSpawning randomizes scale,
 * speed and depth and applies preset and PlayMaker modifiers through reflection, saving the values
 * they report. ResetAll runs on every OnEnable and restores life and those saved values, so a
 * pooled instance that is enabled again starts over.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Helpers;
using System;
using Magic.StateMachine;
using System.Reflection;
using Magic.Visual;

public class AI2DController : Custom2DController {

    [Header("AI2DController --------------")]
    public float maxDistanceVisibility = 10;
    public float overrideDistanceEnemiesStartAttack = -1f;
    public bool tryToAttackThroughWall;
    public bool rayCastForDetection;
    /// <summary>
    /// Gates EnableCharacterCollider and EnableCharacterColliderWhenPossible, and makes Start apply
    /// character collision. While it is set, ChooseSpriteDirection keeps BackwardWalk false.
    /// </summary>
    public bool characterCollider;
    public bool handleSlopes = true;
    /// <summary>
    /// Inverted into parameters.useRaycast in both OnlyComputeGround and NormalMovement.
    /// </summary>
    public bool noRaycastSlopesHandling;
    public bool hasJumpAnticipationAnim = false;
    public bool attackAiPlayer = false;
    [ShowOnCondition("canResetSkeleton", false)]
    public bool shouldResetSkeletonPoseEachAnim = false;
    public bool spawnWithYZOffset;
    /// <summary>
    /// When above 0, InitSpawning multiplies all four speed values by one random factor in [1 -
    /// ratio, 1 + ratio], with the lower bound floored at 0. For example, 0.2 gives a factor
    /// between 0.8 and 1.2.
    /// </summary>
    public float randomSpeedMaxChangeRatio;
    public float randomlyJumpRatioWhenRunning = 0.15f;
    public float randomlyJumpRatioWhenWaiting = 0.01f;
    /// <summary>
    /// When set, collision changes toggle the CharacterCollider components instead of moving the
    /// physics colliders to another layer, as they also do while the character is controlled.
    /// </summary>
    public bool separatedPhysicAndCharacterCol;
    /// <summary>
    /// SetAlly ignores every call while this is false.
    /// </summary>
    public bool canBecomeAlly;
    /// <summary>
    /// ResetSkeletonPose forwards to the base class only while this is true.
    /// </summary>
    public bool canResetSkeleton = true;
    public bool canBePassive = false;
    /// <summary>
    /// Read by CanAttack: when true, an attack is allowed only while customAnimator reports the
    /// character visible.
    /// </summary>
    public bool onlyAttackIfVisible = false;
    public bool spawnWithRandomizedScale = true;
    /// <summary>
    /// Scales NormalMovement speeds by GlobalGameParam.backwardSpeedRatio when the move direction
    /// differs from the sprite direction.
    /// </summary>
    public bool shouldBeSlowerWalkingBackward = true;
    public bool updateAi2dAnimatorParameters = true;
    public bool controlTargetUseVisualOffset = true;
    public bool stopNearCliff = true;
    /// <summary>
    /// The value -1 disables jumping at cliffs. Any other value is passed as both arguments of
    /// PerformJump when NormalMovement finds the character near a cliff and able to jump.
    /// </summary>
    public int jumpAtNearCliffIndex = -1;
    /// <summary>
    /// Multiplies the horizontal input in NormalMovement while the character is not grounded. The
    /// default of 1 leaves air control unchanged.
    /// </summary>
    public float movementXForceFactorInAir = 1;
    public bool spawnOnlyOnce = true;
    public float SpawningCooldown = 10f;


    [Header("Spawner")]
    public bool canSpawnEnemies;
    /// <summary>
    /// InitSpawning overwrites this with its spawnWithoutCollider argument, so the inspector value
    /// only lasts until the first spawn.
    /// </summary>
    public bool spawnWithoutColliders;


    [Header("IA links")]
    public Transform raycastsOrigin;
    public GameObject thrownCollider;
    protected EnemyFight fightComponent;

    /// <summary>
    /// SpawningTarget and SpawningSpeed are stored by InitSpawning from its arguments.
    /// </summary>
    public Vector3 SpawningTarget {get; set;}
    public float SpawningSpeed {get; set;}

    bool spawnWithExactPosition = true;
    public bool SpawnWithExactPosition {get {return spawnWithExactPosition;} set {spawnWithExactPosition = value;}}
    /// <summary>
    /// Set back to true by every ResetAll and returned as-is by KillWhenOffCam.
    /// </summary>
    public bool KillWhenOffCamera {get; set;}

    /// <summary>
    /// Fetches EnemyFight on first access and caches it in fightComponent. A missing component is
    /// looked up again on each access.
    /// </summary>
    public EnemyFight enemyFight
    {
        get
        {
            if (!fightComponent)
            {
                fightComponent = GetComponent<EnemyFight>();
            }
            return fightComponent;
        }
    }

	public List<Custom2DController> PlayersList {
		get;
		set;
	}

	protected bool canBeCurrentlyControlledByPlayer;
    /// <summary>
    /// True only when the flag is set and one of two cases holds: the character is controllable and
    /// dead, or it is already controlled and its state machine is in WaitForControl. For example, a
    /// controllable but living enemy reports false even with the flag set.
    /// </summary>
    public bool CanBeCurrentlyControlledByPlayer
    {
        get
        {
            return canBeCurrentlyControlledByPlayer && (
                (isControllable && IsDead) || 
                (isControlled && stateMachine.IsStateActive("WaitForControl")));
        }
        set
        {
            canBeCurrentlyControlledByPlayer = value;
        }
    }

    /// <summary>
    /// Set by SetTarget and cleared by ResetTarget. With no target, NormalMovement forbids movement
    /// and ChooseSpriteDirection leaves the sprite alone unless AlwaysFaceTarget is set.
    /// </summary>
    protected bool hasTarget;
    public Vector2 CurrentTarget {get; set; }
    public float Zoffset {get; set;}

    public bool AlreadySpawnedEnemies {get; set;}
    public float TimeSinceLastSpawning {get; set; }
    public bool BackwardWalk {get; set;}

    /// <summary>
    /// Vector2.zero means there is no face point, and GetDirectionToFaceTarget then falls back to
    /// the direction of CurrentTarget.
    /// </summary>
    protected Vector2 faceTarget;
    /// <summary>
    /// When set, ChooseSpriteDirection turns toward the face point, or the target, instead of the
    /// move direction.
    /// </summary>
    public bool AlwaysFaceTarget { protected get; set; }
    protected bool run;
    protected bool isGrabbed;
    protected bool isImmobilised;
    /// <summary>
    /// The pending coroutine that re-enables the character colliders. It is stopped before a new
    /// one starts and whenever the colliders are disabled, so an older coroutine cannot turn them
    /// back on later.
    /// </summary>
    protected Coroutine lastEnableCharacterColRoutine;
    /// <summary>
    /// Filled in Start and refreshed by each GetProjectileAttackBonePosition call.
    /// GetProjectileAttackBoneRotation reads whatever the last lookup left here.
    /// </summary>
    protected CustomAnimator.CustomBoneFloat projectileAttackBone;
    /// <summary>
    /// Countdown in seconds before NormalMovement may perform another obstacle jump.
    /// </summary>
    protected float lastJumpFlip;
	protected bool isAlly = false;
	protected Custom2DController allyToFollow;
	/// <summary>
	/// Snapshots taken the first time a preset or modifier is applied. ResetAll replays them to
	/// restore the values that were replaced.
	/// </summary>
	EnemiesPropertiesPreset.EnemyModifiers controllerInitialPreset;
    HutongGames.PlayMaker.Actions.SpawnEnemies.EnemyModifiers controllerInitialModifier;

    public override void OnInstantiate()
    {

    }

    /// <summary>
    /// FightE is filled from Fight, cast to EnemyFight, before base.Awake runs.
    /// </summary>
    protected override void Awake()
    {
        if (!FightE)
        {
            FightE = (EnemyFight)Fight;
        }
        base.Awake();
    }

    /// <summary>
    /// Calls ResetAll after the base enable on every activation, including when a pooled instance
    /// is reused.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        ResetAll();
    }

    // Use this for initialization
    protected void Start () {
        base.Start();

        // Caches the projectile bone. GetProjectileAttackBonePosition looks it up again each time
        // it is called.
        projectileAttackBone = GetBone("Bone_Projectile");
        RigidB2D = GetComponent<Rigidbody2D>();
        if (!Animator)
        {
            MagicDebug.DebugLog("Cannot find animator in AIEnemyController", null);
        }

        // Clears death and spawner state so a restarted instance can spawn enemies again.
        IsDead = false;

        AlreadySpawnedEnemies = false;
        TimeSinceLastSpawning = 0;

        if (characterCollider)
        {
            ApplyCharacterCollision();
        }

        // Only sets JumpAnticipation to true. When the flag is off, the animator parameter keeps
        // its default value.
        if (hasJumpAnticipationAnim)
        {
            Animator.SetBool("JumpAnticipation", hasJumpAnticipationAnim);
        }
    }

    /// <summary>
    /// Controlled characters and those with separated colliders enable each non-null
    /// CharacterCollider component. The others move their physics colliders to the
    /// CharacterCollision layer instead.
    /// </summary>
    public void ApplyCharacterCollision()
    {
        if (GetIsControlled() || separatedPhysicAndCharacterCol)
        {
            if (CharacterCollider != null)
            {
                foreach (var collider in CharacterCollider)
                {
                    if (collider)
                    {
                        collider.enabled = true;
                    }
                }
            }
        }
        else
        {
            ApplyCollisionLayer("CharacterCollision");
        }
    }

    public void RevertCharacterCollision()
    {
        if (GetIsControlled() || separatedPhysicAndCharacterCol)
        {
            if (CharacterCollider != null)
            {
                // Stops a pending re-enable coroutine first, so it cannot switch the colliders
                // back on right after this disable.
                if (lastEnableCharacterColRoutine != null)
                {
                    StopCoroutine(lastEnableCharacterColRoutine);
                }
                foreach (var collider in CharacterCollider)
                {
                    if (collider)
                    {
                        collider.enabled = false;
                    }
                }
            }
        }
        else
        {
            // Returns the physics colliders to Enemy, or to SecondaryGroundCollider when the
            // secondary ground is in use.
            if (!UseSecondaryGround)
            {
                ApplyCollisionLayer("Enemy");
            }
            else
            {
                ApplyCollisionLayer("SecondaryGroundCollider");
            }
        }
    }

    /// <summary>
    /// Does nothing when characterCollider is off, whatever enabled is.
    /// </summary>
    public override void EnableCharacterCollider(bool enabled)
    {
        if (characterCollider)
        {
            if (enabled)
            {
                ApplyCharacterCollision();
            }
            else
            {
                RevertCharacterCollision();
            }
        }
    }

    /// <summary>
    /// Disables the character colliders at once, then starts a coroutine on the last
    /// CharacterCollider with a layer mask and a callback that re-enables them. The previous
    /// coroutine is stopped first so only one is pending.
    /// </summary>
    public override void EnableCharacterColliderWhenPossible()
    {
        if (characterCollider)
        {
            EnableCharacterCollider(false);
            if (lastEnableCharacterColRoutine != null)
            {
                StopCoroutine(lastEnableCharacterColRoutine);
            }
            // The mask is PlayerCharacterCollision alone, plus CharacterCollision in PvP modes.
            // For example, if those were layers 8 and 9, the PvP mask would be (1 << 8) | (1 << 9)
            // = 768.
            int layerToIgnoreFrom = SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ? (1 << LayerMask.NameToLayer("PlayerCharacterCollision"))|(1 << LayerMask.NameToLayer("CharacterCollision")) : 1 << LayerMask.NameToLayer("PlayerCharacterCollision");
            // A controlled character outside PvP uses only the CharacterCollision bit. Every other
            // case uses the mask built above.
            lastEnableCharacterColRoutine = StartCoroutine(MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(CharacterCollider.LastCustom(), GetIsControlled() && !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ? 1 << LayerMask.NameToLayer("CharacterCollision") : layerToIgnoreFrom, () => {EnableCharacterCollider(true);}));
        }
    }

    /// <summary>
    /// Sets the layer on physicCol and its direct children only, because iterating a Transform
    /// yields only direct children. Deeper descendants keep their layer.
    /// </summary>
    public void ApplyCollisionLayer(string layer)
    {
        physicCol.gameObject.layer = LayerMask.NameToLayer(layer);
        foreach (Transform tr in physicCol)
        {
            tr.gameObject.layer = LayerMask.NameToLayer(layer);
        }
    }

    /// <summary>
    /// Destroys the GameObject outright, while EffectiveDestroySelf hands it back to PrefabPool
    /// instead.
    /// </summary>
    public void DestroySelf()
    {
        Destroy(Transform.gameObject);
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
    }

    public bool GetHasTarget(){
        return hasTarget;
    }
    public void SetAlwaysFace(bool always){
        AlwaysFaceTarget = always;
    }

    public void SetFaceTarget(Vector2 faceTarget){
        this.faceTarget = faceTarget;
    }

    /// <summary>
    /// When the bone data is found, its local x and y go through the graphics transform and the
    /// spawn offset is added unmirrored. Otherwise the offset is added to the graphics position
    /// with x mirrored by sprite direction. For example, an offset of (0.5, 1) facing -1 gives
    /// (-0.5, 1).
    /// </summary>
    public Vector3 GetProjectileAttackBonePosition()
    {
        if (customAnimator.TryGetBoneData("Bone_Projectile", out projectileAttackBone))
        {
            return graphics.transform.TransformPoint(new Vector3(projectileAttackBone.x, projectileAttackBone.y, 0f)) + FightE.projectileSpawnOffset;
        }
        return graphics.transform.position + new Vector3(FightE.projectileSpawnOffset.x * GetSpriteDirection(), FightE.projectileSpawnOffset.y);
    }

    /// <summary>
    /// Uses the rotation from the last bone lookup, so call GetProjectileAttackBonePosition first
    /// for a current value.
    /// </summary>
    public Quaternion GetProjectileAttackBoneRotation()
    {
        return Quaternion.Euler(0f, 0f, projectileAttackBone.rotation);
    }

    /// <summary>
    /// Returns zero while the character is controlled. GetDirectionToFaceTarget reads the field
    /// directly and is not affected.
    /// </summary>
    public Vector2 GetFaceTarget(){
        return GetIsControlled() ? Vector2.zero : faceTarget;
    }

    public float GetDistanceWhenStartSlowing()
    {
        return enemyFight.GetEnemySizeCategory().distanceWhenStartSlowing;
    }

    /// <summary>
    /// Outside AI-attack mode, if the manager list is empty while the spawner has players and no
    /// cinematic is playing, the spawner players are copied into the caller's list. Otherwise the
    /// reference is replaced with the manager's list itself, not a copy.
    /// </summary>
    public void GetplayersList(ref List<Custom2DController> playersListParam)
    {
        if (!attackAiPlayer)
        {
            if (EnemiesManager.MyInstance.playersList.Count == 0 && PlayerNetSpawner.SpawnedPlayers.Count > 0 && !CinematicManager.isInCinematic)
            {
                MagicLinq.CopyToCustom(PlayerNetSpawner.SpawnedPlayers, playersListParam);
            }
            else
            {
                playersListParam = EnemiesManager.MyInstance.playersList;
            }
        }
        else
        {
            // In AI-attack mode the caller gets the manager's combined list of players and AI
            // players.
            playersListParam = EnemiesManager.MyInstance.playersAndAiList;
        }
    }

    /// <summary>
    /// Counts only the manager lists, without the spawner fallback of GetplayersList, so it can
    /// return 0 while GetplayersList still yields players.
    /// </summary>
    public int GetplayersCount(){
        if (!attackAiPlayer)
        {
            return EnemiesManager.MyInstance.playersList.Count;
        }
        else
        {
            return EnemiesManager.MyInstance.playersAndAiList.Count;
        }
    }

    public Vector3 GetClosestPlayerPosition(Vector3 position) {
		float minDist = float.MaxValue;
		Vector3 closestPos = Vector3.zero;

        // The count comes from the list that GetplayersList fills, so players copied from the
        // spawner are checked too.
        List<Custom2DController> playersList = new List<Custom2DController>();
        GetplayersList(ref playersList);
        var playersCount = playersList.Count;
		for (int i = 0; i < playersCount; i++) {
			if (!playersList[i])
				continue;
			// Squared distances rank the players the same way as real distances without a square
			// root. Null entries are skipped, and an empty list returns Vector3.zero.
			float dist = (playersList[i].GetTransformPosition() - position).sqrMagnitude;
			if (dist < minDist) {
				minDist = dist;
				closestPos = playersList[i].GetTransformPosition();
			}
		}
        return closestPos;
    }

    public void SetTarget(Vector3 target){
        hasTarget = true;
        CurrentTarget = target;
    }

    public Vector3 GetTarget(){
        return CurrentTarget;
    }

    /// <summary>
    /// A zero target is also what GetDirectionToTarget treats as no target, so a real target
    /// exactly at the origin makes it fall back to the sprite direction.
    /// </summary>
    public void ResetTarget(){
        hasTarget = false;
        CurrentTarget = Vector2.zero;
    }

	public bool GetIsAlly(){
		return isAlly;
	}

	public Custom2DController GetAllyToFollow(){
		return allyToFollow;
	}

	/// <summary>
	/// Plays Call_Allies before storing the leader, and only when canBecomeAlly is set.
	/// </summary>
	public void SetAlly(Custom2DController allyToFollow){
        if (!canBecomeAlly)
            return;

        AnimatorPlay("Call_Allies");
		this.allyToFollow = allyToFollow;
		isAlly = true;
	}

	public void ResetAlly(){
		allyToFollow = null;
		isAlly = false;
	}

    /// <summary>
    /// Copies the leader's root bone position into CurrentTarget without touching hasTarget.
    /// </summary>
    public void UpdateAllyPosition(){
        if (allyToFollow == null)
            return;

        CurrentTarget = allyToFollow.GetRootBonePosition();

	}

    /// <summary>
    /// With AlwaysFaceTarget set, the sprite turns toward the face direction. With only a target,
    /// it turns to Direction. Turning happens only on the ground unless canUturnInAir is true. When
    /// neither case applies, BackwardWalk keeps its last value.
    /// </summary>
    public void ChooseSpriteDirection(float horizontal, bool canUturnInAir = false) {
        if (AlwaysFaceTarget)
        {
            float dir = GetDirectionToFaceTarget();
            if (IsGrounded || canUturnInAir)
            {
                MeshDirectionChoose(dir, false, false);
            }
            // Walking backward means moving one way while facing the other, and it is never
            // flagged while characterCollider is set.
            BackwardWalk = (!characterCollider && Direction != dir);
        }
        else if (hasTarget)
        {
            if (IsGrounded || canUturnInAir)
            {
                MeshDirectionChoose(Direction, false, false);
            }
            BackwardWalk = (!characterCollider && Direction != GetSpriteDirection());
        }

    }

    /// <summary>
    /// After a U-turn the next enemy attack is marked instant.
    /// </summary>
    public override void OnPerformUturn()
    {
        base.OnPerformUturn();

        FightE.nextAttackInstant = true;
    }


    /// <summary>
    /// Returns +1 or -1 from the side the face point is on, and negates it on a roof. For example,
    /// a face point at x = 2 with the character at x = 5 gives -1, or +1 on a roof.
    /// </summary>
    float GetDirectionToFaceTarget()
    {
        bool onRoof = WalkOnRoof();
        if (faceTarget == Vector2.zero)
        {
            return onRoof ? -1f * GetDirectionToTarget() : GetDirectionToTarget();
        }
        return onRoof ? (-1f * (faceTarget.x > Transform.position.x ? 1f : -1)) : (faceTarget.x > Transform.position.x ? 1f : -1);
    }

    public float GetDistanceToTarget(){
        return Vector2.Distance(CurrentTarget, Transform.position);
    }

    public float GetDistanceToTarget(Vector2 target){
        return Vector2.Distance(target, Transform.position);
    }

    public float GetXDistanceToTarget(){
        return Mathf.Abs(CurrentTarget.x - Transform.position.x);
    }

    public float GetXDistanceToTarget(Vector2 target){
        return Mathf.Abs(target.x - Transform.position.x);
    }

    /// <summary>
    /// Returns +1 when the target lies to the right, -1 to the left, and negates the result when
    /// walking on the roof. An equal x or a zero target falls back to the sprite direction, negated
    /// on a roof as well.
    /// </summary>
    public float GetDirectionToTarget(){

        bool onRoof = WalkOnRoof();
        if( Transform.position.x == CurrentTarget.x || CurrentTarget == Vector2.zero ) {
            return onRoof ? -1f * GetSpriteDirection() : GetSpriteDirection();
        } else {
            return onRoof ? (-1f * (CurrentTarget.x > Transform.position.x ? 1f : -1)) : (CurrentTarget.x > Transform.position.x ? 1f : -1);
        }
    }
    /// <summary>
    /// Same rule as the overload above, applied to a given point instead of CurrentTarget.
    /// </summary>
    public float GetDirectionToTarget(Vector2 target){

        bool onRoof = WalkOnRoof();
        if( Transform.position.x == target.x || target == Vector2.zero ) {
            return onRoof ? -1f * GetSpriteDirection() : GetSpriteDirection();
        } else {
            return onRoof ? (-1f * (target.x > Transform.position.x ? 1f : -1)) : (target.x > Transform.position.x ? 1f : -1);
        }
    }

    /// <summary>
    /// Returns -1 when the target is level with the character as well as below it.
    /// </summary>
    public int GetYDirectionToTarget() {
        return CurrentTarget.y > Transform.position.y ? 1 : -1;
    }

    public bool IsTargetSameSideOfWall(Vector2 target){
        // The int cast truncates toward zero. A target 0.7 units to the right becomes 0, so the
        // left wall is checked.
        float directionToTargetX = (int)(target.x - Transform.position.x);
        var ret = directionToTargetX > 0 ? GetWallAtRight() : GetWallAtLeft();

        // When a front wall hit is known, the result stays true only if the wall is horizontally
        // closer than the truncated target distance. For example, a wall 2 units away with the
        // target 5 away gives true.
        if (ret && WallFrontComp)
        {
            float wallDistX = WallFrontComp.hitPosition.x - Transform.position.x;
            ret = Mathf.Abs(wallDistX) < Mathf.Abs(directionToTargetX);
        }

        return ret;
    }

    /// <summary>
    /// Uses the same truncation but checks only the wall flag on that side, without comparing
    /// distances.
    /// </summary>
    public bool IsTargetSameSideOfWall(float targetX){
        int directionToTargetX = (int)(targetX - Transform.position.x);
        return directionToTargetX > 0 ? GetWallAtRight() : GetWallAtLeft();
    }


    public void SetRun(bool run){
        this.run = run;
    }

    public bool GetRun(){
        return true;
    }

    public bool IsTargetSameSideOfWall(){
        float direction = GetDirectionToTarget();
        // GetDirectionToTarget returns zero only if the sprite direction it falls back to is zero.
        // Otherwise the exact comparison with 1f picks the right wall for +1 and the left wall for
        // anything else.
        if (direction == 0)
        {
            return false;
        }
        return direction == 1f ? GetWallAtRight() : GetWallAtLeft();
    }

    public void Death(){
        Death(null);
    }

    /// <summary>
    /// desiredSpeedX is sent as zero unless inputs are enabled or AlwaysUpdateDesiredSpeedX is set.
    /// backwardWalk is -1 while walking backward and 0 otherwise.
    /// </summary>
    protected override void UpdateAnimationParameters() {
        base.UpdateAnimationParameters();
        if (Animator && Animator.isInitialized && updateAi2dAnimatorParameters) {
            Animator.SetFloat(AnimToHashCode.desiredSpeedX, (enableInputs || AlwaysUpdateDesiredSpeedX) ? DesiredSpeedX : 0f);
            Animator.SetFloat(AnimToHashCode.backwardWalk, BackwardWalk ? -1 : 0);
        }
    }

    /// <summary>
    /// A front wall counts when moving the way the sprite faces, and a back wall when moving the
    /// other way.
    /// </summary>
    public bool WallAtDirection(){
        return (WallFront && Direction == GetSpriteDirection()) || (WallBack && Direction != GetSpriteDirection());
    }

    public override void StartAvoidObstacle(GameObject obstacle)
    {
        base.StartAvoidObstacle(obstacle);

        // Jumps over the obstacle only when moving faster than onlineSlowMotionSpeed, in
        // NormalMoveState, allowed to avoid obstacles and not already jumping.
        if (Mathf.Abs(DesiredSpeedX) > onlineSlowMotionSpeed && stateMachine.IsStateActive("NormalMoveState") && canAvoidObstacle && !IsJumping)
        {
            PerformJump(default(Quaternion), false);
        }
    }

    /// <summary>
    /// Builds a parameter set with zero input and zero walk and run speeds and shouldNotMove set.
    /// AddForceX then runs its ground and slope handling for layerGround without asking for
    /// horizontal movement. The local run shadows the field.
    /// </summary>
    public void OnlyComputeGround(int layerGround)
    {
        float horizontal = 0;

        float runSpeed = 0;
        float maxRunSpeedX = this.maxRunSpeedX;
        float walkSpeed = 0;
        float maxWalkSpeedX = 0;
        float maxSpeedY = this.maxSpeedY;
        bool run = true;

        MovementUtility.MouvementParameters parameters;
        parameters.horizontal = horizontal;
        parameters.controller = this;
        parameters.run = run;
        parameters.rigidB2D = RigidB2D;
        parameters.maxSlopeAngle = maxSlopeAngle;
        parameters.direction = Direction;
        parameters.isJumping = IsJumping;
        parameters.xDirectionChangeMalusRatioInJump = xDirectionChangeMalusRatioJumps;
        parameters.runSpeed = runSpeed;
        parameters.maxRunSpeedX = maxRunSpeedX;
        parameters.maxSpeedY = maxSpeedY;
        parameters.maxWalkSpeedX = maxWalkSpeedX;
        parameters.walkSpeed = walkSpeed;
        parameters.compensateSlopeRatio = compensateSlopeRatio;
        parameters.compensateSlopeYRatio = compensateSlopeYRatio;
        parameters.slopeChecks = slopeChecks;
        parameters.slopeRatioPerAngle = slopeRatioPerAngle;
        parameters.useRaycast = !noRaycastSlopesHandling;
        parameters.shouldNotMove = true;
        parameters.raycastDist = 10;
        parameters.overrideDir = new Vector2();
        MovementUtility.AddForceX(ref parameters, debugDraws, layerGround, IsGrounded);
    }

    /// <summary>
    /// Each call takes the X distance and direction to the target, gathers every reason to stand
    /// still, derives a 0 to 1 speed ratio from the distance, pushes the scaled speeds through
    /// MovementUtility.AddForceX, and then eases DesiredSpeedX. Its smoothing and jump timer are
    /// scaled by Time.fixedDeltaTime, which matches one call per physics step.
    /// </summary>
    public void NormalMovement(int layerGround, float boostRatio = 1, float overrideRatioNearTarget = -1)
    {
        float horizontal;

        // The distance is measured before Direction is reassigned from the target.
        float distance = GetXDistanceToTarget();
        horizontal = 0;
        Direction = GetDirectionToTarget();
        horizontal = Direction;

        bool shouldNotMove = false;

        // Sortir du Slide
        if (IsAnimatorStateWithTagActive("Landing"))
        {
            // Clears the desired speed in both the animator and the field, so a landing does not
            // carry the previous speed.
            Animator.SetFloat("DesiredSpeedX", 0);
            DesiredSpeedX = 0;
        }

        // Hit, defend and attack tags, and the Ready and Alive states, all hold the character in
        // place.
        if (IsAnimatorStateWithTagActive("Hit") || IsAnimatorStateWithTagActive("Defend") 
            || IsAnimatorStateWithTagActive("Attack")) {
            shouldNotMove = true;
        }
        if (IsAnimatorStateWithNameActive("Ready") || IsAnimatorStateWithNameActive("Alive")){
            shouldNotMove = true;
        }
        // The count check keeps jumpIndex inside jumpValues. Movement is withheld while a jump
        // entry with randomXForce is active inside a fight zone.
        if (Jumped && jumpValues.Count() > jumpIndex && jumpValues[jumpIndex].randomXForce && FightE.imAmInFightZone)
        {
            shouldNotMove = true;
        }


        // Full speed beyond the slowing distance or while jumping, then proportional. For example,
        // with a slowing distance of 4, a target 2 away gives 0.5 and one 6 away gives 1.
        float runSpeed = distance > GetDistanceWhenStartSlowing() || IsJumping ? 1 : distance/GetDistanceWhenStartSlowing();
        runSpeed *= boostRatio;
        // Ratios below 0.05 snap to zero. For example, 0.1 units out of 4 gives 0.025, which
        // becomes 0.
        if (runSpeed < 0.05f) {
            runSpeed = 0;
        }

        if (!IsGrounded)
        {
            horizontal *= movementXForceFactorInAir;
        }

        // A wall in front, while facing the move direction, blocks movement.
        if (GetSpriteDirection() == Direction && WallFront)
        {
            shouldNotMove = true;
        }

        // With a cliff jump index set, a grounded character with a jump left jumps. Otherwise it
        // stops if stopNearCliff is set and it is grounded and not jumping. Without an index,
        // stopNearCliff alone stops it.
        if (NearCliff)
        {
            if (jumpAtNearCliffIndex != -1)
            {
                if (GetIsGrounded() && !IsJumping && AvailableJumps > 0)
                {
                    PerformJump(jumpAtNearCliffIndex, jumpAtNearCliffIndex);
                }
                else if (stopNearCliff && !IsJumping && GetIsGrounded())
                {
                    runSpeed = 0;
                    shouldNotMove = true;
                }
            }
            else if (stopNearCliff)
            {
                runSpeed = 0;
                shouldNotMove = true;
            }
        }

        // The override only raises the ratio. It can lift a cliff stop's zero back up, but
        // shouldNotMove stays set.
        if (overrideRatioNearTarget != -1 && overrideRatioNearTarget > runSpeed)
        {
            runSpeed = overrideRatioNearTarget;
        }


        // Without a target, or when choosing to move is not allowed, the character stands still.
        if (!GetHasTarget() || !CanChooseToMove)
        {
            shouldNotMove = true;
        }

        // In the air the character only moves the way it faces.
        if (!shouldNotMove && !IsGrounded && GetSpriteDirection() != Direction)
        {
            shouldNotMove = true;
        }

        float directionRatio = 1f;
        // fight corner
        if (Direction != GetSpriteDirection() && shouldBeSlowerWalkingBackward)
        {
            directionRatio = GlobalParam.GlobalGameParam.backwardSpeedRatio;
        }

        MovementUtility.MouvementParameters parameters;
        parameters.horizontal = horizontal;
        parameters.controller = this;
        parameters.run = GetRun();
        parameters.rigidB2D = RigidB2D;
        parameters.maxSlopeAngle = maxSlopeAngle;
        parameters.direction = Direction;
        parameters.isJumping = IsJumping;
        parameters.xDirectionChangeMalusRatioInJump = xDirectionChangeMalusRatioJumps;
        // Each speed limit is scaled by both ratios. For example, RunSpeed 6 walking backward at
        // ratio 0.5 with a speed ratio of 0.5 gives 1.5.
        parameters.runSpeed = RunSpeed * directionRatio * runSpeed;
        parameters.maxRunSpeedX = MaxRunSpeedX * directionRatio * runSpeed;
        parameters.maxSpeedY = maxSpeedY;
        parameters.maxWalkSpeedX = MaxWalkSpeedX * directionRatio * runSpeed;
        parameters.walkSpeed = WalkSpeed * directionRatio * runSpeed;
        parameters.compensateSlopeRatio = compensateSlopeRatio;
        parameters.compensateSlopeYRatio = compensateSlopeYRatio;
        parameters.slopeChecks = slopeChecks;
        parameters.slopeRatioPerAngle = slopeRatioPerAngle;
        parameters.useRaycast = !noRaycastSlopesHandling;
        parameters.shouldNotMove = shouldNotMove;
        parameters.raycastDist = 10;
        parameters.overrideDir = new Vector2();
        MovementUtility.AddForceX(ref parameters, debugDraws, layerGround, IsGrounded);

        // Clamped only after AddForceX, so a boostRatio of 2 at full distance sends 2 to the
        // forces but caps the animation target at 1.
        runSpeed = Mathf.Min(runSpeed, 1);

		if (!shouldNotMove) {
			// The lerp factor is fixedDeltaTime × 5. At 0.02 that is 0.1, so each call closes 10%
			// of the gap. GetRun returns true, so the run branch is taken.
			DesiredSpeedX = Mathf.Lerp(DesiredSpeedX, parameters.run ? Mathf.Abs(runSpeed * directionRatio) : Mathf.Min(Mathf.Abs(runSpeed * directionRatio * 0.5f),1), Time.fixedDeltaTime * 5);
		} else {
            DesiredSpeedX = Mathf.Lerp(DesiredSpeedX, 0, Time.fixedDeltaTime * 5);
		}

        // The sprite turns after the speed is set, using this call's target direction.
        ChooseSpriteDirection (horizontal, false);

        // An obstacle trigger starts a grounded jump, then blocks further obstacle jumps for 2
        // seconds counted down in fixed steps.
        if (lastJumpFlip <= 0)
        {
            if (!IsJumping && IsGrounded && IsInObstacleTrigger)
            {
                lastJumpFlip = 2f;
                PerformJump();
            }
        }
        else
        {
            lastJumpFlip -= Time.fixedDeltaTime;
        }

        UpdateEnemyJump();
    }

    /// <summary>
    /// Returns the object to PrefabPool rather than destroying it, so OnEnable and ResetAll run
    /// again when it is reused.
    /// </summary>
    public void EffectiveDestroySelf()
    {
        PrefabPool.Release(gameObject, false);
    }

    /// <summary>
    /// Has no effect on the roof or without a nearCliffCheck. Only a cliff on the side of Direction
    /// counts. The shadow is hidden near a cliff and shown again only when grounded and not
    /// jumping, so it stays as it was while airborne.
    /// </summary>
    public void ComputeNearCliff()
    {
        if (!WalkOnRoof() && nearCliffCheck)
        {
            bool cliffRight = nearCliffCheck.CliffRight;
            bool cliffLeft = nearCliffCheck.CliffLeft;
            NearCliff = Direction > 0 && cliffRight || Direction < 0 && cliffLeft;
            if(NearCliff)
            {
                DisableShadow();
            }
            else if (!NearCliff && GetIsGrounded() && !IsJumping)
            {
                EnableShadow();
            }
        }
    }

    public override void ResetSkeletonPose()
    {
        if (canResetSkeleton)
        {
            base.ResetSkeletonPose();
        }
    }

    /// <summary>
    /// The base receives false for skipSpawningState, and this method sets the Spawning state's
    /// skip flag itself. The preset is applied before the PlayMaker modifiers, so a modifier
    /// overrides the same member.
    /// </summary>
    public override void InitSpawning(Vector3 spawnTarget, float speed, bool spawnWithoutCollider, EnemySpawnerActivable.EnemiesModifiers modifier, HutongGames.PlayMaker.Actions.SpawnEnemies.EnemyModifiers modifiers = null, bool skipSpawningState = false, EnemiesPropertiesPreset preset = null)
    {
        base.InitSpawning(spawnTarget, speed, spawnWithoutCollider, modifier, modifiers, false);
        if (preset != null)
        {
            ProcessPreset(preset.enemyModifiers, true, preset.name);
        }
        if (modifiers != null)
        {
            ProcessProperties(modifiers, true);
        }
        


        SpawningTarget = spawnTarget;
        SpawningSpeed = speed;
        spawnWithoutColliders = spawnWithoutCollider;
        // Deactivates the whole colliders object when spawning without colliders.
        if(spawnWithoutCollider) colliders.SetActive(false);

        if (spawnWithRandomizedScale)
        {
            var randomScale = UnityEngine.Random.Range(-GlobalParam.GlobalGameParam.maxScaleRandomEnemies, GlobalParam.GlobalGameParam.maxScaleRandomEnemies);
            // Every axis is multiplied by (1 + r). For example, with a maximum of 0.1 and r =
            // -0.05, a scale of 1 becomes 0.95.
            SetLocalScaleForce(new Vector3(Transform.localScale.x + randomScale * Transform.localScale.x, Transform.localScale.y + randomScale * Transform.localScale.y, Transform.localScale.z + randomScale * Transform.localScale.z));
        }

        if (randomSpeedMaxChangeRatio > 0)
        {
            // The floor at 0 keeps the factor non-negative. A ratio of 1.5 gives a range of 0 to
            // 2.5.
            var min = Mathf.Max(0, 1f - randomSpeedMaxChangeRatio);
            var max = Mathf.Min(float.MaxValue, 1f + randomSpeedMaxChangeRatio);
            var speedFactor = UnityEngine.Random.Range(min, max);
            runSpeed *= speedFactor;
            maxRunSpeedX *= speedFactor;
            walkSpeed *= speedFactor;
            maxWalkSpeedX *= speedFactor;
        }

        if (spawnWithYZOffset)
        {
            // Zoffset falls between -maxZRandomEnemies and 0, so the character moves along z by
            // zero or a negative amount.
            Zoffset = UnityEngine.Random.Range(-GlobalParam.GlobalGameParam.maxZRandomEnemies, 0f);
            Transform.position += Vector3.forward * Zoffset;
        }

        if (skipSpawningState)
        {
            var spawningState = (EnemySpawning)stateMachine.GetState("Spawning");
            if (spawningState != null)
                spawningState.skipSpawning = true;
        }

        // Flying enemies are moved one extra unit toward negative z.
        if (FightE && FightE.enemySizeType == EnemySizeType.flying)
        {
            Transform.position = new Vector3(Transform.position.x, Transform.position.y, Transform.position.z - 1f);
        }
    }

    /// <summary>
    /// True only for a controlled character whose playerAI exists and is active.
    /// </summary>
    public override bool GetIsPlayerIA(){
        return GetIsControlled() && playerAI && playerAI.active;
    }

    /// <summary>
    /// Applies each group of members in turn: controller members, skin, character collider, jump
    /// ratio, health, shadow, fight, attack sets, special attacks, loop attack, and states one
    /// frame later. When saveInitialValue is true, the copy taken first has each entry overwritten
    /// with the value ProcessPresetProperty returns, which ResetPreset later replays.
    /// </summary>
    public void ProcessPreset(EnemiesPropertiesPreset.EnemyModifiers preset, bool saveInitialValue = true, string presetName = "")
    {
        if (preset == null)
        {
            return;
        }

        if (saveInitialValue)
        {
            // The copy is made before anything changes, and its entries are replaced one by one
            // below.
            controllerInitialPreset = new EnemiesPropertiesPreset.EnemyModifiers(preset);
        }

        // PROPERTIES
        if (preset.AI2DControllerModifier.propertyNames.Length != 0)
        {
            // The component is found by type among this object and its children. The value array
            // needs at least as many entries as the name array, because both are indexed by i.
            var type = preset.AI2DControllerModifier.type;
            var comp = GetComponentInChildren(type);

            // PROPERTIES

            for (int i = 0; i < preset.AI2DControllerModifier.propertyNames.Length; i++)
            {
                var initValue = ProcessPresetProperty(type, comp, preset.AI2DControllerModifier.propertyNames[i], preset.AI2DControllerModifier.propertyVarValues[i]);
                if (saveInitialValue)
                {
                    controllerInitialPreset.AI2DControllerModifier.propertyVarValues[i].SetValue(initValue);
                }
            }
        }

        // An empty skin name leaves the skin alone. Otherwise the current skin is saved first so a
        // reset puts it back.
        if (preset.skinToApply != string.Empty)
        {
            string currentSkin = GetCurrentSkinName();
            if (saveInitialValue)
            {
                controllerInitialPreset.skinToApply = currentSkin;
            }
            ChangeSkin(preset.skinToApply);
        }

        // The character collider object stays active unless the preset removes it. The saved copy
        // records false, so a reset reactivates it.
        if (characterColliderGameObject)
        {
            characterColliderGameObject.SetActive(!preset.removeCharacterCollider);
        }
        if (saveInitialValue)
        {
            controllerInitialPreset.removeCharacterCollider = false;
        }

        // -1 keeps the current jump ratio. The saved copy records 1 as the value to restore.
        if (preset.AllJumpRatio != -1f)
        {
            AllJumpRatio = preset.AllJumpRatio;
        }
        if (saveInitialValue)
        {
            controllerInitialPreset.AllJumpRatio = 1f;
        }


        // HealthManager

        if (preset.HealthModifier.propertyNames.Length != 0)
        {
            var type = preset.HealthModifier.type;
            var comp = GetComponentInChildren(type);

            // PROPERTIES

            for (int i = 0; i < preset.HealthModifier.propertyNames.Length; i++)
            {
                var initValue = ProcessPresetProperty(type, comp, preset.HealthModifier.propertyNames[i], preset.HealthModifier.propertyVarValues[i]);
                if (saveInitialValue)
                {
                    controllerInitialPreset.HealthModifier.propertyVarValues[i].SetValue(initValue);
                }
            }
        }


        // NoShadow

        if (preset.noShadow)
        {
            // The shadow is hidden one frame later through a runner on the global gameplay
            // manager.
            MagicUtility.RunAfterOneFrame(SingletonMagic<GlobalGameplayManager>.singleton, ForceShadowHidden);
        }


        // EnemyFight

        if (preset.EnemyFightModifier.propertyNames.Length != 0)
        {
            var type = preset.EnemyFightModifier.type;
            var comp = GetComponentInChildren(type);

            // PROPERTIES

            for (int i = 0; i < preset.EnemyFightModifier.propertyNames.Length; i++)
            {
                var initValue = ProcessPresetProperty(type, comp, preset.EnemyFightModifier.propertyNames[i], preset.EnemyFightModifier.propertyVarValues[i]);
                if (saveInitialValue)
                {
                    controllerInitialPreset.EnemyFightModifier.propertyVarValues[i].SetValue(initValue);
                }
            }
        }

        // EnemyAttackSet
        for (int i = 0; i < preset.AttackSetModifier.Length; i++)
        {
            if (preset.AttackSetModifier[i].AttackModifier.propertyNames.Length == 0)
                continue;

            // Attack sets are matched by name. A missing set or an out-of-range index logs a
            // warning and skips that entry.
            var set = FightE.attackSets.FirstOrDefault(p => p.Name == preset.AttackSetModifier[i].AttackSetName);
            if (set == null)
            {
                MagicDebug.DebugLogWarning($"Process EnemiesPropertiesPreset {(presetName == string.Empty ? string.Empty : "\"" + presetName + "\" ")}({name}) : AttackSets => AttackSet {preset.AttackSetModifier[i].AttackSetName} doesnt exist");
                continue;
            }

            if (preset.AttackSetModifier[i].AttackIndex >= set.attacks.Length)
            {
                MagicDebug.DebugLogWarning($"Process EnemiesPropertiesPreset {(presetName == string.Empty ? string.Empty : "\"" + presetName + "\" ")}({name}) : AttackSets => Attack index {preset.AttackSetModifier[i].AttackIndex} doesnt exist in AttackSet {preset.AttackSetModifier[i].AttackSetName}");
                continue;
            }

            var attack = set != null ? set.attacks[preset.AttackSetModifier[i].AttackIndex] : null;
            if(attack == null)
            {
                continue;
            }

            var type = typeof(EnemyAttack);

            for (int j = 0; j < preset.AttackSetModifier[i].AttackModifier.propertyNames.Length; j++)
            {
                var initValue = ProcessPresetProperty(type, attack, preset.AttackSetModifier[i].AttackModifier.propertyNames[j], preset.AttackSetModifier[i].AttackModifier.propertyVarValues[j]);
                if (saveInitialValue)
                {
                    controllerInitialPreset.AttackSetModifier[i].AttackModifier.propertyVarValues[j].SetValue(initValue);
                }
            }
        }

        // SpecialAttackSet

        for (int i = 0; i < preset.SpecialAttackSetModifier.Length; i++)
        {
            if (preset.SpecialAttackSetModifier[i].AttackModifier.propertyNames.Length == 0)
                continue;

            if (preset.SpecialAttackSetModifier[i].AttackIndex >= FightE.specialAttackSet.attacks.Length)
            {
                MagicDebug.DebugLogWarning($"Process EnemiesPropertiesPreset {(presetName == string.Empty ? string.Empty : "\"" + presetName + "\" ")}({name}) : SpecialAttackSet => Attack index {preset.SpecialAttackSetModifier[i].AttackIndex} doesnt exist");
                continue;
            }

            var attack = FightE.specialAttackSet.attacks[preset.SpecialAttackSetModifier[i].AttackIndex];
            if (attack == null)
            {
                continue;
            }

            var type = typeof(EnemyAttack);

            for (int j = 0; j < preset.SpecialAttackSetModifier[i].AttackModifier.propertyNames.Length; j++)
            {
                var initValue = ProcessPresetProperty(type, attack, preset.SpecialAttackSetModifier[i].AttackModifier.propertyNames[j], preset.SpecialAttackSetModifier[i].AttackModifier.propertyVarValues[j]);
                if (saveInitialValue)
                {
                    controllerInitialPreset.SpecialAttackSetModifier[i].AttackModifier.propertyVarValues[j].SetValue(initValue);
                }
            }
        }

        // LoopAttack

        if (preset.EnemyFightModifier.propertyNames.Length != 0)
        {
            var type = typeof(EnemyAttack);
            var comp = FightE.loopAttack;

            // PROPERTIES

            for (int i = 0; i < preset.EnemyFightModifier.propertyNames.Length; i++)
            {
                ProcessPresetProperty(type, comp, preset.EnemyFightModifier.propertyNames[i], preset.EnemyFightModifier.propertyVarValues[i]);
            }
        }

        // States
        // Comme le StateMachine a besoin du controller pour s'init ...
        MagicUtility.RunAfterOneFrame(SingletonMagic<GlobalGameplayManager>.singleton, () =>
        {
            // Each state is found through the parameterless generic GetState, built by reflection
            // for the stored type. States that are not found are skipped.
            for (int i = 0; i < preset.StateModifier.Length; i++)
            {
                if (preset.StateModifier[i].propertyNames.Length != 0)
                {
                    var type = preset.StateModifier[i].RealType;
                    var methode = typeof(State).GetMethods().FirstOrDefault(mi => mi.Name == "GetState" && mi.GetParameters().Count() == 0).MakeGenericMethod(type);
                    var comp = methode.Invoke(stateMachine.rootState, null);

                    if (comp == null)
                    {
                        continue;
                    }

                    // PROPERTIES

                    for (int j = 0; j < preset.StateModifier[i].propertyNames.Length; j++)
                    {
                        var initValue = ProcessPresetProperty(type, comp, preset.StateModifier[i].propertyNames[j], preset.StateModifier[i].propertyVarValues[j]);
                        if (saveInitialValue)
                        {
                            controllerInitialPreset.StateModifier[i].propertyVarValues[j].SetValue(initValue);
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Replays the saved copy without saving over it. It does nothing until a preset has been
    /// applied once.
    /// </summary>
    public void ResetPreset()
    {
        if (controllerInitialPreset != null)
        {
            ProcessPreset(controllerInitialPreset, false);
        }
    }

    /// <summary>
    /// Returns null for a value marked None, or when the type has neither a property nor a field
    /// with that name. That null is then what gets saved as the initial value. Properties are tried
    /// before fields.
    /// </summary>
    object ProcessPresetProperty(Type componentType, object comp, string name, MagicVar value)
    {
        if (value.IsNone)
        {
            return null;
        }

        var prop = componentType.GetProperty(name);
        if (prop == null)
        {
            var field = componentType.GetField(name);
            if(field != null)
            {
                return ProcessField(comp, field, value);
            }
        }
        else
        {
            return ProcessProperty(comp, prop, value);
        }

        return null;
    }

    /// <summary>
    /// Applies PlayMaker spawn modifiers to one component found by type among this object and its
    /// children. The copy is taken before the changes, and its entries are replaced with the values
    /// ProcessField or ProcessProperty return.
    /// </summary>
    void ProcessProperties(HutongGames.PlayMaker.Actions.SpawnEnemies.EnemyModifiers modifiers, bool saveInitialValue = true)
    {
        if (modifiers == null || modifiers.component.IsNone)
        {
            return;
        }

        if (modifiers.propertyNames.Length == 0)
        {
            return;
        }

        if (saveInitialValue)
        {
            controllerInitialModifier = new HutongGames.PlayMaker.Actions.SpawnEnemies.EnemyModifiers(modifiers);
        }

        var type = modifiers.component.ObjectType;
        var comp = GetComponentInChildren(type);

        for (int i = 0; i < modifiers.propertyNames.Length; i++)
        {
            // Entries marked None are skipped, so the saved copy keeps the value copied from the
            // modifier at that index.
            if (modifiers.propertyValues[i].IsNone) continue;

            var propName = modifiers.propertyNames[i];
            var prop = type.GetProperty(propName);
            if(prop == null)
            {
                var field = type.GetField(propName);
                if (field != null)
                {
                    var initValue = ProcessField(comp, field, modifiers.propertyValues[i]);
                    if (saveInitialValue)
                    {
                        controllerInitialModifier.propertyValues[i].SetValue(initValue);
                    }
                }
            }
            else
            {
                var initValue = ProcessProperty(comp, prop, modifiers.propertyValues[i]);
                if (saveInitialValue)
                {
                    controllerInitialModifier.propertyValues[i].SetValue(initValue);
                }
            }


        }
    }

    /// <summary>
    /// Replays the saved PlayMaker modifiers without saving over them.
    /// </summary>
    public void ResetModifier()
    {
        if (controllerInitialModifier != null)
        {
            ProcessProperties(controllerInitialModifier, false);
        }
    }

    /// <summary>
    /// Only disables the character colliders while airborne. Nothing here turns them back on when
    /// landing.
    /// </summary>
    public override void UpdateCharacterCollider()
    {
        if (GetIsControlled() || separatedPhysicAndCharacterCol)
        {
            if (!GetIsGrounded())
            {
                EnableCharacterCollider(false);
            }
        }
    }

    /// <summary>
    /// The hit event is fired after the base handling of the damage.
    /// </summary>
    public override void OnReceiveDamage(float attackValue)
    {
        base.OnReceiveDamage(attackValue);

        // MSG
        FireOnReceiveHitEvent();
    }

    public override void ResetAll()
    {
        // Life is restored before the base reset restarts the state machine, whose first states
        // may read it (the centipede tail picks its fight step from the life ratio).
        if (HealthManager && HealthManager.controller)
        {
            HealthManager.ComputeMaxHealth(PlayerNetSpawner.GetHardWarePlayerCount());
            HealthManager.SetFullLife();
        }

        // The base reset runs only after life is restored.
        base.ResetAll();

        if (Fight2D)
        {
            Fight2D.CanApplyDamage = true;
        }

        // An animator that was moved aside is reparented under this transform, and its entry is
        // removed from the dictionary.
        if (PlayerNetSpawner.disabledAnimators.ContainsKey(this.gameObject))
        {
            var animator = PlayerNetSpawner.disabledAnimators[this.gameObject];
            animator.transform.SetParent(Transform, false);
            PlayerNetSpawner.disabledAnimators.Remove(this.gameObject);
        }

        // Reactivates every direct child of the animator object.
        if (Animator)
        {
            for (int i = 0; i < Animator.transform.childCount; i++)
            {
                Animator.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        if (Animator && Animator.isInitialized)
        {
            Animator.SetBool(AnimToHashCode.isGrounded, AlwaysGrounded || IsGrounded);
            Animator.SetBool(AnimToHashCode.isJumping, IsJumping);

            // NoUturn is set one second later, true when maxSlopeAngle is above 180.
            if (MagicAnimation.HasParameter(Animator, animatorParams, "NoUturn"))
            {
                MagicUtility.RunAfter(this, () => Animator.SetBool("NoUturn", maxSlopeAngle > 180), 1.0f, false);
            }
        }
        ResetAlly();

        KillWhenOffCamera = true;

        ResetModifier();

        // PlayMaker modifiers are always restored, but the preset is restored only outside PvP.
        if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            ResetPreset();
        }
        EnableCollidersBoneFollowers(false);

        // Clears all attack cooldowns and lets the enemy choose attacks again.
        if (FightE)
        {
            FightE.ResetAllAttacksCooldown();
            FightE.CanChooseToAttack = true;
        }

        // Announces EnemySpawned on each reset, paired with EnemyUnspawned in BeforeRelease.
        EventManager.SendMessage(gameObject, CustomMessage.EnemySpawned);
    }

    public override void BeforeRelease()
    {
        base.BeforeRelease();
        EventManager.SendMessage(gameObject, CustomMessage.EnemyUnspawned);
    }

    public override bool KillWhenOffCam()
    {
        return KillWhenOffCamera;
    }

    public bool CanAttack()
    {
        return !onlyAttackIfVisible || customAnimator.visible;
    }

    /// <summary>
    /// Picks the adventure or PvP control effect, links its FightCollider to this object, and in
    /// PvP tints it with the controlling player's team colour.
    /// </summary>
    public void SpawnControlFx(Custom2DController playerThatControl)
    {
        string fxToSpawn;
        if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            fxToSpawn = GlobalParam.FxList.fxReferences.fxControlNpcAdventure;
        else
            fxToSpawn = GlobalParam.FxList.fxReferences.fxControlNpcPvP;
        GameObject fxObj = FxSpawner.SpawnFx(fxToSpawn, Transform.position, Transform.rotation, true);
        if (fxObj)
        {
            var fightCol = fxObj.GetComponentInChildren<FightCollider>();
            if (fightCol)
            {
                fightCol.attachedGameObject = gameObject;
            }

            if (playerThatControl && fxObj && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            {
                IColorHelper.ApplyColorToGameObject(SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetTeamColourOfPlayer(playerThatControl), fxObj, true, true, false);
            }
        }
    }
}
