/*
 * Free 2D movement state for a player-controlled flying enemy, running under the base state.
 * UpdateState checks in order: jump to FlySpecialJump, controlled attacks, and the grab input that
 * returns control through WaitForControl. The first one that fires returns before the base update.
 * FixedUpdateState reads the stick, turns the mesh, updates Direction and BackwardWalk, then
 * applies force on both axes. AI-driven players use NormalAIBehavior instead.
 */
using System.Reflection;
using HutongGames.PlayMaker.Actions;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;
using Action = System.Action;
using Array = System.Array;
using Debug = UnityEngine.Debug;
using Member = System.Reflection.MemberInfo;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using System;

/// <summary>
/// Player normal movement state.
/// </summary>
[Serializable]
public class EnemyFlyControlledNormalMovement : State
{
	/// <summary>
	/// Set to -1 if you don't want to be able to dash
	/// </summary>
	[Tooltip("Set to -1 if you don't want to be able to dash")]
	public float dashCooldown = -1;

	AI2DController controller;
	MagicTimer dashTimer;
	EnemyFlyControlledStateMachine enemyStatemachine;

	bool firstTime = true;
	bool needToResetStickForNewDash = true;

	public override void Init ()
	{
		enemyStatemachine = (EnemyFlyControlledStateMachine) StateMachine;
		controller = StateMachine.controllerAI;

		// A cooldown of zero or less leaves dashTimer null, which ReceiveMessage checks before
		// resetting it.
		if (dashCooldown > 0)
		{
			dashTimer = MagicTimer.Init (controller, dashCooldown, true, timer:dashTimer);
		}

		base.Init ();
	}
	public override void Enter ()
	{
		// Idle is forced only on the first Enter; later entries keep whatever animation is
		// running.
		if (firstTime) 
		{
			firstTime = false;
			controller.AnimatorPlay ("Idle");
		}
		base.Enter ();
	}

	public override void UpdateState ()
	{
		if(controller.EnableInputs)
		{			
			if(controller.IsAbilityAvailable(AbilityType.Jump) && !PauseManager.IsPaused && controller.inputHandler.GetInputValue(InputType.jump))
			{
				StateMachine.TransitionTo ("FlySpecialJump", null, false);
				return;
			}

			// Attack
			if (controller.GetIsControlled())
			{
				// A true result means an attack was handled, so the rest of this update is
				// skipped.
				if (controller.FightE.ControlledAttacksCheck())
				{
					return;
				}
			}
			// Kick back Control Character
			if (timeSinceInState > 0.5f && controller.inputHandler.GetInputValue (InputType.grab) && !PauseManager.IsPaused && !enemyStatemachine.playerController.isInControlledBonus)
			{
				// Grab releases control only after 0.5 s in this state and never during the
				// player's controlled bonus.
				controller.stateMachine.TransitionTo ("WaitForControl", null, false);
				return;
			}
		}

		base.UpdateState ();
	}

	public override void FixedUpdateState ()
	{
		if (controller.IsDead)
		{
			return;
		}

		float horizontal = 0;
		float vertical = 0;

		// While paused, or with inputs disabled, both axes stay zero, so no force is added but the
		// base update still runs.
		if (!PauseManager.IsPaused)
		{
			horizontal = controller.inputHandler.data.horizontal;
			vertical = controller.inputHandler.data.vertical;
		}

		if (!controller.EnableInputs)
		{
			horizontal = 0;
			vertical = 0;
		}
		else
		{
			controller.MeshDirectionChoose (horizontal);
		}

		// A zero stick keeps the previous Direction, so facing holds when the stick is released.
		if (horizontal != 0)
		{
			controller.Direction = Mathf.Sign (horizontal);
		}

		// BackwardWalk is true when the move direction differs from the sprite's facing.
		controller.BackwardWalk = (controller.Direction == controller.GetSpriteDirection ()) ?false : true;

		NormalMovement(horizontal, vertical);

		base.FixedUpdateState ();
	}

	/// <summary>
	/// Performs the normal movement.
	/// </summary>
	/// <param name="horizontal">The X direction between -1 and 1.</param>
	/// <param name="vertical">The Y direction between -1 and 1.</param>
	private void NormalMovement(float horizontal, float vertical)
	{
		// Both axes scale by RunSpeed and are capped separately by MaxRunSpeedX and maxSpeedY.
		MovementUtility.AddForceXY (new Vector2 (horizontal * controller.RunSpeed, vertical * controller.RunSpeed), controller, controller.MaxRunSpeedX, controller.maxSpeedY);
		// Eases toward |horizontal|. From 0 with full stick at a 0.02 s step, it reaches 0.1 after
		// one step.
		controller.DesiredSpeedX = Mathf.Lerp (controller.DesiredSpeedX, Mathf.Abs (horizontal), Time.fixedDeltaTime * 5);
	}

	public override void Exit ()
	{
		base.Exit ();
	}

	public override void ReceiveMessage (Enum enumValue, object value)
	{
		// Only dashResetTimer is handled; other values are ignored.
		switch ((PlayerStateMachineMessage)enumValue) 
		{
		case PlayerStateMachineMessage.dashResetTimer:
			{
				if (dashTimer != null)
				{
					dashTimer.ResetTimer ();
				}
				break;
			}
		}
	}

	public override bool CanExitState (string tag)
	{
		return base.CanExitState (tag);
	}

	public override void FixedUpdatePlayerIAState ()
	{
		controller.playerAI.NormalAIBehavior (true);
		base.FixedUpdatePlayerIAState ();
	}
}
