/*
 * Chases the closest player while the enemy can still perceive them. Enter fetches the player list
 * once, and every fixed step steers toward the nearest player's root bone. The step hands off to
 * "TargetLost" when there are no players, when the enemy is heading into a wall, when the player
 * is out of range or when the raycast is blocked. It hands off to "FightGoNearPlayer" once the
 * player is within attack-start distance. Neither transition is made while a state tagged "Attack"
 * is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;
using UnityEngine.Serialization;

public class EnemyFlyingGoToTargetState : State
{
    private AI2DController controller;
    private List<Custom2DController> playersList;

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }
    
    public override void Enter()
    {
        // The list reference is filled only here; FixedUpdateState reads it without fetching it
        // again.
        controller.GetplayersList(ref playersList);
        
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {

        if (playersList.Count <= 0)
        {
            if (!StateMachine.IsStateActive("Attack"))
            {
                StateMachine.TransitionTo("TargetLost");
            }
            return;
        }
        Custom2DController player =
            VelveTec.TordeLinGeometry.GetClosestController(playersList, controller.transform.position);
        Vector3 target = player.GetRootBonePosition();
        controller.SetTarget(target);

        // Distances are compared in squares. The raycast test runs only when rayCastForDetection
        // is set, and only the ground layer can block it.
        if (controller.IsGoingToWall() ||
            Vector2.SqrMagnitude(player.GetRootBonePosition() - controller.transform.position) >
            controller.maxDistanceVisibility * controller.maxDistanceVisibility ||
            (controller.rayCastForDetection && !VisibilityUtility.IsTargetVisible(player.GetRootBonePosition() + GlobalParam.GlobalGameParam.entityPositionToCenter,
                controller.raycastsOrigin.position, controller.maxDistanceVisibility, 
                1 << controller.groundLayer)))
        {
            if (!StateMachine.IsStateActive("Attack"))
            {
                StateMachine.TransitionTo("TargetLost");
            }
            return;
        }
        // A negative override means the global start distance is used. Example: override -1 and
        // global distance 6 start the fight when the squared distance is below 36. Override 3
        // needs a squared distance below 9.
        if ((controller.overrideDistanceEnemiesStartAttack < 0 && Vector2.SqrMagnitude(target - controller.transform.position) <
                 GlobalParam.GlobalGameParam.distanceEnemiesStartAttack *
                 GlobalParam.GlobalGameParam.distanceEnemiesStartAttack)
            || (controller.overrideDistanceEnemiesStartAttack >= 0 && Vector2.SqrMagnitude(target - controller.transform.position) <
                controller.overrideDistanceEnemiesStartAttack *
                controller.overrideDistanceEnemiesStartAttack))
        {
            if (!StateMachine.IsStateActive("Attack"))
            {
                StateMachine.TransitionTo("FightGoNearPlayer");
            }
            return;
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
