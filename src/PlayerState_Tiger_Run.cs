/*
 * Tiger run: each fixed step it runs at full run settings in the input direction, or in the
 * sprite's facing without input. Each frame it chooses a dash, a jump or forwarding to children. A
 * cooldown timer and a stick latch gate the dash, and ReceiveMessage with the enum's default value
 * resets the cooldown.
 */
using System;
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class PlayerState_Tiger_Run : State
{
	private PlayerStateMachine_Generic playerStatemachine;

	protected MagicTimer dashTimer;

	public float dashCooldown = 0.5f;

	private float direction = 1f;

	/// <summary>
	/// Latch: after entering, the dash stick must drop under 0.65 before a push over 0.8 can dash,
	/// so a stick still held from a dash can't chain another.
	/// </summary>
	private bool needToResetStickForNewDash = true;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
		dashTimer = MagicTimer.Init(playerStatemachine, dashCooldown, true, dashTimer);
		base.Init();
	}

	public override void Enter()
	{
		// Entering re-arms flipping and the latch and clears any pending u-turn.
		playerStatemachine.controller.CanPerformUturn = true;
		playerStatemachine.controller.CanFlipCharacter = true;
		needToResetStickForNewDash = true;
		playerStatemachine.controller.PerformUturn = 0f;
		base.Enter();
	}

	public override void UpdateState()
	{
		playerStatemachine.controller.UpdateJump(1f);
		if (playerStatemachine.controller.EnableInputs)
		{
			// Dash input is 0 while time is paused.
			float dashInput = ((!PauseManager.IsTimePaused) ? playerStatemachine.controller.inputHandler.data.dash : 0f);
			if (needToResetStickForNewDash && Mathf.Abs(dashInput) < 0.65f)
			{
				needToResetStickForNewDash = false;
			}
			// Needs the latch released, the cooldown elapsed or never started, and |dash| > 0.8.
			// In the air it also needs air dash allowed with a charge left or maxAirDashPerJump ≤
			// 0. A stick at 0.7 neither releases the latch nor dashes.
			if (!needToResetStickForNewDash && (dashTimer.IsElapsed() || !dashTimer.IsTimerStarted()) && Mathf.Abs(dashInput) > 0.8f && (playerStatemachine.controller.IsGrounded || (playerStatemachine.controller.canAirDash && (playerStatemachine.controller.AvailableAirDash > 0 || playerStatemachine.controller.maxAirDashPerJump <= 0))))
			{
				playerStatemachine.TransitionTo("Dash");
			}
			else if ((playerStatemachine.controller.IsGrounded || playerStatemachine.controller.AvailableJumps > 0) && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
			{
				// On a dash or a jump the children get no update this frame.
				playerStatemachine.controller.PerformJump();
			}
			else
			{
				base.UpdateState();
			}
		}
		else
		{
			base.UpdateState();
		}
	}

	public override void FixedUpdateState()
	{
		float horizontalInput = ((!PauseManager.IsTimePaused) ? playerStatemachine.controller.inputHandler.data.horizontal : 0f);
		int layerGround = (1 << playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));
		if (!playerStatemachine.controller.EnableInputs)
		{
			horizontalInput = 0f;
		}
		else
		{
			playerStatemachine.controller.MeshDirectionChoose(horizontalInput);
		}
		// A ±1 value; zero input keeps the sprite's facing.
		direction = ((horizontalInput != 0f) ? Mathf.Sign(horizontalInput) : playerStatemachine.controller.GetSpriteDirection());
		AlwaysRunMovement(direction, layerGround);
		base.FixedUpdateState();
	}

	private void AlwaysRunMovement(float horizontal, int layerGround)
	{
		MovementUtility.MouvementParameters parameters = new MovementUtility.MouvementParameters
		{
			horizontal = direction,
			run = true,
			controller = playerStatemachine.controller,
			rigidB2D = playerStatemachine.controller.RigidB2D,
			maxSlopeAngle = playerStatemachine.controller.maxSlopeAngle,
			direction = playerStatemachine.controller.Direction,
			isJumping = playerStatemachine.controller.IsJumping,
			xDirectionChangeMalusRatioInJump = playerStatemachine.controller.xDirectionChangeMalusRatioJumps,
			runSpeed = playerStatemachine.controller.RunSpeed,
			maxRunSpeedX = playerStatemachine.controller.MaxRunSpeedX,
			maxSpeedY = playerStatemachine.controller.maxSpeedY,
			maxWalkSpeedX = playerStatemachine.controller.MaxWalkSpeedX,
			walkSpeed = playerStatemachine.controller.WalkSpeed,
			useRaycast = true,
			compensateSlopeRatio = playerStatemachine.controller.compensateSlopeRatio,
			compensateSlopeYRatio = playerStatemachine.controller.compensateSlopeYRatio,
			slopeChecks = playerStatemachine.controller.slopeChecks,
			slopeRatioPerAngle = playerStatemachine.controller.slopeRatioPerAngle
		};
		MovementUtility.AddForceX(ref parameters, playerStatemachine.controller.debugDraws, layerGround, playerStatemachine.controller.IsGrounded);
		playerStatemachine.controller.DesiredSpeedX = 1f;
	}

	public override void Exit()
	{
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		// Only the enum's default member resets the cooldown.
		if ((PlayerStateMachineMessage)enumValue == default(PlayerStateMachineMessage))
		{
			dashTimer.ResetTimer();
		}
		base.ReceiveMessage(enumValue);
	}
}
