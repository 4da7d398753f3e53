/*
 * Chases the closest player each physics step, aiming at its root bone, and decides whether to
 * give up, attack or keep chasing. TargetLost follows when there are no players or no closest one,
 * when IsTargetSameSideOfWall reports true, when the target is beyond maxDistanceVisibility, or
 * when a raycast check fails. A squared distance under the start-attack radius leads to
 * FightGoNearPlayer. Both transitions are suppressed while an Attack state is active. Enter,
 * UpdateState and Exit only defer to the base class.
 */
using System;
using System.Collections.Generic;
using VelveTec;
using UnityEngine;
public class EnemyGroundGoToTargetState : Magic.StateMachine.State
{
    /// <summary>
    /// Refilled by GetplayersList on every physics step.
    /// </summary>
    private List<Custom2DController> playersList;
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
        controller.GetplayersList(ref playersList);
        if (playersList.Count <= 0 && !StateMachine.IsStateActive("Attack"))
        {
            StateMachine.TransitionTo("TargetLost");
            return;
        }
        
        //get closest...
        Custom2DController closestController = TordeLinGeometry.GetClosestController(playersList, controller.transform.position);
        if (!closestController && !StateMachine.IsStateActive("Attack"))
        {
            StateMachine.TransitionTo("TargetLost");
            return;
        }
        
        // No closest player while an attack runs: the chase decisions are skipped for this step.
        if (!closestController)
        {
            base.FixedUpdateState();
            return;
        }
        
        Vector3 targetPos = closestController.GetRootBonePosition();

        controller.SetTarget(targetPos);

        //trop loin ou lost of visibility ?
        if ((controller.IsTargetSameSideOfWall(targetPos)) ||
            (Vector2.SqrMagnitude(targetPos - controller.transform.position)) >
            controller.maxDistanceVisibility * controller.maxDistanceVisibility
            || (controller.rayCastForDetection &&
                !VisibilityUtility.IsTargetVisible(
                    targetPos + GlobalParam.GlobalGameParam.entityPositionToCenter,
                    controller.raycastsOrigin.position, controller.maxDistanceVisibility,
                    (1 << controller.groundLayer))))
        {
            // While Attack is active, a lost target does not interrupt it, and execution falls
            // through to the distance test.
            if (!StateMachine.IsStateActive("Attack"))
            {
                StateMachine.TransitionTo("TargetLost");
                return;
            }
        }

        // Distances are compared squared. A negative override selects the global distance; an
        // override of 3 triggers the attack when the squared distance is under 9, that is, closer
        // than 3 units.
        float distance = Vector2.SqrMagnitude((targetPos - controller.transform.position));
        if ((controller.overrideDistanceEnemiesStartAttack < 0 &&
             distance < GlobalParam.GlobalGameParam.distanceEnemiesStartAttack *
             GlobalParam.GlobalGameParam.distanceEnemiesStartAttack)
            || controller.overrideDistanceEnemiesStartAttack >= 0 &&
            Vector2.SqrMagnitude((targetPos - controller.transform.position)) <
             (controller.overrideDistanceEnemiesStartAttack * controller.overrideDistanceEnemiesStartAttack))
        {
            if (!StateMachine.IsStateActive("Attack"))
            {
                StateMachine.TransitionTo("FightGoNearPlayer");
                return;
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
