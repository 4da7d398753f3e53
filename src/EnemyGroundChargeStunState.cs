/*
 * Handles the stun after a charge hits a wall. It plays the hit-wall animation and keeps the
 * attack collider off every frame. After maxTimeInState it plays the stun-out animation and makes
 * the fighter non-interruptible. Once no "Charge" or "ChargeStun"-tagged animation remains, it
 * restores interruptibility and goes to "AfterAttack". Exit turns the enemy toward the closest
 * player.
 */
using System;
using System.Collections.Generic;
using VelveTec;
using UnityEngine;

[Serializable]
public class EnemyGroundChargeStunState : global::Magic.StateMachine.State
{
	[Header("Behavior")]
	public float maxTimeInState = 3f;

	[Header("Anims")]
	public string chargeAttackHitWall = "ChargeAttackHitWall";

	public string chargeAttackStunLoop = "ChargeAttackStunLoop";

	public string chargeStunOut = "ChargeStunOut";

	private AI2DController controller;

	private bool isExiting;

	public override void Init()
	{
		controller = base.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		controller.IsJumping = false;
		controller.SetAlwaysFace(false);
		controller.ResetTarget();
		controller.DesiredSpeedX = 0f;
		controller.CanChooseToMove = false;
		controller.ResetTarget();
		isExiting = false;
		controller.AnimatorCrossFade(chargeAttackHitWall, 0.1f);
		base.Enter();
	}

	public override void UpdateState()
	{
		controller.Fight.AttackColliderOff();
		if (!isExiting)
		{
			// isExiting makes the stun-out crossfade and the interruptible change happen only
			// once.
			if (base.timeSinceInState > maxTimeInState)
			{
				isExiting = true;
				controller.AnimatorCrossFade(chargeStunOut, 0.1f);
				controller.Fight2D.isInterruptible = false;
			}
		}
		else if (!controller.IsAnimatorStateWithTagActive("Charge") && !controller.IsAnimatorStateWithTagActive("ChargeStun"))
		{
			controller.Fight2D.isInterruptible = true;
			base.StateMachine.TransitionTo("AfterAttack");
			return;
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		controller.CanChooseToMove = true;
		List<Custom2DController> playerList = null;
		controller.GetplayersList(ref playerList);
		if (playerList.Count > 0)
		{
			controller.SetFaceTarget(VelveTec.TordeLinGeometry.GetClosestController(playerList, controller.transform.position).transform.position);
		}
		controller.Fight.AttackColliderOff();
		base.Exit();
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
	}

	public override bool TransitionOverride(string tag)
	{
		return true;
	}

	public override bool CanExitState(string tag)
	{
		// A stun can never interrupt this state.
		if (tag == "Stun")
		{
			return false;
		}
		return base.CanExitState(tag);
	}
}
