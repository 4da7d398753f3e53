/*
 * Plays a grab kill on the target Transform passed as the transition parameter. Enter sets the
 * kill flags on both animators. The target is unparented and killed, with the player credited, on
 * grabOFF or on Exit, whichever comes first. Clearing target afterwards makes the second path do
 * nothing.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

public class PlayerState_GrabKill : State
{
	private PlayerStateMachine_Generic playerStatemachine;

	private Transform target;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)base.StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		if (target)
		{
			// Requires the target to have a Custom2DController whose graphics contain an Animator.
			target.GetComponentInChildren<Custom2DController>().graphics.GetComponentInChildren<Animator>().SetBool("Grabbed_Kill", value: true);
		}
		playerStatemachine.controller.Animator.SetBool("Grab_Kill", value: true);
		base.Enter();
	}

	public override void UpdateState()
	{
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		if (target)
		{
			target.transform.parent = null;
			target.GetComponent<AI2DController>().Death(playerStatemachine.gameObject);
		}
		target = null;
		playerStatemachine.controller.Animator.SetBool("Grab_Kill", value: false);
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		if ((PlayerStateMachineMessage)enumValue == PlayerStateMachineMessage.grabOFF)
		{
			if (target)
			{
				target.transform.parent = null;
				target.GetComponent<AI2DController>().Death(playerStatemachine.gameObject);
			}
			target = null;
		}
		base.ReceiveMessage(enumValue, null);
	}

	public override bool TransitionOverride(string tag)
	{
		return base.TransitionOverride(tag);
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// Parameters that are not a Transform leave target unchanged.
		if (param is Transform)
		{
			target = (Transform)param;
		}
	}
}
