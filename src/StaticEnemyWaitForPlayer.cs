/*
 * Hidden phase of the static enemy. On entry it turns off damage and physics, hides on a first
 * entry unless a hit animation plays, and draws a random rise delay. Once the player touches the
 * detection zone a timer runs, and after the delay the state switches to FightGeneral. If the
 * player leaves first, the timer and delay reset. The shadow's Hide trigger fires once, when the
 * enemy's Hide animation becomes active.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

[Serializable]
public class StaticEnemyWaitForPlayer : State {
    public float minimumTimeToGetUp = 1f;
    public float maximumTimeToGetUp = 3f;

    private AI2DController controller;
    private StaticEnemyStateMachine staticEnemyStateMachine;

    private float timeSinceStarted = 0;
    private bool startingRising = false;
    private float timeToWait;
    private bool shadowHiden = false;

    /// <summary>
    /// Set from the transition parameter. It is true unless a bool false is passed.
    /// </summary>
    private bool firstTime = true;

    public override void Init() {
        this.controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter() {
        this.controller.DesactivateDamageReceiver(true);
        this.controller.physicCol.gameObject.SetActive(false);
        this.controller.Animator.ResetTrigger("Rising");
        if (!controller.IsAnimatorStateWithTagActive("Hit") && firstTime) {
            controller.AnimatorCrossFade("Hide", 0.1f);
        }
        ResetRising();

        // The machine cast happens here rather than in Init, and UpdateState needs it done before
        // its first run.
        staticEnemyStateMachine = (StaticEnemyStateMachine)StateMachine;

        staticEnemyStateMachine.shadowAnimator.ResetTrigger("Show");

        shadowHiden = false;

        base.Enter();
    }

    public override void UpdateState() {
        if (!startingRising) {
            if (staticEnemyStateMachine.detectionZone.IsTouchingLayers(staticEnemyStateMachine.playerMask)) {
                if (firstTime) {
                    // On a first entry the rise delay becomes 0.5 seconds, replacing the random
                    // value drawn in Enter.
                    timeToWait = 0.5f;
                }
                startingRising = true;
            }
        } else {
            // Leaving the zone before the delay ends restarts the countdown with a freshly drawn
            // delay.
            if (!staticEnemyStateMachine.detectionZone.IsTouchingLayers(staticEnemyStateMachine.playerMask)) {
                ResetRising();
            }
        }

        if (startingRising) {
            timeSinceStarted += Time.deltaTime;
            if (timeSinceStarted > timeToWait) {
                StateMachine.TransitionTo("FightGeneral", null, false);
                return;
            }
        }

        if (!shadowHiden && controller.IsAnimatorStateWithTagActive("Hide")) {
            shadowHiden = true;
            staticEnemyStateMachine.shadowAnimator.SetTrigger("Hide");
        }

        base.UpdateState();
    }

    public override void GetTransitionParam(object param) {
        if (param is bool) {
            firstTime = (bool)param;
        } else {
            firstTime = true;
        }
        base.GetTransitionParam(param);
    }

    public override void FixedUpdateState() {
        
        base.FixedUpdateState();
    }

    public override void Exit() {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value) {

    }

    private void ResetRising() {
        timeSinceStarted = 0;
        startingRising = false;
        timeToWait = UnityEngine.Random.Range(minimumTimeToGetUp, maximumTimeToGetUp);
    }
}
