/*
 * Drives a pooled enemy that steers a Rigidbody2D toward a target on every physics step.
 * FixedUpdate resolves the target (the closest visible player, or a redirected victim while
 * allied) and steers a smoothed direction toward it. It then checks facing, damps rotation when
 * there is no target and adds random drift, in that order. All movement goes through
 * AddForceToRigidBody and AddTorqueToRigidBody, which either apply physics forces or move the body
 * directly, depending on movementMode. Awake picks a weighted random skin, Start randomizes size
 * and speed and hooks the hit callback, Death drops effects and lume before releasing to
 * PrefabPool, and OnInstantiate resets state for reuse.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using VelveTec;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Rigidbody2D))]
public class LavaMonsterBehavior : CustomBehavior, IFxReferences, PrefabPool.IPooled
{
    /// <summary>
    /// When true, GetTargetAndOffset replaces target on every step with the closest visible player,
    /// or with overrideTarget while allied; when false, target keeps whatever was assigned.
    /// </summary>
    public bool targetPlayer;
    [ShowOnCondition("targetPlayer", true)]
    public Transform target;
    /// <summary>
    /// Added to the target position after the player's doubled visual-centre offset, giving the
    /// point NormalMovement aims at.
    /// </summary>
    public Vector2 targetOffset;

    [Header("LavaMonsterBehavior ----------")]
    public float maxVisibility = 20;
    [FormerlySerializedAs("speed")]
    public float maxSpeed = 5;
    /// <summary>
    /// Start squares this value in effect. With 50, a random factor of 1 and fixedDeltaTime 0.02,
    /// the clamp gives min(50, 1/0.02 = 50) = 50, so effectiveAcceleration = 2500. The Lerp factor
    /// 0.02 * 2500 then clamps to 1, so speed snaps straight to maxSpeed.
    /// </summary>
    public float acceleration = 50;
    /// <summary>
    /// Multiplies the inherited hitForceDuration to get how long OnHit freezes movement.
    /// </summary>
    public float noMovementAfterHitRatio = 5;
    /// <summary>
    /// In the RotateTowards branch this is radians per second. In the absoluteDirection branch the
    /// same per-step value is compared with an angle in degrees.
    /// </summary>
    public float changeDirectionSpeed = 2;
    public MovementMode movementMode;
    /// <summary>
    /// Caps how far a single AddForceToRigidBody call may move the body in Translates mode; the
    /// rest is carried to later calls.
    /// </summary>
    public float maxTranslateSpeed = 10;
    /// <summary>
    /// When set and an Animator exists, FlipCheck drives the animator rather than flipping the
    /// scale.
    /// </summary>
    public bool animFlip;
    [Header("Flip")]
    public bool scaleFlip = true;
    /// <summary>
    /// Plays the "Uturn" state instead of toggling the "Flip" bool. This path does not start the
    /// flip cooldown.
    /// </summary>
    public bool horizontalUturn;
    /// <summary>
    /// Seconds FlipCheck waits after a scale flip or a "Flip" bool change before it reacts again.
    /// </summary>
    public float flipCD = 0.5f;
    /// <summary>
    /// Forces uses Rigidbody2D.AddForce/AddTorque. Translates moves position directly (force scaled
    /// by 0.01) and rotates with MoveRotation (torque scaled by 0.01).
    /// </summary>
    public enum MovementMode
    {
        Forces,
        Translates
    }

    [Header("Rotation")]
    public RotationMode lookAtTargetMode;
    public float rotationSpeed = 2;
    public float maxAngularVelocity = 7;
    /// <summary>
    /// Gain of the restoring torque RigidBodyChecks applies while there is no target.
    /// </summary>
    public float goBackToZeroRotationSpeed = 0.5f;

    /// <summary>
    /// FollowVelocity aims the body along the current velocity before steering. FollowTarget aims
    /// it along the newly steered direction. Both add 180 degrees while the scale is flipped.
    /// </summary>
    public enum RotationMode
    {
        None,
        FollowVelocity,
        FollowTarget
    }

    [CustomToolTip("If set to true, the lavamonster does not follow its target but move toward it (in rotation) \n and can only make it in 'up' Direction.\n Usefull for 'Snake' Effect on air lavamonsters", 5f)]
    public bool absoluteDirection;

    [Header("Attack")]
    public bool attackModeWhenNearPlayer;
    [ShowOnCondition("attackModeWhenNearPlayer", false)]
    public float distanceWhenAttackMode = 10;
    [ShowOnCondition("attackModeWhenNearPlayer", false)]
    public float attackDuration = 1.5f;
    [ShowOnCondition("attackModeWhenNearPlayer", false)]
    public float delayAfterAttack = 1;

    [ShowOnCondition("attackModeWhenNearPlayer", false)]
    public AnimationCurve forceRatioDuringAttack;
    [ShowOnCondition("attackModeWhenNearPlayer", false)]
    public bool jumpWhenAttacking;

    [Header("Jump")]
    public float randomJump;
    [DisableOnCondition("hideJumpVar", false)]
    public AnimationCurve jumpYValue;
    [DisableOnCondition("hideJumpVar", false)]
    public float jumpDuration;
    [DisableOnCondition("hideJumpVar", false)]
    public float yForce;

    [Header("Random")]
    public float minScaleChange = 0.5f;
    public float maxScaleChange = 2f;
    public float minSpeedChange = 0.5f;
    public float maxSpeedChange = 2f;
    public float minAccelerationChange = 1f;
    public float maxAccelerationChange = 1f;

    [Header("RandomMovement")]
    public bool addRandomMovement;
    [ShowOnCondition("addRandomMovement", false)]
    public float randomMovementChance;
    [ShowOnCondition("addRandomMovement", false)]
    public float sameDirectionDuration = 1f;
    [ShowOnCondition("addRandomMovement", false)]
    public float forceRandomMovement = 30f;


    [Header("Links")]
    public Collider2D myCollider;

    [Serializable]
    public class SkinProbability
    {
        /// <summary>
        /// Rewritten by OnValidate to the entry's array index; Awake sends it to the Animator only
        /// when it is non-zero.
        /// </summary>
        [ReadOnly] public int animatorBlendTreeIndex;
        public string Name;
        /// <summary>
        /// OnValidate divides all entries by their sum, so they add up to 1 unless every entry is
        /// zero.
        /// </summary>
        public float probability = 0;
        public float zOffset = 0;//to adjust layer in case of small model (jellyfish) or big
    }

    [Header("Anims/Skin")]
    public int maxSkinCount = 1;
    public SkinProbability[] skinProbability;
    public bool hasHitAnim;
    /// <summary>
    /// Per-second chance that RandomAnim fires the "RandomAnim" trigger.
    /// </summary>
    public float randomAnimRatio = 0;

    [Header("AllyOfPlayerBehavior")]
    public float changeEnemyTargetCD = 1f;


    [Header("Lume")]
    public EnemyGroundDead.LumeSpawnType lumeType = EnemyGroundDead.LumeSpawnType.Checkpoint;
    /// <summary>
    /// Chance that SpawnLume drops anything at all on death.
    /// </summary>
    [Range(0, 1)] public float dropRatio = 1;
    /// <summary>
    /// Both bounds are inclusive, because SpawnLume adds 1 to the exclusive upper bound of
    /// Random.Range.
    /// </summary>
    public int minLumeOnDeath = 1;
    public int maxLumeOnDeath = 1;
    public int checkpointLumeValue = 1;
    /// <summary>
    /// In LifeAndMana mode, the chance that each spawned lume is the power-up kind rather than
    /// life.
    /// </summary>
    [Range(0, 1)] public float powerUpLumeRatio = 0.5f;

    [FxName]
    public string toSpawnOnDeath;

    /// <summary>
    /// Scales the spawn impulse in InitSpawning together with the caller's speed.
    /// </summary>
    public float spawnSpeed = 10f;
    [Header("Spawn")]
    public bool spawnWithYZOffset;

    #region Properties
    public LavaMonsterFight FightLava { get; set; }
    /// <summary>
    /// The getter builds a new list on every call and the setter discards its value, so callers
    /// cannot change the references.
    /// </summary>
    public List<string> FxReferences
    {
        get { return new List<string> { toSpawnOnDeath }; }
        set { }
    }
    /// <summary>
    /// Set to true on every OnInstantiate and reported through KillWhenOffCam.
    /// </summary>
    public bool KillWhenOffCamera { get; set; }
    #endregion

    #region Private Values

    private float effectiveAcceleration;
    private bool pushed;
    /// <summary>
    /// While true, FixedUpdate does nothing. OnHit sets it; MovementAgain clears it after a delay,
    /// and OnInstantiate clears it on reuse.
    /// </summary>
    private bool noMovement;
    private bool inAttack;
    private float attackModeSince;
    private float cooldownAfterAttack;
    private bool isJumping;
    private float timeSinceJumping;

    /// <summary>
    /// Counts down in FlipCheck; while it is positive, FlipCheck only decrements it and returns.
    /// </summary>
    private float currentFlipCD;
    /// <summary>
    /// Time spent on the current drift; the drift is only replaced once this reaches
    /// sameDirectionDuration.
    /// </summary>
    private float timeSinceRandomMovementThisSide;
    private Vector2 randomMovementSide;

    /// <summary>
    /// Tracks the subscription to PlayerHitEnemy, so SetPlayerAlly only adds or removes the
    /// listener on a real change.
    /// </summary>
    private bool allyOfPlayer;
    /// <summary>
    /// Victim chosen by OnPlayerHitEnemy; while allied and targeting players, it takes precedence
    /// over the closest player.
    /// </summary>
    private Transform overrideTarget;

    private float effectiveChangeEnemyTargetCD;
    private float currentSpeed;
    /// <summary>
    /// Smoothed heading kept between steps; it is turned a limited amount toward the real target
    /// direction on each step.
    /// </summary>
    private Vector2 currentDirection;
    /// <summary>
    /// Accumulated translation not yet applied in Translates mode; it holds the part beyond
    /// maxTranslateSpeed for later calls.
    /// </summary>
    private Vector2 translateOffset;
    
    private static Predicate<Custom2DController> aly;
    #endregion

    /// <summary>
    /// The skin is chosen here, before Start, so the depth shift and the animator blend index are
    /// in place before the first frame.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        var skin = GetNeededSkinProbability();

        transform.position += Vector3.forward * skin.zOffset;

        if (skin.animatorBlendTreeIndex != 0 && Animator != null)
        {
            Animator.SetFloat("EnemyTypeIndex", skin.animatorBlendTreeIndex);
        }
    }

    #region Skin Probability
    /// <summary>
    /// Roulette selection over cumulative probabilities. For entries 0.2, 0.5, 0.3 and a roll of
    /// 0.6, the sum is 0.2 (no match) and then 0.7 (match), giving entry 1. If no cumulative sum
    /// exceeds the roll, as when all are zero, entry 0 is returned, so the array needs at least one
    /// entry.
    /// </summary>
    SkinProbability GetNeededSkinProbability()
    {
        float value = UnityEngine.Random.value;

        float count = 0;

        SkinProbability result = skinProbability[0];

        for (int i = 0; i < skinProbability.Length; i++)
        {
            count += skinProbability[i].probability;
            if (value < count)
            {
                result = skinProbability[i];
                break;
            }
        }
        return result;
    }

    #endregion
    private void Start()
    {
        // Fight must be a LavaMonsterFight or the cast throws; hooking OnHit here lets the fight
        // component trigger the freeze.
        FightLava = (LavaMonsterFight)this.Fight;
        FightLava.OnHit = OnHit;

        transform.localScale *= Random.Range(minScaleChange, maxScaleChange);
        effectiveAcceleration = acceleration * Mathf.Clamp((acceleration * Random.Range(minAccelerationChange, maxAccelerationChange)), 0, 1 / Time.fixedDeltaTime);
        maxSpeed *= Random.Range(minSpeedChange, maxSpeedChange);
    }

    /// <summary>
    /// Order matters: the target is resolved first, because NormalMovement, RigidBodyChecks and
    /// RandomMovement all branch on whether target is set.
    /// </summary>
    private void FixedUpdate()
    {
        if (IsDead || noMovement)
            return;

        var targetOffsetLoc = GetTargetAndOffset();

        NormalMovement(targetOffsetLoc);

        FlipCheck();

        RigidBodyChecks();

        RandomMovement();

        AllyOfPlayerBehavior();
    }

    private void Update()
    {
    }

    #region MovementFunctions

    /// <summary>
    /// Returns the extra aim offset and updates target as a side effect. The offset is the chosen
    /// player's VisualCenterOffset doubled in the closest-player case, and zero otherwise. When
    /// targetPlayer is false, target is left untouched.
    /// </summary>
    private Vector2 GetTargetAndOffset()
    {
        var targetOffsetLoc = Vector2.zero;

        // Transform's implicit bool conversion makes this false when overrideTarget is null or
        // destroyed, which falls back to player selection.
        var _target = targetPlayer && allyOfPlayer && overrideTarget;

        if (_target)
        {
            this.target = overrideTarget;
        }
        else if (targetPlayer)
        {
            var playersList = EnemiesManager.MyInstance.playersList;

            // This prunes null and invisible controllers from the manager's shared list itself,
            // not from a copy, so every other user of playersList sees the pruned list.
            playersList.RemoveAll(cont => cont == null || cont.Invisible);

            if (playersList.Count > 0)
            {
                Custom2DController Closest = VelveTec.TordeLinGeometry.GetClosestController(playersList, RigidB2D.position);
                if (Closest)
                {
                    target = Closest.Transform;
                    targetOffsetLoc = Closest.VisualCenterOffset * 2;
                }
            }
            else
            {
                target = null;
            }
        }

        return targetOffsetLoc;
    }

    /// <summary>
    /// Each step applies one force of currentDirection * currentSpeed toward the target, but only
    /// when the target is within maxVisibility; beyond that range nothing is applied.
    /// </summary>
    void NormalMovement(Vector2 targetOffsetLoc)
    {
        if (target)
        {
            var distSqr = ((Vector2)target.position - RigidB2D.position).sqrMagnitude;

            if (distSqr < (maxVisibility * maxVisibility))
            {
                Vector2 position = RigidB2D.position;

                if (lookAtTargetMode == RotationMode.FollowVelocity)
                {
                    var angle = Mathf.Atan2(RigidB2D.velocity.y, RigidB2D.velocity.x) * Mathf.Rad2Deg;
                    if (isFlipped())
                    {
                        angle += 180;
                    }
                    var targetRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                    SetRotation(Quaternion.Slerp(GetRotation(), targetRotation, Time.fixedDeltaTime * rotationSpeed));                    
                }
                
                var speed = maxSpeed;

                var newDirection = ((Vector2)target.position + targetOffsetLoc + targetOffset - position).normalized;

                // Blends from the current speed (capped at maxSpeed) toward maxSpeed. With
                // velocity 2, maxSpeed 5 and a factor of 0.1, the result is 2 + 0.1 * 3 = 2.3.
                currentSpeed = Mathf.Lerp(Mathf.Min(RigidB2D.velocity.magnitude, speed), speed, Time.fixedDeltaTime * effectiveAcceleration);

                if (absoluteDirection)
                {
                    int rotDir = 1;

                    // The sign of the signed angle picks the turning side, and the step is the
                    // smaller of the remaining angle and the per-step limit, so the heading does
                    // not overshoot.
                    rotDir = (int)Mathf.Sign(MagicGeometry.SignedAngleBetween(currentDirection, newDirection, Vector3.forward));
                    // Compute the absolute angle between the two vector
                    var localAbsoluteAngle = Mathf.Abs((Mathf.Atan2(currentDirection.y, currentDirection.x) * Mathf.Rad2Deg) - (Mathf.Atan2(newDirection.y, newDirection.x) * Mathf.Rad2Deg));
                    currentDirection = MagicGeometry.RotateInDirection(currentDirection, Mathf.Min(localAbsoluteAngle, Time.fixedDeltaTime * changeDirectionSpeed), rotDir);
                }
                else
                {
                    // Both the angle and the magnitude change are limited per step; normalizing
                    // afterwards keeps only the direction.
                    currentDirection = ((Vector2)Vector3.RotateTowards(currentDirection, newDirection, Time.fixedDeltaTime * changeDirectionSpeed, Time.fixedDeltaTime * changeDirectionSpeed)).normalized;
                }

                if (lookAtTargetMode == RotationMode.FollowTarget)
                {
                    var angle = Mathf.Atan2(currentDirection.y, currentDirection.x) * Mathf.Rad2Deg;
                    if (isFlipped())
                    {
                        angle += 180;
                    }
                    var targetRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                    SetRotation(Quaternion.Slerp(GetRotation(), targetRotation, Time.fixedDeltaTime * rotationSpeed));                    
                }

                AddForceToRigidBody(currentDirection * currentSpeed);
            }
        }
        else
        {
            // Without a target, attack state is cleared and speed is zeroed, so the next
            // acquisition starts from a clean state.
            if (inAttack)
            {
                attackModeSince = 0;
                inAttack = false;
            }
            currentSpeed = 0;
        }
    }

    /// <summary>
    /// The chance per step is randomAnimRatio * fixedDeltaTime; a ratio of 0.5 at 0.02 s gives 0.01
    /// per step.
    /// </summary>
    void RandomAnim()
    {
        if (Animator != null && Random.value < (randomAnimRatio * Time.fixedDeltaTime))
        {
            Animator.SetTrigger("RandomAnim");
        }
    }

    /// <summary>
    /// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so this counts down in
    /// physics time.
    /// </summary>
    void AllyOfPlayerBehavior()
    {
        if (effectiveChangeEnemyTargetCD > 0)
        {
            effectiveChangeEnemyTargetCD -= Time.deltaTime;
        }
    }
    #endregion

    #region Phisics/Core
    /// <summary>
    /// Once sameDirectionDuration has elapsed, the drift is zeroed on every step until a roll
    /// succeeds, which sets a new drift and restarts the timer. Both components are in
    /// 0..forceRandomMovement, so the drift always points into the positive x/y quadrant. The drift
    /// is applied on every step, even when it is zero.
    /// </summary>
    void RandomMovement()
    {
        if (target == null)
        {
            return;
        }

        if (addRandomMovement)
        {
            timeSinceRandomMovementThisSide += Time.fixedDeltaTime;
            if (timeSinceRandomMovementThisSide >= sameDirectionDuration)
            {
                randomMovementSide = Vector2.zero;

                if (Random.value < randomMovementChance * Time.fixedDeltaTime)
                {
                    timeSinceRandomMovementThisSide = 0;
                    randomMovementSide = new Vector2(Random.value * forceRandomMovement, Random.value * forceRandomMovement);
                }
            }

            if (RigidB2D != null)
            {
                AddForceToRigidBody(randomMovementSide);
            }
        }
    }

    /// <summary>
    /// Only when there is no target: clamps spin to ±maxAngularVelocity, then applies torque
    /// against the current rotation. At 30 degrees with a gain of 0.5, the torque is -15.
    /// </summary>
    void RigidBodyChecks()
    {
        if (RigidB2D != null && target == null)
        {
            // Reset rotation velocity to normal
            RigidB2D.angularVelocity = Mathf.Clamp(RigidB2D.angularVelocity, -maxAngularVelocity, maxAngularVelocity);

            float rot = RigidB2D.rotation;

            if (rot > 180)
            {
                rot = 360 - rot;
            }

            AddTorqueToRigidBody(goBackToZeroRotationSpeed * -rot);
        }
    }

    /// <summary>
    /// A jump starts with probability randomJump * fixedDeltaTime per step. While it lasts, the
    /// upward force is yForce times jumpYValue evaluated at the normalized time 0..1, and it ends
    /// after jumpDuration.
    /// </summary>
    void UpdateJump()
    {
        if (!isJumping)
        {
            if (Random.value < randomJump * Time.fixedDeltaTime)
            {
                isJumping = true;
                timeSinceJumping = 0;
            }
        }
        else
        {
            timeSinceJumping += Time.fixedDeltaTime;
            if (timeSinceJumping > jumpDuration)
            {
                isJumping = false;
                timeSinceJumping = 0;
            }
            else
            {
                AddForceToRigidBody(new Vector2(0, yForce * jumpYValue.Evaluate(timeSinceJumping / jumpDuration)));
            }
        }
    }

    /// <summary>
    /// Horizontal speeds between -1 and 1 change nothing, which avoids flipping back and forth near
    /// rest. A "Flip" bool of true means facing left, and in scale mode the flip happens only when
    /// the scale sign disagrees with the motion.
    /// </summary>
    void FlipCheck()
    {
        if (currentFlipCD > 0)
        {
            currentFlipCD -= Time.fixedDeltaTime;
            return;
        }
        if (RigidB2D != null && RigidB2D.velocity.x > 1f)
        {
            if (animFlip && Animator != null)
            {
                if (horizontalUturn)
                {
                    if (transform.localScale.x < 0 && !IsAnimatorStateWithTagActive("Uturn"))
                    {
                        Animator.Play("Uturn");
                    }
                }
                else
                {
                    if (Animator.GetBool("Flip"))
                    {
                        Animator.SetBool("Flip", false);
                        currentFlipCD = flipCD;
                    }
                }
            }
            else if (scaleFlip)
            {
                if (transform.localScale.x < 0)
                {
                    FlipCharacter();
                    currentFlipCD = flipCD;
                }
            }
        }

        if (RigidB2D != null && RigidB2D.velocity.x < -1f)
        {
            if (animFlip && Animator != null)
            {
                if (horizontalUturn)
                {
                    if (transform.localScale.x > 0 && !IsAnimatorStateWithTagActive("Uturn"))
                    {
                        Animator.Play("Uturn");
                    }
                }
                else
                {
                    if (!Animator.GetBool("Flip"))
                    {
                        Animator.SetBool("Flip", true);
                        currentFlipCD = flipCD;
                    }
                }
            }
            else if (scaleFlip)
            {
                if (transform.localScale.x > 0)
                {
                    FlipCharacter();
                    currentFlipCD = flipCD;
                }
            }
        }
    }

    bool isFlipped()
    {
        return transform.localScale.x < 0;
    }
    #endregion

    #region AutoMethods
    /// <summary>
    /// The string "None" on the fight component selects the default "HitByPlayer" effect. Movement
    /// freezes for hitForceDuration * noMovementAfterHitRatio; for example, 0.2 * 5 gives 1 second.
    /// </summary>
    public void OnHit()
    {
        FxSpawner.SpawnFx(FightLava.overrideReceiveHitFx == "None" ? "HitByPlayer" : FightLava.overrideReceiveHitFx, this.transform.position);

        RigidB2D.velocity = Vector2.zero;
        noMovement = true;
        currentSpeed = 0;
        // Invoke finds the method by name, so renaming MovementAgain would silently stop movement
        // from resuming.
        Invoke("MovementAgain", hitForceDuration * noMovementAfterHitRatio);

        if (hasHitAnim && Animator != null)
        {
            this.AnimatorPlay("Hit");
        }
    }

    private void MovementAgain()
    {
        noMovement = false;
    }

    /// <summary>
    /// The listener is removed even if it was never added, covering objects destroyed while allied.
    /// </summary>
    public void OnDestroy()
    {
        EventManager.RemoveListener(CustomMessage.PlayerHitEnemy, OnPlayerHitEnemy);
    }
    #endregion

    #region IControllable
    /// <summary>
    /// The collider is disabled before effects and events go out, and the ally listener is dropped,
    /// so a pooled instance does not keep receiving hit events. The object is released to the pool
    /// at the end of the same call, right after the death animation is started.
    /// </summary>
    public override void Death(GameObject killer)
    {
        IsDead = true;
        RigidB2D.gravityScale = 0;
        RigidB2D.velocity = Vector2.zero;
        myCollider.enabled = false;

        FxSpawner.SpawnFx(toSpawnOnDeath, transform.position, transform.rotation);

        EventManager.SendMessage(this.gameObject, CustomMessage.EnemyUnspawned);

        EventManager.RemoveListener(CustomMessage.PlayerHitEnemy, OnPlayerHitEnemy);
        allyOfPlayer = false;

        SpawnLume();

        if (Animator != null)
        {
            this.AnimatorPlay("Death");
        }

        PrefabPool.Release(gameObject);
    }

    /// <summary>
    /// Runs in the editor: it resizes the array, fills empty slots with probability 1 and stamps
    /// each index, then normalizes. Weights 1, 1, 2 become 0.25, 0.25, 0.5. An all-zero set is
    /// divided by 1 and stays zero.
    /// </summary>
    public void OnValidate()
    {
        maxSkinCount = Mathf.Clamp(maxSkinCount, 1, 10);

        if (skinProbability != null)
        {
            if (skinProbability.Length != maxSkinCount)
            {
                Array.Resize(ref skinProbability, maxSkinCount);
            }

            float probabilityCount = 0;

            for (int i = 0; i < maxSkinCount; i++)
            {
                if (skinProbability[i] == null)
                {
                    skinProbability[i] = new SkinProbability();
                    skinProbability[i].probability = 1;
                }
                skinProbability[i].animatorBlendTreeIndex = i;
                probabilityCount += skinProbability[i].probability;
            }

            if (probabilityCount == 0)
            {
                probabilityCount = 1;
            }

            for (int i = 0; i < maxSkinCount; i++)
            {
                skinProbability[i].probability /= probabilityCount;
            }
        }
    }

    /// <summary>
    /// The listener is only added or removed on a real change of state, so repeated calls do not
    /// register duplicates.
    /// </summary>
    public void SetPlayerAlly(bool ally)
    {

        if (ally && !allyOfPlayer)
        {
            EventManager.AddListener(CustomMessage.PlayerHitEnemy, OnPlayerHitEnemy);
        }
        else if (!ally && allyOfPlayer)
        {
            EventManager.RemoveListener(CustomMessage.PlayerHitEnemy, OnPlayerHitEnemy);
        }

        this.allyOfPlayer = ally;
    }



    /// <summary>
    /// Retargets only when the attacker in the hit is this monster's current target, and then
    /// starts a cooldown so consecutive hits do not switch the victim on every frame.
    /// </summary>
    public void OnPlayerHitEnemy(object sender)
    {
        if (effectiveChangeEnemyTargetCD <= 0)
        {
            var info = sender as FightComponent.HitInfo;

            if (info != null && this.target == info.attacker.transform && info.victim != null)
            {
                overrideTarget = info.victim.transform;

                effectiveChangeEnemyTargetCD = changeEnemyTargetCD;
            }
        }
    }

    public override void AddForceToRigidBody(Vector2 force)
    {
        switch (movementMode)
        {
            case MovementMode.Forces:
            default:
                RigidB2D.AddForce(force, ForceMode2D.Force);
                break;
            case MovementMode.Translates:
                // Example with maxTranslateSpeed 1: a force of (300, 0) adds (3, 0), the body
                // moves (1, 0) and (2, 0) is carried to the next call.
                translateOffset += 0.01f * force;
                var localTranslate = Vector2.MoveTowards(Vector2.zero, translateOffset, maxTranslateSpeed);
                RigidB2D.position += localTranslate;
                translateOffset -= localTranslate;
                break;
        }
    }


    public void AddTorqueToRigidBody(float torque)
    {
        switch (movementMode)
        {
            case MovementMode.Forces:
            default:
                RigidB2D.AddTorque(torque);
                break;
            case MovementMode.Translates:
                RigidB2D.MoveRotation(RigidB2D.rotation + (torque * 0.01f));
                break;
        }
    }


    public override bool GetIsGrounded()
    {
        return false;
    }

    public override void SetPushed(bool isPushed, Transform origin = null, bool disable = false)
    {
        pushed = isPushed;
    }

    public override bool IsPushed()
    {
        return pushed;
    }

    public override void InitSpawning(Vector3 spawnTarget, float speed, bool spawnWithoutCollider, EnemySpawnerActivable.EnemiesModifiers enemiesModifier, HutongGames.PlayMaker.Actions.SpawnEnemies.EnemyModifiers modifiers = null, bool skipSpawning = false, EnemiesPropertiesPreset preset = null)
    {
        if (spawnWithYZOffset)
        {
            // Depth is random within ±maxZRandomEnemies, and the graphics are raised or lowered in
            // proportion. With maxZ 2, maxY 1 and a depth of -1, the graphics drop by 0.5.
            float zOffset = Random.Range(-GlobalParam.GlobalGameParam.maxZRandomEnemies, GlobalParam.GlobalGameParam.maxZRandomEnemies);
            transform.position += Vector3.forward * zOffset;

            float yOffset = Mathf.Sign(zOffset) * GlobalParam.GlobalGameParam.maxYRandomEnemies * (Mathf.Abs(zOffset) / GlobalParam.GlobalGameParam.maxZRandomEnemies);

            graphics.transform.localPosition += Vector3.up * yOffset;
        }

        // The impulse grows with speed, and its duration, 10 / speed, shrinks with it.
        StartCoroutine(MagicAnimation.ApplyForce(RigidB2D, (spawnTarget - transform.position) * spawnSpeed * speed, 10.0f / speed));
        
        transform.position = new Vector3(transform.position.x, transform.position.y, spawnTarget.z);
    }

    public override bool CanBounce()
    {
        bool couldBounce = true;
        return couldBounce;
    }

    public override bool GetIsPlayer()
    {
        return false;
    }

    public override bool GetIsControlled()
    {
        return false;
    }

    public override void OnScaleChange(Vector3 change)
    {
    }
    #endregion

    #region pool

    /// <summary>
    /// Resets everything Death changed (movement, health, collider, damage, IsDead) and announces
    /// the spawn, so a pooled instance behaves like a fresh one.
    /// </summary>
    public void OnInstantiate()
    {
        MovementAgain();
        HealthManager.SetFullLife();
        myCollider.enabled = true;
        if (Fight)
        {
            Fight.CanApplyDamage = true;
        }

        IsDead = false;
        KillWhenOffCamera = true;
        EventManager.SendMessage(this.gameObject, CustomMessage.EnemySpawned);
    }

    public void OnRelease()
    {
    }

    #endregion

    #region ILost

    public override bool KillWhenOffCam()
    {
        return KillWhenOffCamera;
    }

    public override bool GetIsControllable()
    {
        return false;
    }

    void SpawnLume()
    {
        if (UnityEngine.Random.value < dropRatio)
        {
            // Random.Range with ints excludes its upper bound, hence the +1; with min 1 and max 3,
            // it spawns 1 to 3 lumes.
            int toSpawn = UnityEngine.Random.Range(minLumeOnDeath, maxLumeOnDeath + 1);

            for (int i = 0; i < toSpawn; i++)
            {
                switch (lumeType)
                {
                    case EnemyGroundDead.LumeSpawnType.LifeAndMana:

                        if (UnityEngine.Random.value < powerUpLumeRatio)
                        {
                            // Mana
                            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumePowerup, this.transform.position, new Quaternion());
                        }
                        else
                        {
                            // Life
                            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeLife, this.transform.position, new Quaternion());
                        }
                        break;

                    case EnemyGroundDead.LumeSpawnType.Checkpoint:
                        // Only the checkpoint lume has its value set, taken from
                        // checkpointLumeValue, when the spawned object carries
                        // CheckPointLumeOnEnable.
                        GameObject newLume = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeCheckpoint, this.transform.position, new Quaternion());
                        
                        if (newLume)
                        {
                            var checkPoint = newLume.GetComponent<CheckPointLumeOnEnable>();

                            if (checkPoint != null)
                            {
                                checkPoint.value = this.checkpointLumeValue;
                            }
                        }
                        break;
                }

            }
        }
    }
    #endregion

    /// <summary>
    /// The force argument is ignored; every call flips the scale.
    /// </summary>
    public override void FlipCharacter(bool force = false)
    {
        FlipScale();
    }

    /// <summary>
    /// Returns -1 when the scale is flipped and 1 otherwise, including at zero scale, since
    /// Mathf.Sign(0) is 1.
    /// </summary>
    public override float GetSpriteDirection()
    {
        return Mathf.Sign(transform.localScale.x);
    }
}
