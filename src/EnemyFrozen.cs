/*
 * Freezes an enemy for five seconds of physics time. On entry it saves the current life, clears
 * the move target, calls FreezeAnimation(false) and sets life to 1. When the countdown ends, it
 * transitions to "NormalMovement". Exit puts back the saved life only if the enemy is alive with
 * life above zero, then unfreezes the animation. Messages are ignored while frozen.
 */
using Magic.StateMachine;
using Magic.Helpers;
using UnityEngine;
using System;

public class EnemyFrozen : State
{
    //AI components
    private AI2DController controller;
    private float lastLife;
    private float freezeDuration = 5f;

    //Called when the state machine is created
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
        return;
    }

    
    public override void Enter()
    {
        // Reset on every entry, because the field initializer only applies once per instance.
        freezeDuration = 5f;
        lastLife = controller.HealthManager.CurrentLife;
        controller.ResetTarget();
        controller.FreezeAnimation(false);
        // Life is held at 1 for the freeze; the real value lives in lastLife until Exit.
        controller.HealthManager.SetLifeTo(1f);
        base.Enter();
    }

    //The state update function
    public override void UpdateState()
    {
        base.UpdateState();
        return;
    }

    //The state fixed update function
    public override void FixedUpdateState()
    {
        freezeDuration -= Time.fixedDeltaTime;
        if(freezeDuration <= 0f)
        {
            controller.stateMachine.TransitionTo("NormalMovement",null);
            return;
        }
        base.FixedUpdateState();
        return;
    }

    public override void Exit()
    {
        // If a hit while frozen brought life to 0 or killed the enemy, the saved life is not
        // restored.
        if (!controller.IsDead && controller.HealthManager.CurrentLife > 0f)
        {
            controller.HealthManager.SetLifeTo(lastLife);
        }
        controller.UnFreezeAnimation();

        base.Exit();
        return;
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        return;
    }
    public override bool TransitionOverride(string tag)
    {
        // Passes an empty string to the base check instead of the requested tag, so the decision
        // does not depend on which tag was asked for.
        return base.TransitionOverride(string.Empty);
    }
}
