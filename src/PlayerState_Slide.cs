/*
 * Runs a player's slide down slope zones. Enter scales gravity, ground-align speed and the
 * ground-check radius. Each physics step, FixedUpdateState steers and calls UpdateSlideBehavior,
 * which works out a slope force and passes it to ApplySlideForce. UpdateState leaves the slide on
 * a jump, attack, wall stick, fly mode or dash. SlideEnterNew and SlideExit messages count nested
 * zones in slideZones and swap the active SlideTriggerParam, dividing out the old gravity ratio
 * before multiplying in the new one. RevertPlayerValues undoes the Enter multipliers only once,
 * both before a dash and in Exit; slideLastForce is carried into slideLastForceTransfert only when
 * leaving for ChangePlayer.
 */
using DarkTonic.MasterAudio;
using Magic.StateMachine;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class PlayerState_Slide : Magic.StateMachine.State
{
    //************************************************************
    // A reference to the StateMachine to cast it automatically
    //************************************************************
    private PlayerStateMachine_Generic playerStatemachine;

    /// <summary>
    /// Set in Exit: a copy of slideLastForce when the next state is ChangePlayer, otherwise
    /// Vector2.zero.
    /// </summary>
    public Vector2 slideLastForceTransfert { get; set; }
    /// <summary>
    /// Decays toward zero while airborne, is rebuilt by ApplySlideForce on the ground, and is
    /// cleared in Exit.
    /// </summary>
    public Vector2 slideLastForce { get; set; }//Last force add to the force addition
    /// <summary>
    /// Scales every force this state adds to the rigidbody: the airborne carry, the grounded slide
    /// force and the boost.
    /// </summary>
    public float forceMultiplier = 1;
    /// <summary>
    /// Multiplied into alignToGroundSpeed on Enter and removed in RevertPlayerValues through its
    /// reciprocal, so it must be nonzero.
    /// </summary>
    public float alignToGroundSpeedMultiplier = 2;
    /// <summary>
    /// Applied only while grounded, so grounded steering input of 1 becomes 0.33 and the slide
    /// force dominates.
    /// </summary>
    public float normalMovementForceMultiplier = .33f;
    /// <summary>
    /// The Enter radius is the Init radius times this value, capped at
    /// maximumGroundCheckColliderRadius; for example 0.4 * 2.5 = 1.0, while 3 * 2.5 = 7.5 is capped
    /// to 5.
    /// </summary>
    public float groundCheckSizeMultiplier = 2.5f;
    /// <summary>
    /// Replaced by each SlideBoost message; ApplySlideBoost pushes while its boostDuration stays
    /// above zero.
    /// </summary>
    private SlideBoostValues currentBoost;
    /// <summary>
    /// Comes from GetTransitionParam or SlideEnterNew; supplies the gravity ratio, the left and
    /// right forces, speedConservation and the always-left/right flags.
    /// </summary>
    private SlideTriggerParam slideParam;


    /// <summary>
    /// True on each Enter and cleared the first time ApplySlideForce runs without being
    /// grounded-and-not-jumping; until then the ground lerp rate uses 0.25 instead of 0.5.
    /// </summary>
    private bool fisrtTimeSlideGrounded = true;
    /// <summary>
    /// These defaults stay only if Init finds no PlayerState_WalkRun under "NormalMovement" to copy
    /// from.
    /// </summary>
    private float minJumpAnimTimeToStickOnWall = 0.9f;
    private bool jumpOnReleaseButton = false;
    /// <summary>
    /// Number of slide zones the player overlaps. Enter counts the triggering zone as 1, and below
    /// 1 the state returns to NormalMovement once grounded.
    /// </summary>
    private int slideZones = 0;
    /// <summary>
    /// Blocks dashing until the dash stick falls under a combined 0.65; set again on Enter and
    /// during SlideDash, so a held stick cannot chain dashes.
    /// </summary>
    private bool needToResetStickForNewDash = true;

    /// <summary>
    /// Set once the Enter multipliers have been divided out, so they are not divided out again.
    /// </summary>
    private bool playerValuesReverted = false;

    /// <summary>
    /// Holds only the single param that was active before the latest SlideEnterNew; SlideExit
    /// restores it.
    /// </summary>
    private SlideTriggerParam oldParamValues;

    #region Sound

    /// <summary>
    /// Sound event names are built as base + '_' + ground type; when that event does not exist,
    /// base + "_Default" is used.
    /// </summary>
    private const string SLIDE_ENTER_BASE = "PC_Slide_Enter";
    private const string SLIDE_EXIT_BASE = "PC_Slide_Exit";
    private const string SLIDE_DEFAULT = "Default";

    /// <summary>
    /// True from the enter sound until the exit sound, so each fires once per grounded stretch.
    /// </summary>
    private bool isSoundPlaying = false;

    #endregion
    /// <summary>
    /// Cooldown built from the walk/run dashCooldown; a dash is allowed once it has elapsed or if
    /// it never started.
    /// </summary>
    private Magic.Helpers.MagicTimer dashTimer;
    /// <summary>
    /// Unscaled radius read in Init and restored by RevertPlayerValues.
    /// </summary>
    private float minimimGroundCheckColliderRadius;
    private float maximumGroundCheckColliderRadius = 5;
    /// <summary>
    /// Set by CanExitState for a ChangePlayer transition, then read in Exit to decide whether
    /// slideLastForce is handed on.
    /// </summary>
    private bool nextIsChangePlayer = false;

    public override void Init()
    {
        this.playerStatemachine = (PlayerStateMachine_Generic)this.StateMachine;
        // Copies the jump settings and dash cooldown from the walk/run state so jumps and dashes
        // out of a slide match it.
        PlayerState_WalkRun walkRunState = this.StateMachine.GetState("NormalMovement") as PlayerState_WalkRun;
        if (walkRunState != null)
        {
            this.jumpOnReleaseButton = walkRunState.jumpOnReleaseButton;
            this.minJumpAnimTimeToStickOnWall = walkRunState.minJumpAnimTimeToStickOnWall;
            this.dashTimer = Magic.Helpers.MagicTimer.Init(
            this.playerStatemachine,
            walkRunState.dashCooldown,
            true,
            this.dashTimer
            );
        }
        // Read before any Enter scales the radius, so this is the base value every revert returns
        // to.
        minimimGroundCheckColliderRadius = playerStatemachine.controller.GroundCheckCollider.radius;
        base.Init();
    }

    public override void Enter()
    {
        // Resets every per-slide flag and counter so nothing carries over from a previous slide.
        needToResetStickForNewDash = true;
        this.playerStatemachine.controller.Slide = true;
        fisrtTimeSlideGrounded = true;
        slideZones = 1;
        oldParamValues = null;
        // Multiplies in the zone's gravity ratio; zone messages divide it out before applying the
        // next one, so a single ratio stays applied until the revert.
        this.playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
        // Re-arms the one-time revert for this slide.
        playerValuesReverted = false;

        this.playerStatemachine.controller.alignToGroundSpeed *= this.alignToGroundSpeedMultiplier;
        // Bone-follower colliders move to FixedUpdate and are switched off for the slide;
        // RevertPlayerValues reverses both calls.
        this.playerStatemachine.controller.SetCollidersBoneFollowersToFixedUpdate(true);
        this.playerStatemachine.controller.EnableCollidersBoneFollowers(false);
        isSoundPlaying = false;
        // Enlarges ground detection for the slide; the check below enforces the upper cap.
        playerStatemachine.controller.GroundCheckCollider.radius = minimimGroundCheckColliderRadius * groundCheckSizeMultiplier;
        if (playerStatemachine.controller.GroundCheckCollider.radius > maximumGroundCheckColliderRadius)
        {
            playerStatemachine.controller.GroundCheckCollider.radius = maximumGroundCheckColliderRadius;
        }
        nextIsChangePlayer = false;
        base.Enter();
    }

    public override void UpdateState()
    {
        //Jump update
        this.playerStatemachine.controller.UpdateChargedJump();
        // Jump timers are updated before the pause and input guard, so they keep advancing even
        // when exit checks are skipped.
        this.playerStatemachine.controller.UpdateJump(1f);

        // When entering a cutscene, a remaining velocity from dash could remain and so if paused during slide, continue to slide
        if (!PauseManager.IsTimePaused && this.playerStatemachine.controller.EnableInputs && !this.StateMachine.IsStateActive("SlideDash"))
        {
            // Exit if jump 
            if (this.playerStatemachine.controller.IsGrounded || this.playerStatemachine.controller.AvailableJumps > 0)
            {
                // Have to handle both
                if (
                    this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump)
                    && !this.jumpOnReleaseButton
                    || this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.jumpRelease)
                    && this.jumpOnReleaseButton)
                {
                    // Jumping needs ground contact or a spare jump. A press counts when
                    // jumpOnReleaseButton is false, and a release counts when it is true; the
                    // sound stops and base.UpdateState is skipped.
                    this.playerStatemachine.controller.PerformJump(default(Quaternion));
                    StopSound();
                    return;
                }
            }

            // The light attack is checked first, and the heavy attack only when no light attack is
            // pressed; each skips the remaining exit checks.
            if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack, DisabledType.none) && !PauseManager.IsTimePaused && this.playerStatemachine.controller.PVPCanMoveHit)
            {
                this.playerStatemachine.controller.FightP.PerformAttack(true, false, false);
                return;
            }
            else if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.heavyAttack, DisabledType.none) && !PauseManager.IsTimePaused && this.playerStatemachine.controller.PVPCanMoveHit)
            {
                this.playerStatemachine.controller.FightP.PerformAttack(true, true, false);
                return;
            }

            // If wallFront or back and not the last animation of jump -> StickState
            if (this.playerStatemachine.controller.NoStickOnWall <= 0
                && !this.playerStatemachine.controller.GetIsGrounded()
                && !this.playerStatemachine.controller.Pushed)
            {
                // Sticks to a wall only while airborne, not pushed and NoStickOnWall <= 0,
                // touching a wall and not in a Hit animation. It also needs one of these: falling,
                // not jumping, or neither in WallFront_Grounded nor early in a Jump animation
                // (time <= minJumpAnimTimeToStickOnWall).
                if (
                    (
                        this.playerStatemachine.controller.WallFront
                        || this.playerStatemachine.controller.WallBack
                    )
                    && (
                        this.playerStatemachine.controller.RigidB2D.velocity.y < 0
                        || !this.playerStatemachine.controller.IsJumping
                        || !(
                            this.playerStatemachine.controller.IsAnimatorStateWithNameActive("WallFront_Grounded")
                            || (
                                this.playerStatemachine.controller.IsAnimatorStateWithTagActive("Jump")
                                && (
                                    this.playerStatemachine.controller.GetAnimatorStateTime() <= this.minJumpAnimTimeToStickOnWall
                                )
                            )
                        )
                    )
                    && !this.playerStatemachine.controller.IsAnimatorStateWithTagActive("Hit")
                )
                {
                    // Check if wall front or back
                    this.StateMachine.TransitionTo("StickOnWall", null);
                    StopSound();
                    return;
                }
            }
            // Check if can go to Flymode state.
            if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) &&
                this.playerStatemachine.controller.CanEnterFlyMode
                && (this.playerStatemachine.controller.FlyModeRemainingTime > 0
                || this.playerStatemachine.controller.MaxFlyModeTime <= 0)

            )
            {
                // Is Action active
                if (this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.controlledAction))
                {
                    // Fly mode needs the AlwaysFlyMode rule, CanEnterFlyMode and either remaining
                    // fly time or an unlimited limit (MaxFlyModeTime <= 0).
                    this.playerStatemachine.TransitionTo(
                        "FlyMode"
                    );
                    return;
                }
            }

            // Get input value
            float lDash = this.playerStatemachine.controller.inputHandler.data.dash;
            float lVertDash = this.playerStatemachine.controller.inputHandler.data.verticalDash;

            // Hysteresis: the stick must drop below 0.65 to re-arm and then exceed 0.8 to dash;
            // for example |0.5| + |0.3| = 0.8 does not trigger, because the check is strictly
            // greater.
            if (this.needToResetStickForNewDash && (Mathf.Abs(lDash) + Mathf.Abs(lVertDash)) < 0.65f)
            {
                this.needToResetStickForNewDash = false;
            }

            //Destion cooldown
            if (
            this.playerStatemachine.controller.CanDash() && !needToResetStickForNewDash && (this.dashTimer.IsElapsed() || !this.dashTimer.IsTimerStarted())
                && (Mathf.Abs(lDash) + Mathf.Abs(lVertDash) > .8f || this.playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton)))
            {
                // Revert before the transition so gravity and radius are normal during the dash;
                // Exit reverts again, but the multipliers are only divided out once.
                RevertPlayerValues();

                StateMachine.TransitionTo("SlideDash");
                return;
            }
        }

        // Also reached when paused, when inputs are disabled or while SlideDash is active, because
        // all exit checks are skipped then.
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // While paused, both axes read as zero, so neither steering nor the vertical filter acts.
        float horizontal = PauseManager.IsTimePaused ? 0 : this.playerStatemachine.controller.inputHandler.data.horizontal;
        float vertical = PauseManager.IsTimePaused ? 0 : this.playerStatemachine.controller.inputHandler.data.vertical;
        // Mask with the controller's ground layer bit and the OnlyPlayerGround layer bit set.
        int layer = (1 << this.playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));
        if (!this.playerStatemachine.controller.EnableInputs)
        {
            horizontal = 0.0f;
        }

        // Careful, when the player is still in the slide state and switches to the walkRun, he can walk diagonally and jump
        // A kind of fix for exit from trope
        if (vertical < -0.5f || vertical > 0.5f)
        {
            // Dirty if in the state of UP/DOWN trigger
            if (Mathf.Abs(horizontal) < 0.5f)
            {
                // A firm vertical input with weak horizontal drops steering: vertical 0.7 with
                // horizontal 0.4 gives 0, while horizontal 0.6 is kept.
                horizontal = 0;
            }
        }

        // Normalize force movement when on ground
        if (this.playerStatemachine.controller.IsGrounded)
        {
            // Grounded steering is scaled down, and the enter sound starts on the first grounded
            // step.
            horizontal *= this.normalMovementForceMultiplier;
            PlaySound();
        }

        //Update force addition
        this.UpdateSlideBehavior();

        //Do not allow any player force modification when in dash in the slide
        if (StateMachine.IsStateActive("SlideDash"))
        {
            // While the dash runs, the stick must be re-released afterwards and the cooldown timer
            // is reset; NormalMovement is skipped so it does not override the dash.
            needToResetStickForNewDash = true;
            dashTimer.ResetTimer();
        }
        else
        {
            if (!this.playerStatemachine.controller.IsGrounded)
            {
                // Airborne facing follows input; on the ground, facing is changed only by the flip
                // in UpdateSlideBehavior.
                this.playerStatemachine.controller.MeshDirectionChoose(horizontal, false, false);
            }
            //Move character threw NormalMovement
            this.playerStatemachine.controller.NormalMovement(horizontal, layer);
        }

        // Exit slide
        if (!playerStatemachine.controller.Slide || slideZones < 1)
        {
            if (playerStatemachine.controller.IsGrounded)
            {
                // Leaving requires being grounded, so an airborne player stays in the slide until
                // landing.
                StateMachine.TransitionTo("NormalMovement");
            }
        }

        // The slide animation uses controller.Slide only when the slide force sign matches facing
        // or DesiredSpeedX is near zero. The next line also requires a speed above 0.1.
        bool useSlideAnim = playerStatemachine.controller.SlideForceSign == playerStatemachine.controller.GetSpriteDirection() || Mathf.Abs(playerStatemachine.controller.DesiredSpeedX) < 0.1f ? playerStatemachine.controller.Slide : false;
        useSlideAnim = useSlideAnim && playerStatemachine.controller.RigidB2D.velocity.magnitude > 0.1f ? true : false;
        playerStatemachine.controller.Animator.SetBool(AnimToHashCode.slide, useSlideAnim);

        base.FixedUpdateState();
    }

    private void PlaySound()
    {
        if (isSoundPlaying)
        {
            return;
        }

        // Builds base_type, for example "PC_Slide_Enter_T" for ground type T.
        StringBuilder sb = new StringBuilder(SLIDE_ENTER_BASE);
        sb.Append('_');

        string type = playerStatemachine.controller.GroundCheckComp.GetGroundType();

        sb.Append(type);
        string finalSoundToPlay = sb.ToString();

        if (!MasterAudio.CustomEventExists(finalSoundToPlay))
        {
            // Strips exactly the appended ground type so that only base + '_' remains before
            // Default is added.
            sb.Remove(sb.Length - type.Length, type.Length);
            sb.Append(SLIDE_DEFAULT);
            finalSoundToPlay = sb.ToString();
        }

        MasterAudio.FireCustomEvent(finalSoundToPlay, StateMachine.controller.RelatedGameObject, "Event Enter from Slide state ");

        isSoundPlaying = true;
    }

    private void StopSound()
    {
        // An exit sound fires only if an enter sound played; the flag clears first, so repeated
        // calls are no-ops.
        if (isSoundPlaying)
        {
            StringBuilder sb = new StringBuilder(SLIDE_EXIT_BASE);
            sb.Append('_');

            string type = playerStatemachine.controller.GroundCheckComp.GetGroundType();

            sb.Append(type);
            string finalSoundToPlay = sb.ToString();

            if (!MasterAudio.CustomEventExists(finalSoundToPlay))
            {
                sb.Remove(sb.Length - type.Length, type.Length);
                sb.Append(SLIDE_DEFAULT);
                finalSoundToPlay = sb.ToString();
            }
            isSoundPlaying = false;

            MasterAudio.FireCustomEvent(finalSoundToPlay, StateMachine.controller.RelatedGameObject, "Event Exit from Slide state ");
        }
    }

    //************************************************************
    // On exit
    //************************************************************
    public override void Exit()
    {
        // Revert is safe to repeat after a pre-dash revert: the multipliers are skipped, while
        // colliders, radius and sound are reset again.
        RevertPlayerValues();
        this.playerStatemachine.controller.Slide = false;
        if (nextIsChangePlayer)
        {
            // Only a ChangePlayer exit keeps the slide momentum in slideLastForceTransfert; every
            // other exit zeroes it.
            slideLastForceTransfert = slideLastForce;
        }
        else
        {
            slideLastForceTransfert = Vector2.zero;
        }
        slideLastForce = Vector2.zero;

        this.playerStatemachine.controller.Animator.SetBool(AnimToHashCode.slide, false);

        base.Exit();
    }

    //************************************************************
    // Revert values used by others states values
    //************************************************************
    private void RevertPlayerValues()
    {
        // The collider follower settings are restored on every call, outside the one-time guard.
        this.playerStatemachine.controller.EnableCollidersBoneFollowers(true);
        this.playerStatemachine.controller.SetCollidersBoneFollowersToFixedUpdate(false);
        // The guard stops double division: gravity 10 with ratio 2 becomes 20 on Enter and 10 on
        // the first revert, and a second revert would give 5.
        if (!playerValuesReverted)
        {
            // Multiplying by the reciprocal undoes Enter's scaling: speed 3 doubled to 6 returns
            // to 3.
            this.playerStatemachine.controller.alignToGroundSpeed *= 1 / this.alignToGroundSpeedMultiplier;
            this.playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
            playerValuesReverted = true;
        }
        // Restored unconditionally, so the enlarged Enter radius never outlives the slide or the
        // pre-dash revert.
        this.playerStatemachine.controller.GroundCheckCollider.radius = minimimGroundCheckColliderRadius;
        this.StopSound();
    }

    //************************************************************
    // Receive message
    //************************************************************
    public override void ReceiveMessage(Enum enumValue, object value = null)
    {
        switch ((PlayerStateMachineMessage)enumValue)
        {
            case PlayerStateMachineMessage.SlideBoost:
                // A new boost replaces any boost still running.
                this.currentBoost = (SlideBoostValues)value;
                break;

            // New slide param entering
            case PlayerStateMachineMessage.SlideEnterNew:
                // The zone count rises even when the value is not a SlideTriggerParam, and gravity
                // is then left unchanged.
                slideZones += 1;

                if (value is SlideTriggerParam)
                {
                    // After entering A, then B, then C, exiting C restores B; a further exit
                    // re-applies B, because oldParamValues still holds B.
                    oldParamValues = slideParam;
                    this.playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;//Devide by last exit gravity that we multiplyed
                    slideParam = (SlideTriggerParam)value;
                    this.playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;//Multiply by the new zone slide gravity
                }
                break;

            // Exit of slide param, use param of previous to enter
            case PlayerStateMachineMessage.SlideExit:
                // Only the count changes here; FixedUpdateState leaves the slide when it drops
                // below 1 while grounded.
                slideZones -= 1;
                if (oldParamValues != null)
                {
                    this.playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
                    slideParam = oldParamValues;
                    this.playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
                }
                break;
            case PlayerStateMachineMessage.dashResetTimer:
                this.dashTimer.ResetTimer();
                break;
        }
        // Handled or not, the base receives the enum with a null value.
        base.ReceiveMessage(enumValue, null);
    }

    public override void GetTransitionParam(object param)
    {
        // Call base function
        base.GetTransitionParam(param);

        // Save track param
        if (param is SlideTriggerParam)
        {
            // Enter and the force code read slideParam, which is set only here and by
            // SlideEnterNew or SlideExit.
            this.slideParam = (SlideTriggerParam)param;
        }
    }

    //************************************************************
    // Update the Slide behavior
    //************************************************************
    public void UpdateSlideBehavior()
    {
        float horizontal = PauseManager.IsTimePaused ? 0 : this.playerStatemachine.controller.inputHandler.data.horizontal;

        // Flips when facing opposes the current slide force but the body moves that way at 1.5 or
        // more, or when input opposes facing and the body moves along the input at that speed.
        bool forceTransferNewInput = (this.playerStatemachine.controller.GetSpriteDirection() != this.playerStatemachine.controller.SlideForceSign && Mathf.Sign(this.playerStatemachine.controller.RigidB2D.velocity.x) == this.playerStatemachine.controller.SlideForceSign) && Mathf.Abs(this.playerStatemachine.controller.RigidB2D.velocity.x) >= 1.5f;
        bool forceNewDirection = (horizontal != 0 && this.playerStatemachine.controller.GetSpriteDirection() != Mathf.Sign(horizontal) && Mathf.Sign(this.playerStatemachine.controller.RigidB2D.velocity.x) == Mathf.Sign(horizontal)) && Mathf.Abs(this.playerStatemachine.controller.RigidB2D.velocity.x) >= 1.5f;

        // Flips only on the ground and outside a U-turn.
        if (this.playerStatemachine.controller.IsGrounded && this.playerStatemachine.controller.PerformUturn <= 0)
        {
            if (forceTransferNewInput || forceNewDirection)
            {
                this.playerStatemachine.controller.FlipCharacter();
            }
        }

        //Calculate lastAngle
        float lastAngle = 0;
        // The ground angle is used only with ground contacts: -1 counts as 0, the magnitude
        // becomes at least 1 with its sign kept, and values above 180 wrap, so 350 becomes -10.
        // Because Mathf.Sign(0) is 1, an angle of 0 becomes 1.
        if (this.playerStatemachine.controller.GroundCheckComp.ColCount() > 0)
        {
            lastAngle = this.playerStatemachine.controller.LastAverageAngle == -1 ? 0 : this.playerStatemachine.controller.LastAverageAngle;
            lastAngle = Mathf.Max(Mathf.Abs(lastAngle), 1) * Mathf.Sign(lastAngle);
            if (lastAngle > 180)
                lastAngle -= 360;
        }

        if (!this.playerStatemachine.controller.IsGrounded || this.playerStatemachine.controller.IsJumping)
        {
            // Airborne or jumping, the last slide force is re-applied with half its y and no
            // downward part, then decays toward zero by fixedDeltaTime * 0.5 per step, about 1% at
            // 0.02.
            Vector2 result = new Vector2(this.slideLastForce.x, this.slideLastForce.y * 0.5f) * this.forceMultiplier;
            if (result.y < 0)
                result.y = 0;

            this.playerStatemachine.controller.AddForceToRigidBody(result);
            this.slideLastForce = Vector2.Lerp(this.slideLastForce, Vector2.zero, Time.fixedDeltaTime * 0.5f);
        }
        else  // grounded on a slope force regular speed * angle
        {
            bool left = false;
            float cross = Mathf.Sign(lastAngle);
            // A positive angle pushes left unless alwaysRightForce is set; alwaysLeftForce forces
            // left even when alwaysRightForce is also set.
            if ((cross > 0 && !this.slideParam.alwaysRightForce) || this.slideParam.alwaysLeftForce)
            {
                left = true;
            }

            int groundLayer = (1 << this.playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));
            Vector2 v = Vector2.right;
            // v starts as Vector2.right and is passed by ref to HandleSlopes with these movement
            // settings, then read back as the slide direction.
            MovementUtility.MouvementParameters mouvementParams = new MovementUtility.MouvementParameters();
            mouvementParams.horizontal = left ? -1 : 1;
            mouvementParams.run = true;
            mouvementParams.controller = this.playerStatemachine.controller;
            mouvementParams.rigidB2D = this.playerStatemachine.controller.RigidB2D;
            mouvementParams.maxSlopeAngle = this.playerStatemachine.controller.maxSlopeAngle;
            mouvementParams.direction = left ? -1 : 1;
            mouvementParams.isJumping = this.playerStatemachine.controller.IsJumping;
            mouvementParams.xDirectionChangeMalusRatioInJump = this.playerStatemachine.controller.xDirectionChangeMalusRatioJumps;
            mouvementParams.runSpeed = this.playerStatemachine.controller.RunSpeed;
            mouvementParams.maxRunSpeedX = this.playerStatemachine.controller.MaxRunSpeedX;
            mouvementParams.maxSpeedY = this.playerStatemachine.controller.maxSpeedY;
            mouvementParams.maxWalkSpeedX = this.playerStatemachine.controller.MaxWalkSpeedX;
            mouvementParams.walkSpeed = this.playerStatemachine.controller.WalkSpeed;
            mouvementParams.compensateSlopeRatio = this.playerStatemachine.controller.compensateSlopeRatio;
            mouvementParams.compensateSlopeYRatio = this.playerStatemachine.controller.compensateSlopeYRatio;
            mouvementParams.slopeChecks = this.playerStatemachine.controller.slopeChecks;
            mouvementParams.slopeRatioPerAngle = this.playerStatemachine.controller.slopeRatioPerAngle;
            mouvementParams.useRaycast = true;
            // Handle slopes management
            MovementUtility.HandleSlopes(ref v, groundLayer, ref mouvementParams);

            // Magnitude grows with steepness: force 2, angle 30 and maxSlopeAngle 60 give 1000 * 2
            // * 0.5 = 1000 times v.
            v *= 1000 * (left ? this.slideParam.forceLeft : this.slideParam.forceRight) * (Mathf.Abs(lastAngle) / this.playerStatemachine.controller.maxSlopeAngle);

            ApplySlideForce(v);
        }
        // Applied every step, grounded or airborne, after the slide force.
        ApplySlideBoost(lastAngle);
    }

    private void ApplySlideBoost(float lastAngle)
    {
        if (currentBoost.boostDuration > 0)
        {
            // With followGround, the push points along the ground angle and only while grounded;
            // otherwise the fixed absolute force applies. Either push is scaled by
            // forceMultiplier.
            currentBoost.boostDuration -= Time.fixedDeltaTime;
            Vector2 additionalBoost = Vector2.zero;
            if (currentBoost.followGround)
            {
                if (this.playerStatemachine.controller.GetIsGrounded())
                {
                    additionalBoost = (Vector2)(Quaternion.Euler(0, 0, lastAngle) * Vector2.right);
                    additionalBoost *= 1000 * currentBoost.boostForceAndDirection;
                }
            }
            else
            {
                additionalBoost = currentBoost.absoluteForceIfNotFollowingGround;
            }

            this.playerStatemachine.controller.AddForceToRigidBody(additionalBoost * forceMultiplier);
        }
    }

    public void ApplySlideForce(Vector2 force)
    {
        float signLast = Mathf.Sign(this.slideLastForce.x);
        float signForce = Mathf.Sign(force.x);

        // factor is -1 when the new force reverses the x sign of the last one; Mathf.Sign(0)
        // counts zero as positive.
        float factor = ((signLast != signForce) ? -1 : 1);

        // Same direction cuts y by 75% of |y|, so 4 becomes 1; a reversal adds it, so 4 becomes 7.
        force.y -= Mathf.Abs(force.y) * 0.75f * factor;

        // The sign comes from the previous force, before this step updates it.
        this.playerStatemachine.controller.SlideForceSign = Mathf.Sign(this.slideLastForce.x);
        if (this.playerStatemachine.controller.IsGrounded
            && !this.playerStatemachine.controller.IsJumping)
        {
            //Slide on the ground
            float conservationRatio0Limit = (this.fisrtTimeSlideGrounded ? 0.25f : 0.5f) * (1 / slideParam.speedConservation);
            // The lerp rate is a base of 0.25 on the first grounding, else 0.5, divided by
            // speedConservation, then multiplied by fixedDeltaTime. For example 0.5 / 2 * 0.02 =
            // 0.005 per step, so higher conservation keeps the old magnitude longer.
            // Same-direction steps blend the magnitude along the new direction, while reversals
            // blend whole vectors.
            Vector2 result = factor != -1 ? force.normalized * Mathf.Lerp(
                this.slideLastForce.magnitude,
                force.magnitude,
                Time.fixedDeltaTime * conservationRatio0Limit
            ) : Vector2.Lerp(
                this.slideLastForce,
                force,
                Time.fixedDeltaTime * conservationRatio0Limit
            );

            // On reversal the stored y is the adjusted force's own y rather than a blended one.
            if (factor < 0)
                result.y = force.y;

            this.slideLastForce = result;
            // The applied y is the stored y in the same direction; on reversal it is the negated
            // normalized y times |x|.
            Vector2 finalForceApply = new Vector2(
                    this.slideLastForce.x,
                    factor > 0 ? factor * this.slideLastForce.y : (-force.normalized.y) * Mathf.Abs(this.slideLastForce.x)) * this.forceMultiplier;

            this.playerStatemachine.controller.AddForceToRigidBody(finalForceApply);
        }
        else
        {
            // The first airborne step ends the slower first-grounding rate for the rest of this
            // slide.
            fisrtTimeSlideGrounded = false;
        }
    }

    #region implicitOverride

    public override bool CanExitState(string nextStateTag)
    {
        if(nextStateTag == "ChangePlayer")
        {
            // Recorded so that Exit hands the slide force on to the next player.
            nextIsChangePlayer = true; 
        }
        return base.CanExitState(nextStateTag);
    }

    public override void FixedUpdatePlayerIAState()
    {
        // AI-controlled players run the normal AI behavior while sliding.
        playerStatemachine.controller.playerAI.NormalAIBehavior(true);
        base.FixedUpdatePlayerIAState();
    }

    #endregion
}
