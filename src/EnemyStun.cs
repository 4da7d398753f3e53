/*
 * Runs an enemy stun set up by Stunner.StunParameters, with separate animation-freeze and
 * physics-freeze timers, an optional shader preset and damage rules. Enter sets Frozen and, when
 * the physics timer is positive, can store velocity and constraints and lock the body. UpdateState
 * counts both timers down in frame time, freezes the animation partway through Hit, releases each
 * freeze when its timer runs out and leaves once both are done and the enemy is airborne or out of
 * Hit. Leaving goes to the previous state or to defaultOutState, and ReceiveMessage can reset both
 * timers mid-stun.
 */
using System;
using Magic;
using UnityEngine;

[Serializable]
public class EnemyStun : Magic.StateMachine.State
{
	public override void Init()
	{
		this.controller = this.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		this.controller.Frozen = true;
		if (this.physicDuration > 0f)
		{
			this.FreezePhysic();
		}
		this.animFreezeApplyied = false;
		// A duration of zero or less marks that freeze as already finished from the start.
		this.animFreezeFinished = (this.animDuration <= 0f);
		this.physicFreezeFinished = (this.physicDuration <= 0f);
		this.hitAnimStarted = false;
		if (this.shaderPresetToApply != string.Empty)
		{
			this.controller.AnimationEventHandler.ChangeSkeletonShaderPreset(this.shaderPresetToApply, PRIO_PRESET_CHANGE, 1f);
			this.controller.Fight.AttackColliderOff();
		}
		this.controller.Fight.DelayCanApplyDamage = this.delayCanApplyDamage;
		// With a preset and without the hit-animation exit mode, the animation freezes at once and
		// strong-stun listeners fire.
		if (this.shaderPresetToApply != string.Empty && !this.leaveStateIfNotInHitAnim)
		{
			this.controller.FreezeAnimation(false);
			if (this.controller.OnEnterStrongStun != null)
			{
				this.controller.OnEnterStrongStun();
			}
		}
		base.Enter();
	}

	public override void UpdateState()
	{
		if (this.leaveStateIfNotInHitAnim)
		{
			if (!this.hitAnimStarted)
			{
				// Waits up to 0.25 s for the Hit tag; after that the hit animation is treated as
				// started anyway.
				if (this.controller.IsAnimatorStateWithTagActive("Hit") || this.timeSinceInState > MAX_TIME_NOT_HIT_ANIM)
				{
					this.hitAnimStarted = true;
				}
			}
			else if (!this.controller.GetIsGrounded() && !this.controller.IsAnimatorStateWithTagActive("Hit"))
			{
				// Once the hit animation has started, being airborne while Hit is no longer active
				// ends the stun.
				this.GoOutOfState();
				return;
			}
		}
		// The ground check reduces to: airborne, or grounded with Hit no longer active.
		if (this.animFreezeFinished && this.physicFreezeFinished && (!this.controller.GetIsGrounded() || (this.controller.GetIsGrounded() && !this.controller.IsAnimatorStateWithTagActive("Hit"))))
		{
			this.GoOutOfState();
			return;
		}
		if (!this.animFreezeFinished)
		{
			if (this.animDuration > 0f)
			{
				this.animDuration -= Time.deltaTime;
				// The controller is unfrozen once the remaining time drops below half of
				// GetAnimatorStateTime(false); e.g. a state time of 0.8 gives a 0.4 s threshold.
				if (this.animDuration < this.controller.GetAnimatorStateTime(false) / 2f)
				{
					this.controller.Frozen = false;
				}
			}
			else
			{
				this.animFreezeFinished = true;
				this.controller.UnFreezeAnimation();
			}
			// Applied once: Hit active, no blend on layer 0, time left, and state time past 0.5.
			if (!this.animFreezeApplyied && this.controller.IsAnimatorStateWithTagActive("Hit") && !this.controller.Animator.IsInTransition(0) && this.animDuration > 0f && this.controller.GetAnimatorStateTime(false) > 0.5f)
			{
				this.controller.FreezeAnimation(false);
				this.animFreezeApplyied = true;
			}
		}
		if (!this.physicFreezeFinished)
		{
			if (this.physicDuration > 0f)
			{
				this.physicDuration -= Time.deltaTime;
			}
			else
			{
				this.physicFreezeFinished = true;
				this.UnFreezePhysic();
				// Damage is allowed again when the physics freeze ends, not when the animation
				// freeze ends.
				this.controller.Fight.CanApplyDamage = true;
			}
		}
		base.UpdateState();
	}

	public override void Exit()
	{
		this.controller.Frozen = false;
		this.controller.UnFreezeAnimation();
		// Constraints are set to FreezeRotation here, whatever oldConstraints held.
		this.controller.RigidB2D.constraints = RigidbodyConstraints2D.FreezeRotation;
		if (this.shaderPresetToApply != string.Empty)
		{
			this.controller.AnimationEventHandler.RemoveSkeletonShaderPreset(this.shaderPresetToApply);
		}
		this.controller.Fight.DelayCanApplyDamage = false;
		// nextStateTag comes from CanExitState, so moving from one stun into another does not fire
		// the exit event.
		if (this.controller.OnExitStrongStun != null && this.nextStateTag != "Stun")
		{
			this.controller.OnExitStrongStun();
		}
		base.Exit();
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		if (param is Stunner.StunParameters)
		{
			this.animDuration = (param as Stunner.StunParameters).animFreezeDuration;
			this.physicDuration = (param as Stunner.StunParameters).physicFreezeDuration;
			this.leaveStateIfNotInHitAnim = (param as Stunner.StunParameters).leaveStateIfNotInHitAnim;
			// Removes the old preset when the new params carry none, because once the field is
			// overwritten Exit would no longer know the old name.
			if (this.shaderPresetToApply != string.Empty && (param as Stunner.StunParameters).shaderPresetToApply == string.Empty)
			{
				this.controller.AnimationEventHandler.RemoveSkeletonShaderPreset(this.shaderPresetToApply);
			}
			this.shaderPresetToApply = (param as Stunner.StunParameters).shaderPresetToApply;
			this.delayCanApplyDamage = (param as Stunner.StunParameters).delayCanApplyDamage;
			this.cannotDefend = (param as Stunner.StunParameters).cannotDefend;
		}
	}

	public override bool TransitionOverride(string tag)
	{
		return !this.controller.IsDead && base.TransitionOverride(tag);
	}

	public override bool CanExitState(string tag)
	{
		this.nextStateTag = tag;
		// Stores the tag for Exit, and while cannotDefend is set, refuses any exit to Defend.
		return (!this.cannotDefend || !(tag == "Defend")) && base.CanExitState(tag);
	}

	private void UnFreezePhysic()
	{
		// When grounded, Frozen stays on until the animation timer or Exit clears it.
		if (!this.controller.IsGrounded)
		{
			this.controller.Frozen = false;
		}
		if (this.delayVelocityAtEndOfStun)
		{
			// The stored velocity is added on top of the current one, so the enemy picks up its
			// pre-stun motion again.
			this.controller.RigidB2D.velocity += this.velocityBefore;
			this.controller.RigidB2D.constraints = this.oldConstraints;
		}
	}

	private void FreezePhysic()
	{
		if (this.delayVelocityAtEndOfStun)
		{
			this.velocityBefore = this.controller.RigidB2D.velocity;
			this.controller.RigidB2D.velocity = Vector2.zero;
			this.oldConstraints = this.controller.RigidB2D.constraints;
			this.controller.RigidB2D.constraints = RigidbodyConstraints2D.FreezeAll;
		}
	}

	public override void ReceiveMessage(Enum enumValue, object value = null)
	{
		if ((PlayerStateMachineMessage)enumValue == PlayerStateMachineMessage.UpdateStunDuration)
		{
			if (value is float)
			{
				float duration = (float)value;
				// Both timers get the same value, but the finished flags are not cleared, so a
				// freeze that has already ended stays ended.
				this.animDuration = duration;
				this.physicDuration = duration;
			}
		}
		base.ReceiveMessage(enumValue, null);
	}

	public void GoOutOfState()
	{
		if (this.ShouldGoToPreviousState())
		{
			this.StateMachine.TransitionToPreviousState(null, false);
		}
		else
		{
			this.StateMachine.TransitionTo(this.defaultOutState, null, false);
		}
	}

	public bool ShouldGoToPreviousState()
	{
		// Goes back to the previous state after ExplosiveStoppedState, or in an
		// EnemyGroundAndAirStatemachine unless the previous state was also EnemyStun.
		return this.StateMachine.previousState.GetType() == typeof(ExplosiveStoppedState) || (this.StateMachine is EnemyGroundAndAirStatemachine && this.StateMachine.previousState.GetType() != typeof(EnemyStun));
	}

	public bool delayVelocityAtEndOfStun = true;

	public string defaultOutState = "AfterAttack";

	private AI2DController controller;

	private Vector2 velocityBefore;

	private RigidbodyConstraints2D oldConstraints;

	private float animDuration;

	private float physicDuration;

	private bool animFreezeFinished;

	private bool physicFreezeFinished;

	private bool animFreezeApplyied;

	private bool hitAnimStarted;

	public bool leaveStateIfNotInHitAnim;

	private bool delayCanApplyDamage;

	private string shaderPresetToApply = string.Empty;

	private const float MAX_TIME_NOT_HIT_ANIM = 0.25f;

	private bool cannotDefend;

	private const float PRIO_PRESET_CHANGE = 2f;

	private string nextStateTag;
}
