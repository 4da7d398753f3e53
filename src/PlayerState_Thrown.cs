/*
 * Flings a grabbed player in the direction given to GetTransitionParam. Enter turns off gravity,
 * alignment, the ground check and the character collider, then applies rigidbody overrides and a
 * short impulse. It also attaches a CollisionAction that calls LeaveState after a delay.
 * UpdateState re-enables the ground check after 0.25 s, allows attacks, jumps and dashes after a
 * global delay, and leaves once Ejected reads false. LeaveState deals speed-based damage in PvP,
 * and a PlayerHit on this player also ends the throw. Exit restores the saved settings, removes
 * the CollisionAction, and hands collider re-enabling to a coroutine.
 */
using System;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;

[Serializable]
public class PlayerState_Thrown : State {
	private PlayerControllerCustom controller;
	[Header("OnEnd")]
	public float minDamageOnHitGround = 0.1f;
	public float damageDependingOnVelocity = 0.01f;
	private float lastCustomGravity;
	private bool lastAlignToGround;
	[Header("OnHitOtherEnemies")]
	public float attackValue = 1f;
	public Vector2 forceValue = Vector2.zero;
	[Header("Impulse")]
	public float impulseForceRatio = 1f;
	private CollisionAction leaveOnCol;
	public float minDelayBeforeActionOnCol = 0.5f;
	public float YoffsetOnPhysicCollider = 2f;
	/// <summary>
	/// Recorded in every LateUpdate, so LeaveState uses the last speed recorded before it runs.
	/// </summary>
	private Vector2 lastVelocity;
	/// <summary>
	/// A stick already held when the throw starts cannot dash until its combined deflection drops
	/// below 0.65.
	/// </summary>
	private bool needToResetStickForNewDash;
	private Vector2 direction;
	private const float MIN_TIME_ENABLE_GROUNDCHECK = 0.25f;
	/// <summary>
	/// A per-throw copy of the global overrides, so RevertLastChanges undoes exactly what this
	/// throw applied.
	/// </summary>
	private ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues localRigidBodyChanges;



	public override void Init()
	{
		controller = StateMachine.controllerPlayer;
		base.Init();
	}

	public override void Enter()
	{
		controller.SetIsGrounded(false);
		controller.Animator.SetBool("IsGrounded", false);
		controller.Animator.SetBool("Thrown", true);
		controller.AnimatorCrossFade("Grabbed_Thrown", 0.1f);
		if (MagicAnimation.HasParameter(controller.Animator, controller.animatorParams, "HitDirection"))
		{
			controller.Animator.SetFloat("HitDirection", -1f);
		}
		SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.SetIsThrow(true);
		controller.EnableCharacterCollider(false);
		controller.Fight.SetCurrentAttackValue(attackValue);
		controller.Fight.SetCurrentForceValue(forceValue);
		controller.Fight.AttackColliderOff();
		controller.IsJumping = false;
		controller.Fight2D.canBeGrabbed = false;
		// Gravity and ground alignment are saved so Exit can restore them.
		lastCustomGravity = controller.CustomGravity;
		controller.CustomGravity = 0f;
		lastAlignToGround = controller.alignToGround;
		controller.alignToGround = false;
		needToResetStickForNewDash = true;
		// The ground check is off and cleared so the launch does not instantly count as landing;
		// UpdateState turns it back on after 0.25 s.
		controller.DisableGroundCheck();
		controller.GroundCheckComp.Clear();
		controller.Ejected = true;
		localRigidBodyChanges = new ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues(GlobalGameParam.singleton.changeRigidbody2DValuesInThrownState);
		localRigidBodyChanges.ApplyChanges(controller.RigidB2D);
		// Force = ratio × thrownBaseForce × direction × mass, applied over 0.1 s. Example: ratio
		// 1, base 10, direction (1,0) and mass 2 give (20,0).
		controller.StartCoroutine(MagicAnimation.ApplyForce(controller.RigidB2D, impulseForceRatio * GlobalGameParam.singleton.thrownBaseForce * direction * controller.RigidB2D.mass,  0.1f, null));
		// The physics colliders are enabled so the CollisionAction installed next can react to
		// impacts.
		foreach (Collider2D collider2D in controller.PhysicColComp)
		{
			collider2D.enabled = true;
		}
		LeaveStateOnCol();
		// Exit removes this listener.
		EventManager.AddListener(CustomMessage.PlayerHit, OnPlayerHit);
		base.Enter();
	}

	void OnPlayerHit(object obj)
	{
		if (obj != null && obj is FightComponent.HitInfo)
		{
			FightComponent.HitInfo hitInfo = (FightComponent.HitInfo)obj;

			// Only a hit on this player ends the throw; the rigidbody changes are reverted here
			// and again in Exit.
			if (hitInfo.victim == controller.gameObject)
			{
				localRigidBodyChanges.RevertLastChanges(controller.RigidB2D);
				StateMachine.TransitionTo("NormalMovement", null, false);
			}
		}
	}

	public override void FixedUpdateState()
	{
		base.FixedUpdateState();
	}

	public override void UpdateState()
	{
        if (timeSinceInState > MIN_TIME_ENABLE_GROUNDCHECK && ! controller.GroundCheckCollider.enabled)
        {
			controller.EnableGroundCheck();
			controller.GroundCheckComp.CheckOnceGrounded();
        }
		// Actions unlock only after the global delay, with inputs on, the game unpaused and the
		// last hit not a stun.
		if (timeSinceInState >= GlobalGameParam.singleton.timeBeforeBeingAbleToPerformActions && 
            !PauseManager.IsTimePaused 
            && controller.EnableInputs 
            && ! StateMachine.controllerPlayer.LastHitWasStun)
		{
			if (controller.inputHandler.GetInputValue(InputType.attack, DisabledType.none) && !PauseManager.IsTimePaused && controller.PVPCanMoveHit)
			{
				controller.FightP.PerformAttack(false, false, false);
				return;
			}
			if (controller.inputHandler.GetInputValue(InputType.heavyAttack, DisabledType.none) && !PauseManager.IsTimePaused && controller.PVPCanMoveHit)
			{
				controller.FightP.PerformAttack(false, true, false);
				return;
			}
			// Jumping needs ground contact or a remaining air jump.
			if (controller.IsGrounded || controller.AvailableJumps > 0)
			{
				if (controller.inputHandler.GetInputValue(InputType.jump, DisabledType.none))
				{
					controller.PerformJump(default(Quaternion), false);
					return;
				}
			}
			float dash = controller.inputHandler.data.dash;
			float verticalDash = controller.inputHandler.data.verticalDash;
			if (needToResetStickForNewDash && Mathf.Abs(dash) + Mathf.Abs(verticalDash) < 0.65f)
			{
				needToResetStickForNewDash = false;
			}
			if (controller.CanDash())
			{
				// Example: dash 0.5 and verticalDash 0.4 sum to 0.9, above 0.8, which dashes once
				// the stick has been reset. The dash button skips the stick reset.
				if ((!needToResetStickForNewDash && Mathf.Abs(dash) + Mathf.Abs(verticalDash) > 0.8f) || controller.inputHandler.GetInputValue(InputType.dashButton, DisabledType.none))
				{
					StateMachine.TransitionTo("Dash", null, false);
					return;
				}
			}
		}
		// Once Ejected reads false after 0.25 s, a grounded player takes landing damage through
		// LeaveState; otherwise the state is left without damage.
		if (!controller.Ejected && timeSinceInState > MIN_TIME_ENABLE_GROUNDCHECK && !controller.IsDead)
		{
			if (controller.GetIsGrounded())
			{
				LeaveState(null);
			}
			else
			{
				StateMachine.TransitionTo("NormalMovement", null, false);
			}
			return;
		}
		base.UpdateState();
	}

	public override void LateUpdateState()
	{
		lastVelocity = controller.RigidB2D.velocity;
		base.LateUpdateState();
	}

	public void LeaveStateOnCol()
	{
		// Reuses an existing CollisionAction on the physics collider or adds one, and it calls
		// LeaveState after minDelayBeforeActionOnCol.
		leaveOnCol = controller.physicCol.gameObject.GetOrAddComponent<CollisionAction>();
		leaveOnCol.Init(new Action<object>(LeaveState), null, minDelayBeforeActionOnCol);
	}

	public void LeaveState(object param)
	{
		// Damage and the portrait shake happen only in game modes that imply PvP.
		if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			float damage = minDamageOnHitGround + damageDependingOnVelocity * lastVelocity.magnitude;
			controller.HealthManager.ApplyDamage(damage, controller.gameObject);
			ObjectCurveMover.MoveObject(PlayerUI.GetPlayerUI().playerUIData[controller.GetIdPlayerUI_ID()].gameObjectHandler.transform, GlobalGameParam.singleton.portraitVibrationOnHitDuration, GlobalGameParam.singleton.portraitVibrationOnHitSpeed, false, delegate
			{
				PlayerUI.GetPlayerUI().playerUIData[controller.GetIdPlayerUI_ID()].ReinitPosition();
			}, default(ObjectCurveMover.ForceInitialPos));
			PlayerUI.GetPlayerUI().playerUIData[controller.GetIdPlayerUI_ID()].SetActiveThenInativeLifeBarDamage(GlobalGameParam.singleton.portraitVibrationOnHitDuration * 0.5f);
		}
		// A dead player stays in this state rather than moving to NormalMovement.
		if (!controller.IsDead)
		{
			StateMachine.TransitionTo("NormalMovement", null, false);
		}
	}

	public override void Exit()
	{
		controller.EnableGroundCheck();
		controller.Animator.SetBool("Thrown", false);
		localRigidBodyChanges.RevertLastChanges(controller.RigidB2D);
		controller.Fight2D.canBeGrabbed = true;
		controller.CustomGravity = lastCustomGravity;
		controller.alignToGround = lastAlignToGround;
		MagicGameObject.Destroy(leaveOnCol);
		// The character collider stays off; a coroutine given the last character collider and the
		// two character layers re-enables it from its callback.
		controller.EnableCharacterCollider(false);
		controller.StartCoroutine(controller.CharacterCollider.LastCustom<Collider2D>().ApplyActionIfCollisionIfNotTouchingLayer((LayerMask)((1 << LayerMask.NameToLayer("PlayerCharacterCollision")) | (1 << LayerMask.NameToLayer("CharacterCollision"))), delegate
		{
			controller.EnableCharacterCollider(true);
		}));
		if (!controller.GroundCheckCollider.enabled)
		{
			controller.GroundCheckCollider.enabled = true;
			controller.GroundCheckComp.CheckOnceGrounded();
		}
		EventManager.RemoveListener(CustomMessage.PlayerHit, OnPlayerHit);
		base.Exit();
	}

	/// <summary>
	/// Every message is ignored, and none is passed to the base.
	/// </summary>
	public override void ReceiveMessage(Enum enumValue, object value)
	{
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		// Any other parameter type keeps the previous direction.
		if (param is Vector2)
		{
			direction = (Vector2)param;
		}
	}

	/// <summary>
	/// AI-controlled players run their normal AI behaviour while thrown.
	/// </summary>
	public override void FixedUpdatePlayerIAState()
	{
		controller.playerAI.NormalAIBehavior(true);
		base.FixedUpdatePlayerIAState();
	}
}
