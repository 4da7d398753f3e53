/*
 * Drives a player dash as a state-machine state. Enter picks a ground or air dash from grounded
 * state, vertical input and air-dash availability, then sets the duration, force curve and step
 * cap, and spends one air dash. PerformDash fixes the direction and facing. Each fixed step then
 * pushes a curve-shaped force along that direction until the step counter passes the cap; when
 * animDriven is set, the animator clip time feeds the movement ratios instead. UpdateState ends
 * the dash on timeout or at the end of the clip, or leaves early on a jump or into fly mode. Exit
 * restores flags and hands collider re-enabling to a coroutine. A Vector2 transition parameter
 * replaces the input direction for a single dash.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using Magic.StateMachine;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PlayerState_Dash : global::Magic.StateMachine.State
{
	[HeaderAttribute("General")]
	public bool animDriven;

	/// <summary>
	/// Force multiplier over normalized dash progress (0..1) for ground dashes. It is evaluated by
	/// UpdateDashForce and also scales the X speed cap in FixedUpdateState.
	/// </summary>
	public AnimationCurve dashForceXDuringTime;

	public AnimationCurve airDashForceXDuringTime;

	[HeaderAttribute("Dash State")]
	public float dashDuration = 0.5f;

	[HeaderAttribute("Air Dash ")]
	public float airDashDuration = 0.5f;

	public float YForceRatio = 1f;

	public float minYForAirDashOnGround = 0.3f;

	private PlayerStateMachine_Generic playerStatemachine;

	/// <summary>
	/// Unit vector, unless it was supplied through GetTransitionParam. When overrideDashDirection
	/// is set, PerformDash keeps it as is and does not rebuild it from input.
	/// </summary>
	private Vector2 dashDirection;

	private bool overrideDashDirection;

	/// <summary>
	/// True only for a dash started on the ground with too little upward input. Because Enter picks
	/// an air dash only when this is false, gravity stays off for air dashes.
	/// </summary>
	private bool needGravity;

	private global::DashType dashType;

	private float currentDashDuration;

	private AnimationCurve currentCurve;

	private bool inDashAnim;

	private bool wasInDashAnim;

	/// <summary>
	/// Counts the fixed steps that have applied force. It is reset in Enter and is the progress
	/// input to UpdateDashForce.
	/// </summary>
	private int fixedUpdateCpt;

	private bool wasGrounded;

	/// <summary>
	/// Guards the one-time step-count computation in Init, so a repeated Init does not recompute
	/// the counts.
	/// </summary>
	private bool ratioAlreadyInit;

	/// <summary>
	/// Speed caps sampled from the controller at each Enter. Only maxDashX feeds the force
	/// magnitude.
	/// </summary>
	private float maxDashX;

	private float maxDashY;

	private int currentMaxCount;

	private int maxAddForceCount;

	private int maxAirAddForceCount;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
		// Converts durations into fixed-step counts. For example, 0.5 s at a fixedDeltaTime of
		// 0.02 gives (int)25 steps.
		if (!ratioAlreadyInit)
		{
			maxAddForceCount = (int)(dashDuration / Time.fixedDeltaTime);
			maxAirAddForceCount = (int)(airDashDuration / Time.fixedDeltaTime);
		}
		ratioAlreadyInit = true;
		base.Init();
	}

	public override void Enter()
	{
		inDashAnim = false;
		maxDashX = playerStatemachine.controller.MaxRunSpeedX;
		maxDashY = playerStatemachine.controller.maxSpeedY;
		// Reads the stick's vertical axis instead of verticalDash while the dash button is held,
		// matching the input source PerformDash uses.
		float verticalInput = playerStatemachine.controller.inputHandler.data.verticalDash;
		if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none))
		{
			verticalInput = playerStatemachine.controller.inputHandler.data.vertical;
		}
		// Example: grounded with a vertical input of 0.2 and a threshold of 0.3 gives true, which
		// selects a ground dash. Airborne always gives false. An override direction is tested by
		// its y instead of by input.
		needGravity = playerStatemachine.controller.GetIsGrounded() && (overrideDashDirection ? (dashDirection.y < minYForAirDashOnGround) : (verticalInput < minYForAirDashOnGround));
		playerStatemachine.controller.Ejected = false;
		wasInDashAnim = false;
		playerStatemachine.controller.FightP.ClearLastAttackFXs();
		// An airborne player without canAirDash or the AirDash ability falls through to a ground
		// dash.
		if (!needGravity && playerStatemachine.controller.canAirDash && playerStatemachine.controller.IsAbilityAvailable(global::AbilityType.AirDash))
		{
			dashType = DashType.Air;
			// Clears jump animator parameters so that a queued PerformJump trigger does not play
			// over the air dash.
			playerStatemachine.controller.Animator.SetFloat("JumpIndex", 0f);
			playerStatemachine.controller.Animator.ResetTrigger("PerformJump");
		}
		else
		{
			dashType = DashType.Ground;
		}
		switch (dashType)
		{
		case DashType.Ground:
		default:
			currentDashDuration = dashDuration;
			currentCurve = dashForceXDuringTime;
			currentMaxCount = maxAddForceCount;
			break;
		case DashType.Air:
			currentDashDuration = airDashDuration;
			currentCurve = airDashForceXDuringTime;
			currentMaxCount = maxAirAddForceCount;
			FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.airDashFx, playerStatemachine.controller);
			break;
		}
		// Decremented for both dash types.
		playerStatemachine.controller.AvailableAirDash--;
		playerStatemachine.controller.Animator.SetFloat("DashType", (int)dashType);
		// Must run after the switch above, because PerformDash reads dashType to zero vertical
		// input for ground dashes and to tilt air dashes.
		PerformDash();
		playerStatemachine.controller.Animator.SetBool("Dashing", true);
		// Sliding or air dashing snaps straight into the clip. Other cases blend over 0.1 s.
		if (playerStatemachine.controller.Slide || dashType == DashType.Air)
		{
			playerStatemachine.controller.AnimatorPlay("Dash");
		}
		else
		{
			playerStatemachine.controller.AnimatorCrossFade("Dash", 0.1f);
		}
		playerStatemachine.controller.ResetGravityInertia();
		wasGrounded = playerStatemachine.controller.GetIsGrounded();
		// Recomputed from the chosen duration. This value, not currentMaxCount, is the cap used by
		// FixedUpdateState and UpdateDashForce.
		maxAddForceCount = (int)(currentDashDuration / Time.fixedDeltaTime);
		fixedUpdateCpt = 0;
		// Zeroes velocity so the per-step dash forces start from rest.
		playerStatemachine.controller.RigidB2D.velocity = Vector2.zero;
		UnrulyAnalytics.OnPlayerDash(playerStatemachine.controller);
		base.Enter();
	}

	public void PerformDash()
	{
		if (playerStatemachine.controller.damageReceiverCollider)
		{
			playerStatemachine.controller.DesactivateDamageReceiver(true);
		}
		playerStatemachine.controller.CanPerformUturn = false;
		float horizontal;
		float vertical;
		if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none))
		{
			// With the dash button held the raw axes are used, otherwise the dedicated dash axes.
			// Both read 0 while time is paused.
			horizontal = (PauseManager.IsTimePaused ? 0f : playerStatemachine.controller.inputHandler.GetAxisInputValue(InputType.horizontal, DisabledType.none));
			vertical = (PauseManager.IsTimePaused ? 0f : playerStatemachine.controller.inputHandler.GetAxisInputValue(InputType.vertical, DisabledType.none));
		}
		else
		{
			horizontal = (PauseManager.IsTimePaused ? 0f : playerStatemachine.controller.inputHandler.data.dash);
			vertical = (PauseManager.IsTimePaused ? 0f : playerStatemachine.controller.inputHandler.data.verticalDash);
		}
		// With no input the dash follows facing, negated under the reverse-gravity rule. Example:
		// facing -1 with the rule active gives (-1)*(-1) = 1, so horizontal = 1.
		if (horizontal == 0f && vertical == 0f)
		{
			if ((SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? (-1) : 1) * playerStatemachine.controller.GetSpriteDirection() > 0f)
			{
				horizontal = 1f;
			}
			else
			{
				horizontal = -1f;
			}
		}
		if (dashType == DashType.Ground)
		{
			vertical = 0f;
		}
		if (!overrideDashDirection)
		{
			// Normalizing makes diagonal dashes as long as straight ones. For example, (1,1)
			// becomes roughly (0.707, 0.707).
			dashDirection = new Vector2(horizontal, vertical).normalized;
		}
		// Only the local or owning instance flips, so online copies take facing from their owner.
		if (!PlayerNetSpawner.isOnline || playerStatemachine.controller.MyPhotonView.isMine)
		{
			if (Math.Sign(dashDirection.x) != (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? (-1) : 1) * playerStatemachine.controller.GetSpriteDirection())
			{
				playerStatemachine.controller.FlipCharacter(true);
			}
		}
		// Flipping and character collisions stay off until EndOfDash or Exit restores them.
		playerStatemachine.controller.CanFlipCharacter = false;
		playerStatemachine.controller.EnableCharacterCollider(false);
		if (dashType == DashType.Air)
		{
			// X uses the absolute value because the flip above already handles facing. Multiplying
			// y by facing mirrors the tilt with the sprite.
			float angle = MagicGeometry.AngleFromVector2(new Vector2((SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? (-1) : 1) * Mathf.Abs(dashDirection.x), playerStatemachine.controller.GetSpriteDirection() * dashDirection.y), true);
			Quaternion rot = Quaternion.Euler(0f, 0f, angle);
			playerStatemachine.controller.SetRotation(rot);
		}
	}

	public override void UpdateState()
	{
		if (!needGravity && dashType == DashType.Air)
		{
			// Set every frame because the flag applies only to the following frame.
			playerStatemachine.controller.NoGravityNextFrame = true;
		}
		// A ground dash that is touching ground refills the air dashes.
		if (playerStatemachine.controller.GetIsGrounded() && dashType != DashType.Air && playerStatemachine.controller.canAirDash)
		{
			playerStatemachine.controller.ResetAvailableAirDash();
		}
		if (animDriven)
		{
			playerStatemachine.controller.AnimationEventHandler.SetCanMoveMagicBox();
			if (inDashAnim)
			{
				// The curve is sampled at the animator state time for both axes, replacing the
				// force-based motion.
				playerStatemachine.controller.CurrentXAnimMovementRatio = currentCurve.Evaluate(playerStatemachine.controller.GetAnimatorStateTime());
				playerStatemachine.controller.CurrentYAnimMovementRatio = currentCurve.Evaluate(playerStatemachine.controller.GetAnimatorStateTime());
				bool dashClipActive = playerStatemachine.controller.IsAnimatorStateWithNameActive("Dash");
				// Ends once the Dash clip is no longer active or is past 0.95 of its time.
				if (!dashClipActive || (dashClipActive && playerStatemachine.controller.GetAnimatorStateTime() > 0.95f))
				{
					EndOfDash();
				}
			}
			else if (playerStatemachine.controller.IsAnimatorStateWithNameActive("Dash"))
			{
				inDashAnim = true;
				// Once the clip starts, its total time replaces the configured duration for the
				// timeout below.
				currentDashDuration = playerStatemachine.controller.GetAnimatorStateTotalTime();
			}
		}
		if (!wasInDashAnim)
		{
			wasInDashAnim = playerStatemachine.controller.IsAnimatorStateWithNameActive("Dash");
		}
		// Timeout applies in both modes. For ground dashes, currentDashDuration is dashDuration.
		if (timeSinceInState >= currentDashDuration)
		{
			EndOfDash();
		}
		if (!PauseManager.IsPaused && playerStatemachine.controller.EnableInputs)
		{
			// Jump cancel is allowed only after the global minimum delay, and only when grounded
			// or with jumps left. The return skips the rest of this update after the transition.
			if (timeSinceInState > GlobalGameParam.singleton.minimumTimeAfterDashToJump)
			{
				if (playerStatemachine.controller.IsGrounded || playerStatemachine.controller.AvailableJumps > 0)
				{
					if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
					{
						playerStatemachine.controller.PerformJump();
						playerStatemachine.TransitionTo("NormalMovement");
						return;
					}
				}
			}
			if (playerStatemachine.controller.inputHandler.GetInputValue(InputType.controlledAction, DisabledType.none))
			{
				GlobalGameplayManager singleton = SingletonMagic<GlobalGameplayManager>.singleton;
				// Fly mode needs the AlwaysFlyMode rule, CanEnterFlyMode, and either remaining fly
				// time or a MaxFlyModeTime of zero or less.
				if (singleton.specialRules.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) && playerStatemachine.controller.CanEnterFlyMode && (playerStatemachine.controller.FlyModeRemainingTime > 0f || playerStatemachine.controller.MaxFlyModeTime <= 0f))
				{
					playerStatemachine.TransitionTo("FlyMode");
					return;
				}
			}
		}
		if (playerStatemachine.controller.underworldSoul)
		{
			playerStatemachine.controller.SoulUpdateDuringDash(10f);
		}
		base.UpdateState();
	}

	/// <summary>
	/// Has to be run with StartCoroutine. It raises alignToGroundSpeed to float.MaxValue for
	/// duration seconds, then puts back the value saved here.
	/// </summary>
	public IEnumerator FastAlignToGround(float duration)
	{
		float oldAlignToGroundSpeed = playerStatemachine.controller.alignToGroundSpeed;
		playerStatemachine.controller.alignToGroundSpeed = float.MaxValue;
		yield return new WaitForSeconds(duration);
		playerStatemachine.controller.alignToGroundSpeed = oldAlignToGroundSpeed;
	}

	public override void FixedUpdateState()
	{
		// The counter check lets maxAddForceCount + 1 steps apply force, for example 26 for a cap
		// of 25. Only the local or owning instance pushes the body.
		if (!animDriven && fixedUpdateCpt <= maxAddForceCount && (!PlayerNetSpawner.isOnline || playerStatemachine.controller.MyPhotonView.isMine))
		{
			// The magnitude comes from UpdateDashForce and is spread over the unit direction. The
			// Y part is then scaled by YForceRatio.
			Vector2 force = UpdateDashForce() * dashDirection;
			force.y *= YForceRatio;
			if (dashType == DashType.Ground)
			{
				// Ground dashes first run the shared run step with zero run speeds and unlimited
				// caps. This keeps slope checks and raycast ground handling active along the
				// sprite's facing.
				MovementUtility.MouvementParameters parameters = new MovementUtility.MouvementParameters
				{
					horizontal = playerStatemachine.controller.GetSpriteDirection(),
					run = true,
					controller = playerStatemachine.controller,
					rigidB2D = playerStatemachine.controller.RigidB2D,
					maxSlopeAngle = playerStatemachine.controller.maxSlopeAngle,
					direction = playerStatemachine.controller.GetPlayerDirection(playerStatemachine.controller.GetSpriteDirection()),
					isJumping = playerStatemachine.controller.IsJumping,
					xDirectionChangeMalusRatioInJump = playerStatemachine.controller.xDirectionChangeMalusRatioJumps,
					runSpeed = 0f,
					maxRunSpeedX = float.MaxValue,
					maxSpeedY = float.MaxValue,
					maxWalkSpeedX = float.MaxValue,
					walkSpeed = 0f,
					compensateSlopeRatio = playerStatemachine.controller.compensateSlopeRatio,
					compensateSlopeYRatio = playerStatemachine.controller.compensateSlopeYRatio,
					slopeChecks = playerStatemachine.controller.slopeChecks,
					slopeRatioPerAngle = playerStatemachine.controller.slopeRatioPerAngle,
					useRaycast = true
				};
				MovementUtility.AddForceX(ref parameters, false, 1 << playerStatemachine.controller.groundLayer, playerStatemachine.controller.IsGrounded);
			}
			// The force is scaled by 1 + (1 - 33 * fixedDeltaTime), which is 1.34 at a step of
			// 0.02. The X cap follows the curve at elapsed time over duration, so it shrinks as
			// the curve falls.
			MovementUtility.AddForceXY(force * (1f + (1f - 33f * Time.fixedDeltaTime)), playerStatemachine.controller, playerStatemachine.controller.MaxRunSpeedX * currentCurve.Evaluate(timeSinceInState / currentDashDuration), playerStatemachine.controller.maxSpeedY);
			fixedUpdateCpt++;
		}
		// Rotation is reapplied each fixed step for every instance, including non-owners online.
		if (dashType == DashType.Air)
		{
			float angle = MagicGeometry.AngleFromVector2(new Vector2((SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? (-1) : 1) * Mathf.Abs(dashDirection.x), playerStatemachine.controller.GetSpriteDirection() * dashDirection.y), true);
			Quaternion rot = Quaternion.Euler(0f, 0f, angle);
			playerStatemachine.controller.SetRotation(rot);
		}
		base.FixedUpdateState();
	}

	protected float UpdateDashForce()
	{
		// Progress is clamped to 0..1. For example, step 10 of 25 samples the curve at 0.4, and
		// steps past the cap stay at 1.
		float curveValue = currentCurve.Evaluate((float)Mathf.Min(fixedUpdateCpt, maxAddForceCount) / (float)maxAddForceCount);
		// An air dash taken while the Slide state is active and the slide force points against the
		// dash's x sign is halved.
		float slideRatio = ((dashType == DashType.Air && playerStatemachine.IsStateActive("Slide") && playerStatemachine.controller.SlideForceSign != Mathf.Sign(dashDirection.x)) ? 0.5f : 1f);
		return maxDashX * curveValue * slideRatio;
	}

	protected void EndOfDash()
	{
		if (playerStatemachine.controller.damageReceiverCollider)
		{
			playerStatemachine.controller.ActivateDamageReceiver();
		}
		playerStatemachine.controller.CanPerformUturn = true;
		playerStatemachine.controller.CanFlipCharacter = true;
		// Returns to Slide when the controller still slides and the Slide state is active,
		// otherwise to NormalMovement. The reset-timer message is sent after the transition call.
		if (playerStatemachine.controller.Slide && playerStatemachine.IsStateActive("Slide"))
		{
			playerStatemachine.TransitionTo("Slide");
		}
		else
		{
			playerStatemachine.TransitionTo("NormalMovement");
		}
		StateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.dashResetTimer);
	}

	public override void Exit()
	{
		if (playerStatemachine.controller.damageReceiverCollider)
		{
			playerStatemachine.controller.ActivateDamageReceiver();
		}
		playerStatemachine.controller.CanPerformUturn = true;
		playerStatemachine.controller.CanFlipCharacter = true;
		playerStatemachine.controller.Animator.SetBool("Dashing", false);
		// Mask of layers to check: CharacterCollision alone, with PlayerCharacterCollision added
		// in PvP modes.
		int layer = ((!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp()) ? (1 << LayerMask.NameToLayer("CharacterCollision")) : ((1 << LayerMask.NameToLayer("CharacterCollision")) | (1 << LayerMask.NameToLayer("PlayerCharacterCollision"))));
		playerStatemachine.controller.EnableCharacterCollider(false);
		// The collider stays off, and the coroutine is given the last character collider and the
		// mask above. Its callback turns the collider back on through controllerPlayer.
		playerStatemachine.controller.StartCoroutine(MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(MagicLinq.LastCustom(playerStatemachine.controller.CharacterCollider), layer, delegate
		{
			playerStatemachine.controllerPlayer.EnableCharacterCollider(true);
		}));
		// Clears the override so a direction passed in GetTransitionParam affects a single dash
		// only.
		overrideDashDirection = false;
		if (animDriven)
		{
			// Puts the animation movement ratios back to neutral 1 so later states are not scaled
			// by the dash curve.
			playerStatemachine.controller.CurrentXAnimMovementRatio = 1f;
			playerStatemachine.controller.CurrentYAnimMovementRatio = 1f;
			playerStatemachine.controller.AnimationEventHandler.SetCannotMoveMagicBox();
		}
		playerStatemachine.controller.AnimationEventHandler.DisableGhosting();
		base.Exit();
	}

	public override void GetTransitionParam(object param)
	{
		// A Vector2 parameter sets a fixed direction. Enter uses its y for the ground/air choice,
		// and PerformDash keeps it instead of reading input.
		if (param is Vector2)
		{
			overrideDashDirection = true;
			dashDirection = (Vector2)param;
		}
		base.GetTransitionParam(param);
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		// Forwards the message with its payload dropped.
		base.ReceiveMessage(enumValue, null);
	}

	public override bool TransitionOverride(string tag)
	{
		// Returns false when the AirDash ability is missing and input is mostly vertical. Example:
		// verticalDash 1 with dash 0.1 gives false.
		if (!playerStatemachine.controller.IsAbilityAvailable(AbilityType.AirDash) && Mathf.Abs(playerStatemachine.controller.inputHandler.data.verticalDash) > 0f && Mathf.Abs(playerStatemachine.controller.inputHandler.data.dash) < 0.3f)
		{
			return false;
		}
		return base.TransitionOverride(tag);
	}

	public override bool CanExitState(string nextStateTag)
	{
		// A stun cannot interrupt a dash. Every other tag is left to the base class.
		if (nextStateTag == "Stun")
		{
			return false;
		}
		return base.CanExitState(nextStateTag);
	}
}
