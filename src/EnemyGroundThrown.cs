/*
 * Runs the state of an enemy that has just been thrown. Enter saves gravity, slope handling and
 * ground alignment, then turns them off, applies the global thrown-state rigidbody settings and,
 * one fixed frame later, starts an impulse along the direction received as the transition param.
 * LateUpdateState brings the ground check back after half a second and can pin a mostly upward
 * throw in mid-air for a while once it starts falling. It returns to NormalMovement on landing,
 * and a CollisionAction on the physics collider does the same on contact. Exit restores every
 * saved setting and reverts the rigidbody changes made in Enter.
 */
using System;
using Magic;
using Magic.Helpers;
using VelveTec;
using UnityEngine;

[Serializable]
public class EnemyGroundThrown : Magic.StateMachine.State
{
	[field: NonSerialized]
	public event CustomBehavior.NoParamDelegate OnEnterThrown;

	public override void Init()
	{
		this.controller = this.StateMachine.controllerAI;
		base.Init();
	}

	public override void Enter()
	{
		this.controller.Animator.SetBool("Thrown", true);
		this.controller.AnimatorCrossFade("Grabbed_Thrown", 0.1f);
		if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			this.controller.thrownCollider.SetActive(true);
		}
		this.controller.Fight.SetCurrentAttackValue(this.attackValue);
		this.controller.Fight.SetCurrentForceValue(this.forceValue);
		this.controller.Fight.AttackColliderOff();
		this.controller.IsJumping = false;
		this.controller.FightE.canBeGrabbed = false;
		// Each last* field is written here and read back in Exit, so Exit depends on Enter having
		// run first; this includes localRigidBodyChanges, which is only created here.
		this.lastCustomGravity = this.controller.CustomGravity;
		this.controller.CustomGravity = 0f;
		this.lastHandleSlopes = this.controller.handleSlopes;
		this.controller.handleSlopes = false;
		this.lastAlignToGround = this.controller.alignToGround;
		this.controller.alignToGround = false;
		this.controller.DisableGroundCheck();
		this.controller.ForceShadowHidden(true);
		// A new values object is built from the global thrown-state settings on each entry, and
		// Exit calls RevertLastChanges on this same object.
		this.localRigidBodyChanges = new ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues(GlobalGameParam.singleton.changeRigidbody2DValuesInThrownState);
		this.localRigidBodyChanges.ApplyChanges(this.controller.RigidB2D);
		// Velocity is cleared before the impulse, which is deferred by one fixed frame so it
		// starts from rest.
		this.controller.RigidB2D.velocity = Vector2.zero;
		SingletonMagic<GlobalGameplayManager>.singleton.RunAfterOneFixedFrame(delegate()
		{
			// Force is impulseForceRatio * thrownBaseForce * direction * mass, so scaling by mass
			// gives every enemy the same velocity change; e.g. ratio 1, base 10, direction (0,1)
			// and mass 2 give (0,20).
			this.controller.StartCoroutine(TordeLinAnimation.ApplyForce(this.controller, this.impulseForceRatio * GlobalGameParam.singleton.thrownBaseForce * this.direction * this.controller.RigidB2D.mass, GlobalGameParam.singleton.thrownBaseDuration, null, false));
		});
		// Only throws within angleBetweenUpTriggerStop degrees of straight up get the mid-air
		// stop; e.g. direction (0.2,1) is about 11 degrees off vertical, which is under the
		// default 20.
		this.checkAngle = (Vector2.Angle(this.direction, Vector2.up) < this.angleBetweenUpTriggerStop);
		this.timeNoMove = 0f;
		foreach (Collider2D collider2D in this.controller.PhysicColComp)
		{
			collider2D.enabled = true;
		}
		this.LeaveStateOnCol();
		if (this.OnEnterThrown != null)
		{
			this.OnEnterThrown();
		}
		base.Enter();
	}

	public override void LateUpdateState()
	{
		// The ground check was disabled in Enter so the launch is not read as a landing; after 0.5
		// s it is re-enabled and grounding is tested once.
		if (this.timeSinceInState > 0.5f && !this.controller.GroundCheckCollider.enabled)
		{
			this.controller.EnableGroundCheck();
			this.controller.GroundCheckComp.CheckOnceGrounded();
		}
		// The apex is reached when the previous frame's vertical velocity is no longer positive.
		// Clearing checkAngle limits the hold to once per entry; e.g. a stopTime of 0.5 with a
		// ratio of 2 holds for 1 s.
		if (this.timeSinceInState > 0.25f && this.checkAngle && this.lastVelocity.y <= 0f)
		{
			this.checkAngle = false;
			this.timeNoMove = this.stopTime * GlobalGameParam.singleton.thrownStayInTheAirRatio;
		}
		else if (this.timeNoMove > 0f)
		{
			// While the hold timer runs, the body is kinematic with zero velocity and no gravity,
			// so it stays fixed in place.
			this.timeNoMove -= Time.deltaTime;
			if (!this.controller.RigidB2D.isKinematic)
			{
				this.controller.RigidB2D.isKinematic = true;
			}
			this.controller.forceMultiplier = 0f;
			this.controller.RigidB2D.velocity = Vector2.zero;
			this.controller.NoGravityNextFrame = true;
		}
		else
		{
			// Once the hold ends, or if it never applied, physics and the force multiplier are
			// handed back.
			if (this.controller.RigidB2D.isKinematic)
			{
				this.controller.RigidB2D.isKinematic = false;
			}
			this.controller.forceMultiplier = 1f;
		}
		// Stored for the next frame's apex test.
		this.lastVelocity = this.controller.RigidB2D.velocity;
		// Landing only counts after delayBeforeDeathOnCol seconds, so touching the ground at
		// launch does not end the throw.
		if (this.timeSinceInState > this.delayBeforeDeathOnCol && this.controller.IsGrounded)
		{
			this.LeaveState(null);
			return;
		}
		base.LateUpdateState();
	}

	public void LeaveStateOnCol()
	{
		// GetOrAddComponent reuses a CollisionAction left from an earlier throw instead of
		// stacking a new one, and Init gives it LeaveState as the callback with
		// delayBeforeDeathOnCol.
		MagicGameObject.GetOrAddComponent<CollisionAction>(this.controller.physicCol.gameObject).Init(new Action<object>(this.LeaveState), null, this.delayBeforeDeathOnCol, false, default(LayerMask));
	}

	public void LeaveState(object param)
	{
		// Both collision and landing can call this, so the guard makes any call after the state
		// has left, or after death, do nothing.
		if (this.isActive && !this.controller.IsDead)
		{
			this.StateMachine.TransitionTo("NormalMovement", null, false);
		}
	}

	public override void Exit()
	{
		// Repeats the re-enable from LateUpdateState for exits that happen before 0.5 s.
		if (!this.controller.GroundCheckCollider.enabled)
		{
			this.controller.EnableGroundCheck();
			this.controller.GroundCheckComp.CheckOnceGrounded();
		}
		if (this.controller.RigidB2D.isKinematic)
		{
			this.controller.RigidB2D.isKinematic = false;
		}
		this.controller.forceMultiplier = 1f;
		this.controller.Animator.SetBool("Thrown", false);
		if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			this.controller.thrownCollider.SetActive(false);
		}
		this.localRigidBodyChanges.RevertLastChanges(this.controller.RigidB2D);
		this.controller.FightE.canBeGrabbed = true;
		this.controller.CustomGravity = this.lastCustomGravity;
		this.controller.handleSlopes = this.lastHandleSlopes;
		this.controller.alignToGround = this.lastAlignToGround;
		this.controller.ForceShadowHidden(false);
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value)
	{
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		if (param is Vector2)
		{
			// Any param that is not a Vector2 keeps the direction from the previous throw.
			this.direction = (Vector2)param;
		}
	}

	[Header("OnEnd")]
	public float minDamageOnHitGround = 0.1f;

	public float damageDependingOnVelocity = 0.01f;

	private const float BASE_FORCE = 1000f;

	[Header("OnHitOtherEnemies")]
	public float attackValue = 1f;

	public Vector2 forceValue = Vector2.zero;

	[Header("Impulse")]
	public float impulseForceRatio = 1f;

	public float delayBeforeDeathOnCol = 0.5f;

	public float YoffsetOnPhysicCollider = 2f;

	private AI2DController controller;

	/// <summary>
	/// Not normalized, so its length scales the impulse.
	/// </summary>
	private Vector2 direction;

	private float lastCustomGravity;

	private bool lastHandleSlopes;

	private bool lastAlignToGround;

	private ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues localRigidBodyChanges;

	private Vector2 lastVelocity;

	private bool checkAngle;

	/// <summary>
	/// Seconds left in the mid-air hold; a positive value means the body is pinned.
	/// </summary>
	private float timeNoMove;

	[Header("Stop In The Air")]
	public float angleBetweenUpTriggerStop = 20f;

	public float stopTime = 0.5f;
}
