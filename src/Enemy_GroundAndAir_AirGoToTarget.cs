/*
 * Flying approach phase of a ground-and-air enemy. It picks points on an arc above the first
 * player, alternating sides, and flies toward them with gravity suppressed. Init attaches a
 * ground-layer trigger counter that is enabled only while this state runs. The state leaves for
 * "GroundAir_FlyAttack" when it has waited long enough and is near its point or has been in the
 * state past forceAttackAfter, and only while that trigger touches no ground. It leaves for
 * "NormalMovement" when no visible player generates fight zones, when enemies are passive, or when
 * no player is found. Enter and Exit switch the normal movement state's IsFlying flag.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using VelveTec;
using UnityEngine;


[Serializable]
public class Enemy_GroundAndAir_AirGoToTarget : State
{
    public float distanceFromPlayer = 15;
    public float maxAngleFromUp = 30;
    public float forceAttackAfter = 6;
    public float maxTimeGoToTarget = 3;
    public float distToTargetAttack = 2f;
    public float minTimeBeforeAttack = 1.5f;
    public float yMinOffsetPlayerIfInTheAir = 3f;
    /// <summary>
    /// Sign applied to the next offset's x. It flips after each new offset, so consecutive points
    /// land on alternate sides of the player.
    /// </summary>
    private int lastXSign = 1;
    private EnemyGroundAndAirStatemachine enemyStatemachine;
    private EnemyFight fight;
    private EnemySizeCategory sizeCategory;
    private EnemyGroundNormalMovement normalMovState;
    private AI2DController controller;
    /// <summary>
    /// Holds the chosen offset relative to the player, not a world position. Vector2.zero means no
    /// offset is stored yet.
    /// </summary>
    private Vector2 lastTarget;
    private float timeElapsedSinceLastTarget;
    private Custom2DController lastTargetController;
    private CollidingEnumerator hasGround;
    private List<Custom2DController> playersList;
    /// <summary>
    /// Radius used when deciding whether to pick a new offset; it is compared squared, against 4.
    /// </summary>
    const float MIN_DIST_TO_TARGET = 2f;

    public override void Init()
    {
        this.enemyStatemachine = (EnemyGroundAndAirStatemachine)StateMachine;
        this.controller = StateMachine.controllerAI;
        this.normalMovState =
            (EnemyGroundNormalMovement)enemyStatemachine.GetState("NormalMoveState");
        this.normalMovState.IsFlying = false;
        // The trigger counter on the physics collider reports ground-layer contact. AttackCheck
        // and BugBehavior use it to refuse an attack while the enemy touches ground.
        this.hasGround = this.controller.physicCol.gameObject.GetOrAddComponent<CollidingEnumerator>();
        hasGround.mask = 1 << controller.groundLayer;
        hasGround.onTrigger = true;
        hasGround.onCollision = false;
        hasGround.enabled = false;
        base.Init();
    }

    public override void Enter()
    {
        hasGround.enabled = true;
        this.fight = this.controller.enemyFight;
        this.sizeCategory = this.fight.GetEnemySizeCategory();
        this.controller.SetAlwaysFace(true);
        this.controller.SetRun(true);
        this.fight.SetFightZoneTarget(null);
        timeElapsedSinceLastTarget = 0f;
        lastTarget = Vector2.zero;
        if (normalMovState != null)
        {
            normalMovState.IsFlying = true;
        }

        this.controller.Animator.SetFloat(AnimToHashCode.fly, 1f);
        this.controller.Animator.SetBool(AnimToHashCode.isGrounded, false);
        base.Enter();
    }

    public override void UpdateState()
    {
        // Gravity is suppressed in Update, LateUpdate and FixedUpdate, so the enemy stays airborne
        // for the whole state.
        controller.NoGravityNextFrame = true;
        base.UpdateState();
    }

    public override void LateUpdateState()
    {
        controller.NoGravityNextFrame = true;
        base.LateUpdateState();
    }

    public override void FixedUpdateState()
    {
        // Stays true unless at least one non-invisible player generates fight zones. An empty
        // player list therefore sends the enemy back to normal movement.
        bool noAttacksFightMode = true;
        for (int i = 0; i < EnemiesManager.MyInstance.playersList.Count; i++)
        {
            if (EnemiesManager.MyInstance.playersList[i].Invisible == false)
            {
                if (EnemiesManager.MyInstance.playersList[i].GenerateFightZones)
                {
                    noAttacksFightMode = false;
                    break;
                }
            }
        }

        if (noAttacksFightMode || (EnemiesManager.MyInstance.EnemiesArePassive && controller.canBePassive))
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }

        controller.NoGravityNextFrame = true;
        BugBehavior();
        YMove();
        controller.CanChooseToMove = true;
        base.FixedUpdateState();
    }

    private void YMove()
    {
        if (controller.GetHasTarget() && controller.CanChooseToMove)
        {
            float maxSpeedPowerRatio = 1f;
            controller.Direction = controller.GetDirectionToTarget();
            float horizontal = controller.Direction;
            int vertical = controller.GetYDirectionToTarget();
            // If the enemy is climbing toward a player who is airborne, climbing stops once the
            // enemy is more than yMinOffsetPlayerIfInTheAir above that player. For example, with
            // the player at y 5 and offset 3, an enemy at y 9 gets vertical 0.
            if (lastTargetController && vertical > 0f && !lastTargetController.GetIsGrounded())
            {
                if (controller.GetPosition().y > lastTargetController.transform.position.y + yMinOffsetPlayerIfInTheAir)
                {
                    vertical = 0;
                }
            }

            float backwardSpeedRatio = 1f;
            // Movement against the way the sprite faces is scaled by the global backward speed
            // ratio.
            if (controller.GetSpriteDirection() != controller.Direction)
            {
                backwardSpeedRatio = GlobalParam.GlobalGameParam.backwardSpeedRatio;
            }
            
            var moveParams = new MovementUtility.FlyingMovementParameters
            {
                horizontal = horizontal,
                vertical = vertical,
                controller = this.StateMachine.controllerAI,
                run = this.controller.GetRun(),
                rigidB2D = this.controller.RigidB2D,
                runSpeed = this.controller.RunSpeed * backwardSpeedRatio,
                maxRunSpeedX = this.controller.MaxRunSpeedX * backwardSpeedRatio * maxSpeedPowerRatio,
                maxSpeedY = this.controller.maxSpeedY,
                maxWalkSpeedX = this.controller.MaxWalkSpeedX * backwardSpeedRatio * maxSpeedPowerRatio,
                walkSpeed = this.controller.WalkSpeed * backwardSpeedRatio,
            };
            
            MovementUtility.AddForceXY(ref moveParams, controller.debugDraws);

            controller.ChooseSpriteDirection(horizontal, true);
        }
    }

    private bool AttackCheck()
    {
        bool hasGround = this.hasGround.GetCollidingObjectCount() > 0;
        // Forced attack: once the state has lasted longer than forceAttackAfter and the trigger
        // touches no ground, the enemy attacks regardless of distance. The true return stops the
        // rest of BugBehavior for this tick.
        if (timeSinceInState > this.forceAttackAfter && !hasGround)
        {
            controller.stateMachine.TransitionTo("GroundAir_FlyAttack");
            return true;
        }

        return false;
    }

    private void BugBehavior()
    {
        if (AttackCheck())
        {
            return;
        }

        AttackStateParam attack;
        attack.randomChoose = true;
        attack.attackIndex = -1;
        attack.attackSetIndex = -1;
        //When target and not stuned, go near him
        controller.GetplayersList(ref playersList);
        Custom2DController target = playersList.FirstCustom();
        if (playersList != null && playersList.Count > 0 && target != null)
        {
            controller.SetFaceTarget(target.transform.position);
            lastTargetController = target;
            // A new offset is chosen when none is stored or when the enemy is within
            // MIN_DIST_TO_TARGET of lastTarget.
            if (lastTarget == Vector2.zero
                || ((Vector2)StateMachine.transform.position - lastTarget).sqrMagnitude < MIN_DIST_TO_TARGET * MIN_DIST_TO_TARGET)
            {
                float randomAngle = UnityEngine.Random.Range(0, maxAngleFromUp);
                // The angle goes down from 90 by a random amount of up to maxAngleFromUp, then is
                // scaled by distanceFromPlayer. If that unit vector were (0.5, 0.87), scaling by
                // 15 gives (7.5, 13). With lastXSign -1 it becomes (-7.5, 13), and the next pick
                // is mirrored again.
                Vector2 circleAround = Magic.Helpers.MagicGeometry.Vector2FromAngle(90 - randomAngle);
                circleAround *= distanceFromPlayer;
                var targetRot = Vector2.zero;
                targetRot.y += circleAround.y;
                targetRot.x += circleAround.x * lastXSign;
                lastXSign *= -1;
                this.controller.CanChooseToMove = true;
                timeElapsedSinceLastTarget = 0f;
                lastTarget = targetRot;
                // The controller target is a world point: the offset is added to the player's
                // current position.
                controller.SetTarget(targetRot + (Vector2) target.transform.position);
            }
            else
            {
                // The stored offset is re-applied to the player's current position each tick, so
                // the point follows a moving player.
                Vector2 targetOfTarget = lastTarget + (Vector2) target.transform.position;
                if(timeSinceInState > minTimeBeforeAttack)
                {
                    Vector2 targetDirection = (Vector2)controller.GetPosition() - targetOfTarget;
                    float distSqr = targetDirection.sqrMagnitude;
                    // Attacks only after minTimeBeforeAttack, within distToTargetAttack of the
                    // point, and with no ground contact. With distToTargetAttack 2, a squared
                    // distance of 3 qualifies and 5 does not.
                    if (distSqr <= (distToTargetAttack * distToTargetAttack)) 
                    {
                        if (hasGround.GetCollidingObjectCount() <= 0)
                        {
                            controller.stateMachine.TransitionTo("GroundAir_FlyAttack");
                            return;
                        }
                    }
                }
                
                // If the enemy has chased one offset for longer than maxTimeGoToTarget, clearing
                // it forces a fresh pick on the next tick; the timer is reset there.
                if (timeElapsedSinceLastTarget > maxTimeGoToTarget)
                {
                    lastTarget = Vector2.zero;
                }
                else
                {
                    controller.SetTarget(targetOfTarget);
                }

                timeElapsedSinceLastTarget += Time.fixedDeltaTime;
            }
        }
        else
        {
            controller.ResetTarget();
            StateMachine.TransitionTo("NormalMovement");
        }
    }

    public override void Exit()
    {
        if (normalMovState != null)
        {
            normalMovState.IsFlying = false;
        }

        this.controller.SetRun(false);
        this.controller.Animator.SetFloat(AnimToHashCode.fly, 0f);
        hasGround.enabled = false;
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }
}
