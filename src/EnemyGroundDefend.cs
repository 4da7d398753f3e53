/*
 * Runs an enemy's blocking phase inside the state machine. The phase lasts as long as a countdown
 * timer, which parried hits refill and a held defend input freezes. When the timer runs out, a hit
 * lands from behind, or a break message arrives, the enemy moves to the "AfterAttack" state. A
 * break takes one point from a shield counter that is set in Init. Depending on that counter, a
 * coroutine started on the controller either allows defending again after a delay or, once the
 * shield is gone, changes a skeleton attachment after the break animation.
 */
using System.Collections;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[System.Serializable]
public class EnemyGroundDefend : State
{
    [Header("EnemyGroundDefend")]
    public float initialDefendTime = 2f;
    /// <summary>
    /// Used as a floor for the timer on each parried hit, not added to it.
    /// </summary>
    public float defendTimeAddPerParredHit = 1f;
    public float noDefendTimeAfterBreak = 1f;

    [Header("Permanent Defend Break")]
    public bool defendBreakIsPermanent;
    /// <summary>
    /// Starting value for shieldLife; each BreakDefend message takes one from it.
    /// </summary>
    public int permanentBreakAfter = 1;
    [Range(0f, 1f)]
    public float sometimeAttackAfterHit;
    public SpineChangingAttachment slotToChange;

    AI2DController controller;
    float timeBeforeExitDefend;
    int shieldLife;

    /// <summary>
    /// For a player-controlled enemy the inspector timings are scaled down in place, so 2 seconds
    /// becomes 0.1 and 1 second becomes 0.1.
    /// </summary>
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        if (controller.isControlled)
        {
            initialDefendTime *= 0.05f;
            defendTimeAddPerParredHit *= 0.1f;
        }
        shieldLife = permanentBreakAfter;

        base.Init();
    }
    public override void Enter()
    {
        // A controlled enemy turns to face the way the input is pushed, but only if the push is
        // past minHorizontalChangeSide and no U-turn is running.
        if (controller.GetIsControlled() && controller.inputHandler != null &&
            controller.inputHandler.data.horizontal != 0f &&
            controller.GetSpriteDirection() != Mathf.Sign(controller.inputHandler.data.horizontal) &&
            Mathf.Abs(controller.inputHandler.data.horizontal) > controller.minHorizontalChangeSide &&
            controller.PerformUturn <= 0f)
        {
            controller.FlipCharacter(true);
        }

        controller.AnimatorCrossFade("Defend", .1f);
        controller.Animator.SetBool("Defend", true);
        timeBeforeExitDefend = initialDefendTime;
        controller.CanChooseToMove = false;
        // Movement is locked and velocity is zeroed so the block is held in place; Exit gives
        // movement back.
        controller.RigidB2D.velocity = Vector2.zero;

        base.Enter();
    }

    public override void UpdateState()
    {
        // While a defend action is held, this addition cancels the decrement below, so the timer
        // stays level and the block lasts as long as the input.
        if (controller.isControlled && !PauseManager.IsTimePaused &&
            controller.FightE.defendActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId, DisabledType.none, true)))
        {
            timeBeforeExitDefend += Time.deltaTime;
        }

        // With the default 2 seconds the enemy leaves after about 2 seconds of frames, flagged to
        // attack at once.
        if (timeBeforeExitDefend <= 0)
        {
            controller.FightE.nextAttackInstant = true;
            StateMachine.TransitionTo("AfterAttack");
        }
        else
        {
            timeBeforeExitDefend -= Time.deltaTime;
        }

        base.UpdateState();
    }



    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.Animator.SetBool("Defend", false);
        controller.CanChooseToMove = true;
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
        // Only EnemyStateMachineMessage values are expected; an enum of any other type makes this
        // cast throw.
        var message = (EnemyStateMachineMessage)enumValue;

        switch (message)
        {
            case EnemyStateMachineMessage.HitReceived:
                if (value is Transform)
                {
                    var hitTransform = (Transform)value;
                    var isAFxCollider = hitTransform.gameObject.CompareTag("FxCollider");
                    // A hit is parried when it comes from an FX collider or from the side the
                    // sprite faces; any other Transform hit ends the block. Values that are not a
                    // Transform are ignored.
                    var isCorrectDirection = Mathf.Sign(hitTransform.position.x - controller.transform.position.x) == controller.GetSpriteDirection();
                    if ((isAFxCollider || isCorrectDirection))
                    {
                        controller.AnimatorPlay("HitDefend");
                        // Example: with 0.3 seconds left and defendTimeAddPerParredHit at 1, the
                        // timer becomes 1; with 1.5 seconds left it stays 1.5.
                        timeBeforeExitDefend = Mathf.Max(defendTimeAddPerParredHit, timeBeforeExitDefend);

                        if (Random.value < sometimeAttackAfterHit)
                        {
                            timeBeforeExitDefend = Mathf.Min(.5f, timeBeforeExitDefend);
                        }
                    }
                    else
                    {
                        StateMachine.TransitionTo("AfterAttack");
                    }
                }
                break;
            case EnemyStateMachineMessage.BreakDefend:
                // In the permanent branch CanDefendAgain is not started, so defending stays off.
                controller.FightE.CanDefend = false;

                shieldLife--;

                if (defendBreakIsPermanent && shieldLife <= 0)
                {
                    controller.StartCoroutine(ChangeSlotAfter());
                    controller.AnimatorPlay("BreakDefendPermanent");
                }
                else
                {
                    controller.StartCoroutine(CanDefendAgain());
                    controller.AnimatorPlay("BreakDefend");
                }

                // The timer is cleared so that Update does not act on leftover time before the
                // transition takes effect.
                timeBeforeExitDefend = 0;
                StateMachine.TransitionTo("AfterAttack");
                break;
        }
    }

    /// <summary>
    /// Returns true for every tag.
    /// </summary>
    public override bool TransitionOverride(string tag)
    {
        return true;
    }

    public IEnumerator CanDefendAgain()
    {
        yield return new WaitForSeconds(noDefendTimeAfterBreak);
        controller.FightE.CanDefend = true;
    }

    public IEnumerator ChangeSlotAfter()
    {
        // Exits without waiting when no slot is configured.
        if (slotToChange == null || slotToChange.slotToChange == string.Empty)
            yield break;

        float timeSinceWaiting = 0;
        // Waits up to 1 second for the break animation to start, then until it reaches 90% of its
        // normalized time or stops.
        while (!controller.IsAnimatorStateWithNameActive("BreakDefendPermanent") && timeSinceWaiting < 1f)
        {
            timeSinceWaiting += Time.deltaTime;
            yield return null;
        }

        while (controller.IsAnimatorStateWithNameActive("BreakDefendPermanent") && controller.GetAnimatorStateTime() < .9f)
        {
            yield return null;
        }

        if (slotToChange.skeletonRenderer == null)
            slotToChange.skeletonRenderer = controller.Skeleton;

        // An empty attachment name or "None" removes the attachment; any other name applies the
        // new one.
        if (slotToChange.attachmentToApply == string.Empty || slotToChange.attachmentToApply == "None")
            slotToChange.PermanentRemoveAttachment(controller);
        else
            slotToChange.SetNewAttachment();
    }

    public override bool CanExitState(string nextStateTag)
    {
        // Blocks a stun during the first half second of defending.
        if (nextStateTag == "Stun" && (timeSinceInState < .5f))
            return false;

        return base.CanExitState(nextStateTag);
    }
}
