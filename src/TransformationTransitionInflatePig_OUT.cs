/*
 * Holds the player still and upright while it leaves the inflated form, then restores its angular
 * drag and enables the new form's shadow.
 */
using UnityEngine;

public class TransformationTransitionInflatePig_OUT : TransformationTransition {

	/// <summary>
	/// StartTransition sets this and StopTransition reads it, so the two must run in that order on
	/// one instance.
	/// </summary>
	private float lastAngDrag;

	public override void StartTransition(PlayerControllerCustom playerController)
	{

		playerController.CanPerformUturn = false;

		lastAngDrag = playerController.GetRigidBody2D ().angularDrag;
		playerController.GetRigidBody2D ().angularDrag = 99;

		playerController.GetRigidBody2D ().velocity = Vector2.zero;
		playerController.Fight.AttackColliderOff ();

		base.StartTransition(playerController);
	}

	public override void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod)
	{
		base.ApplyTransitionMovement (playerController, rigidBod);
		if(playerController.isTransformation && !playerController.IsGrounded)
		{
			// Eases the rotation toward upright only while in the air. At 0.02 s steps the factor
			// is 0.1, closing a tenth of the remaining angle per step.
			playerController.transform.rotation  = Quaternion.Lerp (playerController.transform.rotation, Quaternion.identity, (Time.fixedDeltaTime * 5));
		}
	}

	public override void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo)
	{
		base.StopTransition (playerControllerFrom, playerControllerTo);
		playerControllerFrom.SetJumped (false);
		playerControllerFrom.SetIsJumping (false);
		playerControllerFrom.CanPerformUturn = true;
		playerControllerTo.EnableShadow();

		playerControllerFrom.GetRigidBody2D().angularDrag = lastAngDrag;
	}
}
