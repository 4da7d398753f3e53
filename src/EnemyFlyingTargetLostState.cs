/*
 * Keeps the enemy heading for the last known target after losing sight of the player. Each fixed
 * step it refreshes the player list and counts time. It gives up, resetting the target and going
 * to "NormalMovement", when the enemy is heading into a wall, after 2 s, or when it is within 0.1
 * of the target horizontally. Otherwise the first visible, unhidden and uncontrolled player on the
 * same side of any wall sends it back to "GoToTarget".
 */
using System;
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;

public class EnemyFlyingTargetLostState : State
{
    private AI2DController controller;
    
    //We consider the point reached when distance is less than this value
    const float MIN_DIST_LOST = 0.1f;
    //Max time where the enemy will go to last target without seeing the player
    const float MAX_TIME_LOST = 2f;
    private float timeSinceLost = 0;
    private List<Custom2DController> playersList;

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }

    public override void Enter()
    {
        // The timer restarts on each entry, so every loss gets the full 2 s.
        timeSinceLost = 0;
        
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        controller.GetplayersList(ref playersList);
        
        // With a fixed step of 0.02 s, the limit is passed after roughly 100 steps.
        timeSinceLost += Time.fixedDeltaTime;
        
        if (controller)
        {
            //Reset when we're close to the target
            if (controller.IsGoingToWall() || timeSinceLost > MAX_TIME_LOST ||
                Mathf.Abs(controller.transform.position.x - controller.CurrentTarget.x) <= MIN_DIST_LOST)
            {
                controller.ResetTarget();
                StateMachine.TransitionTo("NormalMovement");
                return;
            }
            //but go back to player if we can see it
            for (int i = 0; i < playersList.Count; i++)
            {
                // Unlike the idle state's check, a player across a wall is not picked up, even
                // when close.
                if (!playersList[i].stateMachine.IsStateActive("Control") && !playersList[i].Hidden &&
                    !controller.IsTargetSameSideOfWall(playersList[i].GetRootBonePosition()) &&
                    (Vector2.SqrMagnitude(playersList[i].GetRootBonePosition() - controller.transform.position) <
                     controller.maxDistanceVisibility * controller.maxDistanceVisibility 
                     || (controller.rayCastForDetection && VisibilityUtility.IsTargetVisible(playersList[i].GetRootBonePosition() + GlobalParam.GlobalGameParam.entityPositionToCenter,
                             controller.raycastsOrigin.position, controller.maxDistanceVisibility,
                             1 << controller.groundLayer))))
                {
                    controller.SetTarget(playersList[i].GetRootBonePosition());
                
                    StateMachine.TransitionTo("GoToTarget");
                    return;
                }
            }
        }
        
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
