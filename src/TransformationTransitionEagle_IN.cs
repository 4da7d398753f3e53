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
		// The curve is sampled at duration divided by elapsed time, not elapsed over duration, so
		// the key grows past 1 once elapsed is shorter than duration; e.g. duration 1 and elapsed
		// 0.5 samples the curve at 2.
		Vector3 finalForceToApply = forceToApply * curveForce.Evaluate(this.transitionDuration / this.transitionSince);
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
