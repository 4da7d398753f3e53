/*
 * Top tiger state: Enter sets the fight component's attack value. Each fixed step the body is kept
 * on the ground layers, then Transform is forced when the transformation manager reports an
 * outgoing transform and no Transform, FastRunTransition or Slide state is active; otherwise the
 * step goes to the active child.
 */
using System;
using Magic;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class PlayerState_Tiger_Base : State
{
	public CircleCollider2D[] physCollidersCircle;

	public BoxCollider2D boxCol;

	private PlayerStateMachine_Generic playerStatemachine;

	public float attackValue = 30f;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		playerStatemachine.controller.Fight.SetCurrentAttackValue(attackValue);
		base.Enter();
	}

	public override void UpdateState()
	{
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		int layerGround = (1 << playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));
		MovementUtility.StickToGroundTiger(layerGround, playerStatemachine, physCollidersCircle, boxCol);
		if (!playerStatemachine.IsStateActive("Transform") && playerStatemachine.controller.transformationManager && playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out && !playerStatemachine.IsStateActive("FastRunTransition") && !playerStatemachine.IsStateActive("Slide"))
		{
			// When this fires, children get no fixed update this step.
			playerStatemachine.TransitionTo("Transform");
		}
		else
		{
			base.FixedUpdateState();
		}
	}

	public override void Exit()
	{
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		// The value is not passed on.
		base.ReceiveMessage(enumValue);
	}
}
