/*
 * Runs a scripted attack sequence: a first attack, a walk toward a player, a second attack, a
 * timed stun and a recovery animation, then a transition to "AfterAttack". Enter caches the
 * controller's movement ratios, gravity and blockEveryThing flag, slows the controller's run
 * speeds and selects the first attack. Each frame, ChangeSubState advances the SubState machine
 * from animator state checks and timers, and AttacksMovement then scales movement and gravity from
 * the current attack's curves. Exit undoes the speed scaling and restores gravity, animation
 * overrides and the blocking flag, whichever sub-state the sequence stopped in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;
using VelveTec;

[System.Serializable]
public class BearAttackState : State
{
    /// <summary>
    /// Compared as a squared distance in MoveToPlayer, so 20 means a sorted player within 20 units
    /// (400 squared) is treated as reached.
    /// </summary>
    public float minDistToPlayerToAttackOut = 20f;
    /// <summary>
    /// Seconds spent in MoveToPlayer after which the second attack starts even if no player was
    /// reached.
    /// </summary>
    public float maxTimeWalkingTowardsPlayer = 5f;
    /// <summary>
    /// Seconds the Stun sub-state keeps the stun animation before it starts playing outOfStunAnim.
    /// </summary>
    public float stunDuration = 3f;
    /// <summary>
    /// Multiplies runSpeed and maxRunSpeedX on Enter and divides them on Exit, so it must not be
    /// zero.
    /// </summary>
    public float runSpeedRatio = 0.5f;

    [Header("Attack In")]
    public EnemyAttackSetType attackSetIn;
    /// <summary>
    /// Passed with the int value of attackSetIn to ChooseAttack on Enter.
    /// </summary>
    public int attackIndexIn;
    [Header("Attack Out")]
    public EnemyAttackSetType attackSetOut;
    /// <summary>
    /// Passed with the int value of attackSetOut to ChooseAttack when MoveToPlayer ends.
    /// </summary>
    public int attackIndexOut;

    [Header("Stun")]
    public string animStateStun;
    /// <summary>
    /// Played once the stun time runs out; it becoming active ends Stun, and it finishing ends the
    /// whole state.
    /// </summary>
    public string outOfStunAnim;

    [Header("Animations overrides")]
    public OverrideAnim[] overrideAnimsToApply;
    [System.Serializable]
    public class OverrideAnim
    {
        public AnimationClip animToOverride;
        public AnimationClip newAnim;
    }

    /// <summary>
    /// Changed only by ChangeSubState; Enter resets it to BeforeStateAttack.
    /// </summary>
    private SubState subState;

    private AI2DController controller;

    /// <summary>
    /// Baseline ratios read on Enter; the attack curves multiply these rather than the current
    /// values, so the scaling never compounds.
    /// </summary>
    private float normalXMovementRatio, normalYMovementRatio;
    /// <summary>
    /// Lets RevertAnims skip work when nothing was overridden, so calling it from both the stun
    /// step and Exit is harmless.
    /// </summary>
    private bool animOverrided = false;

    private float timeSinceWalkingTowardsPlayer;
    private float timeSinceStun;

    /// <summary>
    /// Saved on Enter because the stun step clears blockEveryThing; restored when the recovery
    /// animation starts and on Exit.
    /// </summary>
    private bool wasBlockingEveryThing;

    /// <summary>
    /// Gravity on Enter, used as the base for the gravity curve and written back whenever an attack
    /// ends.
    /// </summary>
    private float normalGravity;

    /// <summary>
    /// Declared in the order the sequence runs; each value is left only through the branch for it
    /// in ChangeSubState.
    /// </summary>
    public enum SubState
    {
        BeforeStateAttack,
        FirstAttack,
        MoveToPlayer,
        BeforeSecondAttack,
        SecondAttack,
        Stun,
        AfterStun,
    }

    public override void Init()
    {
        // Assumes the owning state machine is a CustomStateMachine; controllerAI is used by every
        // other method.
        controller = (StateMachine as CustomStateMachine).controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        // Read before any attack curve changes them, so these are the values to scale from.
        normalXMovementRatio = controller.CurrentXAnimMovementRatio;
        normalYMovementRatio = controller.CurrentYAnimMovementRatio;
        animOverrided = false;

        timeSinceWalkingTowardsPlayer = 0;
        timeSinceStun = 0f;

        subState = SubState.BeforeStateAttack;

        // Exit divides by the same ratio; e.g. 10 becomes 5 here and 10 again there.
        controller.runSpeed *= runSpeedRatio;
        controller.maxRunSpeedX *= runSpeedRatio;

        normalGravity = controller.CustomGravity;

        wasBlockingEveryThing = controller.FightE.blockEveryThing;

        // Only prepares the attack; the "Attack" animator state is started by ChangeSubState while
        // in BeforeStateAttack.
        controller.FightE.ChooseAttack(attackIndexIn, (int)attackSetIn);
        controller.FightE.InitAttack();


        base.Enter();
    }

    public override void UpdateState()
    {
        // Sub-state is advanced first so the curve movement below uses this frame's sub-state.
        ChangeSubState();
        AttacksMovement();

        base.UpdateState();
    }

    private void AttacksMovement()
    {
        if(subState == SubState.FirstAttack || subState == SubState.SecondAttack)
        {
            if (controller.FightE != null && controller.FightE.CurrentAttack != null)
            {
                controller.AnimationEventHandler.SetCanMoveMagicBox();

                // Curves are sampled at the animator state time; a curve with no keys leaves the
                // ratio untouched. E.g. base ratio 1 and curve value 0.3 give 0.3.
                if (controller.FightE.CurrentAttack.xMovement.length > 0)
                {
                    controller.CurrentXAnimMovementRatio = normalXMovementRatio *
                        controller.FightE.CurrentAttack.xMovement.Evaluate(controller.GetAnimatorStateTime());
                }

                if (controller.FightE.CurrentAttack.yMovement.length > 0)
                {
                    controller.CurrentYAnimMovementRatio = normalYMovementRatio *
                        controller.FightE.CurrentAttack.yMovement.Evaluate(controller.GetAnimatorStateTime());
                }

                if (controller.Fight.CurrentAttack.gravityMovement.length > 0)
                {
                    // Clamped at zero so a negative curve value cannot reverse gravity; e.g. base
                    // 2 times -0.5 gives -1, stored as 0.
                    controller.CustomGravity = Mathf.Max(0f, normalGravity *
                        controller.Fight.CurrentAttack.gravityMovement.Evaluate(controller.GetAnimatorStateTime()));
                }
            }
        }
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.runSpeed /= runSpeedRatio;
        controller.maxRunSpeedX /= runSpeedRatio;

        // Also ends the attack here so leaving the state in the middle of an attack does not keep
        // it running.
        controller.FightE.EndOfAttack();

        controller.CustomGravity = normalGravity;

        RevertAnims();
        controller.FightE.blockEveryThing = wasBlockingEveryThing;

        base.Exit();
    }

    void OverrideAnims()
    {
        // Entries that are null or lack either clip are skipped; the flag is set even without an
        // Animator, so no retry happens.
        if (controller.Animator && animOverrided == false)
        {
            for (int i = 0; i < overrideAnimsToApply.Length; i++)
            {
                if (overrideAnimsToApply[i] != null)
                {
                    if (overrideAnimsToApply[i].animToOverride && overrideAnimsToApply[i].newAnim)
                    {
                        controller.OverrideAnimation(overrideAnimsToApply[i].animToOverride, overrideAnimsToApply[i].newAnim);
                    }
                }
            }
        }

        animOverrided = true;
    }

    void RevertAnims()
    {
        if(controller.Animator && animOverrided == true)
        {
            for (int i = 0; i < overrideAnimsToApply.Length; i++)
            {
                if (overrideAnimsToApply[i] != null)
                {
                    // Only the overridden clip is needed to undo an override, so newAnim is not
                    // checked here.
                    if (overrideAnimsToApply[i].animToOverride)
                    {
                        controller.ReinitOverrideAnim(overrideAnimsToApply[i].animToOverride);
                    }
                }
            }
        }

        animOverrided = false;
    }

    void ChangeSubState()
    {
        // Both waiting steps request "Attack" every frame until the animator reports a state
        // tagged or named "Attack", and only then move on, so a late animator start just delays
        // the step.
        if(subState == SubState.BeforeStateAttack || subState == SubState.BeforeSecondAttack)
        {
            bool isActive = controller.IsAnimatorStateWithTagActive("Attack") ||
                controller.IsAnimatorStateWithNameActive("Attack");

            if (!isActive)
            {
                controller.AnimatorPlay("Attack");
            }

            if (isActive)
            {
                if(subState == SubState.BeforeStateAttack)
                {
                    OverrideAnims();
                    subState = SubState.FirstAttack;
                }
                else if(subState == SubState.BeforeSecondAttack)
                {
                    subState = SubState.SecondAttack;
                }
            }
        }
        else if(subState == SubState.FirstAttack)
        {
            bool isActive = controller.IsAnimatorStateWithTagActive("Attack") ||
                controller.IsAnimatorStateWithNameActive("Attack");

            // The first attack counts as finished as soon as the animator leaves the Attack state;
            // gravity is reset since its curve may have changed it.
            if (!isActive)
            {
                subState = SubState.MoveToPlayer;
                controller.FightE.EndOfAttack();

                controller.CustomGravity = normalGravity;
            }
        }
        else if(subState == SubState.MoveToPlayer)
        {
            // This timer grows only in this step and is never reset before Exit, so the time limit
            // applies once per state entry.
            timeSinceWalkingTowardsPlayer += Time.deltaTime;

            bool playerIsReached = false;

            List<Custom2DController> players = null;
            controller.GetplayersList(ref players);

            if (players.Count > 0)
            {
                // Falls back to the first player in the list when no player is closest and in the
                // facing direction; only a sorted player can count as reached.
                Vector2 target = players.FirstCustom().transform.position;

                var sortedPlayers = TordeLinGeometry.SortControllersClosestAndInGoodDirection(players,
                    controller.transform.position, controller.GetSpriteDirection());

                if (sortedPlayers.Count > 0)
                {
                    target = sortedPlayers.FirstCustom().transform.position;

                    // Squared distances avoid a square root; e.g. a player 15 units away gives 225
                    // < 400, so it is reached.
                    if (((Vector2)controller.GetPosition() - target).sqrMagnitude < (minDistToPlayerToAttackOut * minDistToPlayerToAttackOut))
                    {
                        playerIsReached = true;
                    }
                }

                controller.SetTarget(target);
                controller.SetFaceTarget(target);
            }

            // The second attack is only selected here; BeforeSecondAttack then waits for the
            // Attack animator state to start.
            if(playerIsReached || timeSinceWalkingTowardsPlayer > maxTimeWalkingTowardsPlayer)
            {
                controller.FightE.ChooseAttack(attackIndexOut, (int)attackSetOut);
                controller.FightE.InitAttack();

                subState = SubState.BeforeSecondAttack;
            }
        }
        else if (subState == SubState.SecondAttack)
        {
            bool isActive = controller.IsAnimatorStateWithTagActive("Attack") ||
                controller.IsAnimatorStateWithNameActive("Attack");

            // Ends at 95% of the animation's normalized time or as soon as the Attack state is
            // left, whichever comes first.
            if (!isActive || controller.GetAnimatorStateTime() > 0.95f)
            {
                controller.AnimatorPlay(animStateStun);
                // The enemy is stunned with movement choice, jumping, facing, target and
                // horizontal speed all cleared, and blocking turned off until recovery starts.
                controller.FightE.blockEveryThing = false;
                subState = SubState.Stun;
                controller.FightE.EndOfAttack();

                controller.ResetTarget();
                controller.CanChooseToMove = false;

                controller.IsJumping = false;
                controller.SetAlwaysFace(false);
                controller.ResetTarget();
                controller.DesiredSpeedX = 0;

                controller.CustomGravity = normalGravity;
                RevertAnims();
            }
        }
        else if(subState == SubState.Stun)
        {
            timeSinceStun += Time.deltaTime;

            // After stunDuration the recovery animation is requested every frame until active;
            // before that, an interrupted stun animation is restarted.
            if(timeSinceStun > stunDuration)
            {
                controller.AnimatorPlay(outOfStunAnim);
            }
            else
            {
                bool stunIsActive = controller.IsAnimatorStateWithNameActive(animStateStun);
                if(!stunIsActive)
                {
                    controller.AnimatorPlay(animStateStun);
                }
            }

            // Checked in the same frame as the request above, so the switch to AfterStun happens
            // on the first frame the animator reports outOfStunAnim.
            bool outOfStunIsActive = controller.IsAnimatorStateWithNameActive(outOfStunAnim);
            if (outOfStunIsActive)
            {
                controller.FightE.blockEveryThing = wasBlockingEveryThing;
                subState = SubState.AfterStun;
            }
        }
        else if(subState == SubState.AfterStun)
        {
            bool isActive = controller.IsAnimatorStateWithNameActive(outOfStunAnim);

            // Same 95% threshold as the second attack; the transition triggers Exit, which
            // restores the cached values.
            if (!isActive || controller.GetAnimatorStateTime() > 0.95f)
            {
                StateMachine.TransitionTo("AfterAttack");
            }
        }
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override bool TransitionOverride(string tag)
    {
        // Always hands the base an empty tag, whatever tag was given.
        return base.TransitionOverride(string.Empty);
    }

    public override bool CanExitState(string tag)
    {
        // Refuses exits tagged "Stun" so a stun transition cannot cut the sequence; every other
        // tag is left to the base rule.
        if(tag == "Stun")
        {
            return false;
        }

        return base.CanExitState(tag);
    }
}
