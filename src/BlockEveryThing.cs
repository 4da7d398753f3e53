/*
 * An enemy AI state that holds a full block for a timed window. Enter turns on the "Defend"
 * animator flag and the fight component's blockEveryThing flag, and Exit clears both. UpdateState
 * counts the timer down by frame time; when it runs out, the next attack is marked instant and the
 * machine moves to "AfterAttack". A hit from the side the sprite faces, or from an FxCollider, is
 * parried and can extend the timer. A hit from the other side ends the block at once.
 */
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;
using System;

[System.Serializable]
public class BlockEveryThing : State
{
    //AI components  
    private AI2DController controller;
    public float initialTime = 4f;
    private float timeBeforeExit = 0f;
    /// <summary>
    /// On each parried hit the remaining time is raised to at least this value, not added to it:
    /// with 0.5 s left and a value of 2, 2 s remain; with 3 s left, 3 s remain.
    /// </summary>
    public float timeAddPerParredHit = 0f;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
        return;
    }
    public override void Enter()
    {
        controller.Animator.SetBool("Defend", true);
        timeBeforeExit = initialTime;
        controller.Fight.blockEveryThing = true;
        base.Enter();
        return;
    }

    public override void UpdateState()
    {
        if (timeBeforeExit <= 0f)
        {
            // Flags the next attack as instant before the state hands control to "AfterAttack".
            controller.FightE.nextAttackInstant = true;
            StateMachine.TransitionTo("AfterAttack",null);
        }
        else
        {
            timeBeforeExit -= Time.deltaTime;
        }
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
        return;
    }

    public override void Exit()
    {
        controller.Fight.blockEveryThing = false;
        controller.Animator.SetBool("Defend",false);
        base.Exit();
        return;
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage myMessage = (EnemyStateMachineMessage)enumValue;
        switch (myMessage)
        {
            case EnemyStateMachineMessage.HitReceived:
                if (value is Transform)
                {
                    Transform otherTransform = (Transform)value;
                    //Dazyne attack or Direction attack
                    if (otherTransform.gameObject.CompareTag("FxCollider") || (Mathf.Sign(otherTransform.position.x - controller.transform.position.x) == controller.GetSpriteDirection()))
                    {
                        // Parried when the hitter carries the FxCollider tag, or when the sign of
                        // its x offset matches the sprite direction. For example, a hitter at x=5
                        // and this enemy at x=2 with direction 1 gives sign 1, so the hit is
                        // parried.
                        controller.AnimatorPlay("HitDefend");
                        timeBeforeExit = Mathf.Max(timeAddPerParredHit,timeBeforeExit);
                    }
                    else
                    {
                        // A hit from the side the sprite is not facing breaks the block
                        // immediately.
                        StateMachine.TransitionTo("AfterAttack",null);
                    }
                }
                break;
        }
        return;
    }
    public override bool TransitionOverride(string tag)
    {
        // Accepts every requested transition, whatever its tag.
        return true;
    }
}
