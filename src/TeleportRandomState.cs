/*
 * Makes a character vanish and reappear at a random spot around the nearest player. After
 * waitBeforeTeleport it plays the in animation and hides everything once that ends. After
 * timeHidden it places the character at a random angle, between minDistFromPlayer and
 * maxDistFromPlayer from the player. It then shows the character with the out animation and moves
 * to stateToGoAtEnd when that finishes. An optional legacy Animation plays hide and show clips
 * alongside, and Stun cannot interrupt the state.
 */
using System;

using Magic.StateMachine;

using UnityEngine;

using VelveTec;

using Magic.Helpers;

[Serializable]
public class TeleportRandomState : State {
    [Header("Anims")]
    public string teleportInAnim;
    public string teleportOutAnim;

    [Header("Other")]
    public Animation otherAnim;
    public string otherAnimHide;
    public string otherAnimShow;

    [Header("Behavior")]
    public float waitBeforeTeleport = 1;
    public float minDistFromPlayer = 25;
    public float maxDistFromPlayer = 35;
    public float timeHidden = 1.5f;
    public string stateToGoAtEnd = "NormalMovement";

    private Custom2DController controller;

    /// <summary>
    /// These flags mark how far the sequence has got. Enter clears them so each entry starts from
    /// the beginning.
    /// </summary>
    private bool startedTeleportInAnim = false;
    private bool startedTeleport = false;
    private float timeSinceTeleport = 0;
    private bool teleportedOut = false;
    private bool startedTeleportOutAnim = false;

    public override void Init() {
        this.controller = this.StateMachine.controller;
        base.Init();
    }

    public override void Enter() {
        if (this.controller.FightE) {
            this.controller.FightE.AttackColliderOff();
        }
        
        startedTeleportInAnim = false;
        startedTeleport = false;
        teleportedOut = false;
        startedTeleportOutAnim = false;

        base.Enter();
    }

    public override void UpdateState() {
        if (!teleportedOut) {
            if (!startedTeleport) {
                // A character that is already invisible skips the in animation and hides straight
                // away once the wait has passed.
                if (startedTeleportInAnim || (!controller.customAnimator.visible && timeSinceInState > waitBeforeTeleport)) {
                    if (!controller.IsAnimatorStateWithNameActive(teleportInAnim) || controller.GetAnimatorStateTime() > 0.95f || !controller.customAnimator.visible) {
                        startedTeleport = true;

                        controller.HideAll(true);
                        if (otherAnim != null && otherAnimHide != String.Empty) {
                            otherAnim.Play(otherAnimHide);
                        }
                        timeSinceTeleport = 0;
                    }
                } else if (timeSinceInState > waitBeforeTeleport) {
                    controller.AnimatorPlay(teleportInAnim);
                    // Play is repeated each frame until the in animation is reported active.
                    startedTeleportInAnim = controller.IsAnimatorStateWithNameActive(teleportInAnim);
                }
            } else if (timeSinceTeleport > timeHidden) {
                // choose spot
                // TP
                var players = EnemiesManager.MyInstance.playersList;
                if (players.Count > 0) {
                    var player = VelveTec.TordeLinGeometry.GetClosestController(players, controller.transform.position);
                    if (player) {
                        // Rotating Vector2.right by a random angle gives a unit direction. For
                        // example, 90 degrees with a distance of 30 puts the character 30 units
                        // above the player.
                        Vector2 posOffset = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)) * Vector2.right;
                        posOffset *= UnityEngine.Random.Range(minDistFromPlayer, maxDistFromPlayer);
                        controller.SetPosition(player.GetRigidPosition() + posOffset);
                    }
                }

                teleportedOut = true;
                // The reveal runs after Time.deltaTime*2, about 0.033 s at 60 fps, rather than in
                // the same frame as the move.
                MagicUtility.RunAfter(controller, EffectiveTeleportOut, Time.deltaTime * 2);
            } else {
                timeSinceTeleport += Time.deltaTime;
            }
        } else {
            if (startedTeleportOutAnim) {
                if (!controller.IsAnimatorStateWithNameActive(teleportOutAnim) || controller.GetAnimatorStateTime() > 0.95f || !controller.customAnimator.visible) {
                    StateMachine.TransitionTo(stateToGoAtEnd, null, false);
                    return;
                }
            } else {
                // If the delayed reveal has not fired yet, the out animation is also requested
                // here, repeating until it is active.
                controller.AnimatorPlay(teleportOutAnim);
                startedTeleportOutAnim = controller.IsAnimatorStateWithNameActive(teleportOutAnim);
            }
        }
        base.UpdateState();
    }

    private void EffectiveTeleportOut() {
        controller.ShowAll();
        controller.AnimatorPlay(teleportOutAnim);
        if (otherAnim != null && otherAnimShow != String.Empty) {
            otherAnim.Play(otherAnimShow);
        }
    }

    public override void FixedUpdateState() {
        if (controller.IsDead) {
            return;
        }

        base.FixedUpdateState();
    }

    public override void Exit() {
        base.Exit();
    }

    public override bool CanExitState(string tag) {
        // Returning false for Stun keeps a stun from interrupting the teleport.
        if (tag == "Stun") {
            return false;
        }
        return base.CanExitState(tag);
    }
}
