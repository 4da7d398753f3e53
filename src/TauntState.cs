/*
 * Plays a taunt animation for a set time, then an out animation, then moves to a configured state.
 * The out step ends when skipOut is set, when animOut is no longer the active state, or when its
 * normalized time passes 0.95.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

using VelveTec;

using Magic.Helpers;

[Serializable]
public class TauntState : State {
    [Header("Anims")]
    public string animToGo;
    public string animOut;

    [Header("behavior")]
    public float duration = 2;
    public bool skipOut = false;
    [StateName]
    public string stateToGoAfter = "NormalMovement";

    private Custom2DController controller;
    private bool isOut = false;

    public override void Init() {
        this.controller = this.StateMachine.controller;
        base.Init();
    }

    public override void Enter() {
        if (this.controller.FightE) {
            this.controller.FightE.AttackColliderOff();
        }

        this.controller.AnimatorPlay(animToGo);
        isOut = false;

        base.Enter();
    }

    public override void UpdateState() {
        if (isOut) {
            // Example: with duration 2, the out animation starts after 2 seconds in the state, and
            // the next state follows once animOut is 95% played.
            if (skipOut || !controller.IsAnimatorStateWithNameActive(animOut) || controller.GetAnimatorStateTime() > 0.95f) {
                StateMachine.TransitionTo(stateToGoAfter, null, false);
                return;
            }
        }
        if (!isOut && timeSinceInState > duration) {
            isOut = true;
            controller.AnimatorPlay(animOut);
            // Returning right after starting the out animation leaves the completion check for the
            // next frame.
            return;
        }
        base.UpdateState();
    }

    public override void FixedUpdateState() {
        base.FixedUpdateState();
    }

    public override void Exit() {
        base.Exit();
    }

    public override bool CanExitState(string tag) {
        return base.CanExitState(tag);
    }
}
