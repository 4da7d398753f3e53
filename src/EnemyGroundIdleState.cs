/*
 * Idle behaviour of a ground enemy: on entry it stops and clears its target, and on each physics
 * step it scans the players list for a reason to act. An ally whose followed ally appears in the
 * list switches to FollowAlly, provided some spawned player is controlled, no attack is running
 * and the AlliesDontCopyShootSpecialRule is inactive. Otherwise the first player that is not in
 * Control, not hidden, passes the wall test and is within maxDistanceVisibility or visible by
 * raycast becomes the target for GoToTarget. This is skipped while FightGeneral is active, and
 * also when enemies are passive and this enemy can be passive.
 */
using System.Collections.Generic;
using System.Linq;
using VelveTec;
using UnityEngine;

public class EnemyGroundIdleState : Magic.StateMachine.State
{
    private AI2DController controller;

    /// <summary>
    /// Refilled by GetplayersList on every physics step.
    /// </summary>
    private List<Custom2DController> playersList;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        controller.SetAlwaysFace(false);
        controller.ResetTarget();
        controller.DesiredSpeedX = 0f;
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        controller.GetplayersList(ref playersList);

        if (playersList != null && controller)
        {
            for (int i = 0; i < playersList.Count; i++)
            {
                // Null or destroyed entries are skipped.
                if (!playersList[i])
                    continue;
                
                // The ally check runs per entry, so following only triggers when the loop reaches
                // the followed ally itself.
                if (controller.GetIsAlly() && PlayerNetSpawner.SpawnedPlayers.Count > 0)
                {
                    if (PlayerNetSpawner.SpawnedPlayers
                            .Where(spw => spw.GetIsControlled())
                            .Count() > 0)
                    {
                        if (playersList[i] == controller.GetAllyToFollow())
                        {
                            if (!controller.stateMachine.IsStateActive("Attack") &&
                                !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType
                                    .AlliesDontCopyShootSpecialRule))
                            {
                                FollowAlly();
                                return;
                            }
                        }
                    }
                }

                if (!playersList[i].stateMachine.IsStateActive("Control") &&
                    !playersList[i].Hidden &&
                    !controller.IsTargetSameSideOfWall(playersList[i].transform.position) &&
                    !StateMachine.IsStateActive("FightGeneral"))
                {
                    if (!EnemiesManager.MyInstance.EnemiesArePassive || !controller.canBePassive)
                    {
                        // Either test is enough: a player inside the radius is detected without
                        // line of sight, and the raycast can still detect one outside it.
                        if (Vector2.SqrMagnitude((Vector2) playersList[i].GetRootBonePosition() -
                                                 (Vector2) controller.transform.position) <
                            controller.maxDistanceVisibility * controller.maxDistanceVisibility
                            || (controller.rayCastForDetection &&
                                VisibilityUtility.IsTargetVisible(playersList[i].GetRootBonePosition() +
                                                                  GlobalParam.GlobalGameParam.entityPositionToCenter,
                                    controller.raycastsOrigin.position, controller.maxDistanceVisibility,
                                    (1 << controller.groundLayer))))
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

    /// <summary>
    /// Builds the follow parameters: double speed, a random tolerance of 1 to 5, an offset 10 to 30
    /// units to the left (a random 12 gives (-22, 0)), a final facing of +1 and the ally's
    /// transform as the target to follow.
    /// </summary>
    void FollowAlly()
    {
        controller.UpdateAllyPosition();
        FastRunTransitionParam param = new FastRunTransitionParam();
        param.speedRatio = 2;
        param.tolerance = UnityEngine.Random.Range(1f, 5f);
        param.target = controller.GetAllyToFollow().GetRootBonePosition();
        param.directionAtEnd = 1;
        param.exitWhenReachingTarget = false;
        param.followOffset = (Vector2.left) * (10f + UnityEngine.Random.Range(0f, 20f));
        param.followTarget = controller.GetAllyToFollow().transform;
        
        StateMachine.TransitionTo("FollowAlly", param);
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }
}
