/*
 * Base grounded state for an enemy, applying slope gravity, ground alignment and moving-platform
 * sticking each physics step, with an optional combat-line idle variation.
 */
using System;
using UnityEngine;

[Serializable]
public class EnemyGroundBaseState : global::Magic.StateMachine.State
{
	public bool alwaysInCombatLineIdleAnim;

	private AI2DController controller;

	public override void Init()
	{
		controller = base.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		base.Enter();
	}

	public override void UpdateState()
	{
		// Near the end of each Idle loop (time ≥ 0.95), a new idle variant 0, 1 or 2 is picked;
		// Random.Range with ints excludes the upper bound 3.
		if (alwaysInCombatLineIdleAnim)
		{
			controller.Animator.SetFloat("WaitingInCombatLine", 1f);
			float animatorStateTime = controller.GetAnimatorStateTime(true);
			if (controller.IsAnimatorStateWithNameActive("Idle") && animatorStateTime >= 0.95f)
			{
				controller.Animator.SetFloat("WaitingInCombatLineIndex", UnityEngine.Random.Range(0, 3));
			}
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		base.FixedUpdateState();
		int groundMask = 1 << controller.groundLayer;
		if (controller.handleSlopes)
		{
			controller.HandleGravity(groundMask, true);
		}
		if (controller.alignToGround)
		{
			// Alignment uses strength 3 while animation events override forces, otherwise 1.
			Custom2DController.AlignToGround(controller, controller.AnimationEventHandler && controller.AnimationEventHandler.OverrideForcesWithMovement() ? 3f : 1f);
		}
		controller.StickOnMovingPlatform();
    }

	public override void Exit()
	{
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
	}
}
