/*
 * Moves explosive enemies toward players and on to their own explosion. Enter reads the size
 * category and random x value from the controller's EnemyFight. Each decision step runs, then a
 * random pause of 0 to 1 s follows before the next. When canGoToKeepDistanceState is set it steers
 * to a fight zone near a player and falls back to FightKeepDistanceFromOthers if there is none;
 * otherwise it heads for the closest player. Waiting to explode starts when a player comes within
 * distanceWhenStartingToExplode or after timBeforeExploseByItself. The Base state's Explose is
 * then called after timeToExplose seconds, or sooner within 2 units. With
 * waitForExplosionIfNearPlayer off it only chases.
 */
using Magic.StateMachine;
using Magic.Helpers;

using UnityEngine;
using VelveTec;
using System.Collections.Generic;
using System;


[System.Serializable]
public class ExplosiveFightGoNearTarget : State
{
    #region Generic Methods

    [Header("Links")]
    public Animator explosiveObjectAnimator;
    /// <summary>
    /// When set, movement goes through fight zones and hands over to FightKeepDistanceFromOthers
    /// when no zone is found.
    /// </summary>
    public bool canGoToKeepDistanceState = false;

    [Header("Wait for explosion near players")]
    public bool waitForExplosionIfNearPlayer = true;
    /// <summary>
    /// Compared with a squared distance, so the default of 5 acts as 25 in squared units.
    /// </summary>
    public float distanceWhenStartingToExplode = 5;
    /// <summary>
    /// Seconds from the start of waiting to the explosion, unless the target comes within 2 units
    /// first.
    /// </summary>
    public float timeToExplose = 2;
    /// <summary>
    /// Seconds after which waiting begins even when no player is near.
    /// </summary>
    public float timBeforeExploseByItself = 5;

    [Header("Behavior")]
    public bool overrideAnims = true;

    private AI2DController controller;

    private EnemyFight fight;
    
    private EnemySizeCategory sizeCategory;
    /// <summary>
    /// Pause left before the next decision step; a new random value of 0 to 1 s is drawn each time
    /// a step runs.
    /// </summary>
    private float waitTime;

    private List<Custom2DController> playersList;
    private bool startedExplosion;
    /// <summary>
    /// Counts physics time, pauses included; it is set to 0 when waiting starts, so from then on it
    /// measures time toward timeToExplose.
    /// </summary>
    private float timeSinceStarted;
    private float randomXValue;
    private EnemyExplosiveBaseState baseState;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        // The Base state must be an EnemyExplosiveBaseState, which provides Explose.
        baseState = (StateMachine.GetState("Base") as EnemyExplosiveBaseState);
        base.Init();
    }

    public override void Enter()
    {
        fight = controller.enemyFight;

        sizeCategory = fight.GetEnemySizeCategory();

        controller.SetRun(false);

        randomXValue = fight.GetRandomXValue();

        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    //The main movement update
    public override void FixedUpdateState()
    {
        timeSinceStarted += Time.fixedDeltaTime;

        // During the pause the rest of the step is skipped, base.FixedUpdateState included.
        if (waitTime > 0)
        {
            waitTime -= Time.fixedDeltaTime;
            return;
        }
        else
        {
            waitTime = UnityEngine.Random.Range(0f, 1f);
        }


        Vector2 nearestTarget = Vector2.zero;

        if (waitForExplosionIfNearPlayer)
        {

            if (canGoToKeepDistanceState)
            {
                if (!startedExplosion)
                {
                    nearestTarget = GoToNearestFightZone(nearestTarget);

                    // The input was Vector2.zero, so an unchanged result means no enabled zone was
                    // found.
                    if (nearestTarget != Vector2.zero)
                    {
                        controller.GetplayersList(ref playersList);
                        Vector2 myPos = controller.transform.position;
                        if (playersList != null && playersList.Count > 0)
                        {
                            nearestTarget = TordeLinGeometry.GetClosestController(playersList, controller.GetPosition()).
                                GetPosition();

                            // The distance is measured to the closest player, not to the zone
                            // target.
                            float distanceSqr = (nearestTarget - myPos).sqrMagnitude;

                            WaitingToExploseIfNear(distanceSqr);
                        }

                    }
                    else
                    {
                        // The target and the zone claim are cleared before handing over.
                        controller.ResetTarget();
                        fight.SetFightZoneTarget(null);
                        StateMachine.TransitionTo("FightKeepDistanceFromOthers");
                        return;
                    }
                }
                else
                {
                    nearestTarget = GoToNearestPlayer();

                    // Once waiting has started, the enemy heads straight for the closest player.
                    if (timeSinceStarted > timeToExplose ||Vector2.Distance(controller.transform.position, nearestTarget)<2)
                    {
                        baseState.Explose();
                    }
                }

            }
            else
            {
                nearestTarget = GoToNearestPlayer();

                if (!startedExplosion)
                {
                    // Squared distance to the player, checked against the squared trigger distance
                    // in WaitingToExploseIfNear.
                    float distanceSqr = (nearestTarget - (Vector2)controller.transform.position).sqrMagnitude;

                    WaitingToExploseIfNear(distanceSqr);
                }
                else if (timeSinceStarted > timeToExplose || Vector2.Distance(controller.transform.position, nearestTarget) < 2)
                {
                    baseState.Explose();
                }
            }
        }
        else
        {
            GoToNearestPlayer();
        }

        base.FixedUpdateState();
    }

    private void WaitingToExploseIfNear(float distanceSqr)
    {
        // Example: with distanceWhenStartingToExplode at 5, a squared distance of 16 (4 units)
        // starts waiting, but 30 does not.
        if (timeSinceStarted > timBeforeExploseByItself || distanceSqr < distanceWhenStartingToExplode * distanceWhenStartingToExplode)
        {
            startedExplosion = true;
            timeSinceStarted = 0f;

            controller.SetRun(true);

            explosiveObjectAnimator.Play("WaitingToExplose");
            // The enemy crossfades over 1 s, while the explosive object's animator jumps straight
            // to the same state.
            controller.AnimatorCrossFade("WaitingToExplose", 1f);
        }
    }

    private Vector2 GoToNearestFightZone(Vector2 target)
    {
        FightZone nearestZone = VisibilityUtility.GetBestFightZone(controller, fight, sizeCategory, randomXValue);

        if (nearestZone != null && nearestZone.enabled)
        {
            // Checks whether the spot randomXValue away from the zone along targetDirection still
            // lies further along that direction than the enemy.
            if (Mathf.Sign(nearestZone.position.x + nearestZone.targetDirection * randomXValue - controller.transform.position.x)
                            == Mathf.Sign(nearestZone.targetDirection))
            {
                if (controller.characterCollider)
                {
                    // With characterCollider set, the enemy targets its own position.
                    target = controller.transform.position;
                }
                else
                {
                    // Otherwise the target is that spot, pushed further along targetDirection by
                    // the player's xOffsetOtherEnemiesAttackDistance.
                    target = nearestZone.position + Vector2.right * (nearestZone.targetDirection * randomXValue) +
                                nearestZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * nearestZone.targetDirection;
                }
            }
            else
            {
                // When the enemy is past the spot, the target is pulled back by
                // offsetRecalibration; for example, zone x 0, direction 1, randomXValue 3,
                // recalibration 1 and offset 0 give x 2.
                target = nearestZone.position + Vector2.right * (nearestZone.targetDirection * randomXValue) +
                                          Vector2.right * -nearestZone.targetDirection * sizeCategory.offsetRecalibration +
                                          nearestZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * nearestZone.targetDirection;
            }

            RandomJump(target);

            controller.CanChooseToMove = true;

            controller.SetTarget(target);
            // Registers the chosen zone with EnemyFight; it is cleared again before switching to
            // FightKeepDistanceFromOthers.
            fight.SetFightZoneTarget(nearestZone);

            // Faces the zone's player rather than the target point.
            controller.SetFaceTarget(nearestZone.associedPlayer.transform.position);
        }


        return target;
    }

    private void RandomJump(Vector2 target)
    {
        // Jumps with chance randomlyJumpRatioWhenRunning per call, only when grounded and not
        // already jumping, and only beyond twice rangeX horizontally, so rangeX 1.5 needs more
        // than 3 units.
        if (controller.randomlyJumpRatioWhenRunning > 0f && UnityEngine.Random.Range(0f, 1f) < controller.randomlyJumpRatioWhenRunning && controller.IsGrounded && !controller.IsJumping)
        {
            if (Mathf.Abs(target.x - controller.transform.position.x) > 2 * sizeCategory.rangeX)
            {
                controller.PerformJump();
            }
        }
    }

    private Vector3 GoToNearestPlayer()
    {
        controller.SetRun(true);

        controller.GetplayersList(ref playersList);


        // Movement is turned back on except while BouncingToIdle is playing.
        if (!controller.IsAnimatorStateWithNameActive("BouncingToIdle"))
        {
            controller.CanChooseToMove = true;
        }


        Vector2 myPos = controller.transform.position;
        // With no players the enemy's own position is returned, which callers read as a distance
        // of 0.
        Vector2 nearestTarget = myPos;
        if (playersList != null && playersList.Count > 0)
        {
            nearestTarget = TordeLinGeometry.
                        GetClosestController(playersList, controller.GetPosition()).GetPosition();
            RandomJump(nearestTarget);
            controller.SetTarget(nearestTarget);
            controller.SetFaceTarget(nearestTarget);
        }


        return nearestTarget;
    }
    #endregion

    public override void Exit()
    {
        // Running is switched off on leaving, whether it was set in WaitingToExploseIfNear or
        // GoToNearestPlayer.
        controller.SetRun(false);

        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }

    public override bool CanExitState(string tag)
    {
        return base.CanExitState(tag);
    }
}
