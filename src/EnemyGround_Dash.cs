/*
 * Dashes a ground enemy. Enter restarts dashTimer, and PerformDash picks the direction and turns
 * off the damage receiver, u-turns, flipping and the character collider. Each fixed step applies a
 * curve-scaled force, then a movement pass with zero base speeds. UpdateDash ends the dash after
 * dashDuration or once the Dash animation passes 95%. EndOfDash then restores the flags, returns
 * to NormalMovement and sends dashResetTimer so NormalMovement restarts its cooldown. Jump input
 * can cancel the dash, and Exit restores everything PerformDash turned off.
 */
using System;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;

/// <summary>
/// EnemyGround_Dash is the state where the player dashs
/// </summary>
[System.Serializable]
public class EnemyGround_Dash : State
{
    [Header("Dash State")]
    /// <summary>
    /// Duration of the dash
    /// </summary>
    public float dashDuration = 0.5f;
    /// <summary>
    /// Should the player change direction during the dash?
    /// </summary>
    public bool flip = true;
    /// <summary>
    /// Sampled at normalized time 0–1; e.g. maxRunSpeedX 10 and a curve value of 0.5 at 0.25 s of a
    /// 0.5 s dash gives a force of ±5.
    /// </summary>
    public AnimationCurve dashForceXDuringTime;

    AI2DController controller;

    int dashDirection;
    Magic.Helpers.MagicTimer dashTimer;
    /// <summary>
    /// Set by GetTransitionParam and cleared in Exit, so an override applies to one dash only.
    /// </summary>
    bool overrideDashDirection;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        dashTimer = MagicTimer.Init(controller, dashDuration, false, dashTimer);
        base.Init();
    }

    public override void Enter()
    {
        dashTimer.ResetTimer();

        PerformDash();

        controller.Animator.SetBool("Dashing", true);
        controller.AnimatorCrossFade("Dash", 0.1f);
        base.Enter();
    }

    /// <summary>
    /// Perform the dash of the player
    /// </summary>
    public void PerformDash()
    {
        if (controller.damageReceiverCollider)
        {
            controller.DesactivateDamageReceiver(true);
        }
        controller.CanPerformUturn = false;
        if (!overrideDashDirection)
        {
            if (controller.inputHandler)
            {
                float dashIntensity = 0f;
                if(controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none))
                {
                    float xInput = controller.inputHandler.GetAxisInputValue(InputType.horizontal, DisabledType.none);
                    // With the dash button, the horizontal axis beyond 0.1 sets the direction,
                    // else the sprite direction; otherwise the dash axis is used when unpaused and
                    // controlled. Mathf.Sign(0) is 1, so a zero value dashes right.
                    dashIntensity = Mathf.Abs(xInput) > 0.1f ? xInput : controller.GetSpriteDirection();
                }
                else
                {
                    dashIntensity = !PauseManager.IsTimePaused && controller.GetIsControlled() ? controller.inputHandler.data.dash : controller.GetSpriteDirection();
                }
                dashDirection = (int)Mathf.Sign(dashIntensity);
            }
            else
            {
                dashDirection = (int)controller.GetSpriteDirection();
            }
        }
        
        // Flips only if the chosen direction differs from the current sprite direction.
        if (flip && dashDirection != controller.GetSpriteDirection())
        {
            controller.FlipCharacter(true);
        }
        controller.CanFlipCharacter = false;
        controller.EnableCharacterCollider(false);
    }

    public override void UpdateState()
    {
        // Jumping cancels the dash straight into NormalMovement; Exit then restores the flags.
        if (!PauseManager.IsTimePaused && controller.EnableInputs && controller.GetIsControlled() && (controller.IsGrounded || controller.AvailableJumps > 0) && !PauseManager.IsTimePaused && controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
        {
            controller.PerformJump(default(Quaternion), false);
            StateMachine.TransitionTo("NormalMovement");
        }
        else
        {
            base.UpdateState();
        }
        
    }

    public override void FixedUpdateState()
    {
        float dashForceX = UpdateDash();
        MovementUtility.AddForceX(dashForceX, controller, controller.maxRunSpeedX, controller.maxSpeedY);
        // Pinned to full speed for the whole dash.
        controller.DesiredSpeedX = 1f;
        // This pass uses zero run and walk speeds with unbounded caps; the dash speed comes from
        // the force above.
        MovementUtility.MouvementParameters mouvementParams = new MovementUtility.MouvementParameters
        {
            horizontal = controller.GetSpriteDirection(),
            run = true,
            controller = controller,
            rigidB2D = controller.RigidB2D,
            maxSlopeAngle = controller.maxSlopeAngle,
            direction = controller.GetSpriteDirection(),
            isJumping = controller.IsJumping,
            xDirectionChangeMalusRatioInJump = controller.xDirectionChangeMalusRatioJumps,
            runSpeed = 0f,
            maxRunSpeedX = float.MaxValue,
            maxSpeedY = float.MaxValue,
            maxWalkSpeedX = float.MaxValue,
            walkSpeed = 0f,
            compensateSlopeRatio = controller.compensateSlopeRatio,
            compensateSlopeYRatio = controller.compensateSlopeYRatio,
            slopeChecks = controller.slopeChecks,
            slopeRatioPerAngle = controller.slopeRatioPerAngle,
            useRaycast = true
        };
        MovementUtility.AddForceX(ref mouvementParams, false, 1 << controller.groundLayer, controller.IsGrounded);
        base.FixedUpdateState();
    }

    /// <summary>
    /// Update the dash forces each frame
    /// </summary>
    /// <returns></returns>
    protected float UpdateDash()
    {
        float forceX = 0f;
        // && binds tighter than ||, so either the timer or the nearly finished Dash animation ends
        // the dash.
        if (dashTimer.GetElapsedTime() >= dashDuration || controller.IsAnimatorStateWithNameActive("Dash") && controller.GetAnimatorStateTime() > 0.95f)
        {
            EndOfDash();
        }
        else
        {
            
            forceX = dashDirection * controller.maxRunSpeedX * dashForceXDuringTime.Evaluate(dashTimer.GetElapsedTime() / dashDuration);
        }
        return forceX;
    }

    /// <summary>
    /// Code called at the end of the dash
    /// </summary>
    protected void EndOfDash()
    {
        if (controller.damageReceiverCollider)
        {
            controller.ActivateDamageReceiver();
        }
        controller.CanPerformUturn = true;
        controller.CanFlipCharacter = true;

        StateMachine.TransitionTo("NormalMovement");
        // Sent after the transition, so NormalMovement's cooldown restarts when the dash ends.
        StateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.dashResetTimer);
    }

    public override void Exit()
    {
        if (controller.damageReceiverCollider)
        {
            controller.ActivateDamageReceiver();
        }
        controller.CanPerformUturn = true;
        controller.CanFlipCharacter = true;
        controller.Animator.SetBool("Dashing", false);
        controller.EnableCharacterColliderWhenPossible();
        overrideDashDirection = false;
        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        // An int or Vector2 parameter fixes the direction by its sign (x for Vector2); zero gives
        // 1.
        if (param is int)
        {
            overrideDashDirection = true;
            int intParam = (int)param;
            dashDirection = (int)Mathf.Sign(intParam);
        }
        if (param is Vector2)
        {
            overrideDashDirection = true;
            dashDirection = (int)Mathf.Sign(((Vector2)param).x);
        }
        base.GetTransitionParam(param);
    }
    
    public override void ReceiveMessage(Enum enumValue, object value)
    {
        base.ReceiveMessage(enumValue, null);
    }

    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(string.Empty);
    }

    public override bool CanExitState(string tag)
    {
        // Stun cannot interrupt a dash.
        return tag != "Stun" && base.CanExitState(tag);
    }
}
