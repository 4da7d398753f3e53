/*
 * Stuns an enemy after a rolling attack. Enter plays a stun animation, turns the character
 * collider off and lifts fight blocking. UpdateState counts time spent grounded, then plays a
 * recovery animation and moves to "NormalMovement". Enter saves the blocking flag and the slope
 * limit, and Exit puts both back.
 */
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[System.Serializable]
public class RollingStunState : State
{
    #region Parameters (public)
    public float stunDuration = 3;

    [Header("Stun")]
    public string animStateStun;
    public string outOfStunAnim;

    #endregion Parameters (public)


    #region Parameters (private)
    AI2DController controller;
    bool wasBlockingEveryThing;
    float timeSinceGrounded;
    bool outStarted;
    float lastMaxSlopeAngle;
    bool outAnimStarted;
    #endregion Parameters (private)

    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }

    public override void Enter()
    {
        wasBlockingEveryThing = controller.FightE.blockEveryThing;
        controller.FightE.blockEveryThing = false;
        controller.AnimatorPlay(animStateStun);

        timeSinceGrounded = 0;
        outStarted = false;
        lastMaxSlopeAngle = controller.maxSlopeAngle;
        controller.GroundCheckComp.CheckOnceGrounded();
        controller.GroundCheckComp.ResetMyCol();

        controller.EnableCharacterCollider(false);
        outAnimStarted = false;

        base.Enter();
    }

    public override void UpdateState()
    {
        // After one second in the state the slope limit is raised to 360 once and the ground
        // collider is reset.
        if (timeSinceInState > 1.0f && controller.maxSlopeAngle != 360)
        {
            controller.maxSlopeAngle = 360;
            controller.GroundCheckComp.ResetMyCol();
        }
        // The stun clock runs only while grounded, or unconditionally after 3 s, so an enemy that
        // never lands still recovers.
        if(controller.GetIsGrounded() || timeSinceInState > 3.0f)
        {
            timeSinceGrounded += Time.deltaTime;
        }

        controller.NoUturnTime = 1; // Ensure no uturn while stunned

        if (outStarted)
        {
            if(!outAnimStarted && controller.IsAnimatorStateWithNameActive(outOfStunAnim))
            {
                outAnimStarted = true;
            }
            // Waits until the recovery animation has been seen or, as a fallback, until the stun
            // clock passes 1.5 × stunDuration (4.5 s with the default 3). It then leaves once that
            // animation is no longer playing or is past 95% of its time.
            if(outAnimStarted || timeSinceGrounded > 1.5f * stunDuration)
            {
                if (!controller.IsAnimatorStateWithNameActive(outOfStunAnim) || controller.GetAnimatorStateTime() > 0.95f)
                {
                    StateMachine.TransitionTo("NormalMovement");
                    return;
                }
            }
        }
        else
        {
            // With stunDuration 3 the recovery animation starts after 3 s of stun clock; the
            // return skips the base update for that frame.
            if (timeSinceGrounded > stunDuration)
            {
                controller.AnimatorPlay(outOfStunAnim);
                outStarted = true;
                return;
            }
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        // Restores what Enter saved and asks for the character collider back once the controller
        // allows it.
        controller.maxSlopeAngle = lastMaxSlopeAngle;
        controller.FightE.blockEveryThing = wasBlockingEveryThing;

        controller.AlignToIdentityRatio = 1.0f;
        controller.EnableCharacterColliderWhenPossible();
        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    // Used to override a transition for one frame (For example to go to "AfterHit" intead Stun once)
    public override bool TransitionOverride(string tag)
    {

        return base.TransitionOverride(string.Empty);
    }

    public override bool CanExitState(string tag)
    {
        // A new stun cannot interrupt this one.
        if(tag == "Stun")
        {
            return false;
        }
        return base.CanExitState(tag);
    }
}
