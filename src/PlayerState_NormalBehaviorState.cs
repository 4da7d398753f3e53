/*
 * A default player state that runs NearCliffCheck on the controller every fixed step before the
 * base State logic. The other overrides just forward to the base class, and ReceiveMessage drops
 * the message value.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

public class PlayerState_NormalBehaviorState : State
{
	private PlayerStateMachine_Generic playerStatemachine;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)base.StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		base.Enter();
	}

	public override void UpdateState()
	{
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		playerStatemachine.controller.NearCliffCheck();
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		base.ReceiveMessage(enumValue, null);
	}

	public override bool TransitionOverride(string tag)
	{
		return base.TransitionOverride(tag);
	}
}
