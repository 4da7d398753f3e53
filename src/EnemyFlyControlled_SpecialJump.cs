using System.Reflection;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using Action = System.Action;
using Array = System.Array;
using Debug = UnityEngine.Debug;
using Member = System.Reflection.MemberInfo;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using System;

/// <summary>
/// Player special jump state.
/// </summary>
[Serializable]
public class EnemyFlyControlled_SpecialJump : Magic.StateMachine.State
{
	/// <summary>
	/// Duration of the special jump
	/// </summary>
	public float duration = 0.5f;
	/// <summary>
	/// Force applied over the time of the special jump
	/// </summary>
	public AnimationCurve forceXDuringTime;
	/// <summary>
	/// If the character should flip depending on the direction of the jump
	/// </summary>
	public bool flip = true;
	/// <summary>
	/// The animation played during the jump
	/// </summary>
	public string animToPlay = "SpecialJump";
	/// <summary>
	/// Value used to clamp player rotation
	/// </summary>
	public float rotationSpeed = 5;

	/// <summary>
	/// The controlled flying enemy's controller, cached in Init.
	/// </summary>
	AI2DController controller;
	int direction;
	Magic.Helpers.MagicTimer timer;
	bool overrideDirection = false;
	/// <summary>
	/// The fields below hold the jump direction; direction is either taken from input or forced by
	/// GetTransitionParam.
	/// </summary>
	Vector2 lastPullingDir;

	public override void Init ()
	{
		controller = StateMachine.controllerAI;
		// The timer runs for duration seconds and is restarted on every Enter.
		timer = MagicTimer.Init (controller, duration, false, timer:timer);

		base.Init ();
	}

	public override void Enter ()
	{
		timer.ResetTimer ();
		Perform ();
		controller.AnimatorPlay (animToPlay);
		base.Enter ();
	}

	/// <summary>
	/// Performs the actual special jump.
	/// </summary>
	public void Perform ()
	{
		if(controller.damageReceiverCollider)
		{
			controller.DesactivateDamageReceiver (true);
		}
		controller.CanPerformUturn = false;
		if(!overrideDirection)
		{
			float xAxis = controller.inputHandler.GetAxisInputValue (InputType.horizontal, DisabledType.high);
			// A stick reading of 0.1 or less counts as no input, and the jump then goes the way
			// the sprite faces.
			xAxis = (Mathf.Abs(xAxis) > 0.1f) ? xAxis : controller.GetSpriteDirection ();
			direction = (int)Mathf.Sign (xAxis);
		}

		if(flip && direction != controller.GetSpriteDirection())
		{
			controller.FlipCharacter (true);
		}
		// Flipping and character collision stay off for the whole jump; Exit and End turn them
		// back on.
		controller.CanFlipCharacter = false;
		controller.EnableCharacterCollider (false);
	}

	public override void UpdateState ()
	{
		base.UpdateState ();
	}

	public override void FixedUpdateState ()
	{
		float forceX = UpdateForce ();
		// The forward force is rotated by the body's current rotation, so tilting up or down
		// steers the jump.
		Vector2 finalSpeed = controller.GetRotation() * (Vector2.right * forceX);
		MovementUtility.AddForceXY (finalSpeed, controller, controller.maxRunSpeedX, controller.maxSpeedY);
		float yAxis = controller.inputHandler.GetAxisInputValue (InputType.vertical);

		float currentZ = controller.GetRigidBody2DRotation ();
		if (Mathf.Abs (yAxis) > 0.25f)
		{
			// A vertical input above 0.25 tilts the body; multiplying by the sprite direction
			// keeps "up" meaning up when facing left.
			currentZ += yAxis * rotationSpeed * controller.GetSpriteDirection ();
			controller.SetRotation (Quaternion.Lerp (controller.GetRotation (), Quaternion.Euler (0, 0, currentZ), Time.fixedDeltaTime * rotationSpeed));
		}
		base.FixedUpdateState ();
	}
		
	/// <summary>
	/// Updates the force depending on the time elapsed.
	/// </summary>
	/// <returns>The updated force.</returns>
	protected float UpdateForce()
	{
		float force = 0;

		// The jump ends at duration, or once its named animation passes 95 percent, whichever
		// comes first.
		if (timer.GetElapsedTime () >= duration || (controller.IsAnimatorStateWithNameActive (animToPlay) && controller.GetAnimatorStateTime() > 0.95f)) 
		{
			End ();
			return 0;
		} 
		
		// The curve is sampled over the normalized time 0 to 1; for example 0.25 s elapsed of 0.5
		// samples the curve at 0.5.
		force = direction * controller.RunSpeed * forceXDuringTime.Evaluate (timer.GetElapsedTime () / duration);
		return force;
	}
	/// <summary>
	/// Ends the character will go back to the normal state.
	/// </summary>
	protected void End()
	{
		if(controller.damageReceiverCollider)
		{
			controller.ActivateDamageReceiver ();
		}
		controller.CanPerformUturn = true;
		controller.CanFlipCharacter = true;

		StateMachine.TransitionTo ("NormalMovement", null, false);
	}

	public override void Exit ()
	{
		if(controller.damageReceiverCollider)
		{
			controller.ActivateDamageReceiver ();
		}
		controller.CanPerformUturn = true;
		controller.CanFlipCharacter = true;
		controller.EnableCharacterColliderWhenPossible();
		overrideDirection = false;
		base.Exit ();
	}

	public override void GetTransitionParam (object param)
	{
		if(param is int)
		{
			overrideDirection = true;
			// A forced direction comes from an int or from the x of a Vector2; only the sign is
			// kept, and Mathf.Sign gives 1 for zero.
			direction = (int) Mathf.Sign((int)param);
		}
		if(param is Vector2)
		{
			overrideDirection = true;
			direction = (int) Mathf.Sign(((Vector2)param).x);
		}
		base.GetTransitionParam (param);
	}

	public override void ReceiveMessage (Enum enumValue, object value)
	{
		base.ReceiveMessage (enumValue, null);
	}

	/// <summary>
	/// The incoming tag is ignored and an empty one is passed to the base.
	/// </summary>
	public override bool TransitionOverride (string tag)
	{
		return base.TransitionOverride (string.Empty);
	}
	public override bool CanExitState (string tag)
	{
		// A stun cannot interrupt the jump.
		if (tag == "Stun")
		{
			return false;
		}
		return base.CanExitState (tag);
	}
}
