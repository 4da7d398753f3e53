/*
 * Parent state for the static enemy's WaitForPlayer and FightGeneral states. Every override only
 * defers to the base State, and incoming messages are dropped.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

public class StaticEnemyBehavior : State {
    public override void Init() {
        base.Init();
    }

    public override void Enter() {
        base.Enter();
    }

    public override void UpdateState() {
        base.UpdateState();
    }

    public override void FixedUpdateState() {
        base.FixedUpdateState();
    }

    public override void Exit() {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value) {
    }
}
