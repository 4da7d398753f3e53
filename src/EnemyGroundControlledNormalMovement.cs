/*
 * Moves a player-controlled ground enemy from stick and button input. UpdateState checks actions
 * in priority order: drop through a one-way platform, jump, dash, controlled attacks, then grab
 * into WaitForControl. Each one returns once taken, so only one fires per frame. FixedUpdateState
 * reads the stick, which is zeroed while paused or while the pause menu shows, and may reverse it
 * on roofs or turn it into a facing-relative value. It then sets facing and passes the result to
 * NormalMovement, which builds MouvementParameters for MovementUtility.AddForceX. The dash
 * cooldown timer is restarted by the dashResetTimer message that the Dash state sends.
 */
using System;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;

/// <summary>
/// EnemyGroundControlledNormalMovement is the state for normal movement of the AI when player control it
/// </summary>
[System.Serializable]
public class EnemyGroundControlledNormalMovement : State
{
    /// <summary>
    /// A value of 0 or below disables dashing: Init creates no timer and UpdateState skips the dash
    /// check.
    /// </summary>
    [TooltipAttribute("Set to -1 if you don't want to be able to dash")]
    public float dashCooldown = -1;
    public bool reverseStickXWhenWalkingOnRoof;
    public bool movementFromStick;
    public bool cannotMoveIfWall;
    AI2DController controller;
    /// <summary>
    /// Fixed-step seconds the stick has rested below 0.1, used by UpdateReverseXControlCheck.
    /// </summary>
    float timeNotMoving;
    public bool ReverseXControl { get; set; }

    Magic.Helpers.MagicTimer dashTimer;
    /// <summary>
    /// Only the first Enter plays Idle, and only if Ready is not playing; later entries keep the
    /// current animation.
    /// </summary>
    bool firstTime = true;
    /// <summary>
    /// Starts true, so the first dash requires the dash stick below 0.65 with the dash button up;
    /// it is cleared then and not set again in this state.
    /// </summary>
    bool needToResetStickForNewDash = true;

    EnemyGroundControlledStateMachine enemyStatemachine;

    public override void Init()
    {
        enemyStatemachine = StateMachine as EnemyGroundControlledStateMachine;
        controller = StateMachine.controllerAI;
        if (dashCooldown > 0)
        {
            // The timer exists only when a cooldown is set.
            dashTimer = MagicTimer.Init(controller, dashCooldown, true, dashTimer);

        }
        base.Init();
    }

    public override void Enter()
    {
        if(firstTime)
        {
            firstTime = false;
            if (controller.IsAnimatorStateWithNameActive("Ready") == false)
            {
                controller.AnimatorPlay("Idle");
            }
        }
        base.Enter();
    }

    public override void UpdateState()
    {

        if (controller.EnableInputs)
        {
            // Dropping through needs grounding, the ability, a one-way floor, jump held and the
            // stick pushed down past -0.9.
            if (controller.IsGrounded && controller.IsAbilityAvailable(AbilityType.FallFromOneWay) && controller.GroundCheckComp.isOnOneWay)
            {
                if (controller.inputHandler.GetInputValue(InputType.jumpHold, DisabledType.none))
                {
                    if (controller.inputHandler.data.vertical < -0.9f)
                    {
                        controller.FallFromOnWayPlatform();
                        return;
                    }
                }
            }
            if (controller.IsAbilityAvailable(AbilityType.Jump))
            {
                // A jump needs ground contact or a remaining air jump; on a roof the body also
                // falls from it after jumping.
                if (controller.IsGrounded || controller.AvailableJumps > 0)
                {
                    if (controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none) && !PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown)
                    {
                        if (!controller.WalkOnRoof())
                        {
                            controller.PerformJump(default(Quaternion), false);
                        }
                        else
                        {
                            controller.PerformJump(default(Quaternion), false);
                            controller.FallFromRoof();
                        }
                        return;
                    }
                }
            }
            if (dashCooldown > 0 && controller.IsAbilityAvailable(AbilityType.Dash) && !PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown)
            {
                float dashIntensity = controller.inputHandler.data.dash;
                // The arm threshold (0.65) is below the fire threshold (0.8), so a stick resting
                // at 0.7 neither arms nor fires.
                if (needToResetStickForNewDash && Mathf.Abs(dashIntensity) < 0.65f && !controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none))
                {
                    needToResetStickForNewDash = false;
                }
                // Fires when grounded and the cooldown has elapsed or never started; the timer
                // restarts here and Dash's EndOfDash restarts it again via message.
                if (!needToResetStickForNewDash && controller.IsGrounded && (dashTimer.IsElapsed() || dashTimer.IsTimerStarted() == false) && (Mathf.Abs(dashIntensity) > 0.8f || controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none)))
                {
                    dashTimer.ResetTimer();
                    StateMachine.TransitionTo("Dash");
                    return;
                }
            }
            if (controller.GetIsControlled())
            {
                // A true result means an attack took over, so grab and base.UpdateState are
                // skipped.
                if (!PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown && controller.FightE.ControlledAttacksCheck())
                {
                    return;
                }
            }
            // Grab needs at least 0.5 s in this state and the player not in a controlled bonus; it
            // switches the controller's machine to WaitForControl.
            if (controller.GetIsGrounded() && timeSinceInState > 0.5f && controller.inputHandler.GetInputValue(InputType.grab, DisabledType.none) && !PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown && !enemyStatemachine.playerController.isInControlledBonus)
            {
                controller.stateMachine.TransitionTo("WaitForControl");
                return;
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // A dead body gets no movement and no base fixed update.
        if (controller.IsDead)
            return;
        controller.ComputeNearCliff();
        float horizontal = !PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown ? controller.inputHandler.data.horizontal : 0;
        float vertical = !PauseManager.IsTimePaused && !PlayerUI.IsPauseMenuShown ? controller.inputHandler.data.vertical : 0;
        // Mask of the controller's ground layer plus the OnlyPlayerGround layer, e.g. layers 8 and
        // 9 give 768.
        int groundLayer = 1 << controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround");

        if(reverseStickXWhenWalkingOnRoof)
        {
            UpdateReverseXControlCheck(ref horizontal);
        }

        if(movementFromStick)
        {
            // The stick vector is clamped to length 1 and compared with the body's facing; within
            // about 60° of transform.right or its opposite it moves, otherwise horizontal is 0.
            // E.g. (0.6, 0.8) facing (1, 0) gives a dot of 0.6 and moves forward, while (0.3,
            // 0.95) gives 0.3 and stops.
            Vector2 velocity = new Vector2(horizontal, vertical);
            if (velocity.magnitude > 1f)
            {
                velocity.Normalize();
            }

            if (Vector2.Dot(velocity, controller.transform.right) > 0.5f)
            {
                horizontal = MagicMath.SetSign(velocity.magnitude, 1f);
            }
            else if (Vector2.Dot(velocity, -controller.transform.right) > 0.5f)
            {
                horizontal = MagicMath.SetSign(velocity.magnitude, -1f);
            }
            else
            {
                horizontal = 0;
            }
        }

        // While Ready plays, input is ignored.
        if (controller.IsAnimatorStateWithNameActive("Ready"))
        {
            horizontal = 0;
            vertical = 0;
        }
        Vector2 overrideDirection = Vector2.zero;
        // Mathf.Sign(0) returns 1, so with no input a front wall still sets the override
        // direction.
        if (controller.IsGrounded && !controller.IsJumping && cannotMoveIfWall)
        {
            if ((controller.WallFront && Mathf.Sign(horizontal) > 0) || (controller.WallBack && Mathf.Sign(horizontal) < 0))
            {
                overrideDirection = controller.transform.right * Mathf.Sign(horizontal);
            }
        }

        if (controller.EnableInputs)
        {
            // Facing changes only on non-zero input; with inputs disabled, horizontal is zeroed
            // but Direction keeps its last value.
            controller.MeshDirectionChoose(horizontal, false);
            if (horizontal != 0)
            {
                controller.Direction = Mathf.Sign(horizontal);
            }
        }
        else
        {
            horizontal = 0;
        }

        // Walking backward means the move direction differs from the sprite direction.
        controller.BackwardWalk = !(controller.Direction == controller.GetSpriteDirection());

        NormalMovement(horizontal, groundLayer, overrideDirection);

        controller.UpdateEnemyJump();
        base.FixedUpdateState();
    }
    private void UpdateReverseXControlCheck(ref float horizontal)
    {
        // ReverseXControl is re-read from WalkOnRoof only after the stick has rested longer than
        // resetDirectionRoofCD, so while the stick is held the reversal keeps its value even when
        // the body crosses onto or off a roof.
        if (Mathf.Abs(horizontal) < 0.1f)
        {
            timeNotMoving += Time.fixedDeltaTime;
        }
        else
        {
            timeNotMoving = 0;
        }

        if (timeNotMoving > GlobalGameParam.singleton.resetDirectionRoofCD)
        {
            ReverseXControl = controller.WalkOnRoof();
        }

        if (ReverseXControl)
        {
            horizontal = -horizontal;
        }
    }

    private void NormalMovement(float horizontal, int layerGround, Vector2 overrideDir)
    {
        MovementUtility.MouvementParameters mouvementParams = new MovementUtility.MouvementParameters()
        {
            horizontal = horizontal,
            run = true,
            controller = enemyStatemachine.controllerAI,
            rigidB2D = controller.RigidB2D,
            maxSlopeAngle = controller.maxSlopeAngle,
            direction = controller.Direction,
            isJumping = controller.IsJumping,
            xDirectionChangeMalusRatioInJump = controller.xDirectionChangeMalusRatioJumps,
            runSpeed = controller.RunSpeed,
            maxRunSpeedX = controller.MaxRunSpeedX,
            maxSpeedY = controller.maxSpeedY,
            maxWalkSpeedX = controller.MaxWalkSpeedX,
            walkSpeed = controller.WalkSpeed,
            compensateSlopeRatio = controller.compensateSlopeRatio,
            compensateSlopeYRatio = controller.compensateSlopeYRatio,
            slopeChecks = controller.slopeChecks,
            slopeRatioPerAngle = controller.slopeRatioPerAngle,
            useRaycast = !controller.noRaycastSlopesHandling,
            overrideDir = overrideDir
        };
        MovementUtility.AddForceX(ref mouvementParams, controller.debugDraws, layerGround, controller.IsGrounded);

        // Eases toward the stick magnitude at fixedDeltaTime×5 per step; at 0.02 s, going from 0
        // to 1 gives 0.1, then 0.19, then 0.271.
        controller.DesiredSpeedX = Mathf.Lerp(controller.DesiredSpeedX, Mathf.Abs(horizontal), Time.fixedDeltaTime * 5f);
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        // dashResetTimer, sent by the Dash state when it ends, restarts the cooldown timer.
        switch ((PlayerStateMachineMessage)enumValue)
        {
            case PlayerStateMachineMessage.dashResetTimer:
                dashTimer.ResetTimer();
                break;
            default:
                break;
        }
    }

    public override bool CanExitState(string tag)
    {
        return base.CanExitState(tag);
    }

    public override void FixedUpdatePlayerIAState()
    {
        // When the AI drives the body, movement comes from the player AI's normal behaviour.
        controller.playerAI.NormalAIBehavior();
        base.FixedUpdatePlayerIAState();
    }
}
