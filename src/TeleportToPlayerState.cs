/*
 * Runs a two-part attack with a teleport between the parts. Enter picks the in attack and turns
 * physics colliders off, and the fixed step starts the Attack animation. When that animation ends,
 * the enemy is hidden and held in place with gravity off for timeBetweenTeleportInAndOut. It then
 * reappears under the ground point below the nearest player and starts the out attack. Past
 * ratioAnimReactivateCols of that animation, gravity handling and colliders return. The
 * animation's end leads to AfterAttack, and Exit restores colliders and ends the attack.
 */
using System;
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;

using VelveTec;

using Magic.Helpers;

[Serializable]
public class TeleportToPlayerState : State {
    /// <summary>
    /// Within one stay in the state, sub-states advance in the listed order.
    /// </summary>
    public enum SubState {
        BeforeStateAttack,
        FirstAttack,
        Hiden,
        BeforeSecondAttack,
        SecondAttack,
        AfterSecondAttack
    }

    [Header("Attack In")]
    public EnemyAttackSetType attackSetIn;
    public int attackIndexIn;

    [Header("Teleport")]
    public float timeBetweenTeleportInAndOut = 1.5f;
    /// <summary>
    /// Distance below the ground hit point where the enemy reappears. The offset points down, so
    /// the enemy starts beneath the ground surface.
    /// </summary>
    public float yOffsetFromGroundRepop = 10;
    /// <summary>
    /// Normalized time of the second attack animation after which gravity and colliders return; for
    /// example, 0.5 is halfway.
    /// </summary>
    public float ratioAnimReactivateCols = 0.5f;

    [Header("Attack Out")]
    public EnemyAttackSetType attackSetOut;
    public int attackIndexOut;

    private SubState subState = SubState.BeforeStateAttack;
    private AI2DController controller;
    private float timeSinceTeleported = 0;
    private Vector2 positionBeforeTeleport;
    /// <summary>
    /// Ratios saved on entry. The attack curves scale these saved values rather than the current
    /// ones, so the scaling does not compound frame after frame.
    /// </summary>
    private float normalXMovementRatio;
    private float normalYMovementRatio;
    private bool colsReactivated;

    public override void Init() {
        this.controller = this.StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter() {
        this.normalXMovementRatio = this.controller.CurrentXAnimMovementRatio;
        this.normalYMovementRatio = this.controller.CurrentYAnimMovementRatio;
        this.timeSinceTeleported = 0;
        this.colsReactivated = false;
        // Called with false here, and with true on Exit and once past the reactivation ratio.
        controller.DisableAllPhysCol(false);
        this.subState = SubState.BeforeStateAttack;

        this.controller.FightE.ChooseAttack(attackIndexIn, (int)attackSetIn, true);
        this.controller.FightE.InitAttack(true);

        base.Enter();
    }

    public override void UpdateState() {
        // Teleport stage changes run before movement handling, so on the frame the first attack
        // ends the state is already Hiden.
        TeleportIfNeeded();

        // movement management
        if (this.subState == SubState.FirstAttack || this.subState == SubState.SecondAttack) {
            if (this.controller.FightE != null && this.controller.FightE.CurrentAttack != null) {
                this.controller.AnimationEventHandler.SetCanMoveMagicBox();
                if (this.controller.FightE.CurrentAttack.xMovement.length > 0) {
                    // Example: a curve value of 0.5 at the current animation time gives half the
                    // entry ratio. A curve with no keys leaves the ratio as it was.
                    this.controller.CurrentXAnimMovementRatio = this.normalXMovementRatio * this.controller.FightE.CurrentAttack.xMovement.Evaluate(this.controller.GetAnimatorStateTime());
                }
                if (this.controller.FightE.CurrentAttack.yMovement.length > 0) {
                    this.controller.CurrentYAnimMovementRatio = this.normalYMovementRatio * this.controller.FightE.CurrentAttack.yMovement.Evaluate(this.controller.GetAnimatorStateTime());
                }
            }
        }

        if (this.subState == SubState.SecondAttack) {
            bool isActive = this.controller.IsAnimatorStateWithTagActive("Attack") || this.controller.IsAnimatorStateWithNameActive("Attack");
            if (!isActive) {
                StateMachine.TransitionTo("AfterAttack", null, false);
                return;
            } else if (this.controller.GetAnimatorStateTime() > this.ratioAnimReactivateCols) {
                // Gravity handling runs on every frame past the threshold, while colliders are
                // turned back on only once.
                this.controller.HandleGravity(1 << this.controller.groundLayer, true);
                if (!this.colsReactivated) {
                    this.colsReactivated = true;
                    this.controller.DisableAllPhysCol(true);
                }
            }
        }
        base.UpdateState();
    }

    public override void FixedUpdateState() {
        if (this.subState == SubState.BeforeStateAttack || subState == SubState.BeforeSecondAttack) {
            bool isActive = this.controller.IsAnimatorStateWithTagActive("Attack") || this.controller.IsAnimatorStateWithNameActive("Attack");
            // Play is requested on every fixed step until Attack is active, and the sub-state
            // advances only then.
            if (!isActive) {
                this.controller.AnimatorPlay("Attack");
            }
            if (isActive) {
                if (this.subState == SubState.BeforeStateAttack) {
                    this.subState = SubState.FirstAttack;
                } else if (subState == SubState.BeforeSecondAttack) {
                    this.subState = SubState.SecondAttack;
                }
            }
        }

        if (this.subState == SubState.Hiden) {
            // While hidden, the enemy is pinned each physics step to where it vanished.
            controller.SetPosition(positionBeforeTeleport);
        }

        base.FixedUpdateState();
    }

    public override void Exit() {
        controller.DisableAllPhysCol(true);
        controller.FightE.EndOfAttack();

        base.Exit();
    }

    private void TeleportIfNeeded() {
        if (subState == SubState.FirstAttack) {
            bool isActive = this.controller.IsAnimatorStateWithTagActive("Attack") || this.controller.IsAnimatorStateWithNameActive("Attack");
            if (!isActive) {
                positionBeforeTeleport = this.controller.GetRigidPosition();
                timeSinceTeleported = 0;
                subState = SubState.Hiden;
                this.controller.HideAll(true);

                this.controller.DisabledGravity = true;
            }
        } else if (subState == SubState.Hiden) {
            if (timeSinceTeleported > timeBetweenTeleportInAndOut) {
                var newPos = positionBeforeTeleport;
                List<Custom2DController> players = null;
                controller.GetplayersList(ref players);
                if (players.Count > 0) {
                    // Only the closest player's position is cast down, up to 100 units, against
                    // the ground layer. With no hit or no players, the enemy reappears where it
                    // vanished.
                    Vector2 pos = VelveTec.TordeLinGeometry.GetClosestController(players,controller.transform.position).transform.position;
                    var hit = Physics2D.Raycast(pos, Vector2.down, 100, 1 << this.controller.groundLayer);
                    if (hit) {
                        newPos = hit.point + Vector2.down * yOffsetFromGroundRepop;
                    }
                }
                this.controller.SetPosition(newPos);

                this.controller.ShowAll();

                
                this.controller.FightE.ChooseAttack(attackIndexOut, (int)attackSetOut, true);
                this.controller.AnimatorPlay("Attack");
                this.controller.ResetTarget();
                this.controller.CanChooseToMove = false;
                this.controller.IsJumping = false;
                this.controller.SetAlwaysFace(false);
                this.controller.ResetTarget();
                this.controller.DesiredSpeedX = 0;
                this.controller.Fight.HitSomethingThisAttack = false;
                this.controller.CurrentXAnimMovementRatio = 0;
                this.controller.CurrentYAnimMovementRatio = 0;
                // The animator speed comes from the attack just chosen, so ChooseAttack must come
                // before this line.
                this.controller.SetAnimatorSpeed(this.controller.FightE.CurrentAttack.animatorSpeed);

                this.controller.DisabledGravity = false;

                subState = SubState.BeforeSecondAttack;
            } else {
                timeSinceTeleported += Time.deltaTime;
            }
        }
    }

    public override void GetTransitionParam(object param) {
        base.GetTransitionParam(param);
    }

    public override bool TransitionOverride(string tag) {
        return base.TransitionOverride(string.Empty);
    }

    public override bool CanExitState(string tag) {
        // A Stun request is refused for the whole sequence.
        if (tag == "Stun") {
            return false;
        }
        return base.CanExitState(tag);
    }
}
