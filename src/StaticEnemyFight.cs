/*
 * Active phase of the static enemy. On entry it fires Rising if it is hidden, turns damage and
 * physics back on, shows its shadow and draws a random delay before switching to its Attack child.
 * While rising, it is pulled toward the position it had at Init. It returns to WaitForPlayer when
 * the player stays outside the detection zone longer than timeToWaitAfterPlayerLost, or when a hit
 * arrives.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

[Serializable]
public class StaticEnemyFight : State {
    public float minimumTimeToAttack = 1f;
    public float maximumTimeToAttack = 3f;
    public float timeToWaitAfterPlayerLost = 3;
    public float speed = 2f;

    StaticEnemyStateMachine staticEnemyStateMachine;
    AI2DController controller;

    private float timeSinceStarted = 0;
    private float timeToWait;
    private bool noPlayerInZone = false;
    private float timeSinceNoPlayer = 0;

    public override void Init() {
        staticEnemyStateMachine = (StaticEnemyStateMachine)StateMachine;
        controller = StateMachine.controllerAI;
        // The start position is taken once at Init, so later moves of the enemy do not change
        // where it rises to.
        staticEnemyStateMachine.startingPosition = controller.transform.position;
        base.Init();
    }

    public override void Enter() {
        controller.Animator.ResetTrigger("Hide");
        if (controller.IsAnimatorStateWithTagActive("Hide")) {
            controller.Animator.SetTrigger("Rising");
        }
        controller.ActivateDamageReceiver();
        controller.physicCol.gameObject.SetActive(true);
        ResetAttack();

        staticEnemyStateMachine.shadowAnimator.ResetTrigger("Hide");
        staticEnemyStateMachine.shadowAnimator.SetTrigger("Show");

        base.Enter();
    }

    public override void UpdateState() {
        base.UpdateState();

        // check if player in zone
        if (staticEnemyStateMachine.detectionZone.IsTouchingLayers(staticEnemyStateMachine.playerMask)) {
            noPlayerInZone = false;
        } else {
            // The absence timer is zeroed only when the player first goes missing, not on every
            // frame they are absent.
            if (!noPlayerInZone) {
                noPlayerInZone = true;
                timeSinceNoPlayer = 0;
            }
        }

        if (noPlayerInZone) {
            if (timeSinceNoPlayer > timeToWaitAfterPlayerLost) {
                StateMachine.TransitionTo("WaitForPlayer", null, false);
                return;
            }
            timeSinceNoPlayer += Time.deltaTime;
        } else {
            timeSinceStarted += Time.deltaTime;
            if (timeSinceStarted > timeToWait) {
                // A new random delay is drawn before each attack, between 1 and 3 seconds with the
                // default limits.
                ResetAttack();
                StateMachine.TransitionTo("Attack", null, false);
            }
        }
    }

    public override void FixedUpdateState() {
        base.FixedUpdateState();

        if (controller.IsAnimatorStateWithTagActive("Rising")) {
            // Lerp moves a fixed fraction of the remaining gap each step. With 0.02 s steps and
            // speed 2, that is 4%, so the motion eases in.
            controller.transform.position = Vector3.Lerp(controller.transform.position, staticEnemyStateMachine.startingPosition, Time.fixedDeltaTime * speed);
        }
    }

    public override void Exit() {
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value) {
        switch ((EnemyStateMachineMessage)enumValue) {
            case EnemyStateMachineMessage.HitReceived:
                controller.Animator.SetTrigger("Hit");
                // The false parameter reaches WaitForPlayer.GetTransitionParam as firstTime. There
                // it disables the Hide crossfade and the 0.5 second rise delay.
                StateMachine.TransitionTo("WaitForPlayer", false, false);
                break;
        }
    }

    private void ResetAttack() {
        timeSinceStarted = 0;
        timeToWait = UnityEngine.Random.Range(minimumTimeToAttack, maximumTimeToAttack);
    }
}
