/*
 * Freezes player inputs for a set time. Enter turns inputs off and Exit turns them back on. Each
 * fixed step counts the duration down; when it runs out, the state returns to the previous state
 * if the Stun state is active and the previous state was not a stun, or otherwise goes to
 * NormalMovement unless the player is dead.
 */
using Magic.StateMachine;
using UnityEngine;

public class PlayerState_DisableTemporarily : global::Magic.StateMachine.State
{
	private PlayerStateMachine_Generic playerSM;

	private float duration;

	public override void Init()
	{
		playerSM = (PlayerStateMachine_Generic)StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		playerSM.controller.EnableInputs = false;
		base.Enter();
	}

	public override void Exit()
	{
		playerSM.controller.EnableInputs = true;
		base.Exit();
	}

	public override void FixedUpdateState()
	{
		// Example: 0.5 s at a fixedDeltaTime of 0.02 runs out on the 25th step. That final step
		// skips the base fixed update.
		duration -= Time.fixedDeltaTime;
		if (duration <= 0f)
		{
			if (playerSM.IsStateActive("Stun") && playerSM.previousState.GetType() != typeof(PlayerState_Stun))
			{
				playerSM.TransitionToPreviousState();
			}
			else if (!playerSM.controller.IsDead)
			{
				playerSM.TransitionTo("NormalMovement");
			}
		}
		else
		{
			base.FixedUpdateState();
		}
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		if (param is float)
		{
			duration = (float)param;
		}
		else if (param is Stunner.StunParameters)
		{
			Stunner.StunParameters stunParameters = (Stunner.StunParameters)param;
			// A stun lasts as long as its longer freeze. For example, a physics freeze of 0.3 and
			// an anim freeze of 0.6 give 0.6.
			duration = Mathf.Max(stunParameters.physicFreezeDuration, stunParameters.animFreezeDuration);
		}
	}
}
