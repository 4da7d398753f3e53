/*
 * A flee state for a ground-and-air enemy. On entry it clears its fight zone, turns on running,
 * and computes a single target distanceFromPlayer units from the closest player, on the enemy's
 * side of that player. When an AI graph exists, the target is replaced by the next graph point.
 * Each physics step it leaves for "NormalMovement" if no player is usable, pauses during Hit
 * animations and may jump at random. It takes off into the air chase after maxTimeInState, within
 * 1 unit horizontally of the target, or at a wall.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.StateMachine;
using Magic.Helpers;
using Magic.Visual;
using VelveTec;
using System;


[System.Serializable]
public class Enemy_GroundAndAir_RunFarFromPlayers : State
{
    //AI components  
    private AI2DController controller;
    private EnemyFight fight;
    private EnemySizeCategory sizeCategory;
    /// <summary>
    /// Seconds in this state before the enemy gives up running and takes off.
    /// </summary>
    public float maxTimeInState = 5f;
    public float distanceFromPlayer = 25f;
    /// <summary>
    /// Computed once in Enter and never refreshed while the state runs.
    /// </summary>
    private Vector3 myTarget;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
        return;
    }
   
    public override void Enter()
    {
        fight = controller.enemyFight;
        sizeCategory = fight.GetEnemySizeCategory();
        fight.SetFightZoneTarget(null);
        //the enemy run
        controller.SetRun(true);
        controller.SetAlwaysFace(false);
        myTarget = FindTarget();
        controller.CanChooseToMove = true;
        controller.SetTarget(myTarget);
        controller.SetFaceTarget(myTarget);
        base.Enter();
        return;
    }
    public override void UpdateState()
    {
        base.UpdateState();
    }
    public Vector3 FindTarget()
    {
        // Stays at the origin when no player controller is found.
        Vector3 myTarget = Vector3.zero;
        List<Custom2DController> playerControllers = null;
        controller.GetplayersList(ref playerControllers);
        // Uses Unity's object truth test on the first entry, so a destroyed first player skips the
        // search.
        if (playerControllers.Count > 0 && playerControllers[0])
        {
            Custom2DController fountPlayerController = TordeLinGeometry.GetClosestController(playerControllers, (Vector2)controller.transform.position);
            if (fountPlayerController)
            {
                Vector2 awayDirection = fountPlayerController.GetPosition() - controller.GetPosition();
                // The direction points from the enemy to the player, so subtracting it places the
                // target on the enemy's side. For example, player (10,0), enemy (4,0) and distance
                // 25 give (-15,0).
                myTarget = fountPlayerController.GetRigidPosition() - awayDirection.normalized * distanceFromPlayer;
                if (IAGraph.atLeastOneAiGraphInCurrentMap && IAGraph.CurrentAIGraph == null)
                {
                    // With no current graph, the flag is cleared and the unrouted point is
                    // returned.
                    IAGraph.atLeastOneAiGraphInCurrentMap = false;
                    return myTarget;
                }
                else if (IAGraph.atLeastOneAiGraphInCurrentMap && IAGraph.CurrentAIGraph != null)
                {
                    float distanceFromGoalPos = controller.GetDistanceToTarget(myTarget);
                    if (distanceFromGoalPos > sizeCategory.distanceWhenStartSlowing)
                    {
                        // Only the first hop is taken, because the target is not recomputed.
                        // Reaching that graph point counts as arriving and triggers takeoff.
                        Graph2D myGraph = IAGraph.CurrentAIGraph.myGraph;
                        List<Vector2> vector2List = myGraph.GetPointsWorldSpace2D();
                        Graph2DPoint goalPoint = myGraph.points[MagicPath.GetIndexOfClosest(vector2List, myTarget)];
                        Graph2DPoint enemyPoint = myGraph.points[MagicPath.GetIndexOfClosest(vector2List, (Vector2)controller.GetPosition() + controller.visualCenterOffset)];
                        if (goalPoint != enemyPoint)
                        {
                            Graph2DPoint point = IAGraph.CurrentAIGraph.myGraph.GetNextPoint(enemyPoint, goalPoint, controller.GetPosition());
                            myTarget = myGraph.transform.TransformPoint(point.localPosition);
                        }
                    }
                    //Another check : if it require to fall from a platform we fall
                    Vector3 destination = myTarget - controller.GetPosition();
                    if (destination.y < 0f && Mathf.Abs(destination.y) > sizeCategory.distanceWhenStartSlowing)
                    {
                        // Drops through a one-way platform when the target sits far enough below.
                        controller.FallFromOnWayPlatform();
                    }
                }
            }
        }
        return myTarget;
    }
    public override void FixedUpdateState()
    {
        // True unless some player is both visible and generating fight zones.
        bool allInstbles = true;
        for (int j = 0; j < EnemiesManager.MyInstance.playersList.Count; j++)
        {
            if (!EnemiesManager.MyInstance.playersList[j].Invisible && EnemiesManager.MyInstance.playersList[j].GenerateFightZones)
            {
                allInstbles = false;
                break;
            }
        }
        if (allInstbles || EnemiesManager.MyInstance.EnemiesArePassive && controller.canBePassive)
        {
            StateMachine.TransitionTo("NormalMovement",null);
            return;
        }
        // While a Hit-tagged animation plays, jumping and takeoff wait.
        if (controller.IsAnimatorStateWithTagActive("Hit"))
            return;

        //Random jump if in ground state
        if (controller.randomlyJumpRatioWhenRunning > 0f)
        {
            // For example, a ratio of 0.02 gives about a 2% chance per physics step, subject to
            // the grounded and animation checks.
            if (UnityEngine.Random.Range(0f, 1f) < controller.randomlyJumpRatioWhenRunning)
            {
                if (controller.IsGrounded && !controller.IsJumping)
                {
                    if (!controller.IsAnimatorStateWithNameActive("Walk_Run") || (!controller.IsAnimatorStateWithNameActive("Landing") && !controller.IsAnimatorStateWithNameActive("Falling")))
                    {
                        controller.PerformJump();
                    }

                }
            }
        }
        // timeSinceInState comes from the base state. Any of the three conditions hands control to
        // the air chase.
        if (timeSinceInState > maxTimeInState || controller.GetXDistanceToTarget(myTarget) < 1f || controller.WallFront)
        {
            GoToAir();
            return;
        }
        base.FixedUpdateState();
        return;
    }

    private void GoToAir()
    {
        // Same takeoff sequence as the ground chase: no U-turn for one second, the GroundToFly
        // animation, then the air state.
        controller.NoUturnTime = 1f;
        controller.AnimatorPlay("GroundToFly");
        controller.stateMachine.TransitionTo("GroundAir_AirToTarget",null);
    }

    public override void Exit()
    {
        // Running is turned off on exit because Enter turned it on.
        controller.SetRun(false);
        base.Exit();
        return;
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {

        return;
    }
}
