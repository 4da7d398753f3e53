/*
 * Moves a ground enemy toward a fight-zone slot near a player. Before moving, it lets the enemy
 * attack, run a special behavior, jump, back off, or go passive. Each physics step it checks in
 * order for passivity, attacks, special behaviors, random jumps and being too close. Then, at
 * random intervals, it picks the best fight zone and works out a target point offset by a
 * per-fight random X value. On an AI graph it swaps that point for the next graph point.
 * Separately, a PlayerAttack event listener can send the enemy into "Defend" while this state or a
 * few related states are active.
 */
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using Magic.Visual;
using VelveTec;
using UnityEngine;

[System.Serializable]
public class EnemyGroundFightGoNearTarget : State
{
    /// <summary>
    /// When true, being closer than the valid range to the first listed player switches to
    /// "FightKeepDistanceFromOthers".
    /// </summary>
    public bool keepFarFromPlayer;
    public bool goToPlayerInsteadOfFightZone;

    AI2DController controller;
    EnemyFight fight;
    EnemySizeCategory sizeCategory;

    float randomXValue;

    /// <summary>
    /// Upper bound, in seconds, of the random pause between fight-zone re-evaluations.
    /// </summary>
    public float maxWaitingTime = 0.1F;
    float waitTime;


    public override void Init()
    {
        controller = StateMachine.controllerAI;

        if (controller.FightE.randomlyDefend > 0f)
        {
            // The listener is registered only when randomlyDefend is positive; OnDestroy removes
            // it either way.
            EventManager.AddListener(CustomMessage.PlayerAttack, OnPlayerAttack);
        }

        base.Init();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        EventManager.RemoveListener(CustomMessage.PlayerAttack, OnPlayerAttack);
    }

    public void OnPlayerAttack(object sender)
    {
        // When the controller or its body has been destroyed, the handler unsubscribes itself.
        if (!controller || !controller.RigidB2D)
        {
            EventManager.RemoveListener(CustomMessage.PlayerAttack, OnPlayerAttack);
            return;
        }

        // Immobilized means all three constraints are frozen exactly, or the enemy is stunned or
        // frozen.
        bool isImmobilized = controller.RigidB2D.constraints == (RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation) || controller.stateMachine.IsStateActive("Stun") || controller.Frozen;

        bool shouldCheckDefend = isActive || controller.stateMachine.IsStateActive("Attack") || isImmobilized || controller.IsAnimatorStateWithTagActive("Hit") || controller.stateMachine.IsStateActive("FightKeepDistanceFromOthers");

        if (!shouldCheckDefend)
        {
            return;
        }

        // An Attack-tagged state up to 0.8 normalized time means the enemy is preparing to attack,
        // so it does not defend.
        if (!controller.IsAnimatorStateWithTagActive("Attack") || controller.GetAnimatorStateTime() > 0.8f)
        {
            // The sender is read as the attack position; any other sender type is ignored.
            if (sender is Vector3)
            {
                Vector3 position = (Vector3)sender;
                var distance = position.x - controller.transform.position.x;

                var isCorrectDirection = Mathf.Sign(distance) == controller.GetSpriteDirection();
                // Example: with rangeX at 1.5, attacks up to 3 units away on the facing side can
                // trigger a block.
                var isCorrectDistance = Mathf.Abs(distance) <= sizeCategory.rangeX * 2f;
                var isAbleToDefend = controller.FightE.CanDefend && !controller.stateMachine.IsStateActive("Defend");
                // This is true when air defending is allowed or the enemy is grounded.
                var isInAir = controller.FightE.canDefendInTheAir || (!controller.FightE.canDefendInTheAir && controller.IsGrounded);

                if (isCorrectDirection && isCorrectDistance && isAbleToDefend && Random.value <= controller.FightE.randomlyDefend && isInAir)
                {
                    StateMachine.TransitionTo("Defend");
                }
            }
        }
    }

    public override void Enter()
    {
        fight = controller.enemyFight;
        sizeCategory = fight.GetEnemySizeCategory();
        controller.SetRun(true);
        randomXValue = fight.GetRandomXValue();
        if (controller.characterCollider)
        {
            // Enemies with a character collider get no direction bonus from their size category.
            sizeCategory.directionBonus = 0;
        }
        controller.SetAlwaysFace(true);
        controller.Animator.SetFloat("WaitingInCombatLine", 0f);
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        bool goToPassive = true;
        // Goes passive unless at least one player is visible and generates fight zones.
        for (int i = 0; i < EnemiesManager.MyInstance.playersList.Count; i++)
        {
            if (!EnemiesManager.MyInstance.playersList[i].Invisible && EnemiesManager.MyInstance.playersList[i].GenerateFightZones)
            {
                goToPassive = false;
                break;
            }
        }
        if (goToPassive || (EnemiesManager.MyInstance.EnemiesArePassive && controller.canBePassive))
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
        else
        {
            // When attacks are allowed during hit animations, the attack and special-behavior
            // checks run before the Hit-tag early return below. Otherwise they run after it, so a
            // hit animation delays them. A U-turn skips only the attack check.
            if (controller.FightE.canAttackWhileInHitAnim && !controller.IsAnimatorStateWithNameActive("JumpHit"))
            {
                if (!controller.IsAnimatorStateWithTagActive("Uturn"))
                {
                    if (VisibilityUtility.AttackPlayerCheck(controller, sizeCategory, ref controller.FightE.attackWaitTime))
                        return;
                }

                if (controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(controller, sizeCategory, Time.fixedDeltaTime))
                {
                    return;
                }
            }

            if (controller.IsAnimatorStateWithTagActive("Hit"))
            {
                return;
            }

            if (!controller.FightE.canAttackWhileInHitAnim)
            {
                if (!controller.IsAnimatorStateWithTagActive("Uturn"))
                {
                    if (VisibilityUtility.AttackPlayerCheck(controller, sizeCategory, ref controller.FightE.attackWaitTime))
                        return;
                }

                if (controller.FightE.specialBehaviors.CheckGoToSpecialBehavior(controller, sizeCategory, Time.fixedDeltaTime))
                {
                    return;
                }
            }

            if (controller.randomlyJumpRatioWhenRunning >= 1f && Random.Range(0f, 1f) < controller.randomlyJumpRatioWhenRunning && controller.IsGrounded && !controller.IsJumping)
            {
                // Because && binds tighter than ||, this jumps when not in Walk_Run, or when
                // neither Landing nor Falling is active.
                if (!controller.IsAnimatorStateWithNameActive("Walk_Run") || !controller.IsAnimatorStateWithNameActive("Landing") && !controller.IsAnimatorStateWithNameActive("Falling"))
                {
                    controller.PerformJump();
                }
            }

            if (keepFarFromPlayer)
            {
                List<Custom2DController> playersList = null;
                controller.GetplayersList(ref playersList);

                if (playersList != null && playersList.Count > 0)
                {
                    // Only the first player in the list is measured.
                    var distance = Mathf.Abs(playersList[0].transform.position.x - controller.transform.position.x);
                    // Example: rangeX 3, offsetRecalibration 0.5 and randomXMaxChange 0.5 give 2
                    // units; closer than that, the enemy backs off.
                    var validDistance = sizeCategory.rangeX - sizeCategory.offsetRecalibration - sizeCategory.randomXMaxChange;

                    if (distance < validDistance)
                    {
                        controller.ResetTarget();
                        fight.SetFightZoneTarget(null);
                        StateMachine.TransitionTo("FightKeepDistanceFromOthers");
                        return;
                    }
                }
            }

            if (waitTime > 0f)
            {
                waitTime -= Time.fixedDeltaTime;
                // Between re-evaluations the method returns here, so base.FixedUpdateState is also
                // skipped and the last target stays set.
                return;
            }
            else
            {
                waitTime = Random.Range(0, maxWaitingTime);

                FightZone fightZone = VisibilityUtility.GetBestFightZone(controller, fight, sizeCategory, randomXValue);

                if (fightZone != null && fightZone.enabled)
                {
                    var direction = fightZone.targetDirection;
                    Vector2 candidateTarget;
                    // The slot is the zone's x plus direction times randomXValue. If the slot lies
                    // on the direction side of the enemy, the target is the slot plus the player's
                    // attack offset, or the enemy's own x when it has a character collider.
                    // Otherwise the target is also pulled back by offsetRecalibration. Example:
                    // zone x 10, direction -1, randomX 2 gives slot 8. An enemy at 12 targets 8
                    // minus the offset; an enemy at 6 targets 8 plus offsetRecalibration minus the
                    // offset.
                    if (Mathf.Sign(fightZone.position.x + direction * randomXValue - controller.transform.position.x) == Mathf.Sign(direction))
                    {
                        if (controller.characterCollider)
                        {
                            candidateTarget = controller.transform.position;
                        }
                        else
                        {
                            candidateTarget = fightZone.position + Vector2.right * (direction * randomXValue) + (fightZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * direction);
                        }
                    }
                    else
                    {
                        candidateTarget = fightZone.position + Vector2.right * (direction * randomXValue) + (Vector2.right * -direction) * sizeCategory.offsetRecalibration + (fightZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * direction);
                    }

                    if (controller.randomlyJumpRatioWhenRunning > 0f && Random.Range(0f, 1f) < controller.randomlyJumpRatioWhenRunning && controller.IsGrounded && !controller.IsJumping)
                    {
                        // A random jump while running happens only when the target is more than
                        // twice rangeX away horizontally.
                        if (Mathf.Abs(candidateTarget.x - controller.transform.position.x) > 2f * sizeCategory.rangeX)
                        {
                            controller.PerformJump();
                        }
                    }

                    if (IAGraph.atLeastOneAiGraphInCurrentMap && !IAGraph.CurrentAIGraph)
                    {
                        // Clears a stale graph flag when no current graph exists, so this branch
                        // is skipped afterwards.
                        IAGraph.atLeastOneAiGraphInCurrentMap = false;
                    }
                    else if (IAGraph.atLeastOneAiGraphInCurrentMap && IAGraph.CurrentAIGraph)
                    {
                        float distanceToTarget = controller.GetDistanceToTarget(candidateTarget);
                        // A zero distance from GetDistanceToTarget leads to a retry at the
                        // unadjusted slot, which is kept if it is beyond the slowing distance.
                        if (distanceToTarget == 0f)
                        {
                            Vector2 targetThroughWall = fightZone.position + Vector2.right * (direction * randomXValue) + (fightZone.associedPlayerController.xOffsetOtherEnemiesAttackDistance * Vector2.right * direction);
                            float distanceToTargetThroughWall = controller.GetDistanceToTarget(targetThroughWall);
                            if (distanceToTargetThroughWall > sizeCategory.distanceWhenStartSlowing)
                            {
                                candidateTarget = targetThroughWall;
                                distanceToTarget = controller.GetDistanceToTarget(candidateTarget);
                            }
                        }
                        if (distanceToTarget > sizeCategory.distanceWhenStartSlowing)
                        {
                            var graph = IAGraph.CurrentAIGraph.myGraph;
                            var pointsWorldSpace2D = graph.GetPointsWorldSpace2D();
                            var targetPositionWorldSpace = candidateTarget;
                            var controllerPositionWorldSpace = (Vector2)controller.GetPosition() + controller.visualCenterOffset;
                            var targetPointForIa = graph.points[MagicPath.GetIndexOfClosest(pointsWorldSpace2D, targetPositionWorldSpace)];
                            // destinationPoint is the graph point nearest the enemy and
                            // targetPointForIa is the one nearest the target. When they differ,
                            // the enemy walks to the next point on the path between them.
                            var destinationPoint = graph.points[MagicPath.GetIndexOfClosest(pointsWorldSpace2D, controllerPositionWorldSpace)];

                            if (targetPointForIa != destinationPoint)
                            {
                                Graph2DPoint nextPoint = IAGraph.CurrentAIGraph.myGraph.GetNextPoint(destinationPoint, targetPointForIa, controller.GetPosition());
                                candidateTarget = graph.transform.TransformPoint(nextPoint.localPosition);
                            }
                        }

                        var distToTarget = candidateTarget - (Vector2)controller.GetPosition();
                        // If the target is lower by more than the slowing distance, the enemy
                        // drops through a one-way platform. It does not drop when it has an attack
                        // set for that platform type.
                        if (distToTarget.y < 0 && Mathf.Abs(distToTarget.y) > sizeCategory.distanceWhenStartSlowing)
                        {
                            if (!controller.FightE || controller.FightE.GetAttackSetFromType(EnemyAttackType.OnWayPlatform) == null)
                                controller.FallFromOnWayPlatform();
                        }
                    }

                    // This overrides any slot or graph point with the player's position.
                    if (goToPlayerInsteadOfFightZone)
                    {
                        candidateTarget = fightZone.associedPlayerController.GetPosition();
                    }

                    var distanceFromTarget = candidateTarget - (Vector2)controller.GetPosition();

                    controller.CanChooseToMove = true;
                    controller.SetTarget(candidateTarget);
                    fight.SetFightZoneTarget(fightZone);

                    Vector2 faceTarget = Vector2.zero;

                    if (distanceFromTarget.magnitude > sizeCategory.distanceWhenStartSlowing && candidateTarget != (Vector2)controller.transform.position)
                    {
                        // Mathf.Sign returns 1 for zero, so an enemy standing still faces the
                        // target only when it is to the right. Otherwise, or when close, the enemy
                        // faces the zone's player.
                        if (Mathf.Sign(distanceFromTarget.x) == Mathf.Sign(controller.RigidB2D.velocity.x))
                        {
                            faceTarget = candidateTarget;
                        }
                        else
                        {
                            faceTarget = fightZone.associedPlayer.transform.position;
                        }
                    }
                    else
                    {
                        faceTarget = fightZone.associedPlayer.transform.position;
                    }

                    Debug.DrawRay(candidateTarget, Vector2.up * 20f, Color.blue, 0.5f);
                    controller.SetFaceTarget(faceTarget);
                }
                else
                {
                    if (controller.IsJumping)
                    {
                        // With no usable zone while jumping, the enemy keeps aiming 10 units ahead
                        // of its facing so the jump carries on.
                        Vector3 directionBeforeJump = controller.GetPosition() + ((controller.GetSpriteDirection() * Vector3.right) * 10f);
                        controller.SetTarget(directionBeforeJump);
                        controller.SetFaceTarget(directionBeforeJump);
                    }
                    else
                    {
                        controller.ResetTarget();
                        fight.SetFightZoneTarget(null);
                        StateMachine.TransitionTo("FightKeepDistanceFromOthers");
                        return;
                    }
                }
            }
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.SetRun(false);
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }
}
