/*
 * Each fixed step, unless the enemy is dead, runs ground walking with cliff detection when it is
 * neither flying nor in an active Attack state, and marks backward walking whenever its movement
 * direction differs from its facing.
 */
using System;
using Magic.StateMachine;
using Magic.Helpers;

public class EnemyGroundNormalMovement : State
{
    private AI2DController controller;
    /// <summary>
    /// When true, the fixed step skips walking but still updates BackwardWalk.
    /// </summary>
    public bool IsFlying { get; set; }
    public EnemyGroundNormalMovement()
    {

    }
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
        // groundLayer is a layer index, turned into a single-bit mask for NormalMovement.
        int mask = 1 << controller.groundLayer; ;

        if (controller.IsDead)
            return;

        if (!IsFlying && !StateMachine.IsStateActive("Attack"))
        {
            controller.ComputeNearCliff();
            controller.NormalMovement(mask, 1, -1);
        }

        controller.BackwardWalk = controller.Direction != controller.GetSpriteDirection();

        base.FixedUpdateState();
    }


    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value = null)
    {
    }
}
