/*
 * Wraps the ground enemy's fight sub-states. On entry it finds the EnemyFight component in the
 * parent hierarchy and starts the fight, and on exit it stops that same fight. Each physics step
 * it first checks whether the closest player is lost and then whether reinforcements should spawn.
 * Either check can cause a transition.
 */
using System.Collections.Generic;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;

public class EnemyGroundFightGeneralState : State
{
    AI2DController controller;
    EnemyFight fight;

    List<Custom2DController> playersList;

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }
    public override void Enter()
    {
        // The list is filled by reference and is fetched again in every CheckTargetLost call.
        controller.GetplayersList(ref playersList);
        fight = controller.gameObject.GetComponentInParent<EnemyFight>();
        fight.StartFight();
        fight.GenerateRandomXValue();
        controller.SetAlwaysFace(true);
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        CheckTargetLost();
        SpawnEnemies();

        base.FixedUpdateState();
    }

    private void SpawnEnemies()
    {
        if (controller.canSpawnEnemies)
        {
            // With spawnOnlyOnce the flag is set before the transition, so "Spawn" is entered at
            // most once.
            if (controller.spawnOnlyOnce)
            {
                if (controller.AlreadySpawnedEnemies)
                    return;

                controller.AlreadySpawnedEnemies = true;
                StateMachine.TransitionTo("Spawn");
            }
            else
            {
                // The first spawn happens at once; later ones wait for the cooldown. Example: with
                // a 5-second cooldown and a 0.02 fixed step, that is 250 steps of this state.
                if (!controller.AlreadySpawnedEnemies || controller.TimeSinceLastSpawning >= controller.SpawningCooldown)
                {
                    controller.AlreadySpawnedEnemies = true;
                    controller.TimeSinceLastSpawning = 0;
                    StateMachine.TransitionTo("Spawn");
                }
                else
                {
                    controller.TimeSinceLastSpawning += Time.fixedDeltaTime;
                }
            }
        }
    }

    private void CheckTargetLost()
    {
        controller.GetplayersList(ref playersList);
        var currentTarget = TordeLinGeometry.GetClosestController(playersList, controller.GetPosition());

        // The target can only be lost while one of the two chasing sub-states is active.
        var isChasing = StateMachine.IsStateActive("FightGoNearPlayer") || StateMachine.IsStateActive("FightKeepDistanceFromOthers");

        if (currentTarget && isChasing)
        {
            var cannotAttackThroughWall = controller.tryToAttackThroughWall == false;
            var isSameSideIfWall = controller.IsTargetSameSideOfWall(currentTarget.GetTransformPosition());

            // The target is lost in three cases. One is when attacking through walls is off,
            // IsTargetSameSideOfWall returns true, and there is no AI graph. Another is when the
            // target is farther than maxDistanceVisibility; the squares are compared, so a range
            // of 10 means a squared distance above 100. The last is when a raycast against the
            // ground layer, aimed at the target's centre, cannot see it.
            if ((cannotAttackThroughWall && isSameSideIfWall && (!IAGraph.atLeastOneAiGraphInCurrentMap || !IAGraph.CurrentAIGraph)) ||
                (Vector2.SqrMagnitude(currentTarget.GetTransformPosition() - controller.GetTransformPosition()) > controller.maxDistanceVisibility * controller.maxDistanceVisibility) ||
                (controller.rayCastForDetection && !VisibilityUtility.IsTargetVisible(currentTarget.GetTransformPosition() + GlobalParam.GlobalGameParam.entityPositionToCenter, controller.raycastsOrigin.position, controller.maxDistanceVisibility, 1 << controller.groundLayer)))
            {
                StateMachine.TransitionTo("TargetLost");
            }
        }
    }

    public override void Exit()
    {
        fight.StopFight();
        base.Exit();
    }

    /// <summary>
    /// Ignores every message.
    /// </summary>
    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }
}
