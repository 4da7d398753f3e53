/*
 * Drives the player horizontally, with player input switched off, either toward a fixed target x
 * or after a moving transform plus an offset, and hands control back to "NormalMovement" when the
 * target is reached or passed. GetTransitionParam must supply the FastRunTransitionParam before
 * Enter reads it, and Init caches the typed state machine that every other method uses. Enter
 * records whether inputs were on, starts the run and cancels any transformation. Exit restores the
 * input flag and the final facing. Human players are moved in FixedUpdateState by a run input of
 * size speedRatio; AI-driven players are steered through playerAI.GoToTarget instead.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

public class PlayerState_FastRunTransition : State
{
	/// <summary>
	/// Set only through GetTransitionParam; Enter and each update dereference it, so it has to
	/// arrive with the transition into this state.
	/// </summary>
	private FastRunTransitionParam fastRunTransitionParam;

	private PlayerStateMachine_Generic playerStatemachine;

	/// <summary>
	/// Sign of (target.x - x) taken on Enter. In reach-target mode the mesh keeps facing this way,
	/// even while the player corrects an overshoot.
	/// </summary>
	private float initialDir = 1f;

	/// <summary>
	/// X position at Enter; the overshoot test in UpdateState measures distances from here.
	/// </summary>
	private float initialX;

	private const float MAX_DURATION = 2f;

	/// <summary>
	/// Whether inputs were enabled when the state began. Exit re-enables them only in that case, so
	/// a state entered with inputs already off leaves them off.
	/// </summary>
	private bool needToEnableInput;

	public override void Init()
	{
		this.playerStatemachine = (PlayerStateMachine_Generic)base.StateMachine;
		base.Init();
	}

	public override void Enter()
	{
		this.needToEnableInput = this.playerStatemachine.controller.EnableInputs;
		this.playerStatemachine.controller.EnableInputs = false;
		this.playerStatemachine.controller.AlwaysUpdateDesiredSpeedX = true;
		this.playerStatemachine.controller.IsJumping = false;
		this.initialX = this.playerStatemachine.controller.transform.position.x;
		// Bit mask built from two layer indices: the controller's ground layer plus the
		// "OnlyPlayerGround" layer.
		int layer = 1 << this.playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround");
		// Only the direction is used, scaled by speedRatio. For example, a target 3 units to the
		// left with speedRatio 1.5 gives -1.5. Mathf.Sign returns 1 for zero, so a player standing
		// exactly on target.x runs right.
		float runInput = Mathf.Sign(this.fastRunTransitionParam.target.x - this.playerStatemachine.controller.transform.position.x);
		runInput *= this.fastRunTransitionParam.speedRatio;
		// Applies one movement step straight away, before the first FixedUpdateState call.
		this.playerStatemachine.controller.NormalMovement(runInput, layer, false);
		// A transformed player, or one mid transform-in, is sent into the transform-out transition
		// with this state's param.
		if (this.playerStatemachine.controller.transformationManager && (this.playerStatemachine.controller.transformationManager.IsTransformed || this.playerStatemachine.controller.transformationManager.IsInTransitionTransform_In))
		{
			this.playerStatemachine.controller.transformationManager.EffectiveStartTransitionOUT(this.fastRunTransitionParam, true);
		}
		this.initialDir = Mathf.Sign(this.fastRunTransitionParam.target.x - this.playerStatemachine.controller.transform.position.x);
		if (this.playerStatemachine.controller.underworldSoul)
		{
			this.playerStatemachine.controller.underworldSoul.soulModeStopMove = 0f;
			if (this.playerStatemachine.controller.IsAnimatorStateWithTagActive("Shoot"))
			{
				this.playerStatemachine.controller.AnimatorPlay(UnderworldSoulParam.singleton.shootToIdleAnimName);
			}
		}
		base.Enter();
	}

	public override void UpdateState()
	{
		// Only in reach-target mode; follow mode never ends itself here. The state exits within
		// 0.1 units of target.x, or once the player is farther from initialX than the target is.
		// Example: start 0, target 5, player at 5.3 is past the 0.1 window, but 5.3 > 5 so the
		// state still ends.
		if (this.fastRunTransitionParam.exitWhenReachingTarget && (Mathf.Abs(this.fastRunTransitionParam.target.x - this.playerStatemachine.controller.transform.position.x) < 0.1f || Mathf.Abs(this.initialX - this.fastRunTransitionParam.target.x) < Mathf.Abs(this.initialX - this.playerStatemachine.controller.transform.position.x)))
		{
			base.StateMachine.TransitionTo("NormalMovement", null, false);
			return;
		}
		// Re-forced every frame, so anything that turns inputs back on during the run is
		// overridden until Exit.
		this.playerStatemachine.controller.EnableInputs = false;
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		// AI-controlled players are skipped here; their movement comes from
		// FixedUpdatePlayerIAState.
		if (!this.playerStatemachine.controller.GetIsPlayerIA())
		{
			int layer = 1 << this.playerStatemachine.controller.groundLayer | 1 << LayerMask.NameToLayer("OnlyPlayerGround");
			if (this.fastRunTransitionParam.exitWhenReachingTarget)
			{
				float runInput = Mathf.Sign(this.fastRunTransitionParam.target.x - this.playerStatemachine.controller.GetTransformPosition().x);
				runInput *= this.fastRunTransitionParam.speedRatio;
				// Faces initialDir rather than the run sign, so stepping back after an overshoot
				// does not turn the mesh around.
				this.playerStatemachine.controller.MeshDirectionChoose(this.initialDir, false, false, 1f, true);
				this.playerStatemachine.controller.NormalMovement(runInput, layer, false);
			}
			else
			{
				// Follow mode: the aim point is followTarget's current x plus followOffset.x,
				// recomputed every fixed step, and facing follows the run direction.
				float runInput = Mathf.Sign(this.fastRunTransitionParam.followTarget.position.x + this.fastRunTransitionParam.followOffset.x - this.playerStatemachine.controller.transform.position.x);
				runInput *= this.fastRunTransitionParam.speedRatio;
				this.playerStatemachine.controller.MeshDirectionChoose(Mathf.Sign(runInput), false, false, 1f, true);
				this.playerStatemachine.controller.NormalMovement(runInput, layer, false);
			}
			base.FixedUpdateState();
		}
	}

	public override void FixedUpdatePlayerIAState()
	{
		base.FixedUpdatePlayerIAState();
		// A map flagged as having an AI graph but with no current graph has the flag cleared, and
		// nothing is steered this step.
		if (IAGraph.atLeastOneAiGraphInCurrentMap && !IAGraph.CurrentAIGraph)
		{
			IAGraph.atLeastOneAiGraphInCurrentMap = false;
			return;
		}
		if (IAGraph.atLeastOneAiGraphInCurrentMap && IAGraph.CurrentAIGraph)
		{
			// In follow mode the AI aims at followTarget's live position plus offset.
			Vector2 target = this.fastRunTransitionParam.exitWhenReachingTarget ? this.fastRunTransitionParam.target : ((Vector2)this.fastRunTransitionParam.followTarget.position + this.fastRunTransitionParam.followOffset);
			base.StateMachine.controller.playerAI.GoToTarget(target);
		}
	}

	public override void Exit()
	{
		// A directionAtEnd of 0 keeps the current facing. Otherwise the mesh is flipped only when
		// it faces the other way.
		if (this.fastRunTransitionParam.directionAtEnd != 0f && this.playerStatemachine.controller.GetSpriteDirection() != Mathf.Sign(this.fastRunTransitionParam.directionAtEnd))
		{
			this.playerStatemachine.controller.MeshDirectionChoose(Mathf.Sign(this.fastRunTransitionParam.directionAtEnd), true, false, 1f, true);
		}
		// Undoes the AlwaysUpdateDesiredSpeedX flag set in Enter.
		this.playerStatemachine.controller.AlwaysUpdateDesiredSpeedX = false;
		if (this.needToEnableInput)
		{
			this.playerStatemachine.controller.EnableInputs = true;
		}
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
		base.ReceiveMessage(enumValue, null);
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// Params of any other type are ignored, and the previously stored value stays in place.
		if (param is FastRunTransitionParam)
		{
			this.fastRunTransitionParam = (FastRunTransitionParam)param;
		}
	}

	public override bool TransitionOverride(string tag)
	{
		return base.TransitionOverride(string.Empty);
	}
}
