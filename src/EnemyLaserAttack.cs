/*
 * Runs a sweeping laser attack. Enter crossfades to the loop-attack entry animation, and the first
 * fixed step after the animator reaches LoopAttackLoop turns the laser object on. Each fixed step
 * then turns elapsed time over duration into an angle through angleDuringTime and raycasts to
 * place the laser end. When progress reaches 1, the state crossfades out and goes back to
 * NormalMovement, and Exit turns the laser object off.
 */
using System;
using Magic;
using Magic.Helpers;
using VelveTec;
using UnityEngine;

[Serializable]
public class EnemyLaserAttack : Magic.StateMachine.State
{
	public override void Init()
	{
		this.controller = this.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		this.controller.CanChooseToMove = false;
		this.controller.IsJumping = false;
		this.controller.SetAlwaysFace(false);
		this.controller.ResetTarget();
		this.controller.AnimatorCrossFade("EnterLoopAttack", 0.15f);
		this.startedLoopAnim = false;
		this.startedLaser = false;
		this.currentAngle = 0f;
		this.startedLaserSince = 0f;
		base.Enter();
	}

	public override void UpdateState()
	{
		if (!this.startedLoopAnim && this.controller.IsAnimatorStateWithNameActive("LoopAttackLoop"))
		{
			this.startedLoopAnim = true;
		}
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		if (this.startedLaser)
		{
			// Uses fixed time, so the sweep length matches duration whatever the frame rate.
			this.startedLaserSince += Time.fixedDeltaTime;
			float progress = this.startedLaserSince / this.duration;
			// The curve output is in full turns, so a value of 0.25 gives 90 degrees; with a
			// duration of 3.5, the curve is sampled at 0.5 after 1.75 s.
			this.currentAngle = this.angleDuringTime.Evaluate(progress) * 360f;
			this.MoveLaser();
			if (progress >= 1f)
			{
				this.controller.AnimatorCrossFade("ExitLoopAttack", 0.15f);
				this.StateMachine.TransitionTo("NormalMovement", null, false);
				return;
			}
		}
		else if (this.startedLoopAnim && !this.startedLaser)
		{
			this.startedLaser = true;
			this.toEnable.SetActive(true);
			// The first placement uses the curve at 0 so the laser shows at its start angle as
			// soon as it is enabled.
			this.currentAngle = this.angleDuringTime.Evaluate(0f) * 360f;
			this.MoveLaser();
		}
		base.FixedUpdateState();
	}

	public void MoveLaser()
	{
		// Every start point writes the same target transform, so with several start points the
		// last one's result is the one kept.
		foreach (Transform startPoint in this.adaptLaser.startTransform)
		{
			RaycastHit2D raycastHit2D = Physics2D.Raycast(startPoint.position, MagicGeometry.Vector2FromAngle(this.currentAngle), this.maxLaserDistance, this.raycastMask);
			if (raycastHit2D)
			{
				// The laser stops at the first collider in raycastMask within maxLaserDistance.
				this.adaptLaser.target.position = raycastHit2D.point;
			}
			else
			{
				// With no hit, the end is placed at full range along the current angle.
				this.adaptLaser.target.position = (Vector2)startPoint.position + MagicGeometry.Vector2FromAngle(this.currentAngle).normalized * this.maxLaserDistance;
			}
		}
	}

	public override void Exit()
	{
		this.controller.CanChooseToMove = true;
		this.toEnable.SetActive(false);
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
	}

	public override bool TransitionOverride(string tag)
	{
		return true;
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
	}

	public GameObject toEnable;

	public float duration = 3.5f;

	public AdaptLaser adaptLaser;

	public float maxLaserDistance = 200f;

	public AnimationCurve angleDuringTime;

	public LayerMask raycastMask;

	private AI2DController controller;

	private bool startedLoopAnim;

	private bool startedLaser;

	private float currentAngle;

	private float startedLaserSince;
}
