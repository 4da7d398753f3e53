/*
 * Runs an enemy state whose decisions come from a PlayMakerFSM component on the same object. The
 * FSM component is disabled in Init, enabled on Enter and disabled again on Exit, so it only
 * drives the enemy while this state is active. Outside code writes CurrentAction, Target and
 * Attack. Each physics tick the state reads the current action and turns it into movement or an
 * attack on the AI controller. Every movement path ends in GoToTarget, which sets the controller's
 * target only when the wall, range and optional raycast checks all pass.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

public class EnemyControlledByFSM : State
{
    private AI2DController controller;
    private PlayMakerFSM FSM;

    public enum Actions
    {
        Wait,
        MoveToPosition,
        MoveToClosestPlayer,
        AttackClosestPlayer,
        Retreat
    }

    /// <summary>
    /// The setters are public but the getters are private, so outside code can write these values
    /// and only this state can read them.
    /// </summary>
    public Actions CurrentAction { private get; set; }
    public Vector2 Target { private get; set; }
    public AttackStateParam Attack { private get; set; }
    public bool CanAttack { get; private set; }

    public override void Init()
    {
        this.controller = StateMachine.controllerAI;
        this.FSM = StateMachine.GetComponent<PlayMakerFSM>();
        // Disabled before anything else, so the FSM graph can't act on the enemy until this state
        // is entered.
        this.FSM.enabled = false;
        this.CurrentAction = Actions.Wait;
        base.Init();
    }

    public override void Enter()
    {
        base.Enter();
        // Clearing the target on entry means a target left by the previous state does not keep
        // steering the enemy before the FSM picks an action.
        this.controller.ResetTarget();
        this.FSM.enabled = true;
        this.CanAttack = false;
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
        // The attack wait timer counts down on every physics tick, whatever the current action is.
        controller.FightE.attackWaitTime -= Time.fixedDeltaTime;
        switch (CurrentAction)
        {
            case Actions.AttackClosestPlayer:
                // If VisibilityUtility reports that the attack can't be used yet, the enemy moves
                // toward the nearest player instead.
                if (VisibilityUtility.CanUseAttack(this.controller, Attack))
                {
                    VisibilityUtility.AttackClosestPlayer(this.controller, Attack);
                }
                else
                {
                    GoToClosestPlayer();
                }

                break;
            case Actions.MoveToClosestPlayer:
                GoToClosestPlayer();
                break;
            case Actions.MoveToPosition:
                GoToTarget();
                break;
            case Actions.Retreat:
                Retreat();
                break;
            // Wait, and any value not listed above, clears the target so the enemy stops moving
            // toward anything.
            default:
                this.controller.ResetTarget();
                break;
        }
    }

    public override void Exit()
    {
        base.Exit();
        this.controller.ResetTarget();
        this.FSM.enabled = false;
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }

    private void GoToTarget()
    {
        // Distances are compared squared, which avoids a square root. With maxDistanceVisibility
        // 10 the limit is 100, so a target 8 units away (64) passes. A target 11 away (121) fails,
        // SetTarget is skipped, and the previous controller target stays in place.
        float dist = (this.Target - (Vector2)this.controller.transform.position).sqrMagnitude;
        float visibilityDetectionDist =
            this.controller.maxDistanceVisibility * this.controller.maxDistanceVisibility;
        // The wall and range checks always apply; the raycast runs only when raycast detection is
        // on and those checks have passed.
        if (!this.controller.IsGoingToWall() && dist <= visibilityDetectionDist &&
            (!this.controller.rayCastForDetection || RaycastDetection(this.Target)))
        {
            this.controller.SetTarget(this.Target);
        }
    }

    private void GoToClosestPlayer()
    {
        // GetplayersList fills a fresh list on each call. If no players are found, Target and the
        // controller's target are left unchanged.
        List<Custom2DController> customControllers = new List<Custom2DController>();
        this.controller.GetplayersList(ref customControllers);
        if (customControllers.Count <= 0)
        {
            return;
        }

        Custom2DController closestController =
            VelveTec.TordeLinGeometry.GetClosestController(customControllers,
                this.controller.transform.position);
        // Target is overwritten with the closest player's root bone position, so a later
        // MoveToPosition action heads for that same point unless a new Target is written.
        this.Target = closestController.GetRootBonePosition();
        GoToTarget();
    }

    private void Retreat()
    {
        if (PlayerNetSpawner.SpawnedPlayers.Count <= 0)
        {
            return;
        }

        Vector3 enemyPos = VelveTec.TordeLinGeometry.GetCenterOfPlayers(false, true);
        // This vector points from the players' center toward this enemy, which is the direction
        // away from the players. If the two positions coincide, Normalize yields a zero vector and
        // the retreat point is the enemy's own position.
        Vector3 enemyToPlayerDir = this.controller.transform.position - enemyPos;
        enemyToPlayerDir.Normalize();
        // The retreat point lies 15 units farther along that line. An enemy at (0,0) with the
        // players' center at (3,4) gets direction (-0.6,-0.8) and target (-9,-12). GoToTarget only
        // adopts this point when maxDistanceVisibility is at least 15.
        this.Target = this.controller.transform.position + (enemyToPlayerDir * 15f);
        GoToTarget();
    }

    private bool RaycastDetection(Vector2 playerPos)
    {
        // The tested point is shifted by the global entityPositionToCenter offset before the
        // visibility test.
        Vector2 playerCenter = GlobalParam.GlobalGameParam.entityPositionToCenter;
        if (this.controller.raycastsOrigin == null)
        {
            return false;
        }

        Vector3 originPosition = this.controller.raycastsOrigin.position;
        float radius = this.controller.maxDistanceVisibility;
        // Converts the layer index to a bit mask. For example, ground layer 8 gives 256, so only
        // that layer is passed to the visibility test.
        int filter = 1 << this.controller.groundLayer;
        bool isVisible = VisibilityUtility.IsTargetVisible(playerPos + playerCenter,
            originPosition, radius, filter);
        return isVisible;
    }
}
