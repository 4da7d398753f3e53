/*
 * Waits for a player to notice each fixed step, then locks onto them. It scans the fresh player
 * list in order. The first player that exists, is not in the "Control" state and is not hidden
 * qualifies if they are either within the visibility distance or visible by raycast past the
 * ground layer. That player becomes the target and the machine goes to "GoToTarget".
 */
using System;
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;

public class EnemyFlyingIdleState : State
{
    private AI2DController controller;
    private GameObject player;
    private List<Custom2DController> playersList;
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
        // Stops before any list lookup when the state was never initialised with a controller.
        if (controller == null) return;
        
        controller.GetplayersList(ref playersList);
        if (playersList != null && controller)
        {
            for (int i = 0; i < playersList.Count; i++)
            {
                // The distance and raycast tests are joined by OR, so a close player is detected
                // even behind ground. A player that is only visible must pass the raycast within
                // the same maximum distance.
                if (playersList[i] && !playersList[i].stateMachine.IsStateActive("Control") && !playersList[i].Hidden &&
                    (Vector2.SqrMagnitude(playersList[i].GetRootBonePosition() - controller.transform.position) <
                     controller.maxDistanceVisibility * controller.maxDistanceVisibility ||
                     (controller.rayCastForDetection && VisibilityUtility.IsTargetVisible(playersList[i].GetRootBonePosition() + GlobalParam.GlobalGameParam.entityPositionToCenter,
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
