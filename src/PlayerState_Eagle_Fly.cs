/*
 * Defines the eagle's flight state and a small state machine that uses it. While inputs are
 * enabled and the game is not paused, the jump button triggers infinite jumps, and the attack and
 * heavy-attack buttons trigger attacks when PVPCanMoveHit allows. Physics steps apply horizontal
 * running force through MovementUtility.AddForceX, without the raycast and slope settings the pig
 * roll states pass. PlayerStateMachine_Eagle builds its tree at start, with normalBehavior under
 * baseState holding an attack state and the fly state named NormalMovement. It then starts in
 * NormalMovement.
 */
using System;
using Magic.StateMachine;
using UnityEngine;
using Rewired;
using Magic.Helpers;

public class PlayerState_Eagle_Fly : State
{
    private PlayerStateMachine_Generic playerStatemachine;

    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;

        base.Init();
    }

    public override void Enter()
    {
        base.Enter();
    }

    public override void UpdateState()
    {
        playerStatemachine.controller.UpdateJump(1);

        if (playerStatemachine.controller.EnableInputs == true)
        {
            if (!PauseManager.IsPaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
            {
                // Unlike the ground states, a jump here needs neither ground contact nor a
                // remaining air jump.
                playerStatemachine.controller.PerformInfiniteJump();
            }

            if (!PauseManager.IsPaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.attack, DisabledType.none)
                && playerStatemachine.controller.PVPCanMoveHit)
            {
                // The second argument selects the heavy attack. The two checks are independent, so
                // both attacks can fire in the same frame.
                playerStatemachine.controller.FightP.PerformAttack(false, false);
            }

            if (!PauseManager.IsPaused && playerStatemachine.controller.inputHandler.GetInputValue(InputType.heavyAttack, DisabledType.none)
                && playerStatemachine.controller.PVPCanMoveHit)
            {
                playerStatemachine.controller.FightP.PerformAttack(false, true);
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // Checks PauseManager.IsPaused, whereas the pig states check IsTimePaused.
        float horizontal = PauseManager.IsPaused ? 0 : playerStatemachine.controller.inputHandler.data.horizontal;

        int layerGround = 1 << playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround");

        if(playerStatemachine.controller.EnableInputs == false)
        {
            horizontal = 0;
        }
        NormalMovement(horizontal, layerGround);
        base.FixedUpdateState();
    }

    private void NormalMovement(float horizontal, int layerGround)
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
        };

        // Only basic run and walk values are passed; no raycast or slope parameters are set.
        MovementUtility.AddForceX(ref parameters, playerStatemachine.controller.debugDraws, layerGround, playerStatemachine.controller.IsGrounded);
    }

    public override void Exit()
    {
        base.Exit();
    }
    public override void ReceiveMessage(Enum enumValue, object value)
    {
        base.ReceiveMessage(enumValue);
    }
}

public class PlayerStateMachine_Eagle : PlayerStateMachine_Generic
{
    /// <summary>
    /// Both states are constructed here, so they need no serialized setup.
    /// </summary>
    PlayerState_Eagle_Fly fly = new PlayerState_Eagle_Fly();
    PlayerState_Attack attack = new PlayerState_Attack();

    public override void StartStateMachine()
    {
        base.StartStateMachine();

        // Fetched unconditionally, after the base start has run.
        controller = GetComponent<PlayerControllerCustom>();

        baseState.AddChild(normalBehavior);

        normalBehavior.AddChild(attack);
        normalBehavior.AddChild(fly, "NormalMovement");


        // Runs after the tree is built, so that NormalMovement can be found.
        InitStateMachine("NormalMovement");
    }
}
