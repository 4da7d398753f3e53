/*
 * Turns the current target into flying movement. Each fixed step, unless the enemy is dead or in a
 * "Hit" animation, it reads the horizontal and vertical directions toward the target. It sends
 * them with the walk and run limits to MovementUtility.AddForceXY, then orients the sprite. The
 * machine registers it as parent of the fight, idle, target-lost and go-to-target states.
 */
using System;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;
using UnityEngine.Serialization;

public class EnemyFlyingNormalMovement : State
{
    private AI2DController controller;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // While dead or hit, no force is applied and the sprite direction is left as it is.
        if (controller.IsDead)
        {
            return;
        }

        if (controller.IsAnimatorStateWithTagActive("Hit"))
        {
            return;
        }

        float horizontal = 0f;
        float vertical = 0f;
        // Without a target, or while movement choice is disabled, horizontal stays 0 and only
        // ChooseSpriteDirection runs.
        if (controller.GetHasTarget() &&
            controller.CanChooseToMove)
        {
            //we decrease the speed when the enemy goes backwards
            float xForceRatio = 1;
            controller.Direction = controller.GetDirectionToTarget();
            
            horizontal = controller.Direction;
            vertical = controller.GetYDirectionToTarget();
            float backForceRatio = 1f;
            // The move is treated as backwards when the facing differs from the direction to the
            // target. Example: backwardSpeedRatio 0.5 with RunSpeed 10 gives a run speed of 5. The
            // vertical limit maxSpeedY is never reduced.
            if (controller.GetSpriteDirection() != controller.Direction)
            {
                backForceRatio = GlobalParam.GlobalGameParam.backwardSpeedRatio;
            }

            MovementUtility.FlyingMovementParameters flyingMovementParam = new MovementUtility.FlyingMovementParameters();
            flyingMovementParam.horizontal = horizontal;
            flyingMovementParam.vertical = vertical;
            flyingMovementParam.controller = StateMachine.controllerAI;
            // Which set of speeds applies depends on the run flag, which the fight state turns on
            // in Enter and off in Exit.
            flyingMovementParam.run = controller.GetRun();
            flyingMovementParam.rigidB2D = controller.RigidB2D;
            flyingMovementParam.runSpeed = controller.RunSpeed * backForceRatio;
            flyingMovementParam.maxRunSpeedX = controller.MaxRunSpeedX * backForceRatio * xForceRatio;
            flyingMovementParam.maxSpeedY =controller.maxSpeedY;
            flyingMovementParam.maxWalkSpeedX = controller.MaxWalkSpeedX * backForceRatio * xForceRatio;
            flyingMovementParam.walkSpeed = controller.WalkSpeed * backForceRatio;

            MovementUtility.AddForceXY(ref flyingMovementParam, controller.debugDraws);

        }


        controller.ChooseSpriteDirection(horizontal);

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        
    }
}
