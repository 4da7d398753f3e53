/*
 * Holds the player while a transformation transition plays. Movement comes from the current
 * transition, stick input can turn the sprite, and U-turns and damage are turned off. If the
 * player is leaving a transformation and the skip flag is set, Enter clears the flag and goes
 * straight to NormalMovement. Stun transitions are refused and messages are ignored.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

[Serializable]
public class PlayerState_Transformation : State {
	private const string ultraAchievemnt = "Full Throttle";
	private const string allUltraAchievement = "Go go Unruly Rangers";
	private PlayerStateMachine_Generic playerStatemachine;
	public bool normalPlayer = true;
	public bool canUturn = true;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		playerStatemachine.controller.CanPerformUturn = false;
		// The shortcut applies only when not transformed, skipping is enabled, and an
		// out-transition is in progress.
		if (!playerStatemachine.controller.isTransformation 
			&& playerStatemachine.controller.transformationManager.skipTransitionAnimForPlayerWhenOut 
			&& playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out)
		{
			playerStatemachine.controller.transformationManager.IsInTransitionTransform_Out = false;
			StateMachine.TransitionTo("NormalMovement", null, false);
			return;
		}
		playerStatemachine.controller.DesactivateDamageReceiver(true);
		base.Enter();
	}

	public override void UpdateState()
	{
		base.UpdateState();
	}

	public override void FixedUpdateState()
    {
        // The movement of the currently indexed transition is applied to the rigidbody on every
        // fixed step.
        playerStatemachine.controller.transformationManager.GetTransitions()[playerStatemachine.controller.transformationManager.GetTransitionIndex()].ApplyTransitionMovement(playerStatemachine.controller, playerStatemachine.controller.RigidB2D);
		float horizontal = playerStatemachine.controller.inputHandler.data.horizontal;
        // Flips only when time is running and the stick's sign opposes the sprite; e.g. facing 1
        // with horizontal -0.3 flips.
        if (canUturn && TimeManager.CurrentTimeScale > 0f && horizontal != 0f && playerStatemachine.controller.GetSpriteDirection() != Mathf.Sign(horizontal))
		{
			playerStatemachine.controller.FlipCharacter(false);
		}
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		playerStatemachine.controller.CanPerformUturn = true;
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
	}

	public override bool TransitionOverride(string tag)
	{
		// The requested tag is always replaced with an empty one before it reaches the base check.
		return base.TransitionOverride(string.Empty);
	}

	/// <summary>
	/// A transformation cannot be interrupted by Stun; every other tag defers to the base.
	/// </summary>
	public override bool CanExitState(string nextStateTag)
	{
		bool result;
		if (nextStateTag == "Stun")
		{
			result = false;
		}
		else
		{
			result = base.CanExitState(nextStateTag);
		}
		return result;
	}
}
