/*
 * Manages jump state, per-frame jump forces and gliding for a character controller. PerformJump
 * starts a jump: it picks jumpIndex (0 for a ground or grace-time jump, 1 in the air), sets
 * jumpDuration to that entry's minimum, restarts jumpDurationTimer and applies the first impulse.
 * Each frame, UpdateJump, or UpdateEnemyJump for enemies, then adds force sampled from the entry's
 * curves while the jump lasts and sets RunSpeedModifiedByJumpRatio. When the character is not
 * jumping, UpdateJump runs gliding and measures the glide distance.
 */
using System;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

public partial class Custom2DController
{
    /// <summary>
    /// Writes the animator bool only on a change, but sets the field in either case.
    /// </summary>
    public bool IsJumping
    {
        get { return this.isJumping; }
        set
        {
            if (isJumping != value)
            {
                Animator.SetBool(AnimToHashCode.isJumping, value);
            }
            isJumping = value;
        }
    }

    public int AvailableJumps
    {
        get { return this.availableJumps; }
        set { this.availableJumps = value; }
    }

    public bool Jumped { get; set; }
    public bool IsInObstacleTrigger { get; set; }
    public bool NoGravityNextFrame { get; set; }

    /// <summary>
    /// Any positive value makes PerformJump refuse to jump.
    /// </summary>
    public float CanJumpCd { get; set; }

    /// <summary>
    /// Scales the per-frame force in both update methods, but not the first impulse in PerformJump.
    /// </summary>
    public float AllJumpRatio
    {
        get { return allJumpRatio; }
        set { allJumpRatio = value; }
    }

    public float RunSpeedModifiedByJumpRatio
    {
        get { return runSpeedModifiedByJumpRatio; }
        set { runSpeedModifiedByJumpRatio = value; }
    }

    #region Jump


    /// <summary>
    /// Index into jumpValues: PerformJump sets 0 for a ground jump and 1 for an air jump.
    /// </summary>
    public int jumpIndex { get; set; }

    /// <summary>
    /// Enemy counterpart of UpdateJump that reads no input. Force is added only while elapsed time
    /// is under jumpDuration. It uses the random ratios from EnemyJumpRandom and is neither rotated
    /// by currentJumpRotation nor scaled by frame time.
    /// </summary>
    public void UpdateEnemyJump()
    {
        if (IsJumping)
        {
            if (!jumpDurationTimer.IsElapsed() &&
                jumpDurationTimer.GetElapsedTime() < jumpDuration)
            {
                AnimationEventHandler.SetCannotMoveMagicBox();
                // Fraction of the timer's total used to sample the curves: 0.15 s into a 0.6 s
                // timer samples them at 0.25.
                float actualStlice = jumpDurationTimer.GetElapsedTime() /
                                     jumpDurationTimer.GetTotaltime();
                var jumpVec = Transform.rotation
                              * new Vector2(
                                  jumpForceRandomRatioX
                                  *
                                  JumpWallDirection
                                  *
                                  jumpValues[jumpIndex].wallJumpXForce
                                  *
                                  jumpValues[jumpIndex]
                                      .wallJumpForceXDuringTime
                                      .Evaluate(actualStlice),
                                  jumpForceRandomRatioY
                                  *
                                  jumpValues[jumpIndex].jumpYForce
                                  *
                                  jumpValues[jumpIndex].jumpForceDuringTime
                                      .Evaluate(actualStlice));
                jumpVec *= AllJumpRatio;
                AddForceToRigidBody(jumpVec);
                // When the horizontal curve has keys, the run multiplier follows it, so run speed
                // tracks the horizontal push.
                var xJumpMul = jumpValues[jumpIndex].runXForceMultiplier;
                if (jumpValues[jumpIndex].wallJumpForceXDuringTime != null &&
                    jumpValues[jumpIndex].wallJumpForceXDuringTime.length > 0)
                {
                    xJumpMul *=
                        jumpValues[jumpIndex].wallJumpForceXDuringTime
                            .Evaluate(actualStlice);
                }

                RunSpeedModifiedByJumpRatio = xJumpMul;
            }
            else
            {
                this.IsJumping = false;
                movingGroundIntertiaJumpRatio = 0;
                jumpDurationTimer.StopTimer();
            }
        }
        else
        {
            this.RunSpeedModifiedByJumpRatio = 1;
        }
    }


    public float GetGlidingDistance()
    {
        var res = this.endGlidPosX - this.beginGlidPosX;
        if (res < 0)
        {
            res *= -1;
        }
        return res;
    }

    /// <summary>
    /// Per-frame jump update for the locally owned character; remote copies online return at once.
    /// ratio scales both force components.
    /// </summary>
    public void UpdateJump(float ratio = 1)
    {
        if (PlayerNetSpawner.isOnline && !MyPhotonView.isMine)
        {
            return;
        }

        // The timer is created lazily with the first entry's maximum duration, or 0.5 s when there
        // are no entries. PerformJump later resets it to each jump's own maximum.
        if (jumpDurationTimer == null)
        {
            if (jumpValues.Length > 0)
            {
                jumpDurationTimer =
                    MagicTimer.Init(this,
                        jumpValues[0].jumpMaximumDuration,
                        false,
                        jumpDurationTimer);
            }
            else
            {
                jumpDurationTimer =
                    MagicTimer.Init(this,
                        0.5f,
                        false,
                        jumpDurationTimer);
            }
        }

        if (IsJumping)
        {
            bool jumpPressed;
            // While paused or in a cinematic, input reads as released, so the jump runs only to
            // jumpDuration.
            if (PauseManager.IsTimePaused || CinematicManager.isInCinematic)
            {
                jumpPressed = false;
            }
            else
            {
                jumpPressed = inputHandler.GetInputValue(InputType.jumpHold);
            }

            // The jump goes on only while the timer runs and has not elapsed and jumpIndex names a
            // non-null entry; any other case ends it.
            if (jumpDurationTimer.IsTimerStarted() &&
                !jumpDurationTimer.IsElapsed() && jumpValues.Count() > jumpIndex &&
                jumpValues[jumpIndex] != null)
            {
                // The jump lasts at least jumpDuration, and holding jump lets it run on up to the
                // entry's maximum duration.
                if (jumpDurationTimer.GetElapsedTime() <
                    jumpDuration ||
                    jumpPressed
                    && jumpDurationTimer.GetElapsedTime() <
                    jumpValues[jumpIndex]
                        .jumpMaximumDuration)
                {
                    // While jump is held and elapsed time is within two frames of jumpDuration,
                    // jumpDuration is pushed two frames ahead. It therefore keeps pace with the
                    // hold, and a release ends the jump within about two frames. At 60 fps,
                    // elapsed 0.19 s and jumpDuration 0.2 s differ by 0.01 s, under 0.033 s, which
                    // gives 0.233 s.
                    if (jumpPressed &&
                        Math.Abs(
                            jumpDurationTimer.GetElapsedTime() -
                            jumpDuration) < Time.deltaTime * 2)
                    {
                        jumpDuration += Time.deltaTime * 2;
                        Mathf.Clamp(jumpDuration, jumpDuration,
                            jumpValues[jumpIndex].jumpMaximumDuration);
                    }

                    float xRdm = 1;
                    if (jumpValues[jumpIndex].randomXForce)
                    {
                        xRdm = UnityEngine.Random.Range(-1f, 1f);
                    }

                    float actualStlice =
                        jumpDurationTimer.GetElapsedTime() /
                        jumpDurationTimer.GetTotaltime();
                    // Force is added only while vertical speed is below maxSpeedY in size, which
                    // limits the climb.
                    if (Mathf.Abs(RigidB2D.velocity.y) <
                        Mathf.Abs(maxSpeedY))
                    {
                        var jumpVec = chargedJumpRatio * new Vector2(
                            xRdm
                            *
                            ratio
                            *
                            JumpWallDirection
                            *
                            jumpValues[jumpIndex].wallJumpXForce
                            *
                            jumpValues[jumpIndex]
                                .wallJumpForceXDuringTime
                                .Evaluate(actualStlice),
                            ratio
                            *
                            jumpValues[jumpIndex].jumpYForce * jumpValues[jumpIndex]
                                .jumpForceDuringTime.Evaluate(actualStlice));
                        // Rotated into the jump's frame and scaled by frame time over fixed time,
                        // so a force added once per frame matches a per-step rate. A 0.033 s frame
                        // with 0.02 s steps multiplies it by 1.65.
                        jumpVec = currentJumpRotation * jumpVec
                                  * (Time.deltaTime /
                                     Time.fixedDeltaTime);
                        jumpVec *= AllJumpRatio;
                        // On the ground, a force pointing into the surface is projected onto the
                        // tangent (up crossed with forward, +x for an upright body), so only its
                        // sideways part remains.
                        if (IsGrounded && Vector2.Dot(jumpVec, Transform.up) < 0)
                        {
                            Vector2 directionFoce =
                                Vector3.Cross(Transform.up, Vector3.forward);
                            jumpVec =
                                Vector3.Project(jumpVec, directionFoce);
                        }
                        AddForceToRigidBody(jumpVec);

                        var xJumpMul = jumpValues[jumpIndex].runXForceMultiplier;
                        if (jumpValues[jumpIndex].wallJumpForceXDuringTime != null &&
                            jumpValues[jumpIndex].wallJumpForceXDuringTime.length > 0)
                        {
                            xJumpMul *=
                                jumpValues[jumpIndex].wallJumpForceXDuringTime
                                    .Evaluate(actualStlice);
                        }

                        // Steering against the horizontal velocity resets the run multiplier to 1.
                        // Mathf.Sign returns 1 for 0, so no input while moving left counts as
                        // steering against it.
                        if (Mathf.Sign(
                                inputHandler.data.horizontal)
                            != Mathf.Sign(RigidB2D.velocity.x)
                        )
                        {
                            RunSpeedModifiedByJumpRatio = 1f;
                        }
                        else
                        {
                            // After a moving-platform jump, the multiplier is scaled by the
                            // inertia ratio from PerformJump: 1.5 on 0.8 gives 1.2.
                            if (movingGroundIntertiaJumpRatio != 0)
                            {
                                xJumpMul *=
                                    Mathf.Abs(
                                        movingGroundIntertiaJumpRatio);
                            }

                            RunSpeedModifiedByJumpRatio = xJumpMul;
                        }
                    }

                    // This sets only the gliding animation; the gliding flag itself is set in the
                    // not-jumping branch.
                    if (jumpValues[jumpIndex].canGlide &&
                        IsAbilityAvailable(AbilityType.DoubleJump) &&
                        jumpPressed)
                    {
                        Animator.SetBool(AnimToHashCode.gliding, true);
                    }

                    RigidB2D.velocity =
                        new Vector2(RigidB2D.velocity.x,
                            Mathf.Clamp(RigidB2D.velocity.y, -this.maxSpeedY,
                                this.maxSpeedY));
                }
                else
                {
                    IsJumping = false;
                    chargedJumpRatio = 1;
                    jumpDurationTimer.StopTimer();
                    Animator.SetBool(AnimToHashCode.isJumping, false);
                }
            }
            else
            {
                IsJumping = false;
                chargedJumpRatio = 1;
                jumpDurationTimer.StopTimer();
                Animator.SetBool(AnimToHashCode.isJumping, false);
            }

            if (!jumpPressed)
            {
                Animator.SetBool(AnimToHashCode.gliding, false);
                gliding = false;
            }
        }
        else
        {
            // Outside a jump, the platform inertia and the run multiplier are cleared every frame.
            movingGroundIntertiaJumpRatio = 0;
            RunSpeedModifiedByJumpRatio = 1;
            if (!IsGrounded)
            {
                // Gliding needs the DoubleJump ability, a glide-capable entry at the current
                // jumpIndex and a cooldown at or below 0. It lasts while jump is held and no
                // Hit-tagged animator state is active.
                if (IsAbilityAvailable(AbilityType.DoubleJump) &&
                    jumpValues[jumpIndex].canGlide &&
                    glidingCD <= 0)
                {
                    bool jumpPressed;
                    
                    if (PauseManager.IsTimePaused || CinematicManager.isInCinematic)
                    {
                        jumpPressed = false;
                    }
                    else
                    {
                        jumpPressed = inputHandler.GetInputValue(InputType.jumpHold);
                    }

                    if (jumpPressed && !IsAnimatorStateWithTagActive("Hit"))
                    {
                        Animator.SetBool(AnimToHashCode.gliding, true);
                        gliding = true;
                        this.endGlidPosX =
                            this.playerController.transform.position.x;

                        // For non-AI players, the achievement check runs once the glide covers
                        // more than 200 units while needsetGlidPos is set. The flag is cleared
                        // here so the check does not repeat.
                        if (!this.playerController.GetIsPlayerIA()
                            &&
                            GetGlidingDistance() >
                            200
                            && needsetGlidPos)
                        {
                            needsetGlidPos = false;
                            SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(
                                AchievementName.MaxGlidingDistance,
                                playerController);
                        }

                    }
                    else
                    {
                        // In the air, releasing jump or entering a Hit state ends the glide and
                        // all jump state together.
                        Animator.SetBool(AnimToHashCode.gliding, false);
                        gliding = false;
                        IsJumping = false;
                        jumpDurationTimer.StopTimer();
                        Animator.SetBool(AnimToHashCode.isJumping, false);
                        chargedJumpRatio = 1;
                    }
                }
                else
                {
                    if (this.Animator.gameObject.activeInHierarchy)
                    {
                        Animator.SetBool(AnimToHashCode.gliding, false);
                    }

                    gliding = false;
                }
            }
            else
            {
                RunSpeedModifiedByJumpRatio = 1;
                Animator.SetBool(AnimToHashCode.gliding, false);
                gliding = false;
            }
        }

        // While not gliding, the start position follows the player, so the distance is measured
        // from where the glide began.
        if (!gliding && this.playerController)
        {
            this.beginGlidPosX = this.playerController.Transform.position.x;
        }
    }

    /// <summary>
    /// Lengthens the current jump by a share of the gap between the entry's minimum and maximum
    /// durations, capped at the maximum. With min 0.2, max 0.6, jumpDuration 0.2 and ratio 0.5, the
    /// result is 0.4; a ratio above 1 counts as 1.
    /// </summary>
    public void AddJumpDuration(float ratio)
    {
        ratio = Mathf.Clamp(ratio, 0, 1);

        jumpDuration += (jumpValues[jumpIndex].jumpMaximumDuration -
                         jumpValues[jumpIndex].jumpMinimumDuration) *
                        ratio;
        jumpDuration = Mathf.Clamp(jumpDuration, jumpDuration,
            jumpValues[jumpIndex].jumpMaximumDuration);
    }


    /// <summary>
    /// Only a positive cooldown is stored, and it also ends any current glide; zero or negative
    /// values change nothing.
    /// </summary>
    public void SetGlindingCD(float cd)
    {
        if (cd > 0)
        {
            if (gliding)
            {
                gliding = false;
            }

            glidingCD = cd;
        }
    }

    public void SetGlinding(bool glide)
    {
        gliding = glide;
    }

    /// <summary>
    /// Starts a jump and returns whether one began. It refuses while CanJumpCd is positive, without
    /// the Jump ability, with no jumps left, or in the air without DoubleJump. The jump count
    /// refills when grounded and not jumping, and each successful call uses one.
    /// </summary>
    public bool PerformJump(Quaternion rot = new Quaternion(), bool forceJumpAnim = false)
    {
        if (CanJumpCd > 0 || !IsAbilityAvailable(AbilityType.Jump))
        {
            return false;
        }

        if (!IsJumping && IsGrounded)
        {
            AvailableJumps = maxPossibleJumps;
        }

        if (AvailableJumps <= 0)
        {
            return false;
        }


        // A ground jump means not jumping and either grounded, or within the after-fall grace time
        // and not ejected. Because && binds tighter than ||, every jump counts as a ground jump
        // when there are fewer than two entries, and index 1 is then never used.
        bool isOnGround =
            !IsJumping && (IsGrounded || (timeSinceNotGrounded <
                                          GlobalGameParam.singleton
                                              .timeAfterFallingWhenPlayerStillCanJump &&
                                          !Ejected)) || jumpValues.Length < 2;
        if (!isOnGround && !IsAbilityAvailable(AbilityType.DoubleJump))
        {
            return false;
        }


        ResetGravityInertia();
        Ejected = false;

        if (isOnGround)
        {
            jumpIndex = 0;
            Animator.SetFloat("JumpIndex", 0);
            Animator.SetBool("IsJumping", true);
            if (isPlayer && !isControlled && !forceJumpAnim)
            {
                Animator.SetTrigger("PerformJump");
            }

            // Uncontrolled players start the jump animation by trigger; controlled characters, or
            // a call with forceJumpAnim, cross-fade into it directly.
            if (isControlled || forceJumpAnim)
            {
                AnimatorCrossFade("Jump", 0.1f);
            }
        }
        else
        {
            jumpIndex = 1;               
            Animator.SetFloat("JumpIndex", 1);       
        }

        // Air jumps play DoubleJump locally and, when this client owns the view online, on the
        // other clients by RPC.
        if (jumpIndex > 0)
        {
            if (PlayerNetSpawner.isOnline && MyPhotonView.isMine)
            {
                MyPhotonView.RPC("PlayDoubleJumpAnimRPC", PhotonTargets.Others);
            }

            AnimatorPlay("DoubleJump");
        }

        // The jump starts at its minimum duration while the timer runs to the maximum, which
        // leaves room for UpdateJump and AddJumpDuration to extend it.
        jumpDuration = jumpValues[jumpIndex].jumpMinimumDuration;
        jumpDurationTimer.ResetTimer(jumpValues[jumpIndex].jumpMaximumDuration,
            null,
            true);
        jumpDurationTimer.ResetElapsedTime();
        IsJumping = true;

        // Downward velocity is zeroed so the fall speed does not cancel an air jump; upward speed
        // is kept.
        RigidB2D.velocity = new Vector2(RigidB2D.velocity.x,
            Mathf.Max(0f, RigidB2D.velocity.y));
        Jumped = true;
        Animator.SetBool(AnimToHashCode.jumped, Jumped);
        PerformUturn = 0;
        Animator.ResetTrigger("Uturn");
        Animator.ResetTrigger("Landing");
        startedJumpAnim = false;

        if (Fight2D != null && Fight2D.lastHitMoveRun != null)
        {
            SingletonMagic<GlobalGameplayManager>.singleton.StopCoroutine(Fight2D
                .lastHitMoveRun);
        }

        // Under the reverse gravity rule, the jump is turned 180 degrees whatever rot was passed.
        // The stored rotation also drives UpdateJump's forces.
        if (SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
        {
            currentJumpRotation = Quaternion.Euler(0, 0, 180);
        }
        else
        {
            currentJumpRotation = rot;
        }
            
        AvailableJumps--;
        EnemyJumpRandom();

        StopFreezeCoroutines();
        AnimationEventHandler.ResetMagicBox();
        AnimationEventHandler.SetCannotMoveMagicBox();

        Vector2 forceToApply =
            new Vector2(
                JumpWallDirection *
                jumpValues[jumpIndex].wallJumpXForce *
                jumpValues[jumpIndex].wallJumpForceXDuringTime.Evaluate(0),
                jumpValues[jumpIndex].jumpYForce *
                jumpValues[jumpIndex].jumpForceDuringTime.Evaluate(0));
        if (isOnGround)
        {
            // Jumping off a platform mover adds the platform velocity times mass and drag, minus
            // any downward part, and records 1 + x / RunSpeed for UpdateJump. A transfer of 3 with
            // RunSpeed 6 gives 1.5.
            if (IsGrounded && GroundCheckComp.isOnPlatformMover)
            {
                Vector2 transfertForce =
                    GroundVelocity * RigidB2D.mass * RigidB2D.drag;
                if (transfertForce.y < 0)
                {
                    transfertForce.y = 0;
                }

                forceToApply += transfertForce;
                movingGroundIntertiaJumpRatio =
                    1 + transfertForce.x / RunSpeed;
            }
            else
            {
                movingGroundIntertiaJumpRatio = 0f;
            }
        }

        var jumpVec = currentJumpRotation * forceToApply *
                      (Time.deltaTime / Time.fixedDeltaTime);
        if (IsGrounded && Vector2.Dot(jumpVec, Transform.up) < 0)
        {
            Vector2 directionFoce =
                Vector3.Cross(Transform.up, Vector3.forward);
            jumpVec =
                Vector3.Project(jumpVec, directionFoce);
        }

        AddForceToRigidBody(jumpVec);
        return true;
    }

    /// <summary>
    /// Only uncontrolled enemies get random ratios. With randomXForce, an enemy in its fight zone
    /// jumps sideways with a horizontal ratio in [-1, 1] and no lift, and outside the zone it jumps
    /// straight up. Without randomXForce, both ratios stay 1.
    /// </summary>
    private void EnemyJumpRandom()
    {
        if (!isPlayer && !isControlled)
        {
            jumpForceRandomRatioX = 1;
            jumpForceRandomRatioY = 1;

            if (jumpValues[jumpIndex].randomXForce)
            {
                if (FightE.imAmInFightZone)
                {
                    jumpForceRandomRatioX = UnityEngine.Random.Range(-1f, 1f);
                    jumpForceRandomRatioY = 0;
                }
                else
                {
                    jumpForceRandomRatioX = 0;
                    jumpForceRandomRatioY = 1;
                }
            }
        }
    }

    #endregion
}
