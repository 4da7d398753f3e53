/*
 * Drives the big pig's rolling ground movement in the NormalMovement state. Each frame UpdateState
 * advances the jump logic and turns attack colliders off outside transform transitions. With
 * inputs enabled it may also start a jump and return early, which skips the base update. Each
 * physics step FixedUpdateState reads horizontal input, zeroes it while paused or with inputs off,
 * and mirrors it under reverse gravity. It then applies either the slope-aware roll force or the
 * controller's normal movement. The controller is reached through the machine cached in Init, so
 * Init must run before any other call.
 */
using UnityEngine;
using Rewired;
using Magic.StateMachine;
using System;
using Magic.Helpers;

[Serializable]
public class PlayerState_BigPig_Roll : State 
{
    public float dashCooldown = 0.5f;

    /// <summary>
    /// When true the pig moves with the slope-aware roll force; when false movement is handed to
    /// controllerPlayer.NormalMovement.
    /// </summary>
    public bool rollMovement = true;

    private PlayerStateMachine_Generic playerStatemachine;

    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;

        base.Init();
    }

    public override void Enter()
    {
        // Gives turning, flipping and inputs back and clears any pending U-turn, for example when
        // the slide state returns here.
        playerStatemachine.controller.CanPerformUturn = true;
        playerStatemachine.controller.CanFlipCharacter = true;
        playerStatemachine.controller.PerformUturn = 0;
        playerStatemachine.controller.EnableInputs = true;
        


        base.Enter();
    }
    public override void UpdateState()
    {
        playerStatemachine.controller.UpdateJump(1);

        if (!playerStatemachine.controller.transformationManager.IsInTransitionTransform_In && !playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out)
        {
            playerStatemachine.controller.Fight.AttackColliderOn(false, false);
        }

        if (playerStatemachine.controller.EnableInputs == true)
        {
            // A jump needs ground contact or a remaining air jump. Returning right after
            // PerformJump skips base.UpdateState for that frame.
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
        // Paused time or an open pause menu zeroes the input, so the pig stops being driven.
        float horizontal = PauseManager.IsTimePaused || PlayerUI.IsPauseMenuShown ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;

        // Bit mask of the controller's ground layer and OnlyPlayerGround. For example, layers 8
        // and 9 give 256 | 512 = 768.
        int layerGround = 1 << playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround");

        // Under the reverse-gravity rule the input is mirrored, unless the global setting already
        // inverts inputs in that mode.
        if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) && !GlobalGameParam.singleton.inversedInputInInvGrav)
        {
            horizontal *= -1;
        }

        if (playerStatemachine.controller.EnableInputs == false)
        {
            horizontal = 0;
        }
        else
        {
            // Facing follows the input only while inputs are enabled.
            playerStatemachine.controller.MeshDirectionChoose(horizontal);
        }


        if (rollMovement == true)
        {
            RollMovement(horizontal, layerGround);
        }
        else
        {
            playerStatemachine.controllerPlayer.NormalMovement(horizontal, layerGround);
        }
        // Hollywood mode is forced off on every physics step, and all physics colliders are
        // re-enabled as solid rather than trigger colliders.
        if (playerStatemachine.controllerPlayer.HollywoodMode)
        {
            playerStatemachine.controllerPlayer.HollywoodMode = false;
        }

        playerStatemachine.controllerPlayer.EnableAllPhysCol();
        playerStatemachine.controllerPlayer.SetAllPhysColAsTrigger(false);

        base.FixedUpdateState();
    }

    private void RollMovement(float horizontal, int layerGround)
    {
        bool run = true;

        // Always moves at run speed and uses a 20-unit raycast with the controller's slope
        // compensation settings.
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
        // Eases DesiredSpeedX toward |horizontal| at t = fixedDeltaTime * 15. With a 0.02 s step
        // that is 0.3, so going from 0 toward 1 yields 0.3 after the first step.
        playerStatemachine.controller.DesiredSpeedX = Mathf.Lerp(playerStatemachine.controller.DesiredSpeedX, Mathf.Abs(horizontal), Time.fixedDeltaTime * 15f);
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void FixedUpdatePlayerIAState()
    {
        // An AI-driven player runs the AI's normal behaviour before the base step.
        playerStatemachine.controller.playerAI.NormalAIBehavior();
        base.FixedUpdatePlayerIAState();
    }
}
