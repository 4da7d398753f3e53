/*
 * Charges forward carrying the grabbed target for grabRunDuration seconds, acting as a multi-hit
 * attack with the damage receiver off. Each fixed step pushes the player along its facing, with
 * speed shaped by the curve, allows reversing with a 0.25 s cooldown, and throws the target in the
 * facing direction when the timer ends. A Dash input leaves for Dash. If the target vanishes
 * without a throw, endOfGrab is sent. Exit restores the collider, damage receiver and flags.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class PlayerState_GrabRun : State
{
	public AnimationCurve grabRunForceXDuringTime;

	[Header("Grab Run State")]
	public float grabRunDuration = 1f;

	public float attackValue = 1f;

	public Vector2 attackForceValue = Vector2.zero;

	private PlayerStateMachine_Generic playerStatemachine;

	private MagicTimer grabRunTimer;

	private float grabRunDirection;

	private Transform target;

	private bool startedThrowing;

	private const float TIMEBEFORE_UTURN = 0.5f;

	private float lastSpriteFlip;

	private PlayerState_Grab grabState;

	public override void Init()
	{
		grabState = (PlayerState_Grab)base.ParentState;
		playerStatemachine = (PlayerStateMachine_Generic)base.StateMachine;
		// The timer is created once here; Enter only resets it.
		grabRunTimer = MagicTimer.Init(playerStatemachine, grabRunDuration, false, grabRunTimer);
		base.Init();
	}

	public override void Enter()
	{
		grabRunTimer.ResetTimer();
		PerformGrabRun();
		base.Enter();
	}

	public void PerformGrabRun()
	{
		if (target)
		{
			target.GetComponentInChildren<Custom2DController>().Animator.SetBool("Grabbed_Run", value: true);
			if (grabState != null)
			{
				grabState.AttachEnemy();
			}
		}
		playerStatemachine.controller.PerformUturn = 0f;
		playerStatemachine.controller.CanFlipCharacter = true;
		playerStatemachine.controller.Animator.SetBool("Grab_Run", value: true);
		// A fresh attack on each entry that can hit the same target repeatedly, with this state's
		// damage and force.
		playerStatemachine.controller.FightP.CurrentAttack = new PlayerAttack();
		playerStatemachine.controller.FightP.CurrentAttack.onlyHitOneTimePerTarget = false;
		playerStatemachine.controller.FightP.SetCurrentAttackValue(attackValue);
		playerStatemachine.controller.FightP.SetCurrentForceValue(attackForceValue);
		playerStatemachine.controller.DesactivateDamageReceiver(true);
		playerStatemachine.controller.FightP.AttackColliderOn(false, false);
		lastSpriteFlip = 0f;
		playerStatemachine.controller.CanPerformUturn = false;
		startedThrowing = false;
	}

	public override void UpdateState()
	{
		if (!PauseManager.IsTimePaused && playerStatemachine.controller.CanDash())
		{
			float axis = playerStatemachine.controller.PlayerInput.GetAxis("Dash");
			float axis2 = playerStatemachine.controller.PlayerInput.GetAxis("Dash");
			if (Mathf.Abs(axis) + Mathf.Abs(axis2) > 0.8f || playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton))
			{
				playerStatemachine.TransitionTo("Dash");
				return;
			}
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		float newXVel = UpdateGrabRun();
		// Example: maxRunSpeedX 10 and a curve value of 0.5 at half the duration give 5 toward the
		// facing direction. The same curve value also scales the speed limit passed to AddForceX.
		MovementUtility.AddForceX(newXVel, playerStatemachine.controller, playerStatemachine.controller.maxRunSpeedX * grabRunForceXDuringTime.Evaluate(grabRunTimer.GetElapsedTime() / grabRunDuration), playerStatemachine.controller.maxSpeedY);
		CheckDirection();
		// After ThrowEnemy, target is null but startedThrowing is true, so no endOfGrab is sent.
		if (!target && !startedThrowing)
		{
			StateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrab, null);
		}
		base.FixedUpdateState();
	}

	private void CheckDirection()
	{
		// Reversal waits for the flip cooldown and any u-turn in progress to finish.
		if (playerStatemachine.controller.CanFlipCharacter && lastSpriteFlip <= 0f && playerStatemachine.controller.PerformUturn <= 0f)
		{
			float horizontalInput = (!PauseManager.IsTimePaused) ? playerStatemachine.controller.inputHandler.data.horizontal : 0f;
			// Input at or below 0.3 in size keeps the current facing; for example, -0.5 gives -1.
			grabRunDirection = ((!(Mathf.Abs(horizontalInput) > 0.3f)) ? playerStatemachine.controller.GetSpriteDirection() : ((int)Mathf.Sign(horizontalInput)));
			if (horizontalInput != 0f && grabRunDirection != playerStatemachine.controller.GetSpriteDirection())
			{
				playerStatemachine.controller.FlipCharacter(false);
				// A 0.25 s cooldown between flips; FlipGrabbedCharacter notifies the rest of the
				// machine.
				lastSpriteFlip = 0.25f;
				StateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.FlipGrabbedCharacter, null);
			}
		}
		if (lastSpriteFlip > 0f)
		{
			lastSpriteFlip -= Time.fixedDeltaTime;
		}
	}

	protected float UpdateGrabRun()
	{
		float velocityX = 0f;
		// Once the duration is reached, velocity is 0 and the throw happens once.
		if (grabRunTimer.GetElapsedTime() >= grabRunDuration)
		{
			if (!startedThrowing && target)
			{
				ThrowEnemy();
			}
		}
		else
		{
			velocityX = playerStatemachine.controller.GetSpriteDirection() * playerStatemachine.controller.maxRunSpeedX * grabRunForceXDuringTime.Evaluate(grabRunTimer.GetElapsedTime() / grabRunDuration);
		}
		return velocityX;
	}

	private void ThrowEnemy()
	{
		playerStatemachine.controller.CanPerformUturn = false;
		playerStatemachine.controller.CanFlipCharacter = false;
		startedThrowing = true;
		playerStatemachine.controller.Animator.SetBool("Grab_Run", value: false);
		playerStatemachine.controller.Animator.SetBool("Grab_Project", value: true);
		// The target must carry a StateMachine. The parent's target is cleared too, so other grab
		// states see nothing held.
		target.GetComponent<StateMachine>().TransitionTo("Thrown", playerStatemachine.controller.GetSpriteDirection());
		target = null;
		grabState.target = null;
	}

	public override void Exit()
	{
		playerStatemachine.controller.FightP.AttackColliderOff();
		playerStatemachine.controller.ActivateDamageReceiver();
		playerStatemachine.controller.CanPerformUturn = true;
		playerStatemachine.controller.CanFlipCharacter = true;
		playerStatemachine.controller.Animator.SetBool("Grab_Project", value: false);
		playerStatemachine.controller.Animator.SetBool("Grab_Run", value: false);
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

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		if (param is Transform)
		{
			target = (Transform)param;
		}
	}
}
