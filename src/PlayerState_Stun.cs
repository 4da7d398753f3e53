/*
 * Freezes a hit player for the animation and physics durations that GetTransitionParam reads from
 * Stunner.StunParameters before Enter runs. Enter may zero and lock the rigidbody, apply a shader
 * preset and cape colour, and fire the strong-stun callback. UpdateState counts the two timers
 * down separately and returns to NormalMovement once both are done, or earlier when the hit
 * animation ends in the air. While a shader preset is active, FixedUpdateState lets the player
 * mash inputs to break free. Exit and TransitionOverride both restore the shader and cape.
 */
using System;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;

public class PlayerState_Stun : State {
	private PlayerControllerCustom controller;
	private Vector2 velocityBefore;
	private RigidbodyConstraints2D oldConstraints;
    /// <summary>
    /// When true, FreezePhysic stores and zeroes the velocity, and UnFreezePhysic adds it back and
    /// restores the constraints.
    /// </summary>
    public bool delayVelocityAtEndOfStun = true;
	private float animDuration;
	private float physicDuration;
	private bool animFreezeFinished;
	private bool physicFreezeFinished;
	private bool animFreezeApplyied;
	private bool hitAnimStarted;
	private bool leaveStateIfNotInHitAnim;
	private bool delayCanApplyDamage;
	private Stunner.StunParameters.CapeChanges capeChanges;
	private Color oldCapeColor;
	private string nextStateTag;
	private string shaderPresetToApply = string.Empty;
	/// <summary>
	/// If no "Hit"-tagged animation appears within this time, the hit animation is treated as
	/// started anyway.
	/// </summary>
	private const float MAX_TIME_NOT_HIT_ANIM = 0.25f;
	private const float PRIO_PRESET_CHANGE = 2f;
	private int inputsDone = 0;
	/// <summary>
	/// Break-free threshold: the count must exceed it, so the default needs 13 fixed steps with an
	/// input pressed.
	/// </summary>
	public int inputCountNeededOutOfFreeze = 12;
	public RewiredInput[] inputsOutOfFreeze;

	public override void Init()
	{
		controller = StateMachine.controllerPlayer;
		base.Init();
	}

	public override void Enter()
	{
		controller.Frozen = true;
		

		// physicDuration comes from the parameters set by GetTransitionParam before Enter.
		if (physicDuration > 0f)
		{
			FreezePhysic();
		}
		inputsDone = 0;
		animFreezeApplyied = false;
		// A duration of zero or less counts as already finished; if both are, the first
		// UpdateState leaves the state.
		animFreezeFinished = animDuration <= 0f;
		physicFreezeFinished = physicDuration <= 0f;
		hitAnimStarted = false;
		controller.Fight.DelayCanApplyDamage = delayCanApplyDamage;
		// A non-empty preset marks a strong stun, which also turns the attack collider off.
		if (shaderPresetToApply != string.Empty)
		{
            controller.AnimationEventHandler.ChangeSkeletonShaderPreset(shaderPresetToApply, 2f, 1f);
			controller.Fight.AttackColliderOff();
		}
		if (capeChanges != null && capeChanges.changeCapeColor && controller.CapeCloth)
		{
			// The old colour is saved so Exit or TransitionOverride can restore it.
			oldCapeColor = controller.CapeCloth.myColor;
			controller.CapeCloth.myColor = capeChanges.newColor;
		}

		if (controller.OnEnterStrongStun != null && shaderPresetToApply != string.Empty)
		{
			controller.OnEnterStrongStun();
		}
		controller.FightP.EffectiveReadyForNextAttack(false);
		// On a remote online copy shown in CrushIdle, JumpHit is played.
		if (PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine && controller.IsAnimatorStateWithNameActive("CrushIdle"))
			controller.AnimatorPlay("JumpHit");
		
		base.Enter();
	}



	public override void FixedUpdateState()
	{
		if (false == controller.IsDead && controller.HealthManager.CurrentLife > 0.0f && shaderPresetToApply != string.Empty)
		{
			// Counts fixed steps in which any listed input reads true, so one held press can add
			// on several steps.
			if (inputsOutOfFreeze.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId, DisabledType.none, false)))
			{
				inputsDone++;
			}
			if (inputsDone > inputCountNeededOutOfFreeze)
			{
				controller.ResetBehavior(false, true, false);
				return;
			}
		}
		base.FixedUpdateState();
	}

	public override void UpdateState()
	{
		// Two phases: first wait for a Hit animation or the 0.25 s fallback, then leave as soon as
		// the player is airborne without a Hit animation.
		if (leaveStateIfNotInHitAnim)
		{
			if (!hitAnimStarted)
			{
				if (controller.IsAnimatorStateWithTagActive("Hit") || timeSinceInState > MAX_TIME_NOT_HIT_ANIM)
				{
					hitAnimStarted = true;
				}
			}
			else if (!controller.GetIsGrounded() && !controller.IsAnimatorStateWithTagActive("Hit"))
			{
				StateMachine.TransitionTo("NormalMovement", null, false);
				return;
			}
		}
		// Checked before this frame's countdown, so the state is left on the frame after both
		// timers finish.
		if (animFreezeFinished && physicFreezeFinished)
		{
			StateMachine.TransitionTo("NormalMovement", null, false);
			return;
		}
		if (!animFreezeFinished)
		{
			// Example: 0.3 s at 60 fps takes about 18 frames of FreezeAnimation(true) before
			// UnFreezeAnimation runs.
			if (animDuration > 0.0f)
			{
				animDuration -= Time.deltaTime;
				controller.FreezeAnimation(true);
			}
			else
			{
				animFreezeFinished = true;
				controller.UnFreezeAnimation();
			}

			// FreezeAnimation(false) is applied once, on the first frame when layer 0 is not
			// mid-transition and time remains.
			if (!animFreezeApplyied && !controller.Animator.IsInTransition(0) && animDuration > 0f)
			{
				controller.FreezeAnimation(false);
				animFreezeApplyied = true;
			}
		}
		if (!physicFreezeFinished)
		{
			if (physicDuration > 0f)
			{
				physicDuration -= Time.deltaTime;
			}
			else
			{
				physicFreezeFinished = true;
				UnFreezePhysic();
			}
		}
		base.UpdateState();
	}

	public override void Exit()
	{
		controller.Frozen = false;
		controller.UnFreezeAnimation();
		// The constraints are set to FreezeRotation no matter what they were before the stun.
		controller.RigidB2D.constraints = RigidbodyConstraints2D.FreezeRotation;
		if (shaderPresetToApply != string.Empty)
		{
            controller.AnimationEventHandler.RemoveSkeletonShaderPreset(shaderPresetToApply);
		}
		if (capeChanges != null && capeChanges.changeCapeColor && controller.CapeCloth)
		{
			controller.CapeCloth.myColor = oldCapeColor;
		}

		// The strong-stun exit callback is skipped when the next state is another Stun, so chained
		// stuns do not fire it.
		if(controller.OnExitStrongStun != null && nextStateTag != "Stun")
		{
			controller.OnExitStrongStun();
		}
		controller.Fight.DelayCanApplyDamage = false;
		base.Exit();
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// Any other parameter type leaves the previous durations and settings in place.
		if (param is Stunner.StunParameters)
		{
			animDuration = (param as Stunner.StunParameters).animFreezeDuration;
			physicDuration = (param as Stunner.StunParameters).physicFreezeDuration;
			leaveStateIfNotInHitAnim = (param as Stunner.StunParameters).leaveStateIfNotInHitAnim;
			shaderPresetToApply = (param as Stunner.StunParameters).shaderPresetToApply;
			delayCanApplyDamage = (param as Stunner.StunParameters).delayCanApplyDamage;
			capeChanges = (param as Stunner.StunParameters).capeChanges;
		}
	}

	public override bool TransitionOverride(string tag)
	{
		// The tag is kept for Exit. A dead player refuses every transition.
		nextStateTag = tag;
		if (controller.IsDead)
		{
			return false;
		}
		if (isActive)
		{
			if (shaderPresetToApply != string.Empty)
			{
                controller.AnimationEventHandler.RemoveSkeletonShaderPreset(shaderPresetToApply);
			}
			if (capeChanges != null && capeChanges.changeCapeColor && controller.CapeCloth)
			{
				controller.CapeCloth.myColor = oldCapeColor;
			}
		}
		return base.TransitionOverride(tag);
	}

	/// <summary>
	/// The stored velocity is added onto the current one rather than replacing it.
	/// </summary>
	private void UnFreezePhysic()
	{
		controller.Frozen = false;
        if(delayVelocityAtEndOfStun)
		{
			controller.RigidB2D.velocity += velocityBefore;
			controller.RigidB2D.constraints = oldConstraints;
		}
	}

	private void FreezePhysic()
	{
        if(delayVelocityAtEndOfStun)
		{
		velocityBefore = controller.RigidB2D.velocity;
		controller.RigidB2D.velocity = Vector2.zero;
		oldConstraints = controller.RigidB2D.constraints;
		controller.RigidB2D.constraints = RigidbodyConstraints2D.FreezeAll;
		}
	}

	/// <summary>
	/// An UpdateStunDuration message carrying a float resets both timers. It only extends freezes
	/// whose finished flag is still false.
	/// </summary>
	public override void ReceiveMessage(Enum enumValue, object value = null)
	{
		PlayerStateMachineMessage message = (PlayerStateMachineMessage)enumValue;
		if (message == PlayerStateMachineMessage.UpdateStunDuration && value is float)
		{
			float duration = (float)value;
			animDuration = duration;
			physicDuration = duration;
		}
		base.ReceiveMessage(enumValue, null);
	}
}
