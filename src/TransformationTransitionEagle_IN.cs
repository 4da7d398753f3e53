using UnityEngine;

public class TransformationTransitionEagle_IN : TransformationTransition {
	
	public Vector3 forceToApply;
	public AnimationCurve curveForce;

	/// <summary>
	/// Marks the player as jumping and as having jumped so the controller treats the rise as
	/// airborne movement rather than grounded movement.
	/// </summary>
	public override void StartTransition(PlayerControllerCustom playerController) {
		base.StartTransition (playerController);
		playerController.SetIsJumping(true);
		playerController.SetJumped(true);
	}
	
	public override void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod) {
		base.ApplyTransitionMovement(playerController, rigidBod);
		// The curve is sampled at elapsed time divided by duration, so the key runs from 0 to 1
		// over the transition; e.g. duration 1 and elapsed 0.5 samples the curve at 0.5.
		Vector3 finalForceToApply = forceToApply * curveForce.Evaluate(this.transitionSince / this.transitionDuration);
		// Only the horizontal part follows the sprite direction, so the vertical push stays upward
		// whichever way the character faces.
		finalForceToApply.x *= playerController.GetSpriteDirection();
		playerController.AddForceToRigidBody(finalForceToApply);

	}
	
	/// <summary>
	/// Clears grounded on the source controller so it does not count as landed at the moment the
	/// form changes.
	/// </summary>
	public override void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo)
	{
		base.StopTransition (playerControllerFrom, playerControllerTo);
		playerControllerFrom.SetIsGrounded (false);
	}
}
