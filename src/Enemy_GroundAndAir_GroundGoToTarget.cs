/*
 * A ground fight state that runs an enemy to a slot beside a player's fight zone. It also lets the
 * enemy switch to "Defend" when a player attacks. On each physics step it leaves for normal
 * movement if no player is usable. It then tries attacks and special behaviors, takes off to the
 * air state at walls or cliffs, may jump at random, and picks the best fight zone. The slot point
 * is routed through the current AI graph when one exists. The result is written to the controller
 * as move and face targets and to EnemyFight as the reserved zone. The player-attack listener is
 * added in Init only when randomlyDefend is above zero.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.StateMachine;
using Magic.Visual;
using Magic.Helpers;
using VelveTec;
using System;

[System.Serializable]
public class Enemy_GroundAndAir_GroundGoToTarget : State
{
    //AI components  
    private AI2DController controller;
    private EnemyFight fight;
    private EnemySizeCategory sizeCategory;
    private float randomXValue;
    /// <summary>
    /// When true, the enemy backs off to "FightKeepDistanceFromOthers" once the first listed player
    /// is nearer than rangeX - offsetRecalibration - randomXMaxChange.
    /// </summary>
    public bool keepFarFromPlayer = false;
    /// <summary>
    /// Countdown in physics seconds between fight-zone re-evaluations. Each new wait is drawn from
    /// 0 to maxWaitingTime.
    /// </summary>
    private float waitTime = 0f;
    public float maxWaitingTime = 0.1f;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        // Defending is only wired up for enemies with a non-zero random defend chance.
        if (controller.FightE.randomlyDefend > 0f)
        {
            EventManager.AddListener(CustomMessage.PlayerAttack, OnPlayerAttack);
        }
        base.Init();
        return;
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
        // Removal also runs for instances that never subscribed.
        EventManager.RemoveListener(CustomMessage.PlayerAttack, OnPlayerAttack);
        return;
    }

    /// <summary>
    /// Expects the attacking player's position as a Vector3 in sender; any other sender type leaves
    /// the enemy as it is.
    /// </summary>
    public void OnPlayerAttack(object sender)
    {
        if (controller == null || controller.RigidB2D == null)
        {
            // Unsubscribes itself once the controller or its rigidbody is gone, so later
            // broadcasts stop reaching this state.
            EventManager.RemoveListener(CustomMessage.PlayerAttack, OnPlayerAttack);
            return;
        }

        // Counts as frozen only when the constraints equal exactly rotation plus X and Y position
        // freezes, or "Stun" is active, or the controller reports Frozen.
        bool frozen = controller.RigidB2D.constraints == (RigidbodyConstraints2D.FreezeRotation
        | RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezePositionY) || controller.stateMachine.IsStateActive("Stun") || controller.Frozen;

        // Defending is considered only while this state, "Attack" or "FightKeepDistanceFromOthers"
        // is active, or while frozen or in a Hit-tagged animation.
        bool canDefend = isActive|| controller.stateMachine.IsStateActive("Attack") || frozen || controller.IsAnimatorStateWithTagActive("Hit")
        || controller.stateMachine.IsStateActive("FightKeepDistanceFromOthers");

        if (!canDefend)
        {
            return;
        }

        //If IsAnimatorStateWithTagActive true, the enemy is preparing to attack
        if (controller.IsAnimatorStateWithTagActive("Attack") && controller.GetAnimatorStateTime(false) <= 0.8f && controller.GetAnimatorStateTime(false) >= 0f)
        {
            // Does not interrupt an Attack-tagged animation whose reported state time lies between
            // 0 and 0.8.
            return;
        }
        //Get player position
        if (sender is Vector3)
        {
            // The checks below run in order: facing, range, ability, already defending, random
            // roll. Range is rangeX * 20, so rangeX 1.5 allows 30 units. With randomlyDefend 0.3,
            // about 30% of eligible attacks lead to a defend.
            Vector3 position = (Vector3)sender;
            float distanceX = position.x - controller.transform.position.x;
            //Not same direction which mean player is not facing the enemy so no need to defend.
            if (Mathf.Sign(distanceX) != controller.GetSpriteDirection())
                return;
            //Too far away from the enemy
            if (Mathf.Abs(distanceX) > sizeCategory.rangeX * 20f)
                return;
            //Enemy should not be able to defend
            if (!controller.FightE.CanDefend)
                return;
            //Enemy is already defeding
            if (controller.stateMachine.IsStateActive("Defend"))
                return;
            //Defend happen randomly, see AI parameters
            if (UnityEngine.Random.value > controller.FightE.randomlyDefend)
                return;
            // Unless defending in the air is allowed, the enemy must be grounded.
            if (!controller.FightE.canDefendInTheAir)
            {
                if (!controller.IsGrounded)
                {
                    return;
                }
            }
            StateMachine.TransitionTo("Defend", null);
        }


        return;
    }
    public override void Enter()
    {
        // Fight data is fetched on every entry. randomXValue is drawn once per entry, so the
        // chosen slot offset stays fixed while the state runs.
        fight = controller.enemyFight;
        sizeCategory = fight.GetEnemySizeCategory();
        //the enemy run
        controller.SetRun(true);
        randomXValue = fight.GetRandomXValue();
        if (controller.characterCollider != null) 
        {
            // With a character collider, the size category's direction bonus is zeroed.
            sizeCategory.directionBonus = 0;
        }
        controller.SetAlwaysFace(true);
        controller.Animator.SetFloat("WaitingInCombatLine", 0f);
        base.Enter();
        return;
    }
    public override void UpdateState()
    {
        base.UpdateState();
    }
    public override void FixedUpdateState()
    {
        // Stays true when no player is both visible and generating fight zones; an empty player
        // list also leaves it true.
        bool allInstbles = true;
        for (int j = 0; j < EnemiesManager.MyInstance.playersList.Count; j++)
        {
            if (!EnemiesManager.MyInstance.playersList[j].Invisible && EnemiesManager.MyInstance.playersList[j].GenerateFightZones)
            {
                allInstbles = false;
                break;
            }
        }

        // && binds before ||: the enemy leaves when all players are unusable, or when enemies are
        // passive and this one may be passive.
        if (allInstbles || EnemiesManager.MyInstance.EnemiesArePassive && controller.canBePassive)
        {
            StateMachine.TransitionTo("NormalMovement", null);
            return;
        }

        // When attacking during hit animations is allowed, outside "JumpHit", the attack and
        // special-behavior checks run before the Hit early-out. Otherwise they run after it,
        // further down.
        if (controller.FightE.canAttackWhileInHitAnim && !controller.IsAnimatorStateWithNameActive("JumpHit"))
        {
            if (!controller.IsAnimatorStateWithTagActive("Uturn"))
            {
                // Skipped during a U-turn. attackWaitTime is passed by ref, so the check can
                // update the shared wait timer.
                if(VisibilityUtility.AttackPlayerCheck(controller, sizeCategory, ref controller.FightE.attackWaitTime, "Attack", false, new List<EnemyAttackSetType> { EnemyAttackSetType.Specific } ) )
                {
                    return;
                }
            }
            if(controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(controller, sizeCategory, Time.fixedDeltaTime))
            {
                return;
            }
        }

        //if the enemy interrupt to attack in the middle of the fight
        if (controller.IsAnimatorStateWithTagActive("Hit"))
            return;

        // Same attack and special-behavior checks, used only when they may not run during a hit
        // animation.
        if (!controller.FightE.canAttackWhileInHitAnim)
        {
            if (!controller.IsAnimatorStateWithTagActive("Uturn"))
            {
                if (VisibilityUtility.AttackPlayerCheck(controller, sizeCategory, ref controller.FightE.attackWaitTime, "Attack", false, new List<EnemyAttackSetType> { EnemyAttackSetType.Specific }))
                {
                    return;
                }
            }
            if (controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(controller, sizeCategory, Time.fixedDeltaTime))
            {
                return;
            }
        }


        //Go in the air if there is a wall in front of him or if the ground is gone
        if ((controller.WallFront) || controller.NearCliff)
        {
            // A wall ahead or a cliff edge makes the enemy switch to flying rather than stopping.
            GoToAir();
            return;
        }
        //Random jump if in ground state
        if (controller.randomlyJumpRatioWhenRunning >= 1f)
        {
            // This block is reached only when the ratio is at least 1, so the roll nearly always
            // passes. Whether the enemy jumps then depends on the grounded and animation checks.
            if (UnityEngine.Random.Range(0f, 1f) < controller.randomlyJumpRatioWhenRunning)
            {
                if (controller.IsGrounded && !controller.IsJumping)
                {
                    // Jumps if not in "Walk_Run", or if neither "Landing" nor "Falling" plays.
                    if (!controller.IsAnimatorStateWithNameActive("Walk_Run") || (!controller.IsAnimatorStateWithNameActive("Landing") && !controller.IsAnimatorStateWithNameActive("Falling")))
                    {
                        controller.PerformJump();
                    }

                }
            }
        }

        if (keepFarFromPlayer)
        {
            //Compute distance from player
            List<Custom2DController> playerControllers = null;
            // Fills the list by ref; only its first entry is measured.
            controller.GetplayersList(ref playerControllers);
            if (playerControllers != null && playerControllers.Count > 0)
            {
                float xDistance = Mathf.Abs(playerControllers[0].transform.position.x - controller.transform.position.x);
                // For example, rangeX 6, offsetRecalibration 1 and randomXMaxChange 1 back off
                // below 4 units.
                if (xDistance < sizeCategory.rangeX - sizeCategory.offsetRecalibration - sizeCategory.randomXMaxChange)
                {
                    controller.ResetTarget();
                    fight.SetFightZoneTarget(null);
                    StateMachine.TransitionTo("FightKeepDistanceFromOthers",null);
                    return;
                }
            }
        }

        //Wait a little bit
        if (waitTime > 0f)
        {
            // While waiting, the step ends here, so the target and the base fixed update are left
            // untouched.
            waitTime -= Time.fixedDeltaTime;
            return;
        }
        else
        {
            // When the wait has run out, a new one is drawn and evaluation continues in this same
            // step.
            waitTime = UnityEngine.Random.Range(0f, maxWaitingTime);
        }

        //We get the best fight zone
        FightZone tempFightZone = VisibilityUtility.GetBestFightZone(controller, fight, sizeCategory, randomXValue);

        //If there is one we get the position of the point
        if (tempFightZone != null && tempFightZone.enabled)
        {
            Vector2 myT;
            // Compares the side the slot lies on with the zone's target direction. For example,
            // zone x=10, direction +1, randomXValue 3 gives slot 13. An enemy at 8 gets sign +1,
            // which matches; with a character collider it keeps its own position, otherwise it
            // heads to the slot plus the player's attack offset.
            if (Mathf.Sign((tempFightZone.position.x + tempFightZone.targetDirection * randomXValue) - controller.transform.position.x) == Mathf.Sign((float)tempFightZone.targetDirection))
            {
                if (controller.characterCollider != null)
                {
                    myT = controller.transform.position;
                }
                else
                {
                    myT = tempFightZone.position + Vector2.right * (tempFightZone.targetDirection * randomXValue) + tempFightZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * (float)tempFightZone.targetDirection;
                }
            }
            else
            {
                // The enemy is past the slot, so the target is pulled back by offsetRecalibration
                // against the direction. For example, an enemy at 15 aims at 13 -
                // offsetRecalibration plus the player's offset.
                myT = tempFightZone.position + Vector2.right * (tempFightZone.targetDirection * randomXValue) + Vector2.right * (-tempFightZone.targetDirection) * sizeCategory.offsetRecalibration + tempFightZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * (float)tempFightZone.targetDirection;
            }

            if (controller.randomlyJumpRatioWhenRunning > 0f) //Random jump
            {
                if (UnityEngine.Random.Range(0f, 1f) < controller.randomlyJumpRatioWhenRunning)
                {
                    if (controller.IsGrounded && !controller.IsJumping)
                    {
                        // This random jump fires only when the target is more than 2 * rangeX away
                        // horizontally.
                        if (Mathf.Abs(myT.x - controller.transform.position.x) > 2f * sizeCategory.rangeX)
                        {
                            controller.PerformJump();
                        }
                    }
                }
            }

            if (IAGraph.atLeastOneAiGraphInCurrentMap && IAGraph.CurrentAIGraph == null)
            {
                // Clearing the flag here skips graph routing on every later step too.
                IAGraph.atLeastOneAiGraphInCurrentMap = false;
            }
            else if (IAGraph.atLeastOneAiGraphInCurrentMap && IAGraph.CurrentAIGraph != null)
            {
                float distanceFromGoalPos = controller.GetDistanceToTarget(myT);
                if (distanceFromGoalPos == 0f)
                {
                    //Player on the same platform we go to near the player
                    Vector2 alternativeTarget = tempFightZone.position + Vector2.right * (tempFightZone.targetDirection * randomXValue) + tempFightZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * (float)tempFightZone.targetDirection;
                    float distanceFromAlternativeTarget = controller.GetDistanceToTarget(alternativeTarget);
                    // The alternative is the slot without the pull-back, and it replaces the
                    // target only if it lies farther than distanceWhenStartSlowing.
                    if (distanceFromAlternativeTarget > sizeCategory.distanceWhenStartSlowing)
                    {
                        myT = alternativeTarget;
                        distanceFromGoalPos = controller.GetDistanceToTarget(myT);
                    }
                }
                //Better way that force to walk on platforms : if after the target there is another poin we target it first. This way if the player jump from a point the enemy will also after a small delay.
                if (distanceFromGoalPos > sizeCategory.distanceWhenStartSlowing)
                {
                    // Snaps the goal and the enemy's visual center to their nearest graph points.
                    // When they differ, the enemy heads for the next point on the path instead.
                    Graph2D myGraph = IAGraph.CurrentAIGraph.myGraph;
                    List<Vector2> vector2List = myGraph.GetPointsWorldSpace2D();
                    Graph2DPoint goalPoint = myGraph.points[MagicPath.GetIndexOfClosest(vector2List, myT)];
                    Graph2DPoint enemyPoint = myGraph.points[MagicPath.GetIndexOfClosest(vector2List, (Vector2)controller.GetPosition() + controller.visualCenterOffset)];
                    if (goalPoint != enemyPoint)
                    {
                        Graph2DPoint point = IAGraph.CurrentAIGraph.myGraph.GetNextPoint(enemyPoint, goalPoint, controller.GetPosition());
                        myT = myGraph.transform.TransformPoint(point.localPosition);
                    }
                }
                //Another check : if it require to fall from a platform we fall
                Vector2 destination = myT - (Vector2)controller.GetPosition();
                // A target lower by more than distanceWhenStartSlowing makes the enemy drop
                // through a one-way platform.
                if (destination.y < 0f && Mathf.Abs(destination.y) > sizeCategory.distanceWhenStartSlowing)
                {
                    controller.FallFromOnWayPlatform();
                }
            }

            //Move toward the point
            Vector2 destination2 = myT - (Vector2)controller.GetPosition();
            controller.CanChooseToMove = true;
            controller.SetTarget(myT);
            // Reserves the chosen zone on EnemyFight for this enemy.
            fight.SetFightZoneTarget(tempFightZone);

            Vector2 faceTarget;

            //Looking for the target direction
            if (destination2.magnitude > sizeCategory.distanceWhenStartSlowing && myT != (Vector2)controller.transform.position)
            {
                // While still far away, the enemy faces the target only when already moving toward
                // it. For example, if the target is at +x but velocity is still -x, it faces the
                // player.
                if (Mathf.Sign(destination2.x) == Mathf.Sign(controller.RigidB2D.velocity.x))
                {
                    faceTarget = myT;
                }
                else
                {
                    faceTarget = tempFightZone.associedPlayer.transform.position;
                }
            }
            else
            {
                // Near the target, or when the target is its own position, the enemy faces the
                // player.
                faceTarget = tempFightZone.associedPlayer.transform.position;
            }
            Debug.DrawRay(myT, Vector2.up * 20f, Color.blue, 0.5f);
            controller.SetFaceTarget(faceTarget);
        }
        else
        {
            //If no fight zone are available, we fight from another distance
            controller.ResetTarget();
            // With no usable zone, the target and zone are cleared before switching to fighting
            // from another distance.
            fight.SetFightZoneTarget(null);
            StateMachine.TransitionTo("FightKeepDistanceFromOthers",null);
            return;
        }
        base.FixedUpdateState();
        return;
    }

    private void GoToAir()
    {
        // Sets a one-second no-U-turn time and plays the takeoff animation before entering the air
        // chase.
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
