/*
 * Runs the big pig's slide on slopes. Enter sets the controller's Slide flag, multiplies
 * CustomGravity by the zone's gravityRatio and multiplies alignToGroundSpeed by
 * alignToGroundMultiplier. Exit divides both back, so each entry must be paired with an exit. Each
 * physics step reads input, runs UpdateSlideBehavior for slope force, U-turns, air carry and
 * boosts, and then adds roll movement. Once the pig is grounded with Slide cleared or no slide
 * zone left, the state returns to NormalMovement. Messages count zones entered and left, swap
 * gravity ratios between the current and previous zone parameters, and store boosts, while
 * GetTransitionParam supplies the first zone's parameters.
 */
using System;
using Magic.StateMachine;
using UnityEngine;
using Rewired;
using Magic.Helpers;

[Serializable]
public class PlayerState_Slide_BigPig : State
{
    public float slideDragValue = 3f;
    public float alignToGroundMultiplier = 10f;
    private PlayerStateMachine_Generic playerStatemachine;
    /// <summary>
    /// Boost from the last SlideBoost message; ApplySlideBoost counts its duration down.
    /// </summary>
    private SlideBoostValues currentBoost;
    private SlideTriggerParam slideParam;
    /// <summary>
    /// Smoothed slide force. It is blended on each grounded step and keeps pushing while airborne.
    /// </summary>
    private Vector2 slideLastForce;
    /// <summary>
    /// Parameters of the zone that was current before the latest SlideEnterNew; SlideExit restores
    /// them.
    /// </summary>
    private SlideTriggerParam oldParamValues;
    /// <summary>
    /// Number of overlapping slide zones. Enter starts it at 1 for the zone that triggered the
    /// slide.
    /// </summary>
    private int slideZones = 0;
    /// <summary>
    /// Cleared when ApplySlideForce runs while jumping. Until then, a reversal eases with a factor
    /// of 0.25 instead of 0.5.
    /// </summary>
    private bool fisrtTimeSlideGrounded = true;

    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;

        base.Init();
    }

    public override void Enter()
    {
        playerStatemachine.controller.Slide = true;
        fisrtTimeSlideGrounded = true;
        slideZones = 1;
        // With no previous set stored, SlideExit leaves the current parameters in place.
        oldParamValues = null;
        if (slideParam != null)
        {
            // Gravity is scaled only when zone parameters are already known.
            playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
        }
        playerStatemachine.controller.alignToGroundSpeed *= alignToGroundMultiplier;
        base.Enter();
    }

    public override void UpdateState()
    {
        playerStatemachine.controller.UpdateJump(1);

        if (!PauseManager.IsTimePaused && playerStatemachine.controller.EnableInputs == true)
        {
            // Same jump rule as the roll state: ground or a remaining air jump is needed, and
            // returning skips the base update.
            if (playerStatemachine.controller.IsGrounded || playerStatemachine.controller.AvailableJumps > 0)
            {
                if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
                {
                    playerStatemachine.controller.PerformJump();
                    return;
                }
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        float horizontal = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;
        float vertical = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.vertical;
        int layerGround = 1 << playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround");

        if (playerStatemachine.controller.EnableInputs == false)
        {
            horizontal = 0;
        }


        // A strong up or down input (|vertical| > 0.5) cancels a weak horizontal one below 0.5.
        // For example, a stick at (0.3, -0.8) gives no steering.
        if (vertical < -0.5f || vertical > 0.5f)
        {
            if (Mathf.Abs(horizontal) < 0.5f)
            {
                horizontal = 0;
            }
        }

        // On the ground steering is halved, and the mesh turns with the input only in the air.
        if(playerStatemachine.controller.IsGrounded)
        {
            horizontal *= 0.5f;
        }
        else
        {
            playerStatemachine.controller.MeshDirectionChoose(horizontal);
        }

        // Slide forces are applied before the roll force in the same step.
        UpdateSlideBehavior();
        RollMovement(horizontal, layerGround);

        if (playerStatemachine.controller.Slide == false || slideZones < 1)
        {
            // Leaving waits for ground contact, so a pig that leaves its zone keeps sliding in the
            // air until it lands.
            if (playerStatemachine.controller.IsGrounded == true)
            {
                StateMachine.TransitionTo("NormalMovement", null, false);
                return;
            }
        }

        base.FixedUpdateState();
    }

    private void RollMovement(float horizontal, int layerGround)
    {
        bool run = true;

        var parameters = new MovementUtility.MouvementParameters()
        {
            horizontal = horizontal,
            run = run,
            controller = playerStatemachine.controller,
            rigidB2D = playerStatemachine.controller.RigidB2D,
            maxSlopeAngle = playerStatemachine.controller.maxSlopeAngle,
            direction = playerStatemachine.controller.Direction,
            isJumping = playerStatemachine.controller.IsJumping,
            xDirectionChangeMalusRatioInJump = playerStatemachine.controller.xDirectionChangeMalusRatioJumps,
            runSpeed = playerStatemachine.controller.RunSpeed,
            maxRunSpeedX = playerStatemachine.controller.MaxRunSpeedX,
            maxSpeedY = playerStatemachine.controller.maxSpeedY,
            maxWalkSpeedX = playerStatemachine.controller.MaxWalkSpeedX,
            walkSpeed = playerStatemachine.controller.WalkSpeed,
            useRaycast = true,
            raycastDist = 20f,
            compensateSlopeRatio = playerStatemachine.controller.compensateSlopeRatio,
            compensateSlopeYRatio = playerStatemachine.controller.compensateSlopeYRatio,
            slopeChecks = playerStatemachine.controller.slopeChecks,
            slopeRatioPerAngle = playerStatemachine.controller.slopeRatioPerAngle
        };

        MovementUtility.AddForceXRoll(ref parameters, playerStatemachine.controller.debugDraws, layerGround, playerStatemachine.controller.IsGrounded);
        playerStatemachine.controller.DesiredSpeedX = Mathf.Lerp(playerStatemachine.controller.DesiredSpeedX, Mathf.Abs(horizontal), Time.fixedDeltaTime * 15f);
    }

    public override void Exit()
    {
        playerStatemachine.controller.Slide = false;
        if (slideParam != null)
        {
            playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
        }
        slideLastForce = Vector2.zero;
        // Multiplying by the reciprocal undoes Enter's scaling: a multiplier of 10 followed by 0.1
        // restores the original speed.
        playerStatemachine.controller.alignToGroundSpeed *= 1f / alignToGroundMultiplier;
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value = null)
    {
        var msg = (PlayerStateMachineMessage)enumValue;

        switch (msg)
        {
            case PlayerStateMachineMessage.SlideBoost:
                
                // Replaces any running boost, and its boostDuration starts a new countdown.
                currentBoost = (SlideBoostValues)value;
                break;
            case PlayerStateMachineMessage.SlideEnterNew:
                // Zones are counted so that leaving one of two overlapping zones does not end the
                // slide.
                slideZones++;
                if (value is SlideTriggerParam stParam)
                {
                    // The old ratio is divided out before the new one is applied, so only one
                    // ratio is ever active. Ratios 2 then 3 leave gravity at 3 times its base
                    // value.
                    oldParamValues = slideParam;
                    playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
                    slideParam = (SlideTriggerParam)value;
                    playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
                }
                break;
            case PlayerStateMachineMessage.SlideExit:
                slideZones--;
                // Reverts to the previous zone's ratio when one is stored. oldParamValues is not
                // cleared, so a later exit applies the same set again.
                if (oldParamValues != null)
                {
                    playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
                    slideParam = oldParamValues;
                    playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
                }
                break;
        }

        base.ReceiveMessage(enumValue);
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);

        // Zone parameters arrive as the transition argument; any other type is ignored.
        if (param is SlideTriggerParam slideP)
        {
            slideParam = slideP;
        }
    }

    public void UpdateSlideBehavior()
    {
        // Without zone parameters no slide force can be computed, so control passes to
        // NormalMovement.
        if (slideParam == null)
        {
            StateMachine.TransitionTo("NormalMovement", null, false);
            return;
        }

        var horizontal = PauseManager.IsTimePaused ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;

        // uTurnNormal means facing away from SlideForceSign while moving that way at 1.5 or more.
        // uTurnInput runs the same test against the input direction. On the ground, with no U-turn
        // pending, either one flips the character.
        bool uTurnNormal = playerStatemachine.controller.GetSpriteDirection() != playerStatemachine.controller.SlideForceSign &&
            Mathf.Sign(playerStatemachine.controller.RigidB2D.velocity.x) == playerStatemachine.controller.SlideForceSign &&
            Mathf.Abs(playerStatemachine.controller.RigidB2D.velocity.x) >= 1.5f;
        bool uTurnInput = horizontal != 0 && playerStatemachine.controller.GetSpriteDirection() != Mathf.Sign(horizontal) &&
            Mathf.Sign(playerStatemachine.controller.RigidB2D.velocity.x) == Mathf.Sign(horizontal) &&
            Mathf.Abs(playerStatemachine.controller.RigidB2D.velocity.x) >= 1.5f;

        if (playerStatemachine.controller.IsGrounded && playerStatemachine.controller.PerformUturn <= 0) 
        {
            if (uTurnNormal || uTurnInput)
            {
                playerStatemachine.controller.FlipCharacter();
            }
        }

        // While airborne or jumping, the last slide force keeps pushing with half its vertical
        // part. It decays at t = fixedDeltaTime * 0.5, which is 1% per 0.02 s step.
        if (playerStatemachine.controller.IsGrounded == false || playerStatemachine.controller.IsJumping)
        {
            Vector2 force = new Vector2(slideLastForce.x, slideLastForce.y * 0.5f);
            playerStatemachine.controller.AddForceToRigidBody(force);
            slideLastForce = Vector2.Lerp(slideLastForce, Vector2.zero, Time.fixedDeltaTime * 0.5f);
        }

        float lastAngle = 0;
        Vector2 slideDirection = Vector2.zero;
        // Without ground contacts the angle stays 0 and the direction stays zero, so the grounded
        // slide force below is zero.
        if (playerStatemachine.controller.GroundCheckComp.ColCount() > 0)
        {
            lastAngle = playerStatemachine.controller.LastAverageAngle;
            lastAngle = Mathf.Max(Mathf.Abs(lastAngle), 1) * Mathf.Sign(lastAngle); // We don't want to get a null angle because it would be considered as a right slope.
            slideDirection = playerStatemachine.controller.transform.right;
            // Angles above 180 wrap to negative values, so 350 becomes -10 and its sign gives the
            // slope side.
            if (lastAngle > 180) 
            { 
                lastAngle -= 360; 
            }
        }

        if (playerStatemachine.controller.IsGrounded == true)
        {
            Vector2 slideForce = slideDirection;
            var sign = Mathf.Sign(lastAngle);
            
            // Positive angles push along -transform.right scaled by forceLeft, and the rest push
            // along +right scaled by forceRight. alwaysLeftForce overrides both cases, and
            // alwaysRightForce overrides only when alwaysLeftForce is off. Magnitude is 1000 ×
            // factor × |angle| / maxSlopeAngle, so 20 of 40 degrees with factor 1 gives 500.
            if ((sign > 0 && !slideParam.alwaysRightForce) || slideParam.alwaysLeftForce)
            {
                slideForce *= -1000f * slideParam.forceLeft * (Mathf.Abs(lastAngle) / playerStatemachine.controller.maxSlopeAngle);
            }
            else
            {
                slideForce *= 1000f * slideParam.forceRight * (Mathf.Abs(lastAngle) / playerStatemachine.controller.maxSlopeAngle);
            }
    
            ApplySlideForce(slideForce);
        }

        ApplySlideBoost(lastAngle);
    }

    private void ApplySlideBoost(float lastAngle)
    {
        

        // Counts down by the fixed step, and nothing is applied once the duration is no longer
        // positive.
        if (currentBoost.boostDuration > 0)
        {
            currentBoost.boostDuration -= Time.fixedDeltaTime;

            Vector2 boostForce = Vector2.zero;

            // followGround aims the boost along the slope angle and applies it only while
            // grounded. Otherwise the absolute vector is applied, in the air as well.
            if (currentBoost.followGround)
            {
                if (playerStatemachine.controller.GetIsGrounded())
                {
                    boostForce = Quaternion.Euler(0, 0, lastAngle) * Vector2.right;
                    boostForce *= 1000f * currentBoost.boostForceAndDirection;
                }
            }
            else
            {
                boostForce = currentBoost.absoluteForceIfNotFollowingGround;
            }

            playerStatemachine.controller.AddForceToRigidBody(boostForce);
            // Torque of the boost's magnitude, with its sign opposite to the boost's x direction.
            playerStatemachine.controller.RigidB2D.AddTorque(boostForce.magnitude * -Mathf.Sign(boostForce.x));
        }
    }

    public void ApplySlideForce(Vector2 force)
    {
        // This is -1 when the new force points the other way in x from the stored force, otherwise
        // 1. Mathf.Sign treats 0 as positive.
        var signDirectionTest = Mathf.Sign(slideLastForce.x) != Mathf.Sign(force.x) ? -1 : 1;

        // The vertical part grows by 25% when directions agree and shrinks by 25% on a reversal,
        // so y = 4 becomes 5 or 3.
        force.y += (signDirectionTest) * 0.25f * force.y;
        // Records the stored force's direction before the update; UpdateSlideBehavior uses it for
        // U-turns.
        playerStatemachine.controller.SlideForceSign = Mathf.Sign(slideLastForce.x);

        if (playerStatemachine.controller.IsGrounded == true && !playerStatemachine.controller.IsJumping)
        {
            // When directions agree the blend factor is 1. On a reversal it is 0.25 or 0.5 divided
            // by speedConservation, so with a conservation of 2 it is 0.125 or 0.25, and a higher
            // conservation slows the turn.
            var speedChange = (signDirectionTest == -1 ? (fisrtTimeSlideGrounded ? 0.25f : 0.5f) * (1/slideParam.speedConservation) : 1);

            // When directions agree, the new force's direction is kept and only the magnitude
            // eases. On a reversal the whole vector is lerped, and its y is then taken from the
            // new force.
            slideLastForce = signDirectionTest != -1 ? 
                force.normalized * Mathf.Lerp(slideLastForce.magnitude, force.magnitude, Time.fixedDeltaTime * speedChange) : 
                Vector2.Lerp(slideLastForce, force, Time.fixedDeltaTime * speedChange);

            if (signDirectionTest < 0)
            {
                slideLastForce.y = force.y;
            }

            // When directions agree, the stored y is applied. On a reversal, y becomes minus the
            // new force's unit y times |x|.
            Vector2 slideForceWithYComponent = new Vector2(slideLastForce.x, signDirectionTest > 0 ? signDirectionTest * slideLastForce.y : -force.normalized.y * Mathf.Abs(slideLastForce.x));
            playerStatemachine.controller.AddForceToRigidBody(slideForceWithYComponent);

            Debug.DrawRay(playerStatemachine.transform.position, new Vector2(slideLastForce.x, signDirectionTest > 0 ? signDirectionTest * slideLastForce.y : -force.normalized.y * Mathf.Abs(slideLastForce.x)) * 5, Color.red, 0.5f);
        }
        else
        {
            fisrtTimeSlideGrounded = false;
        }
    }
}
