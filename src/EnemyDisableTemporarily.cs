/*
 * Keeps an enemy inactive for a time passed as the transition parameter. Its rigidbody velocity is
 * zeroed on entry, and the time counts down in physics steps. When it runs out, the enemy goes to
 * "AfterAttack" if the previous state was tagged "Attack" or was an EnemyStun; otherwise it
 * returns to the previous state. A non-float parameter stores -1, which disables the countdown, so
 * the state lasts until some other transition leaves it.
 */
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;
using System;

public class EnemyDisableTemporarily : State
{
    //AI components  
    private AI2DController controller;
    private float duration;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
        return;
    }
    public override void Enter()
    {
        controller.RigidB2D.velocity = Vector2.zero;
        base.Enter();
        return;
    }
    public override void Exit()
    {
        base.Exit();
        return;
    }

    public override void FixedUpdateState()
    {
        // -1 is the no-timeout marker set by GetTransitionParam. The exact comparison holds
        // because -1f is assigned directly.
        if(duration != -1)
        {
            duration -= Time.fixedDeltaTime;
            if (duration <= 0f)
            {
                if (StateMachine.previousState.tags.Contains("Attack") || StateMachine.previousState.GetType() == typeof(EnemyStun))
                    StateMachine.TransitionTo("AfterAttack",null);
                else
                    StateMachine.TransitionToPreviousState();
                // Returning here skips the base fixed update on the step that transitions.
                return;
            }
        }
        base.FixedUpdateState();
        return;
    }
    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
        // Only a boxed float matches here: passing 2 as an int, or a double, stores -1 and the
        // state never times out by itself.
        if (param is float)
        {
            duration = (float)param;
        }
        else
        {
            duration = -1f;
        }
    }
}
