/*
 * Handles an enemy that lost its target: each fixed step it either gives up, returning to
 * NormalMovement after 2 seconds or once within 0.1 horizontally of the last target point, or
 * picks the first player in list order who can be seen again and moves to GoToTarget with that
 * player's root bone position.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;
using System.Collections.Generic;

public class EnemyGroundTargetLostState : State
{
    private AI2DController controller;
    private const float MIN_DIST_LOST = 0.1f;
    private const float MAX_TIME_LOST = 2f;
    private float timeSinceLost;
    /// <summary>
    /// Filled by GetplayersList each fixed step.
    /// </summary>
    private List<Custom2DController> playersList;

    public EnemyGroundTargetLostState()
    {

    }

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }

    public override void Enter()
    {
        timeSinceLost = 0;
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        timeSinceLost += Time.fixedDeltaTime;
        controller.GetplayersList(ref playersList);

        if (controller)
        {
            // Only horizontal distance counts, so an enemy directly above or below the target
            // point also gives up.
            if (timeSinceLost > MAX_TIME_LOST || (Mathf.Abs(controller.transform.position.x - controller.CurrentTarget.x) <= MIN_DIST_LOST))
            {
                // go back to normal movement
                controller.ResetTarget();
                StateMachine.TransitionTo("NormalMovement");
                return;
            }
            else
            {
                for (int i = 0; i < playersList.Count; i++)
                {
                    // Players in the Control state, hidden players, and players for which
                    // IsTargetSameSideOfWall returns true are skipped.
                    if (!playersList[i].stateMachine.IsStateActive("Control") && playersList[i].Hidden == false && !controller.IsTargetSameSideOfWall(playersList[i].GetRootBonePosition()))
                    {
                        // Squared distances avoid a square root: with maxDistanceVisibility 10, a
                        // player whose squared distance is below 100 counts, and so does one
                        // passing the optional raycast check against the ground layer.
                        if ((Vector2.SqrMagnitude((Vector2)playersList[i].GetRootBonePosition() - (Vector2)controller.transform.position) < controller.maxDistanceVisibility * controller.maxDistanceVisibility)
                            || (controller.rayCastForDetection && VisibilityUtility.IsTargetVisible(playersList[i].GetRootBonePosition() + GlobalParam.GlobalGameParam.entityPositionToCenter,
                            controller.raycastsOrigin.position, controller.maxDistanceVisibility, 1 << controller.groundLayer)))
                        {
                            controller.SetTarget(playersList[i].GetRootBonePosition());
                            StateMachine.TransitionTo("GoToTarget");
                            return;
                        }
                    }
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
