/*
 * Tiger slide: while active it holds the controller's Slide flag, scales custom gravity by the
 * slide parameters' ratio, runs in the stored direction and pushes the body along the ground with
 * a smoothed force. Slide zones report through ReceiveMessage, which counts overlapping zones and
 * swaps parameter sets without losing the gravity scaling. slideParam must be set, normally
 * through GetTransitionParam, before Enter reads its ratio. Once grounded with the flag off or no
 * zone left, it returns to NormalMovement.
 */
using System;
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class PlayerState_Slide_Tiger : State
{
	private PlayerStateMachine_Generic playerStatemachine;

	/// <summary>
	/// Set by the SlideBoost message; its boostDuration is counted down in place each fixed step.
	/// </summary>
	private SlideBoostValues currentBoost;

	private SlideTriggerParam slideParam;

	/// <summary>
	/// Carried slide force: eased toward each new ground force, decaying in the air, zeroed on
	/// Exit.
	/// </summary>
	private Vector2 slideLastForce;

	/// <summary>
	/// The set in use before the last SlideEnterNew, restored on SlideExit; only one level is kept.
	/// </summary>
	private SlideTriggerParam oldParamValues;

	private int slideZones;

	public float slideDragValue = 3f;

	/// <summary>
	/// True until a grounded step while jumping; while true a reversal blends at 0.25 instead of
	/// 0.5.
	/// </summary>
	private bool fisrtTimeSlideGrounded = true;

	private float direction = 1f;

	public override void Init()
	{
		playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		playerStatemachine.controller.Slide = true;
		fisrtTimeSlideGrounded = true;
		// The zone that triggered the slide counts as one.
		slideZones = 1;
		oldParamValues = null;
		// Exit divides by the same ratio, so gravity 20 with ratio 1.5 becomes 30 and returns to
		// 20; the ratio must be non-zero.
		playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
		base.Enter();
	}

	public override void UpdateState()
	{
		// Jump input is handled here; on a jump the children get no update this frame.
		playerStatemachine.controller.UpdateJump(1f);
		if (!PauseManager.IsPaused && playerStatemachine.controller.EnableInputs && (playerStatemachine.controller.IsGrounded || playerStatemachine.controller.AvailableJumps > 0) && playerStatemachine.controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
		{
			playerStatemachine.controller.PerformJump();
		}
		else
		{
			base.UpdateState();
		}
	}

	public override void FixedUpdateState()
	{
		float horizontalInput = ((!PauseManager.IsPaused) ? playerStatemachine.controller.inputHandler.data.horizontal : 0f);
		float verticalInput = ((!PauseManager.IsPaused) ? playerStatemachine.controller.inputHandler.data.vertical : 0f);
		int groundMask = (1 << playerStatemachine.controller.groundLayer) | (1 << LayerMask.NameToLayer("OnlyPlayerGround"));
		if (!playerStatemachine.controller.EnableInputs)
		{
			horizontalInput = 0f;
		}
		// Strong vertical with weak horizontal input, such as (0.3, -0.8), drops the horizontal to
		// 0.
		if ((verticalInput < -0.5f || verticalInput > 0.5f) && Mathf.Abs(horizontalInput) < 0.5f)
		{
			horizontalInput = 0f;
		}
		// Movement sees only the sign via direction, so halving changes no direction; in the air
		// the mesh turns to the input.
		if (playerStatemachine.controller.IsGrounded)
		{
			horizontalInput *= 0.5f;
		}
		else
		{
			playerStatemachine.controller.MeshDirectionChoose(horizontalInput);
		}
		direction = ((!(horizontalInput != 0f)) ? playerStatemachine.controller.GetSpriteDirection() : Mathf.Sign(horizontalInput));
		UpdateSlideBehavior();
		AlwaysRunMovement(horizontalInput, groundMask);
		// Leaving needs ground contact, so an airborne slide continues until landing.
		if ((!playerStatemachine.controller.Slide || slideZones < 1) && playerStatemachine.controller.IsGrounded)
		{
			playerStatemachine.TransitionTo("NormalMovement");
		}
		base.FixedUpdateState();
	}

	/// <summary>
	/// Calls MovementUtility.AddForceX with run on and the stored ±1 direction, then asks for full
	/// desired speed.
	/// </summary>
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
		playerStatemachine.controller.Slide = false;
		// Undoes the scaling by the current slideParam's gravity ratio.
		playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
		// So the next slide starts with no carried force.
		slideLastForce = Vector2.zero;
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value = null)
	{
		switch ((PlayerStateMachineMessage)enumValue)
		{
		case PlayerStateMachineMessage.SlideBoost:
			currentBoost = (SlideBoostValues)value;
			break;
		// With new parameters, the current ratio is divided out before the new one is applied:
		// gravity 40 under ratio 2 with a new ratio 0.5 becomes 10.
		case PlayerStateMachineMessage.SlideEnterNew:
			slideZones++;
			if (value is SlideTriggerParam)
			{
				oldParamValues = slideParam;
				playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
				slideParam = (SlideTriggerParam)value;
				playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
			}
			break;
		case PlayerStateMachineMessage.SlideExit:
			slideZones--;
			// oldParamValues is kept, so a later exit re-applies the same set with no net gravity
			// change.
			if (oldParamValues != null)
			{
				playerStatemachine.controller.CustomGravity /= slideParam.gravityRatio;
				slideParam = oldParamValues;
				playerStatemachine.controller.CustomGravity *= slideParam.gravityRatio;
			}
			break;
		}
		// The value is not passed on.
		base.ReceiveMessage(enumValue);
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// Other parameter types leave the previous slideParam in place.
		if (param is SlideTriggerParam)
		{
			slideParam = (SlideTriggerParam)param;
		}
	}

	public void UpdateSlideBehavior()
	{
		float horizontalInput = ((!PauseManager.IsPaused) ? playerStatemachine.controller.inputHandler.data.horizontal : 0f);
		// facingAgainstForce: facing is against the slide force while moving with it at 1.5 or more; facingAgainstInput is
		// the same test against stick input. Either one turns the sprite around.
		bool facingAgainstForce = playerStatemachine.controller.GetSpriteDirection() != playerStatemachine.controller.SlideForceSign && Mathf.Sign(playerStatemachine.controller.RigidB2D.velocity.x) == playerStatemachine.controller.SlideForceSign && Mathf.Abs(playerStatemachine.controller.RigidB2D.velocity.x) >= 1.5f;
		bool facingAgainstInput = horizontalInput != 0f && playerStatemachine.controller.GetSpriteDirection() != Mathf.Sign(horizontalInput) && Mathf.Sign(playerStatemachine.controller.RigidB2D.velocity.x) == Mathf.Sign(horizontalInput) && Mathf.Abs(playerStatemachine.controller.RigidB2D.velocity.x) >= 1.5f;
		// The flip happens only on the ground with no u-turn pending.
		if (playerStatemachine.controller.IsGrounded && playerStatemachine.controller.PerformUturn <= 0f && (facingAgainstForce || facingAgainstInput))
		{
			playerStatemachine.controller.FlipCharacter(false);
		}
		if (!playerStatemachine.controller.IsGrounded || playerStatemachine.controller.IsJumping)
		{
			playerStatemachine.controller.AddForceToRigidBody(new Vector2(slideLastForce.x, slideLastForce.y * 0.5f));
			// Decays by fixedDeltaTime × 0.5 per step, about 1% at a 0.02 step.
			slideLastForce = Vector2.Lerp(slideLastForce, Vector2.zero, Time.fixedDeltaTime * 0.5f);
		}
		float groundAngle = 0f;
		Vector2 groundRight = Vector2.zero;
		// Without a ground collider the angle and ground vector stay zero, so no slide force is
		// produced.
		if (playerStatemachine.controller.GroundCheckComp.ColCount() > 0)
		{
			groundAngle = playerStatemachine.controller.GroundCheckComp.GetBestCol().col.transform.eulerAngles.z;
			// A flat 0° reads as 1° because Mathf.Sign(0) is 1; 350° wraps to -10°.
			groundAngle = Mathf.Max(Mathf.Abs(groundAngle), 1f) * Mathf.Sign(groundAngle);
			groundRight = playerStatemachine.controller.GroundCheckComp.GetBestCol().col.transform.right;
			if (groundAngle > 180f)
			{
				groundAngle -= 360f;
			}
		}
		if (playerStatemachine.controller.IsGrounded)
		{
			Vector2 slideForce = groundRight;
			float angleSign = Mathf.Sign(groundAngle);
			// alwaysLeftForce beats alwaysRightForce; otherwise a positive angle pushes along
			// -right. Strength scales with |angle| / maxSlopeAngle: 20° of a 45° maximum gives
			// about 444 × forceRight.
			slideForce = ((!(angleSign > 0f) || slideParam.alwaysRightForce) && !slideParam.alwaysLeftForce) ? (slideForce * 1000f * slideParam.forceRight * (Mathf.Abs(groundAngle) / playerStatemachine.controller.maxSlopeAngle)) : (slideForce * -1000f * slideParam.forceLeft * (Mathf.Abs(groundAngle) / playerStatemachine.controller.maxSlopeAngle));
			ApplySlideForce(slideForce);
		}
		ApplySlideBoost(groundAngle);
	}

	/// <summary>
	/// Runs while boostDuration is positive; a ground-following boost is applied only when
	/// grounded, along lastAngle.
	/// </summary>
	private void ApplySlideBoost(float lastAngle)
	{
		if (currentBoost.boostDuration > 0f)
		{
			currentBoost.boostDuration -= Time.fixedDeltaTime;
			Vector2 boostForce = Vector2.zero;
			if (currentBoost.followGround)
			{
				if (playerStatemachine.controller.GetIsGrounded())
				{
					boostForce = Quaternion.Euler(0f, 0f, lastAngle) * Vector2.right;
					boostForce *= 1000f * currentBoost.boostForceAndDirection;
				}
			}
			else
			{
				boostForce = currentBoost.absoluteForceIfNotFollowingGround;
			}
			playerStatemachine.controller.AddForceToRigidBody(boostForce);
		}
	}

	public void ApplySlideForce(Vector2 force)
	{
		// reversalSign is -1 when the new force reverses the horizontal sign of the carried force,
		// otherwise 1.
		float reversalSign = ((Mathf.Sign(slideLastForce.x) != Mathf.Sign(force.x)) ? (-1) : 1);
		// y grows by 25% normally and shrinks by 25% on a reversal.
		force.y += reversalSign * 0.25f * force.y;
		// Taken from the force before this update; Mathf.Sign(0) makes a zero force count as
		// positive.
		playerStatemachine.controller.SlideForceSign = Mathf.Sign(slideLastForce.x);
		if (playerStatemachine.controller.IsGrounded && !playerStatemachine.controller.IsJumping)
		{
			// Same sign blends at 1; a reversal at 0.25 or 0.5 divided by speedConservation, so 2
			// on first grounding gives 0.125.
			float blendRate = ((!(reversalSign == -1f)) ? 1f : ((!fisrtTimeSlideGrounded) ? 0.5f : 0.25f) * (1f / slideParam.speedConservation));
			// Same sign takes the new direction and eases only the length; a reversal eases the
			// whole vector.
			slideLastForce = ((reversalSign != -1f) ? (force.normalized * Mathf.Lerp(slideLastForce.magnitude, force.magnitude, Time.fixedDeltaTime * blendRate)) : Vector2.Lerp(slideLastForce, force, Time.fixedDeltaTime * blendRate));
			if (reversalSign < 0f)
			{
				slideLastForce.y = force.y;
			}
			// On a reversal the vertical push is -normalized.y × |x|, tying it to the horizontal.
			playerStatemachine.controller.AddForceToRigidBody(new Vector2(slideLastForce.x, (reversalSign > 0f) ? (reversalSign * slideLastForce.y) : ((0f - force.normalized.y) * Mathf.Abs(slideLastForce.x))));
			Debug.DrawRay(playerStatemachine.transform.position, new Vector2(slideLastForce.x, (reversalSign > 0f) ? (reversalSign * slideLastForce.y) : ((0f - force.normalized.y) * Mathf.Abs(slideLastForce.x))) * 5f, Color.red, 0.5f);
		}
		else
		{
			// The caller runs this only when grounded, so this branch means grounded while
			// jumping.
			fisrtTimeSlideGrounded = false;
		}
	}
}
