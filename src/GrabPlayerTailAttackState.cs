/*
 * Drives the tail's grab attack on a player handed in through GetTransitionParam. Enter places the
 * tail 200 units above that player and sets a first point above them. FixedUpdateState moves the
 * tail there at double speed and waits maxLookingForPlayerDuration. It then grabs the first
 * eligible player within maxXDiffToGrab on x, or falls back to a regular attack, and follows the
 * grabbed player until it settles beside them. Losing the target, running out of players or the
 * PlayerGrabbedNeededInputLiberation event all go through EndOfAttack. UpdateState then waits out
 * the ReturnOutOfScreen animation and returns to "AfterAttack". Exit releases the player and
 * removes the listener added in Enter.
 */
using Magic.StateMachine;
using Magic.Helpers;
using UnityEngine;
using Spine.Unity;
using Spine.Unity.Modules;

[System.Serializable]
public class GrabPlayerTailAttackState : State
{
    EnemyGroundStateMachine_Boss_Centipede_Tail tailStatemachine;
    AI2DController controller;

    Custom2DController playerTarget;

    bool playerLiberated;
    bool outOfScreenAnimStarted;

    float tailSize;

    public float damagePerSecondToPlayer = 10;
    public int neededInputCount = 30;

    public float maxLookingForPlayerDuration = 2;
    public float maxXDiffToGrab = 5f;
    public float lookForPlayerDistanceY = 20;

    private const float DIST_FROM_PLAYER_Y = 200;
    public float moveToTargetSpeed = 50;
    public float yplayerOffset = 5;
    /// <summary>
    /// Multiplies the player's VisualCenterOffset.y when spacing the tail above the player.
    /// </summary>
    float yOffsetRatio = 5;


    [Header("Z changes")]
    public SkeletonRenderSeparator skeletonRenderSeparator;

    bool reachedPlayer;

    float timeSinceStarted;

    bool reachedFirstTry;
    bool startedAttack;

    Vector3 initialTarget;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail)StateMachine;

        base.Init();
    }

    public override void Enter()
    {
        // Paired with the RemoveListener call in Exit.
        EventManager.AddListener(CustomMessage.PlayerGrabbedNeededInputLiberation, OnPlayerLiberated);

        controller.Fight.AttackColliderOff();

        // playerTarget is read first, so GetTransitionParam must have supplied a player before
        // entry.
        Vector3 pos = playerTarget.transform.position;

        playerLiberated = false;
        outOfScreenAnimStarted = false;

        reachedPlayer = false;


        controller.AnimatorCrossFade("GrabPlayer_BeforeAtttack", 0);

        StateMachine.transform.position = pos + Vector3.up * DIST_FROM_PLAYER_Y + Vector3.forward * 0.1f;

        tailSize = tailStatemachine.tailSize;

        tailStatemachine.hundredEyesAnimator.CrossFade("Attack", 0.15f);


        timeSinceStarted = 0;

        // dif reduces to Vector3.up * DIST_FROM_PLAYER_Y, so its normalized value is Vector3.up
        // and the first point sits straight above the player: with lookForPlayerDistanceY 20,
        // tailSize 30 and VisualCenterOffset.y 1 it is 20 + 30 + 5 = 55 units up.
        var dif = pos + Vector3.up * DIST_FROM_PLAYER_Y - playerTarget.transform.position;

        initialTarget = Vector3.up * lookForPlayerDistanceY + pos + dif.normalized * (tailSize + yOffsetRatio * playerTarget.VisualCenterOffset.y) + Vector3.forward * 0.1f;

        reachedFirstTry = false;
        startedAttack = false;

        base.Enter();
    }

    public override void UpdateState()
    {
        if (playerLiberated)
        {
            // Two stages: first wait for a ReturnOutOfScreen-tagged animator state to become
            // active, then for it to end, so the transition cannot fire before that animation has
            // begun.
            if (!outOfScreenAnimStarted)
            {
                if (controller.IsAnimatorStateWithTagActive("ReturnOutOfScreen"))
                {
                    outOfScreenAnimStarted = true;
                }
            }
            else
            {
                if (!controller.IsAnimatorStateWithTagActive("ReturnOutOfScreen"))
                {
                    StateMachine.TransitionTo("AfterAttack");
                }
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // Forced every tick to 270 degrees about z, so the tail's local x axis points straight
        // down.
        StateMachine.transform.rotation = Quaternion.Euler(0, 0, 270);

        if (!playerLiberated)
        {
            if (PlayerNetSpawner.SpawnedPlayers.Count <= 0)
            {
                EndOfAttack();
            }

            // A destroyed or dead target ends the attack and skips the rest of this tick.
            if (!playerTarget || playerTarget.IsDead)
            {
                EndOfAttack();
                return;
            }

            float minDist = 3;

            if (!reachedPlayer)
            {
                if (!reachedFirstTry)
                {

                    // Speed ratio 2 doubles moveToTargetSpeed for this approach; within 3 units of
                    // the point the waiting phase begins.
                    FollowTarget(initialTarget, 2);

                    if (Vector2.Distance(StateMachine.transform.position, initialTarget) < minDist)
                    {
                        reachedFirstTry = true;
                    }
                }
                else
                {
                    if (!startedAttack)
                    {
                        // The tail holds still while this timer runs; once it passes
                        // maxLookingForPlayerDuration the grab is decided exactly once, because
                        // startedAttack is set.
                        timeSinceStarted += Time.fixedDeltaTime;

                        if (timeSinceStarted > maxLookingForPlayerDuration)
                        {
                            //If its been too long (too far away), we choose another target

                            startedAttack = true;

                            Custom2DController newPlayerTarget = null;

                            foreach (var item in PlayerNetSpawner.SpawnedPlayers)
                            {
                                // Takes the first player in spawn order who is not transformed,
                                // not blocking everything and within maxXDiffToGrab on x; height
                                // is not compared.
                                if (!item.isTransformation && !item.Fight.blockEveryThing)
                                {
                                    if (Mathf.Abs(item.transform.position.x - StateMachine.transform.position.x) < maxXDiffToGrab)
                                    {
                                        newPlayerTarget = item;
                                        break;
                                    }
                                }
                            }

                            if (newPlayerTarget != null)
                            {
                                playerTarget = newPlayerTarget;

                                GrabbedNeedInputParam param = new GrabbedNeedInputParam()
                                {
                                    damagePerSecond = damagePerSecondToPlayer,
                                    neededInputsCount = neededInputCount,
                                    type = InputNeededType.MoveStick
                                };
                                // The player's state machine receives the damage rate, input count
                                // and stick-input type needed to break free.
                                playerTarget.stateMachine.TransitionTo("GrabbedInputNeeded", param);
                                // Turned on while a player is grabbed and turned off again in
                                // Exit.
                                skeletonRenderSeparator.enabled = true;

                                controller.AnimatorCrossFade("GrabPlayer", 0.1f);
                                tailStatemachine.hundredEyesAnimator.CrossFade("Player Hit", 0.15f);
                            }
                            else
                            {
                                    // With no player in reach, a random attack from set 3 is
                                    // chosen and both animation movement ratios are raised by
                                    // lookForPlayerDistanceY / 10 (2 for the default 20) before
                                    // switching to "Attack".
                                    int attackSetIndex = 3;
                                    int attackIndex = Random.Range(0, controller.FightE.attackSets[attackSetIndex].attacks.Length);

                                    controller.FightE.ChooseAttack(attackIndex, attackSetIndex, true);


                                    controller.CurrentYAnimMovementRatio = controller.Fight.CurrentAttack.movementRatioY + lookForPlayerDistanceY / 10;
                                    controller.CurrentXAnimMovementRatio = controller.Fight.CurrentAttack.movementRatioX + lookForPlayerDistanceY / 10;
                                //Attack regular
                               
                                StateMachine.TransitionTo("Attack");

                                return;
                            }
                        }
                    }
                    else
                    {
                        Vector3 playerPos = playerTarget.transform.position;
                        // As in Enter, this direction is always straight up, so the tail follows a
                        // point above the player at tailSize plus the scaled visual offset plus
                        // yplayerOffset.
                        Vector3 desiredVectorTarget = playerPos + Vector3.up * DIST_FROM_PLAYER_Y - playerTarget.transform.position;

                        Vector3 desiredTarget = playerPos + desiredVectorTarget.normalized * (tailSize + yOffsetRatio * playerTarget.VisualCenterOffset.y + yplayerOffset) + Vector3.forward * 0.1f;

                        FollowTarget(desiredTarget);

                        // Counts as reached only while the player is grounded and the tail is
                        // within 3 units; until then it keeps following the moving player.
                        if (playerTarget.IsGrounded && Vector2.Distance(StateMachine.transform.position, desiredTarget) < minDist)
                        {
                            reachedPlayer = true;
                            controller.AnimatorCrossFade("GrabPlayer_Idle", 1);
                        }
                    }
                }
            }
        }
        base.FixedUpdateState();
    }

    private void FollowTarget(Vector3 desiredPos, float speedRatio = 1)
    {
        // MoveTowards advances at a constant moveToTargetSpeed * speedRatio units per second
        // without overshooting; z is taken straight from the target.
        Vector3 desiredTarget = Vector3.MoveTowards(StateMachine.transform.position, desiredPos, Time.fixedDeltaTime * moveToTargetSpeed * speedRatio);

        StateMachine.transform.position = new Vector3(desiredTarget.x, desiredTarget.y, desiredPos.z);
    }

    public override void Exit()
    {
        if (playerTarget)
        {
            if (reachedPlayer)
            {
                // The player is told of the release only if the tail had reached them; the target
                // reference is cleared either way.
                playerTarget.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.PlayerReleasedFromGrab);
            }

            playerTarget = null;
        }

        skeletonRenderSeparator.enabled = false;

        EventManager.RemoveListener(CustomMessage.PlayerGrabbedNeededInputLiberation, OnPlayerLiberated);

        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        // Any other parameter type leaves the previous target in place.
        if (param is Custom2DController)
        {
            playerTarget = (Custom2DController)param;

        }
    }

    void OnPlayerLiberated(object player)
    {
        // The event payload is cast to Custom2DController; only the player currently targeted ends
        // the attack.
        Custom2DController playerComponent = (Custom2DController)player;

        if (playerComponent)
        {
            if (playerComponent == playerTarget)
            {
                EndOfAttack();
            }
        }
    }

    /// <summary>
    /// Setting playerLiberated stops the chase in FixedUpdateState and starts the exit wait in
    /// UpdateState.
    /// </summary>
    void EndOfAttack()
    {
        playerLiberated = true;

        controller.AnimatorCrossFade("PlayerLiberation", 0.1f);
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {

    }

    public override bool TransitionOverride(string tag)
    {
        // Returns true for every tag.
        return true;
    }
}
