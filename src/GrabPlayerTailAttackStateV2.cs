/*
 * Drives the boss tail's grab attack. On entry it teleports high above the player given as
 * transition parameter, glides down to a point above them, waits, then grabs the first eligible
 * player within horizontal reach or falls back to a random attack. FixedUpdateState runs the
 * approach and selection phases through the flags reachedFirstTry, startedAttack and
 * reachedPlayer, which Enter resets. Release comes from the liberation event or from losing the
 * target, and both go through EndOfAttack. After that, UpdateState waits for the out-of-screen
 * animation to finish before moving to AfterAttack.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using Spine.Unity.Modules;
using UnityEngine;

[Serializable]
public class GrabPlayerTailAttackStateV2 : State
{
    [Header("Z changes")]
    public SkeletonRenderSeparator skeletonRenderSeparator;
    /// <summary>
    /// Same object as StateMachine, cast once in Init so tailSize and hundredEyesAnimator can be
    /// read.
    /// </summary>
    private EnemyGroundStateMachine_Boss_Centipede_Tail tailStatemachine;
    private AI2DController controller;

    /// <summary>
    /// Set by GetTransitionParam before Enter and replaced by the grabbed player; Enter
    /// dereferences it, so entering without one fails.
    /// </summary>
    private Custom2DController playerTarget;
    public float damagePerSecondToPlayer = 10f;
    public int neededInputCount = 30;
    public float maxLookingForPlayerDuration = 2f;
    public float maxXDiffToGrab = 5;

    private bool playerLiberated;
    private bool outOfScreenAnimStarted;
    private float tailSize;
    private bool reachedPlayer;
    public float lookForPlayerDistanceY = 20f;
    /// <summary>
    /// Height above the player where the tail is placed on entry; it also builds the straight-up
    /// direction used for both hover points.
    /// </summary>
    const float DIST_FROM_PLAYER_Y = 200f;
    public float moveToTargetSpeed = 50f;
    public float yplayerOffset = 5;
    /// <summary>
    /// Multiplies the player's visual center height when computing how far above the player to
    /// hover.
    /// </summary>
    float yOffsetRatio = 5;
    float timeSinceStarted;
    Vector3 initialTarget;
    bool reachedFirstTry;
    bool startedAttack;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail)StateMachine;
        base.Init();
    }


    public override void Enter()
    {
        // Subscribed here and removed in Exit, so only the active state reacts to liberation
        // events.
        EventManager.AddListener(CustomMessage.PlayerGrabbedNeededInputLiberation, OnPlayerLiberated);
        controller.Fight.AttackColliderOff();
        Vector3 playerPos = playerTarget.transform.position;
        playerLiberated = false;
        outOfScreenAnimStarted = false;
        reachedPlayer = false;
        controller.AnimatorCrossFade("GrabPlayer_BeforeAtttack", 0f);
        // Teleports the tail DIST_FROM_PLAYER_Y (200) units straight above the player before the
        // glide down.
        StateMachine.transform.position = playerPos + Vector3.up * DIST_FROM_PLAYER_Y + Vector3.forward * 0.1f;
        tailSize = tailStatemachine.tailSize;

        tailStatemachine.hundredEyesAnimator.CrossFade("Attack", 0.15f);

        timeSinceStarted = 0;
        // Both terms share the player position, so this is always (0, 200, 0) and its normalized
        // form points straight up.
        Vector3 dirToPlayer = (playerPos + Vector3.up * DIST_FROM_PLAYER_Y) - playerTarget.transform.position;
        // Worked example: with tailSize 10, VisualCenterOffset.y 2 and the defaults, the offset is
        // 10 + 5 * 2 = 20, plus lookForPlayerDistanceY (20), so the point sits 40 units above the
        // player with z nudged by 0.1.
        initialTarget = Vector3.up * lookForPlayerDistanceY + (playerPos + (dirToPlayer.normalized * (tailSize + yOffsetRatio * playerTarget.VisualCenterOffset.y)) + Vector3.forward * 0.1f);
        reachedFirstTry = false;
        startedAttack = false;
        base.Enter();
    }

    public override void UpdateState()
    {
        // Once liberated, waits for a state tagged ReturnOutOfScreen to appear and then end, so
        // the transition comes only after the exit animation has played.
        if (playerLiberated)
        {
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
        // Forces a z rotation of 270 degrees every physics step, overriding any other turning of
        // the tail during this state.
        StateMachine.transform.rotation = Quaternion.Euler(0f, 0f, 270f);
        if (!playerLiberated)
        {
            if (PlayerNetSpawner.SpawnedPlayers.Count <= 0)
            {
                EndOfAttack();
            }

            // A missing or dead target starts the liberation sequence and stops all approach logic
            // for this step.
            if (!playerTarget || playerTarget.IsDead)
            {
                EndOfAttack();
                return;
            }

            // 2D distance, ignoring z, below which a target point counts as reached.
            float distTreshold = 3f;
            if (!reachedPlayer)
            {
                if (!reachedFirstTry)
                {
                    // First phase: glide to the initial hover point at double speed.
                    FollowTarget(initialTarget, 2f);
                    if (Vector2.Distance(StateMachine.transform.position, initialTarget) < distTreshold)
                    {
                        reachedFirstTry = true;
                    }
                }
                else
                {
                    if (!startedAttack)
                    {
                        // Second phase: hovers, counting fixed steps until
                        // maxLookingForPlayerDuration (2 s by default) passes, then selects once;
                        // startedAttack keeps the selection from repeating.
                        timeSinceStarted += Time.fixedDeltaTime;
                        if (timeSinceStarted > maxLookingForPlayerDuration)
                        {
                            startedAttack = true;
                            Custom2DController toGrab = null;
                            foreach (Custom2DController player in PlayerNetSpawner.SpawnedPlayers)
                            {
                                // Takes the first player in spawn-list order who is not
                                // transformed, not blocking everything and within maxXDiffToGrab
                                // horizontally; with 5, a player 4 units aside qualifies and one 6
                                // units aside does not.
                                if (!player.isTransformation && !player.Fight.blockEveryThing)
                                {
                                    if (Mathf.Abs(player.transform.position.x - StateMachine.transform.position.x) < maxXDiffToGrab)
                                    {
                                        toGrab = player;
                                        break;
                                    }
                                }
                            }

                            if (toGrab != null)
                            {
                                playerTarget = toGrab;

                                GrabbedNeedInputParam param;
                                param.damagePerSecond = damagePerSecondToPlayer;
                                param.neededInputsCount = neededInputCount;
                                param.type = InputNeededType.MoveStick;

                                // The grabbed player's state machine receives the damage rate, the
                                // required input count and the stick-movement input type.
                                playerTarget.stateMachine.TransitionTo("GrabbedInputNeeded", param);
                                skeletonRenderSeparator.enabled = true;
                                controller.AnimatorCrossFade("GrabPlayer", 0.1f);
                                tailStatemachine.hundredEyesAnimator.CrossFade("Player Hit", 0.15f);
                            }
                            else
                            {
                                // we failed to get one, chose random attack and launch it
                                int attackSetIndex = 3;
                                // Fallback picks a random attack from attack set 3 and leaves
                                // through Attack; the return skips base.FixedUpdateState for this
                                // step.
                                int index = UnityEngine.Random.Range(0, controller.FightE.attackSets[attackSetIndex].attacks.Length);
                                controller.FightE.ChooseAttack(index, attackSetIndex);
                                // Adds lookForPlayerDistanceY / 10 to both movement ratios, which
                                // is 2 with the default of 20; TailAttackStateV2.Exit sets them
                                // back to 1.
                                controller.CurrentYAnimMovementRatio = controller.Fight.CurrentAttack.movementRatioY + lookForPlayerDistanceY / 10f;
                                controller.CurrentXAnimMovementRatio = controller.Fight.CurrentAttack.movementRatioX + lookForPlayerDistanceY / 10f;
                                StateMachine.TransitionTo("Attack");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Rotate around player and go towards him

                        Vector3 playerPos = playerTarget.transform.position;
                        // Recomputed every step from the live player position, so the hover point
                        // follows the player as they move.
                        var dirToPlayer = (playerPos + Vector3.up * DIST_FROM_PLAYER_Y) - playerTarget.transform.position;
                        // Adds yplayerOffset where the initial target added
                        // lookForPlayerDistanceY, so with the defaults this point sits 15 units
                        // lower.
                        Vector3 targetPos = playerPos + (dirToPlayer.normalized * (tailSize + yOffsetRatio * playerTarget.VisualCenterOffset.y + yplayerOffset)) + Vector3.forward * 0.1f;
                        FollowTarget(targetPos, 1f);

                        // The grab only locks in while the player is grounded, so an airborne
                        // player keeps being followed even when in range.
                        if (playerTarget.IsGrounded && Vector2.Distance(StateMachine.transform.position, targetPos) < distTreshold)
                        {
                            reachedPlayer = true;
                            controller.AnimatorCrossFade("GrabPlayer_Idle", 1f);
                        }
                    }
                }
            }
        }
        base.FixedUpdateState();
    }

    void FollowTarget(Vector3 desiredPos, float speedRatio = 1f)
    {
        // Moves at most fixedDeltaTime * moveToTargetSpeed * speedRatio per step, e.g. 0.02 * 50 *
        // 2 = 2 units, then snaps z to the target's z so depth is never interpolated.
        Vector3 tempPos = Vector3.MoveTowards(StateMachine.transform.position, desiredPos, Time.fixedDeltaTime * moveToTargetSpeed * speedRatio);
        StateMachine.transform.position = new Vector3(tempPos.x, tempPos.y, desiredPos.z);
    }

    public override void Exit()
    {
        if (playerTarget)
        {
            // The release message goes out only if the tail reached the player; the reference is
            // cleared either way, so the next entry needs a new transition parameter.
            if (reachedPlayer)
            {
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
        // Other parameter types are ignored, leaving the previous target in place.
        if (param is Custom2DController)
        {
            playerTarget = (Custom2DController)param;
        }
    }

    void OnPlayerLiberated(object player)
    {
        // Direct cast, so an argument of another type throws; events about players other than the
        // current target are ignored.
        Custom2DController playerParam = (Custom2DController)player;
        if (playerParam && playerParam == playerTarget)
        {
            EndOfAttack();
        }
    }

    void EndOfAttack()
    {
        // Stops the approach logic in FixedUpdateState and hands control to the exit-animation
        // wait in UpdateState.
        playerLiberated = true;
        controller.AnimatorCrossFade("PlayerLiberation", 0.1f);
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }

    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
