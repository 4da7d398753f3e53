/*
 * Steers an AI enemy each physics step toward a point beside the nearest player while facing that
 * player, unless an attack can start first. Enemies allowed to attack during a hit animation check
 * before the hit test; others check only once no hit animation plays. A started attack ends the
 * step. Movement goes through the flying force helper, with speeds lowered when the sprite faces
 * away from the travel direction.
 */
using System;
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;

using VelveTec;

using Magic.Helpers;

[Serializable]
public class SimpleGoToPlayerState : State {
    public bool checkForAttacks = true;
	/// <summary>
	/// Horizontal gap kept from the player, placed on the side of the player where the enemy
	/// already is.
	/// </summary>
	public float xOffset = 10;

    private AI2DController controller;

    public override void Init() {
        this.controller = this.StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter() {
        this.controller.FightE.AttackColliderOff();
        base.Enter();
    }

    public override void UpdateState() {
        base.UpdateState();
    }

    public override void FixedUpdateState() {
        if (controller.IsDead) {
            return;
        }

        // This check is skipped during a U-turn animation. A successful check returns before any
        // force is added this step.
        if (checkForAttacks && controller.FightE.canAttackWhileInHitAnim 
            && !controller.IsAnimatorStateWithTagActive("Uturn")
            && VisibilityUtility.AttackPlayerCheck(controller, this.controller.FightE.GetEnemySizeCategory(), ref controller.FightE.attackWaitTime, "Attack", true, null, -1, true)) {
            return;
        }

        // While a hit animation plays, neither the second attack check nor movement runs.
        if (controller.IsAnimatorStateWithTagActive("Hit")) {
            return;
        }

        // The second attack check covers enemies not allowed to attack while hit, once no hit
        // animation is playing.
        if (checkForAttacks && !controller.FightE.canAttackWhileInHitAnim && VisibilityUtility.AttackPlayerCheck(controller, this.controller.FightE.GetEnemySizeCategory(), ref controller.FightE.attackWaitTime, "Attack", true, null, -1, true)) {
            return;
        }

        List<Custom2DController> players = null;
        controller.GetplayersList(ref players);
        if (players.Count > 0) {
            var player = VelveTec.TordeLinGeometry.GetClosestController(players,controller.transform.position);
            // Then we get the target of the player
            if (player) {
                // Example: player at x 50, enemy at x 40, xOffset 10. The sign is +1, so x is -10
                // and the target is x 40, on the enemy's side of the player.
                float x = -Mathf.Sign(player.GetRigidPosition().x - controller.GetRigidPosition().x) * this.xOffset;
                this.controller.SetTarget(player.GetRigidPosition() + Vector2.right * x);
                this.controller.SetFaceTarget(player.GetRigidPosition());

                this.controller.CanChooseToMove = true;
                this.controller.SetAlwaysFace(true);
            }
        } else {
            this.controller.ResetTarget();
        }

        float xDir = 0; //Stay still by default
        float yDir = 0; //Stay still by default
        //If he has a target and can move
        if (this.controller.GetHasTarget() && this.controller.CanChooseToMove) {
            float speedFactor = 1;

            this.controller.Direction = this.controller.GetDirectionToTarget(); //Sets xDir/yDir to the direction toward the target

            xDir = this.controller.Direction;
            yDir = this.controller.GetYDirectionToTarget();

            // Moving backward means the sprite faces opposite to Direction. Run and walk values
            // are then scaled by backwardSpeedRatio; for example, a ratio of 0.5 halves
            // MaxRunSpeedX.
            float moonWalkFactor = 1;
            if (this.controller.GetSpriteDirection() != this.controller.Direction) {
                moonWalkFactor = GlobalParam.GlobalGameParam.backwardSpeedRatio;
            }

            MovementUtility.FlyingMovementParameters param = new MovementUtility.FlyingMovementParameters() {
                horizontal = xDir,
                vertical = yDir,
                controller = this.StateMachine.controllerAI,
                run = this.controller.GetRun(),
                rigidB2D = this.controller.RigidB2D,
                runSpeed = this.controller.RunSpeed * moonWalkFactor,
                maxRunSpeedX = this.controller.MaxRunSpeedX * moonWalkFactor * speedFactor,
                maxSpeedY = this.controller.maxSpeedY,
                maxWalkSpeedX = this.controller.MaxWalkSpeedX * moonWalkFactor * speedFactor,
                walkSpeed = this.controller.WalkSpeed * moonWalkFactor
            };
            MovementUtility.AddForceXY(ref param, this.controller.debugDraws);

            this.controller.ChooseSpriteDirection(xDir, true);
        }

        base.FixedUpdateState();
    }

    public override void Exit() {
        // Always-facing was turned on while chasing, so leaving the state turns it off.
        this.controller.SetAlwaysFace(false);
        base.Exit();
    }

    public override bool CanExitState(string tag) {
        return base.CanExitState(tag);
    }
}
