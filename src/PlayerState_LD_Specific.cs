/*
 * Plays an obstacle-crossing animation for the obstacle GameObject passed as the transition
 * parameter. Enter applies the movement ratios for the obstacle's type, fires the animator, and
 * turns off collisions with the obstacle's first solid collider; Exit turns them back on and
 * resets the ratios. Each fixed step after the first ten, the state returns to NormalMovement once
 * animator layer 0 leaves the Obstacles tag. Horizontal speed is kept only while input points the
 * same way as the velocity on entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.StateMachine;
using UnityEngine;

public class PlayerState_LD_Specific : State
{
	private PlayerStateMachine_Generic playerStatemachine;

	private PlayerControllerCustom controller;

	private ObstacleSize_AnimType obstacleType;

	private GameObject obstacle;

	private Collider2D obstacleCol;

	/// <summary>
	/// Fixed steps to wait before checking the animator, so the obstacle animation has time to
	/// start.
	/// </summary>
	private int startLookingForExitState;

	private PlayerCamera camera;

	private Vector2 previousVel;

	private float previousDesiredSpeedX;

	public override void Init()
	{
		camera = SingletonNoEdit<PlayerCamera>.singleton;
		playerStatemachine = (PlayerStateMachine_Generic)base.StateMachine;
		controller = playerStatemachine.controller;
		base.Init();
	}

	public override void Enter()
	{
		obstacleType = obstacle.GetComponentInChildren<ObstacleTrigger>().obstacleType;
		CameraCheck();
		// Takes the first ratio entry whose type matches; one must exist for indexing to succeed.
		int index = (from obstacleT in controller.obstacleMovementRatio
			select obstacleT.type).ToList().IndexOf(obstacleType);
		controller.CurrentXAnimMovementRatio = controller.obstacleMovementRatio[index].ratioX;
		controller.CurrentYAnimMovementRatio = controller.obstacleMovementRatio[index].ratioY;
		controller.Animator.SetFloat("ObstacleIndex", (int)obstacleType);
		controller.Animator.SetTrigger("ObstacleAnim");
		startLookingForExitState = 10;
		previousVel = controller.RigidB2D.velocity;
		// Only non-trigger colliders block movement; the first one found is the one ignored.
		List<Collider2D> solidColliders = (from collider2D in obstacle.GetComponentsInChildren<Collider2D>()
			where !collider2D.isTrigger
			select collider2D).ToList();
		if (solidColliders.Count > 0)
		{
			obstacleCol = solidColliders[0];
		}
		if (obstacleCol)
		{
			Collider2D[] physicColliders = controller.physicCol.GetComponents<Collider2D>();
			foreach (Collider2D physicCollider in physicColliders)
			{
				Physics2D.IgnoreCollision(physicCollider, obstacleCol);
			}
		}
		base.Enter();
	}

	public override void UpdateState()
	{
		base.UpdateState();
	}

	public override void FixedUpdateState()
	{
		if (startLookingForExitState <= 0)
		{
			if (!controller.Animator.GetCurrentAnimatorStateInfo(0).IsTag("Obstacles"))
			{
				StateMachine.TransitionTo("NormalMovement");
				return;
			}
		}
		else
		{
			startLookingForExitState--;
		}
		float horizontal = controller.inputHandler.data.horizontal;
		// Example: entry velocity x 3 with input 0.6 keeps previousDesiredSpeedX; input -0.6 or 0
		// sets the speed to 0.
		if (horizontal != 0f && Mathf.Sign(horizontal) == Mathf.Sign(previousVel.x))
		{
			controller.DesiredSpeedX = previousDesiredSpeedX;
		}
		else
		{
			controller.DesiredSpeedX = 0f;
		}
		base.FixedUpdateState();
	}

	public override void Exit()
	{
		CameraCheck();
		camera.LerpFollowYToFull();
		controller.CurrentXAnimMovementRatio = 1f;
		controller.CurrentYAnimMovementRatio = 1f;
		if (obstacleCol)
		{
			Collider2D[] physicColComp = controller.PhysicColComp;
			foreach (Collider2D c in physicColComp)
			{
				Physics2D.IgnoreCollision(c, obstacleCol, ignore: false);
			}
		}
		base.Exit();
	}

	public override void ReceiveMessage(Enum enumValue, object value = null)
	{
		switch ((PlayerStateMachineMessage)enumValue)
		{
		case PlayerStateMachineMessage.GetPreviousVel:
		{
			float horizontal = controller.inputHandler.data.horizontal;
			if (horizontal != 0f && Mathf.Sign(horizontal) == Mathf.Sign(previousVel.x))
			{
				controller.RigidB2D.velocity = previousVel;
			}
			break;
		}
		case PlayerStateMachineMessage.SetPreviousVel:
			// A null value stores 0; any other value must be a boxed float or the cast throws.
			previousDesiredSpeedX = (float)(value ?? 0f);
			break;
		}
		base.ReceiveMessage(enumValue, null);
	}

	public override bool TransitionOverride(string tag)
	{
		return base.TransitionOverride(tag);
	}

	public override void GetTransitionParam(object param)
	{
		base.GetTransitionParam(param);
		if (param is GameObject)
		{
			obstacle = (GameObject)param;
		}
	}

	private void CameraCheck()
	{
		// Fetches the camera singleton again if it was not yet available at Init.
		if (camera == null)
		{
			camera = SingletonNoEdit<PlayerCamera>.singleton;
		}
	}
}
