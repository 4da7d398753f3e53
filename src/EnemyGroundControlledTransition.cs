/*
 * Holds a newly controlled body in a short state, then hands it to NormalMovement. Its Exit sets
 * AlwaysGrounded (true only for the fly machine) and mirrors it to the animator. It also refreshes
 * the network player list and broadcasts PlayerSpawned.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

/// <summary>
/// EnemyGroundControlledTransition is a very short state used to transition between "Opponent" and controlled state
/// </summary>
public class EnemyGroundControlledTransition : State
{
    /// <summary>
    /// Counted down per fixed step; the transition fires on the first step after it goes below
    /// zero, a little over 0.5 s.
    /// </summary>
    float duration = 0.5f;
    AI2DController controller;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        if (duration < 0f)
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }
        duration -= Time.fixedDeltaTime;

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.AlwaysGrounded = StateMachine is EnemyFlyControlledStateMachine;
        // The animator check avoids writing a parameter to an animator that is missing or not
        // initialized.
        if (controller.Animator && controller.Animator.isInitialized)
        {
            controller.Animator.SetBool(AnimToHashCode.alwaysGrounded, controller.AlwaysGrounded);
        }
        PlayerNetSpawner.MyInstance.UpdatePlayerList();
        Magic.Helpers.EventManager.SendMessage(null, CustomMessage.PlayerSpawned);
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }
    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override bool TransitionOverride(string tag)
    {
        return true;
    }


}
