/*
 * Performs one attack for the static enemy. Entry picks an attack, clears the hit-this-attack flag
 * and fires the PerformAttack trigger. The state then waits for an Attack-tagged animation to
 * begin and returns to FightGeneral once it ends. Exit disables the attack collider if one exists,
 * and messages are ignored.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

public class StaticEnemyAttack : State {
    StaticEnemyStateMachine staticStatemachine;

    private bool startedAttackAnim = false;

    public override void Init() {
        this.staticStatemachine = (StaticEnemyStateMachine)StateMachine;
        base.Init();
    }

    public override void Enter() {
        startedAttackAnim = false;
        staticStatemachine.controller.Fight.HitSomethingThisAttack = false;
        staticStatemachine.controller.FightE.ChooseAttack(-1, 0, true);
        staticStatemachine.controller.Animator.SetTrigger("PerformAttack");
        base.Enter();
    }

    public override void UpdateState() {
        base.UpdateState();
    }

    public override void FixedUpdateState() {
        // Without this start flag, the state could leave on the first step, because the triggered
        // animation may not be active yet when Enter has just set the trigger.
        if (!startedAttackAnim && staticStatemachine.controller.IsAnimatorStateWithTagActive("Attack")) {
            startedAttackAnim = true;
        }

        if (startedAttackAnim && !staticStatemachine.controller.IsAnimatorStateWithTagActive("Attack")) {
            StateMachine.TransitionTo("FightGeneral", null, false);
        } else {
            base.FixedUpdateState();
        }
    }

    public override void Exit() {
        if (staticStatemachine.controller.Fight.attackColliders.attackCol) {
            staticStatemachine.controller.Fight.attackColliders.attackCol.enabled = false;
        }

        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value) {
        
    }
}
