/*
 * Drives a pooled, networked 2D character's jumps, gravity, external forces, collider toggles,
 * moving-platform registration and online state sync. Jump methods reset gravity inertia, arm the
 * jump timers and animator flags, clear any freeze and cancel downward velocity. HandleGravity
 * runs per physics step: GetGravityFactor scales gravity by ground, fast-fall, attack and state
 * rules, ApplyGravityInertia ramps the fall strength, and ApplyGravity either changes the
 * rigidbody velocity or shifts the next magic box when animation overrides forces. For non-owners,
 * OnPhotonSerializeView feeds received states into a jitter buffer, ApplyOnlineSyncValues snaps to
 * the chosen state while offsetting the graphics, and UpdateNetworkErrorGraphicsOffset eases that
 * offset back to zero.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


using VelveTec;

using static GlobalParam;

using Magic.Helpers;
using Spine.Unity;
using System.Runtime.CompilerServices;

public partial class Custom2DController : CustomBehavior, PrefabPool.IPooled, IPunObservable
{

    #region PUBLIC METHODS

    #region Jump and Air



    /// <summary>
	/// Executes the jump AND EMIT an event message associated.
	/// </summary>
	/// <param name="jumpIndex">The index of the jump parameters that will be used. (default single jump at 0)</param>
	/// <param name="rot">The jump rotation.</param>
	/// <param name="force">If set to <c>true</c> will force the jump perform even if checks fails.</param>
	public bool PerformJump(int jumpIndex, int animJumpIndex, Quaternion rot = new Quaternion(), bool force = false)
    {
        // An empty jumpValues array refuses every jump, forced or not, because the length test
        // sits outside the part that force bypasses.
        var jumpValueLength = jumpValues.Length;
        // The && binds tighter than the ||, so force only skips the cooldown and ability checks.
        // Index 1 is the double jump and also needs the DoubleJump ability, e.g. jumpIndex 1
        // without DoubleJump returns false unless forced.
        if ((jumpValueLength <= 0) || ((CanJumpCd>0) || (!IsAbilityAvailable(AbilityType.Jump)) || (jumpIndex == 1 && !IsAbilityAvailable(AbilityType.DoubleJump))) && !force)
        {
            return false;
        }
        // Out-of-range indices fall back to the single jump, e.g. index 3 with two entries uses
        // entry 0; the double-jump ability test above ran on the unclamped index.
        if (jumpIndex >= jumpValueLength || jumpIndex < 0)
        {
            jumpIndex = 0;
        }
        this.jumpIndex = jumpIndex;
        // The animator's JumpIndex comes from animJumpIndex, which may differ from the jumpValues
        // entry used for physics.
        Animator.SetFloat("JumpIndex", (float)animJumpIndex);
        // Restores effectiveCustomGravity to the base gravity so the jump does not start with the
        // heavier gravity built up while falling.
        ResetGravityInertia();
        Ejected = false;
        // Entry 1 only fires the DoubleJump trigger; other entries set IsJumping, and for players
        // fire PerformJump unless this is a forced jump while already jumping. IsJumping is read
        // here before it is set further down.
        if (jumpIndex == 1)
        {
            Animator.SetTrigger("DoubleJump");
        }
        else
        {
            Animator.SetBool("IsJumping", true);
            if (isPlayer && (!IsJumping || !force))
            {
                Animator.SetTrigger("PerformJump");
            }
        }
        // The jump lasts at least the minimum duration, and the timer is re-armed with the maximum
        // duration.
        jumpDuration = jumpValues[jumpIndex].jumpMinimumDuration;
        // Restart jump timer 
        jumpDurationTimer.ResetTimer(jumpValues[jumpIndex].jumpMaximumDuration);
        // Clears the elapsed time as well, so a jump started mid-timer measures from zero.
        jumpDurationTimer.ResetElapsedTime();
        IsJumping = true;
        Jumped = true;
        Animator.SetBool(AnimToHashCode.jumped, Jumped);
        startedJumpAnim = false;
        // PerformUturn holds the time a U-turn was requested (see UTurnRPC); zero cancels any
        // pending U-turn along with its triggers.
        PerformUturn = 0;
        Animator.ResetTrigger("Uturn");
        Animator.ResetTrigger("Landing");
        // Under the reverse-gravity rule the jump is always rotated 180 degrees about z and the
        // rot argument is ignored.
        currentJumpRotation = (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule)) ? Quaternion.Euler(0f, 0f, 180f) : rot;
        // Only downward speed is cancelled: (3, -5) becomes (3, 0) while (3, 2) is kept, so the
        // jump starts from at least zero vertical speed.
        RigidB2D.velocity = new Vector2(RigidB2D.velocity.x, Mathf.Max(0, RigidB2D.velocity.y));

        EnemyJumpRandom();
        // Clearing the freeze matters because GetGravityFactor zeroes gravity while Frozen, which
        // would leave the jump hanging.
        StopFreezeCoroutines();
        AnimationEventHandler.ResetMagicBox();
        AnimationEventHandler.SetCannotMoveMagicBox();

        return true;
    }

    /// <summary>
    /// Follows the same steps as PerformJump with entry 0, but proceeds only when the Jump ability
    /// is not available. It has no cooldown test, does not reset the timer's elapsed time, and
    /// fires no jump trigger.
    /// </summary>
    public void PerformInfiniteJump(Quaternion rot = new Quaternion())
    {
        if (IsAbilityAvailable(AbilityType.Jump))
        {
            return;
        }
        this.jumpIndex = 0;
        Animator.SetFloat("JumpIndex", 0);
        ResetGravityInertia();
        Ejected = false;
        jumpDuration = jumpValues[jumpIndex].jumpMinimumDuration;
        // Restart jump timer 
        jumpDurationTimer.ResetTimer(jumpValues[jumpIndex].jumpMaximumDuration);
        this.IsJumping = true;
        Jumped = true;
        // Unlike PerformJump this refreshes the animator's grounded flag rather than the jumped
        // flag.
        Animator.SetBool(AnimToHashCode.isGrounded, AlwaysGrounded || IsGrounded);
        PerformUturn = 0;
        Animator.ResetTrigger("Uturn");
        Animator.ResetTrigger("Landing");
        startedJumpAnim = false;
        currentJumpRotation = (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule)) ? Quaternion.Euler(0f, 0f, 180f) : rot;
        RigidB2D.velocity = new Vector2(RigidB2D.velocity.x, Mathf.Max(0, RigidB2D.velocity.y));

        EnemyJumpRandom();
        StopFreezeCoroutines();
        AnimationEventHandler.ResetMagicBox();
        AnimationEventHandler.SetCannotMoveMagicBox();
    }
    #endregion

    #region Rpc Methods
    #region TMP
    /// <summary>
    /// Bone followers and the slow-motion wait object are only cached when online; the sync and
    /// offset methods below iterate boneFollowerRefs and the slow-motion coroutine yields the
    /// cached wait.
    /// </summary>
    protected void StartOnline()
    {
        if (PlayerNetSpawner.isOnline)
        {
            boneFollowerRefs = GetComponentsInChildren<BoneFollower>();
            slowAnimOnHitWait = new WaitForSeconds(onlineSlowMoDuration);
        }
    }

    /// <summary>
    /// Briefly slows the animator on an online hit. It does nothing if the attack collider already
    /// reports a hit, or before the cooldown elapses: with cooldown 2 and the last slow-down at
    /// time 10, the next one can start after time 12.
    /// </summary>
    public void OnlineSlowAttackOnHit()
    {
        MagicDebug.DebugLog("CALL SLOW MOTION " + onlineSlowMoDuration);
        if (Fight2D.attackColliders.attackColFightCollider.AtLeastOneHit())
        {
            return;
        }

        if (Time.time > lastOnlineSlowMotion + onlineSlowMoCooldown)
        {
            isInSlowMotionOnline = true;
            // The current speed is kept so DelayedResumeAnimationNormalSpeed can restore it.
            oldAnimSpeed = Animator.speed;
            Animator.speed = onlineSlowMotionSpeed;
            lastOnlineSlowMotion = Time.time;
            // Stopping the previous restore keeps a single pending coroutine, so an older one
            // cannot restore speed early.
            if (SlowMotionAttackCoroutine != null)
            {
                StopCoroutine(SlowMotionAttackCoroutine);
            }
            SlowMotionAttackCoroutine = StartCoroutine(DelayedResumeAnimationNormalSpeed());
        }
    }

    /// <summary>
    /// Waits the cached onlineSlowMoDuration, then clears the slow-motion flag and restores the
    /// saved animator speed.
    /// </summary>
    IEnumerator DelayedResumeAnimationNormalSpeed()
    {
        yield return slowAnimOnHitWait;
        isInSlowMotionOnline = false;
        Animator.speed = oldAnimSpeed;
    }
    #endregion
    [PunRPC]
    public void BigBugSpecialAttackRPC()
    {
        // The special attack only fires when the state machine's SpecialAttack state is present
        // and currently active.
        EnemyControlledBigBugSpecialAttackState enemyBackContCar = (EnemyControlledBigBugSpecialAttackState)stateMachine.GetState("SpecialAttack");
        if (enemyBackContCar != null && enemyBackContCar.isActive)
        {
            enemyBackContCar.EffectivePerformSpecialAttack();
        }
    }

    [PunRPC]
    public void PlayDoubleJumpAnimRPC()
    {
        AnimatorPlay("DoubleJump");
    }

    [PunRPC]
    public void FlipCharacterJumpRPC()
    {
        MagicDebug.DebugLog("FlipCharacterJumpRPC");
        // FlipCharacter(false) turns the character; PerformUturn is cleared so the flip is not
        // handled again as a pending U-turn.
        FlipCharacter(false);
        PerformUturn = 0;
    }

    [PunRPC]
    public void UTurnRPC()
    {
        // The request time is stored instead of a flag, so other code can tell how long ago the
        // U-turn was asked for.
        PerformUturn = Time.time;
        Animator.SetTrigger("Uturn");
    }

    [PunRPC]
    public void EndControlledBonusRPC(int controlledViewID)
    {
        // The controlled character is found by its PhotonView ID, so every client resolves the
        // same object.
        var controlledController = PhotonView.Find(controlledViewID).gameObject.GetComponent<Custom2DController>();

        // A living player takes back the life ratio the controlled character ended with.
        if (!IsDead)
            HealthManager.SetLifeRatioTo(controlledController.HealthManager.CurrentLifeRatio);

        // The camera target goes from the controlled character back to this one before the
        // controlled object is returned to the pool.
        SingletonNoEdit<PlayerCamera>.singleton.UpdatePlayerTarget(controlledController, this);
        isInControlledBonus = false;
        PlayerUI.GetPlayerUI().UpdateLastPortraitSprite(GetIdPlayerUI_ID());
        PrefabPool.Release(controlledController.gameObject);
    }

    [PunRPC]
    public void ControlBonusRPC(int controlledViewID)
    {
        // Hands this player's input IDs and controller to the character being taken over, then
        // moves this player into its Control state with that character as argument.
        var controlledController = PhotonView.Find(controlledViewID).gameObject.GetComponent<Custom2DController>();

        controlledController.UpdatePlayerInput(playerIdInputs);
        controlledController.controllingPlayer = PlayerController;

        var controlNPCState = (PlayerState_ControlNPC)PlayerController.stateMachine.GetState("Control");
        // NextControlIsFake is called before the transition to Control, and ControlNPCStarted only
        // after the controlled machine has been reset.
        controlNPCState.NextControlIsFake();
        this.stateMachine.TransitionTo("Control", controlledController);

        // WARNING !!! Awake and Start must be called before stateMachine.GlobalInit ; 
        // these methods transition the animatorStateEnemyMachine
        controlledController.Awake();
        controlledController.Start();

        controlledController.stateMachine.GlobalInit();

        // The controlled character is forced into WaitForControl and reset, then told to start
        // being controlled.
        controlledController.stateMachine.ForceStart("WaitForControl");
        controlledController.stateMachine.ResetStateMachine();

        controlNPCState.ControlNPCStarted();
        controlledController.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.ForceStartBeingControlled);

        // Max life is copied before the ratio is set, so the player's life ratio is applied
        // against the player's own maximum.
        controlledController.HealthManager.maxLife = this.HealthManager.maxLife;
        controlledController.HealthManager.SetLifeRatioTo(this.HealthManager.CurrentLifeRatio);

        SingletonNoEdit<PlayerCamera>.singleton.UpdatePlayerTarget(this, controlledController);

        // Flip the controlled to our playerOwner direction if needed
        if (controlledController.GetSpriteDirection() != GetSpriteDirection() &&
            !(controlledController.stateMachine is BigBugControlledStateMachine)
            )
        {
            controlledController.FlipCharacter(true);
        }

        controlledController.Ai2DController.SpawnControlFx(this);

        controlledController.AnimatorPlay("Idle");
    }
    #endregion
    #endregion

    #region Synchronizaton Method

    /// <summary>
    /// Only remote copies apply received states; the owner's own simulation is left alone.
    /// </summary>
    private void ApplyOnlineSyncValues()
    {
        if (!MyPhotonView.isMine)
        {
            PlayerStateData data = GetNextStateFromBuffer();
            if (data != null)
            {
                // The jump between the old and new positions is accumulated, and the graphics and
                // bone followers are pushed back by it, so the sprite stays where it was while the
                // transform snaps. E.g. moving from x 5 to x 5.4 gives a difference of -0.4 and
                // the visual stays at x 5.
                positionDifference += (Vector2)Transform.position - (Vector2)data.pos;
                // Dividing by lossyScale turns the world offset into local space; a negative x
                // scale also mirrors the offset.
                graphics.transform.localPosition = new Vector2(positionDifference.x / Transform.lossyScale.x, positionDifference.y / Transform.lossyScale.y);

                foreach (var bone in boneFollowerRefs)
                {
                    bone.offset = -positionDifference;
                }

                Transform.position = data.pos;

                RigidB2D.velocity = data.velocity;

                // The owner's inputs replace local ones so the remote copy's logic behaves as the
                // owner's character does.
                this.inputHandler.data.horizontal = data.horizontal;
                this.inputHandler.data.vertical = data.vertical;

                this.inputHandler.data.dash = data.dash;
                this.inputHandler.data.dashButton = data.dashButton;
                this.inputHandler.data.verticalDash = data.verticalDash;

                this.inputHandler.data.jump = data.jump;

                temp = transform.localScale;
                // The x scale keeps its size but takes its sign from negativeScale, which matches
                // the owner's facing.
                temp.x = MagicMath.SetSign(temp.x, data.negativeScale ? -1f : 1f);
                transform.localScale = temp;

                this.inputHandler.data.powerUpHold = data.powerUpHold;
            }
        }
    }

    /// <summary>
    /// Drains the whole queue and returns the last state still within latency plus one send
    /// interval of now; older states are discarded. The margin uses integer division, e.g. a send
    /// rate of 10 adds 1000 / 10 = 100. Returns null when the queue is empty or every state is too
    /// old.
    /// </summary>
    private PlayerStateData GetNextStateFromBuffer()
    {
        PlayerStateData data = null;
        while (jitterBuffer.Count > 0)
        {
            if (jitterBuffer.Peek().sendTime + latencyFromOwner + 1000 / PhotonNetwork.sendRateOnSerialize > PhotonNetwork.time)
                data = jitterBuffer.Dequeue();
            else
                // We drop states which are too old. Not really lag but we need a latency to wait for a packet.
                jitterBuffer.Dequeue();
        }
        return data;
    }

    /// <summary>
    /// Keeps a running estimate of delay from the owner and queues the state for
    /// GetNextStateFromBuffer.
    /// </summary>
    private void HandleIncomingData(PlayerStateData data)
    {
        // Rough latency estimate 
        // Packet might be out of order (will be dropped).

        float now = (float)PhotonNetwork.time;

        // A zero or negative estimate restarts from the newest packet's delay.
        if (latencyFromOwner <= 0)
        {
            latencyFromOwner = now - data.sendTime; // First packet.
        }
        else
        {
            // Each packet moves the estimate 10% toward its own delay, e.g. estimate 0.2 with a
            // 0.3 sample becomes 0.21.
            latencyFromOwner += (now - data.sendTime - latencyFromOwner) * 0.1f; // Do some kind of smooth moving average.
        }

        jitterBuffer.Enqueue(data);
    }

    /// <summary>
    /// Eases the sync offset back to zero by keeping 90% of it each call. A 1-unit offset goes 0.9,
    /// 0.81, ... and is snapped to zero after six calls, when its squared length first drops below
    /// 0.3.
    /// </summary>
    private void UpdateNetworkErrorGraphicsOffset()
    {
        positionDifference *= 0.9f;
        // Move back remaining difference to zero.
        if (positionDifference.SqrMagnitude() < 0.3f)
        {
            positionDifference = Vector2.zero;
        }

        graphics.transform.localPosition = new Vector2(positionDifference.x / Transform.lossyScale.x, positionDifference.y / Transform.lossyScale.y);
        foreach (var bone in boneFollowerRefs)
        {
            bone.offset = -positionDifference;
        }

        rotDifference *= 0.9f;
        // The rotation offset decays the same way and snaps to zero once below 1 degree.
        if (rotDifference < 1)
        {
            rotDifference = 0;
        }
        graphics.transform.localRotation = Quaternion.Euler(0, 0, rotDifference);
    }


    /// <summary>
    /// Both sides must read and write the same values in the same order: a use flag, then a health
    /// flag and life, gliding if jump entry 0 can glide, the PlayerStateData, and the power-up
    /// resource for a player or controlled character. The glide, player and controlled checks must
    /// agree on both ends, or every later value is read out of place.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // A disabled or inactive controller, or one that is neither controlled nor
            // transformed, sends only a false flag when not in use; otherwise true is sent even if
            // the controller is not in use.
            bool incorrectStateForOnlineSync = !isControlled && !isTransformation;
            incorrectStateForOnlineSync = incorrectStateForOnlineSync || !this.gameObject.activeInHierarchy;
            incorrectStateForOnlineSync = incorrectStateForOnlineSync || !this.enabled;
            if (!isControllerInUse && incorrectStateForOnlineSync)
            {
                stream.SendNext(isControllerInUse);
            }
            else
            {
                stream.SendNext(true);
                if (HealthManager != null)
                {
                    stream.SendNext(true);
                    stream.SendNext(HealthManager.CurrentLife);
                }
                else
                {
                    stream.SendNext(false);
                }
                if (jumpValues[0].canGlide)
                    stream.SendNext(gliding);

                // While paused or in the pause menu, inputs go out as zero so remote copies do not
                // keep replaying held buttons; position and velocity are still sent.
                if (!PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown)
                {
                    stream.SendNext(new PlayerStateData()
                    {
                        pos = Transform.position,
                        velocity = RigidB2D.velocity,
                        horizontal = inputHandler.data.horizontal,
                        vertical = inputHandler.data.vertical,
                        dash = inputHandler.data.dash,
                        dashButton = inputHandler.data.dashButton,
                        verticalDash = inputHandler.data.verticalDash,
                        jump = inputHandler.data.jump,
                        powerUpHold = inputHandler.data.powerUpHold,
                        specialAttackHold = inputHandler.data.specialAttackHold,
                        negativeScale = transform.localScale.x < 0,
                        sendTime = (float)PhotonNetwork.time
                    });
                }
                else
                {
                    stream.SendNext(new PlayerStateData()
                    {
                        pos = Transform.position,
                        velocity = RigidB2D.velocity,
                        horizontal = 0,
                        vertical = 0,
                        dash = 0,
                        dashButton = false,
                        verticalDash = 0,
                        jump = false,
                        powerUpHold = false,
                        specialAttackHold = false,
                        negativeScale = transform.localScale.x < 0,
                        sendTime = (float)PhotonNetwork.time
                    });
                }

                if (isPlayer)
                {
                    float currentPowerUpRessource = FightP.CurrentPowerUpRessource;
                    stream.SendNext(currentPowerUpRessource);
                }
                else if (isControlled)
                {
                    float currentPowerUpRessource = FightE.CurrentPowerUpRessource;
                    stream.SendNext(currentPowerUpRessource);
                }
            }
        }
        else
        {
            // This local shadows the field of the same name and only decides whether the rest of
            // the packet is present.
            var isControllerInUse = (bool)stream.ReceiveNext();
            if (isControllerInUse)
            {
                if ((bool)stream.ReceiveNext())
                {
                    if (HealthManager != null)
                    {
                        HealthManager.CurrentLife = (float)stream.ReceiveNext();
                    }
                    else
                    {
                        // Without a HealthManager the life value is still read and thrown away to
                        // keep the stream aligned.
                        stream.ReceiveNext();
                    }
                }

                if (jumpValues[0].canGlide)
                    this.gliding = (bool)stream.ReceiveNext();

                PlayerStateData data = new PlayerStateData();
                data = (PlayerStateData)stream.ReceiveNext();
                HandleIncomingData(data);

                // The reader relies on its own isPlayer and isControlled flags matching the
                // sender's when choosing where the resource goes.
                if (isPlayer)
                {
                    float currentPowerUpRessource = (float)stream.ReceiveNext();
                    FightP.CurrentPowerUpRessource = currentPowerUpRessource;
                }
                else if (isControlled)
                {
                    FightE.CurrentPowerUpRessource = (float)stream.ReceiveNext();
                }
            }
        }
    }

    #endregion

    #region Main Properties Getters / Setters

    #region Physical Collider
    /// <summary>
	/// Gets or sets the vector to the center of the character visual (where we can location a target) from the position of the agent (without rotation)
	/// </summary>
	/// <value>The target center.</value>
	public Vector2 VisualCenterOffset
    {
        // The y offset is flipped while the body's rotation is strictly between 90 and 270, and x
        // follows the x scale. E.g. offset (0.5, 1) with x scale -1 at 180 degrees gives (-0.5,
        // -1).
        get
        {
            var y = GetRigidBody2DRotation() > 90 && GetRigidBody2DRotation() < 270 ? -1 : 1;

            return new Vector2(visualCenterOffset.x * Transform.localScale.x, y * visualCenterOffset.y);
        }
        set
        {
            visualCenterOffset = value;
        }
    }
    #endregion

    #region Movement & Physics
    /// <summary>
    /// Get all Collider2D in the controler, if not found will return an array with 0 of length.
    /// </summary>
    /// <value>The phys col comp.</value>
    public Collider2D[] PhysicColComp
    {
        get
        {
            // A null array is replaced once by an empty one, so the collider loops below never see
            // null.
            if (physicColComp == null)
            {
                physicColComp = new Collider2D[] { };
            }
            return physicColComp;
        }
        set
        {
            physicColComp = value;
        }
    }

    /// <summary>
    /// Gets the run speed by agent base value.
    /// </summary>
    /// <value>The run speed.</value>
    public float RunSpeed
    {
        get
        {
            // The base run speed is scaled by the jump ratio before speed bonuses; the max speed
            // getters below apply only the bonus.
            var result = runSpeed * runSpeedModifiedByJumpRatio;
            result = ApplySpeedBonus(result);

            return result;
        }
    }

    /// <summary>
    /// Gets the walk speed by agent base value.
    /// </summary>
    /// <value>The walk speed.</value>
    public float WalkSpeed
    {
        get
        {
            var result = walkSpeed * runSpeedModifiedByJumpRatio;
            result = ApplySpeedBonus(result);

            return result;
        }
    }

    /// <summary>
    /// Gets the max agent horizontal run speed .
    /// </summary>
    /// <value>The max horizontal run speed.</value>
    public float MaxRunSpeedX
    {
        get
        {
            var result = maxRunSpeedX;
            result = ApplySpeedBonus(result);

            return result;
        }
    }

    /// <summary>
    /// Gets the max agent horizontal walk speed .
    /// </summary>
    /// <value>The max horizontal walk speed.</value>
    public float MaxWalkSpeedX
    {
        get
        {
            var result = maxWalkSpeedX;
            result = ApplySpeedBonus(result);

            return result;
        }
    }


    public Vector2 GravityDirection
    {
        get
        {
            return gravityDirection;
        }

        set
        {
            gravityDirection = value;
        }
    }

    /// <summary>
    /// Reference to all the character collider
    /// </summary>
    public Collider2D[] CharacterCollider { get; set; }

    public bool NearCliff { get; set; }

    /// <summary>
    /// Function that retrieve the movement of the platform the controller standing on.
    /// Will be the controller velocity time delta time
    /// </summary>
    public Vector2 GroundMovement
    {
        get
        {
            // Reads zero unless the ground check says the character stands on a platform mover;
            // the setter stores the value either way.
            if (GroundCheckComp.isOnPlatformMover)
                return groundMovement;
            else
                return Vector2.zero;
        }

        set
        {
            groundMovement = value;
        }
    }

    /// <summary>
    /// Function that retrieve the velocity of the platform the controller standing on.
    /// Returns Vector2.zero when the controller is not on a moving platform.
    /// </summary>
    public Vector2 GroundVelocity
    {
        get
        {
            if (GroundCheckComp.isOnPlatformMover)
                return groundVelocity;
            else
                return Vector2.zero;
        }

        set
        {
            groundVelocity = value;
        }
    }

    public float CustomGravity
    {
        get
        {
            // The setter stores the raw value, and the getter negates it under the reverse-gravity
            // rule.
            if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
                return -customGravity;
            else
                return customGravity;
        }
        set
        {
            customGravity = value;
        }
    }

    public bool LastGroundWasSlippy
    {
        get
        {
            return lastGroundWasSlippy;
        }
    }

    public bool UseGravityInertia { get; set; }

    #endregion

    #endregion

    #region Main Methods

    #region FreezeAnimAndPhysicCoroutines

    /// <summary>
    /// The whole call is ignored while freezeCd is above zero; otherwise freezeCd is set to
    /// cooldown. The animation freeze starts only if the animator is running and anim is positive,
    /// which prevents freezing an already frozen animator.
    /// </summary>
    public void StartFreezeCoroutines(float anim, float physic, float cooldown, bool delayCanApplyDamage = true)
    {
        if (freezeCd <= 0)
        {
            freezeCd = cooldown;
            if (Animator.speed > 0 && anim > 0) // To avoid freeze on freeze
            {
                if (freezeAnim != null)
                {
                    StopCoroutine(freezeAnim);
                }
                // DelayCanApplyDamage is set before the freeze so the fight component sees it for
                // the frozen period.
                Fight.DelayCanApplyDamage = delayCanApplyDamage;
                FreezeAnimation(false);
                freezeAnim = StartCoroutine(TordeLinAnimation.UnFreezeAnim(this, anim));
            }
            // Physics freezes only when not already Frozen, so a second freeze does not extend the
            // first.
            if (!Frozen && physic > 0)
            {
                if (freezePhysic != null)
                {
                    StopCoroutine(freezePhysic);
                }
                Frozen = true;
                freezePhysic = SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(TordeLinAnimation.UnFreezePhysic(this, physic));
            }
        }
    }

    public void StopFreezeCoroutines()
    {
        // The animation is unfrozen and Frozen cleared before the coroutines are stopped, so
        // nothing stays frozen even if no coroutine was running.
        UnFreezeAnimation();
        Frozen = false;
        if (freezeAnim != null)
        {
            StopCoroutine(freezeAnim);
        }
        if (freezePhysic != null)
        {
            StopCoroutine(freezePhysic);
        }
    }

    #endregion

    public void ResetGravityInertia()
    {
        // Takes CustomGravity, which is negated under the reverse-gravity rule, and clears the
        // damping that ApplyGravityInertia blends from.
        effectiveCustomGravity = CustomGravity;
        gravityInertiaDamping = 0;
    }

    /// <summary>
    /// Dis/Enable all the controllers Physical Colliders.
    /// </summary>
    /// <param name="enable">if set to <c>true</c> enable the colliders.</param>
    public void DisableAllPhysCol(bool enable = false)
    {
        // With the default argument this disables every collider; passing true enables them
        // instead.
        foreach (var col in PhysicColComp)
        {
            col.enabled = enable;
        }
    }

    /// <summary>
    /// Enabless the colliders of physic.
    /// </summary>
    /// <param name="enable">if set to <c>true</c> [enable].</param>
    public void EnableAllPhysCol(bool enable = true)
    {
        // Each collider is only written when its state differs from the wanted one.
        for (int i = 0; i < PhysicColComp.Length; i++)
        {
            if (PhysicColComp[i].enabled != enable)
            {
                PhysicColComp[i].enabled = enable;
            }
        }
    }

    /// <summary>
    /// Sets the physic colliders as triggers.
    /// </summary>
    /// <param name="enable">if set to <c>true</c> [enable].</param>
    public void SetAllPhysColAsTrigger(bool enable = true)
    {
        for (int i = 0; i < PhysicColComp.Length; i++)
        {
            if(PhysicColComp[i].isTrigger != enable)
            {
                PhysicColComp[i].isTrigger = enable;
            }
        }
    }

    /// <summary>
    /// Forces us when receiving a forced movement factor.
    /// </summary>
    void ExternalAddForce()
    {
        // The force points along the sprite direction and goes through AddForceToRigidBody, so it
        // joins the per-frame accumulated force.
        if (addForceExternal)
        {
            AddForceToRigidBody(new Vector2(externalAddForceX * GetSpriteDirection(), 0));
        }
    }
    /// <summary>
    /// Stops the external force, most of the time when a magic box is executed.
    /// (Designed to be used outside, in the animation/hitbox information)
    /// </summary>
    public void AddForceStop()
    {
        addForceExternal = false;
    }

    /// <summary>
    /// Add a external force, most of the time when a magic box is executed.
    /// (Designed to be used outside, in the animation/hitbox information)
    /// </summary>
    /// <param name="xForce">The x force.</param>
    public void AddForceStart(float xForce)
    {
        addForceExternal = true;
        // The force is scaled by the fight's current movement value, e.g. 10 with a value of 0.5
        // gives 5.
        externalAddForceX = xForce * Fight.GetCurrentForceMouvementValue();
    }

    /// <summary>
    /// Updates the X force value.
    /// (Designed to be used outside, in the animation/hitbox information)
    /// </summary>
    /// <param name="xForce">The x force.</param>
    public void UpdateForceValue(float xForce)
    {
        externalAddForceX = xForce * Fight.GetCurrentForceMouvementValue();
    }

    public override void AddForceToRigidBody(Vector2 force)
    {
        // Forces are only accumulated here, scaled by forceMultiplier; ResetForceToRigidBody
        // clears the total.
        forceThisFrame += (force * forceMultiplier);
    }

    public void AddForceToRigidBodyImpulse(Vector2 force)
    {
        // When animation overrides forces, the impulse also shifts the next magic box position,
        // and the impulse is still applied to the body.
        if (AnimationEventHandler && AnimationEventHandler.OverrideForces())
        {
            AnimationEventHandler.AddOffsetToNextMagicBoxPos(force);
        }
        RigidB2D.AddForce(force, ForceMode2D.Impulse);
    }
    public void AddTorqueToRigidBodyImpulse(float force)
    {
        RigidB2D.AddTorque(force, ForceMode2D.Impulse);
    }
    public void AddTorqueToRigidBody(float force)
    {
        RigidB2D.AddTorque(force);
    }


    public void ResetForceToRigidBody()
    {
        forceThisFrame = Vector2.zero;
    }

    /// <summary>
    /// Physic.IgnoreCollision all the colliders in this controller with all the collider of the other controller
    /// </summary>
    /// <param name="other">The controller to be ignored</param>
    public void IgnoreCollisionWith(Custom2DController other)
    {
        // Every collider of this character ignores every collider of the other, one pair at a
        // time.
        foreach (var thisCol in CharacterCollider)
        {
            foreach (var otherCol in other.CharacterCollider)
            {
                Physics2D.IgnoreCollision(thisCol, otherCol);
            }
        }
    }

    /// <summary>
    /// Handles the gravity.
    /// </summary>
    /// <param name="layerGround"> The layer where the "Is Grounded" Raycasts will spawn, usually it is LayerMask for "Ground".</param>
    /// <param name="useEntityRotation"> will raycast toward the character feets if true, otherwise it will go downward</param>
    public bool HandleGravity(int layerGround, bool useEntityRotation = true)
    {
        // Returns whether the gravity factor came out positive. NoGravityNextFrame skips exactly
        // one step and then clears itself.
        bool isApplyingGravity = false;

        if (!NoGravityNextFrame)
        {
            float gravityFactor = GetGravityFactor(layerGround, useEntityRotation);


            // Under reverse gravity CustomGravity is negative, so its absolute value is taken and
            // the direction chosen below points up instead. E.g. customGravity 2 gives 2 applied
            // upward.
            float gravityToApply = (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule)) ? Mathf.Abs(CustomGravity) : CustomGravity;
            gravityToApply = ApplyGravityInertia(gravityFactor, gravityToApply);
            gravityToApply = ApplyGravityBonus(gravityToApply);
            isApplyingGravity = gravityFactor > 0;



            // On the ground and not jumping, gravity follows the character's own down axis so
            // slopes are pressed into; a negative gravity mirrors its y.
            if (GetIsGrounded() && !IsJumping)
            {
                GravityDirection = -transform.up;
                if (gravityToApply < 0)
                {
                    GravityDirection = new Vector2(GravityDirection.x, -GravityDirection.y);
                }
            }
            else
            {
                GravityDirection = SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? Vector3.up : Vector3.down;
            }

            ApplyGravity(gravityFactor, gravityToApply);            
        }
        else
        {
            NoGravityNextFrame = false;
        }

        return isApplyingGravity;
    }

    /// <summary>
    /// A non-zero factor either nudges the next magic box by a tenth of the gravity step or adds
    /// gravity to the velocity and clamps it. E.g. velocity (0, -9) with gravity 2 downward and
    /// maxSpeedY 10 becomes (0, -11), clamped to (0, -10).
    /// </summary>
    private void ApplyGravity(float gravityFactor, float gravityToApply)
    {
        if (gravityFactor != 0)
        {
            if (AnimationEventHandler && AnimationEventHandler.OverrideForces())
            {
                var stepValue = 0.1f;
                AnimationEventHandler.AddOffsetToNextMagicBoxPos(GravityDirection * gravityToApply * gravityFactor * stepValue);
            }
            else
            {
                RigidB2D.velocity += GravityDirection * gravityToApply * gravityFactor;
                RigidB2D.velocity = new Vector2(Mathf.Clamp(RigidB2D.velocity.x, -MaxRunSpeedX, MaxRunSpeedX), Mathf.Clamp(RigidB2D.velocity.y, -maxSpeedY, maxSpeedY));
            }
        }
        // With no gravity, downward speed on the ground is cancelled so the character does not
        // slide through the floor, except while Spawning.
        if (gravityToApply == 0)
        {
            if (RigidB2D.velocity.y < 0 && IsGrounded && !stateMachine.IsStateActive("Spawning"))
            {
                RigidB2D.velocity = new Vector2(RigidB2D.velocity.x, 0);
            }
        }
    }



    /// <summary>
    /// Overrloaded to take in account the animation
    /// </summary>
    /// <param name="force"></param>
    /// <param name="massIndependant"></param>
    public override void ReceiveForceFromWind(Vector2 force, bool massIndependant)
    {
        if (AnimationEventHandler && AnimationEventHandler.OverrideForces())
        {
            // The offset is inversely proportional to drag, floored at 0.1 as in ApplySimilarForces
            // so a drag of 0 does not give an infinite step.
            var stepValue = 1f / Mathf.Max(RigidB2D.drag, 0.1f) * 0.01f;
            AnimationEventHandler.AddOffsetToNextMagicBoxPos(stepValue * force * windForceRatio);
        }
        else
        {
            // With massIndependant set, the force is scaled by the body's mass before the wind
            // ratio, e.g. (1, 0) with mass 3 and ratio 0.5 adds (1.5, 0).
            AddForceToRigidBody((massIndependant ? force * RigidB2D.mass : force) * windForceRatio);
        }
    }

    /// <summary>
    /// Builds up heavier gravity while falling through the air, and resets it when grounded,
    /// pushed, disabled, gliding downward or stuck on a wall.
    /// </summary>
    private float ApplyGravityInertia(float gravityFactor, float gravityToApply)
    {
        if (!IsGrounded && !Pushed && UseGravityInertia)
        {
            if (!gliding || RigidB2D.velocity.y > 0)
            {
                if (!stateMachine.IsStateActive("StickOnWall"))
                {
                    var isReverseGravityRule = SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule);

                    // Players take the global inertia settings unless the PlayerSubtype rule is
                    // active; others keep their own values.
                    if (GetIsPlayer() && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.PlayerSubtype))
                    {
                        gravityInertiaSpeed = GlobalGameParam.singleton.gravityInertiaPlayer;
                        gravityInertiaDampingSpeed = GlobalGameParam.singleton.gravityInertiaDampingPlayer;
                    }

                    // The ramp only runs while moving with gravity or when the factor is negative;
                    // while rising, gravityToApply and the built-up value are left as they are.
                    if (gravityFactor < 0 ||
                        (!isReverseGravityRule && RigidB2D.velocity.y < 0) ||
                        (isReverseGravityRule && RigidB2D.velocity.y > 0)
                       )
                    {
                        // Effective gravity moves toward maxSpeedY times
                        // maxSpeedRatio_GravityInertia at a rate blended between damping and
                        // speed. E.g. step 0.02, damping 0, speed 5, damping speed 1: rate 2.5, t
                        // 0.05, so 2 moves toward 20 and becomes 2.9.
                        gravityToApply = effectiveCustomGravity = Mathf.Lerp(Mathf.Abs(effectiveCustomGravity), maxSpeedY * maxSpeedRatio_GravityInertia, Time.fixedDeltaTime * Mathf.Lerp(gravityInertiaDamping, gravityInertiaSpeed, Time.fixedDeltaTime * gravityInertiaDampingSpeed * 25));
                    }
                }
                else
                {
                    ResetGravityInertia();
                }
            }
            else
            {
                ResetGravityInertia();
            }
        }
        else
        {
            ResetGravityInertia();
        }
        // A zero base gravity always yields zero, whatever inertia was built.
        if (CustomGravity == 0)
        {
            gravityToApply = 0;
        }
        return gravityToApply;
    }

    /// <summary>
    /// Starts at 1 and is zeroed or scaled by ground, fast-fall, attack, state and freeze rules,
    /// then multiplied by fixedDeltaTime * 50 so a step of 0.02 leaves it unchanged.
    /// </summary>
    private float GetGravityFactor(int layerGround, bool useEntityRotation)
    {
        float gravityFactor = 1;

        if (raycastForStickToGround)
        {
            // With no ground collider the distance stays 99, far beyond the 0.2 grounded threshold
            // below.
            var distanceToGround = 99f;
            if (GroundCheckComp && GroundCheckComp.ColCount() > 0)
            {
                var closestCol = GroundCheckComp.GetBestCol(false);
                distanceToGround = closestCol.distanceToController;

                if(!isPlayer && closestCol.colDist.isValid && Ai2DController && Ai2DController.noRaycastSlopesHandling)
                {
                    var angle = Vector2.Angle(closestCol.colDist.normal, Vector3.up);

                    // Correction for aberrent values in negatives x axis
                    if(angle > 180)
                    {
                        angle -= 360;
                    }
                    //  CALCUL POUR ANGLE ENTRE 0 et 360
                    if (Vector3.Cross(closestCol.colDist.normal, Vector2.up).z > 0)
                    {
                        angle = -angle;
                    }

                    // Only slopes within maxSlopeAngle update LastAverageAngle; steeper hits keep
                    // the previous value.
                    if(Mathf.Abs(angle) < maxSlopeAngle)
                    {
                        LastAverageAngle = angle;
                    }
                }

                LastHitToGround = closestCol.colDist;
                LastDistanceToGround = distanceToGround;
            }
            else
            {
                LastDistanceToGround = distanceToGround;
            }

            // Gravity stops only when grounded and within 0.2 of the ground.
            if (IsGrounded && distanceToGround <= 0.2f)
            {
                gravityFactor *= 0;
            }
        }
        else
        {
            // Without stick-to-ground raycasts, AI that handles slopes by raycast also needs the
            // last measured distance within maxDistanceToGround; all others only need to be
            // grounded.
            if (!GetIsPlayer() && Ai2DController && !Ai2DController.noRaycastSlopesHandling)
            {
                if (IsGrounded && LastDistanceToGround <= maxDistanceToGround)
                {
                    gravityFactor *= 0;
                }
            }
            else
            {
                if (IsGrounded)
                {
                    gravityFactor *= 0;
                }
            }
        }
        bool isAnAttackState = stateMachine.IsStateActive(Magic.StateMachine.StateNames.Attack);
        bool animatorInAttack = IsAnimatorStateWithTagActive("Attack");


        // Holding down past -0.8 in the air, while not jumping or attacking and not paused, counts
        // toward a fast fall; any other frame resets the count.
        if (!PauseManager.IsTimePaused && inputHandler && inputHandler.data.vertical < -0.8f && !IsJumping && !isAnAttackState && !IsGrounded)
        {
            timeSinceFastFall += Time.fixedDeltaTime;
            if (timeSinceFastFall > GlobalGameParam.singleton.delayBeforeFastFall)
            {
                // Once past the delay, a positive factor is multiplied by the fast-fall ratio and
                // other factors are divided by it, so zero stays zero.
                if (gravityFactor > 0)
                {
                    gravityFactor *= GlobalParam.GlobalGameParam.fastFallGravityRatio;
                }
                else
                {
                    gravityFactor /= GlobalParam.GlobalGameParam.fastFallGravityRatio;
                }
            }
        }
        else
        {
            timeSinceFastFall = 0;
        }

        if (isPlayer)
        {
            // Air attack gravity only applies to Air, AirHeavy or AirUp attack sets, or to any
            // attack when there is no FightP.
            bool attackInAir = !GetIsGrounded() && isAnAttackState && animatorInAttack;
            if (attackInAir)
            {
                attackInAir = attackInAir && (!FightP || (FightP.currentAttackSet.type == PlayerAttackSetType.Air || FightP.currentAttackSet.type == PlayerAttackSetType.AirHeavy || FightP.currentAttackSet.type == PlayerAttackSetType.AirUp));
            }

            if (attackInAir)
            {
                gravityFactor *= GlobalParam.GlobalGameParam.ratioGravityAttackInAir;
            }
            else
            {
                // Only the first matching case applies: wall sliding downward, disabled gravity,
                // grounded sliding, standing on a moving platform, then gliding.
                if (stateMachine.IsStateActive(Magic.StateMachine.StateNames.StickOnWall) && !IsJumping && RigidB2D.velocity.y < 0)
                {
                    gravityFactor *= GlobalParam.GlobalGameParam.ratioGravityStickOnWall;
                }
                else if (DisabledGravity)
                {
                    gravityFactor = 0;
                }
                else if (Slide && IsGrounded && !IsJumping)
                {
                    gravityFactor = 0;
                }
                else if (IsGrounded && GroundCheckComp.isOnPlatformMover && GroundVelocity != Vector2.zero)
                {
                    gravityFactor = 0;
                }
                else if (gliding && !IsGrounded && !IsJumping)
                {
                    gravityFactor = jumpValues[jumpIndex].gravityRatioDuringGliding;
                }
            }
        }
        else
        {
            // For non-players, stun cancels gravity, as does an attack in the first half of its
            // animation whose animation overrides Y movement.
            if (stateMachine.IsStateActive(Magic.StateMachine.StateNames.Stun))
            {
                gravityFactor = 0;
            }
            else if (isAnAttackState && GetAnimatorStateTime() < 0.5f && AnimationEventHandler.OverrideForcesWithYMovement())
            {
                gravityFactor = 0;
            }
        }

        // An airborne frozen character hangs in place and loses any built-up inertia.
        if (Frozen && !IsGrounded)
        {
            ResetGravityInertia();
            gravityFactor = 0;
        }
        gravityFactor *= Time.fixedDeltaTime * 50f;
        return gravityFactor;
    }

    public Rigidbody2D GetRigidBody2D()
    {
        return RigidB2D;
    }

    /// <summary>
    /// Must be called after register handling, eg. platform moving, more at the end of Fixed update?
    /// </summary>
    public void RefreshWalls()
    {
        if (WallBackComp)
        {
            WallBackComp.ForceCheck();
        }

        if (WallFrontComp)
        {
            WallFrontComp.ForceCheck();
        }
    }

    /// <summary>
    /// Gets the character physic col comp.
    /// </summary>
    /// <returns>The phys col.</returns>
    public Collider2D GetPhysCol()
    {
        // The circle collider wins; otherwise the last BoxCollider2D in the array, then the first
        // collider. Returns null when none exist.
        Collider2D returnedCol = null;

        if (physicCircleCol)
        {
            returnedCol = physicCircleCol;
        }
        else
        {
            for (int i = 0; i < PhysicColComp.Length; i++)
            {
                if (PhysicColComp[i] is BoxCollider2D)
                {
                    returnedCol = PhysicColComp[i];
                }
            }

            if (returnedCol == null && PhysicColComp.Length > 0) // if the size of the charact col was resize
            {
                returnedCol = PhysicColComp[0];
            }
        }

        return returnedCol;
    }

    /// <summary>
    /// Register the moving platform after the movment, and after the raycast.
    /// </summary>
    public void StickOnMovingPlatform()
    {
        // A player stuck on a wall with a registered back wall is treated as standing on that
        // wall's platform.
        bool onBottomGround = GetIsPlayer() && WallBackComp && !IsGrounded && stateMachine.IsStateActive(Magic.StateMachine.StateNames.StickOnWall) && WallBackComp.lastWallRegister != null;
        GroundCheck.ColliderInfo col = null;

        bool groundHitANonRegistered = false;

        // Only a grounded character with ground colliders uses the best ground collider as its
        // platform.
        if (IsGrounded && GroundCheckComp != null && GroundCheckComp.ColCount() > 0)
        {
            col = GroundCheckComp.GetBestCol(false);
            groundHitANonRegistered = col != null;
        }
        if (onBottomGround || groundHitANonRegistered)
        {
            GameObject platformObj;
            RegisterControllers register;

            if (onBottomGround)
            {
                platformObj = WallBackComp.lastWallRegister.gameObject;
                register = WallBackComp.lastWallRegister;
            }
            else
            {
                platformObj = col.col.gameObject;
                register = col.register;
            }

            bool controllerCanBeDraggedByRegister = false;

            // The controller is only added to the register when none of the register's
            // applySimilarForces lists already holds it.
            if (register)
            {
                for (int i = 0; i < register.applySimilarForces.Length; i++)
                {
                    if (register.applySimilarForces[i].Contains(this))
                    {
                        controllerCanBeDraggedByRegister = true;
                        break;
                    }
                }
            }
            if (register == null || !controllerCanBeDraggedByRegister)
            {
                // Moving onto a different platform first removes the controller from every
                // register, so it is never held by two platforms.
                if (platformObj != lastGround)
                {
                    EventManager.SendMessage(this, CustomMessage.RemoveFromAllRegisterController);
                }
                if (register != null)
                {
                    
                    register.AddControllerOnPlatform(this);
                }
            }
            lastGround = platformObj;
        }
        else
        {
            // Leaving all ground clears the registration, except while grabbing a corner, which
            // keeps the current platform.
            if (lastGround && !stateMachine.IsStateActive(Magic.StateMachine.StateNames.GrabCorner))
            {
                EventManager.SendMessage(this, CustomMessage.RemoveFromAllRegisterController);
                lastGround = null;
            }
        }
    }

    #endregion
}
