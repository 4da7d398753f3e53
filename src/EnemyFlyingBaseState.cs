/*
 * Acts as the parent state for flying enemies: Enter marks the controller as not grounded, and
 * each physics step after base.FixedUpdateState it applies CustomGravity to vertical speed only
 * while a Hit-tagged animator state is active.
 */
using Magic.StateMachine;
using Magic.Helpers;
using UnityEngine;
using VelveTec;


/* State machine parent behavior used to set the isGrounded variable to false.*/
public class EnemyFlyingBaseState : State
{

    #region Generic Methods

    //Custom controller describing the AI behavior.
    private AI2DController controller;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        StateMachine.name = "EnemyFlyingBaseState";
        base.Init();

    }

    public override void Enter()
    {
        controller.SetIsGrounded(false);

        base.Enter();
    }

    public override void UpdateState()
    {

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();

        if (controller.IsAnimatorStateWithTagActive("Hit"))
        {
            // Gravity is subtracted and clamped to plus or minus maxSpeedY; for example, vy 1 with
            // CustomGravity 0.5 and maxSpeedY 10 gives 0.5.
            controller.RigidB2D.velocity = new Vector2(controller.RigidB2D.velocity.x, Mathf.Clamp(controller.RigidB2D.velocity.y-controller.CustomGravity,-controller.maxSpeedY, controller.maxSpeedY));
        
        }
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }
    #endregion
}
