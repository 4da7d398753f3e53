/*
 * Pushes the player while it leaves the eagle form and clears the jump flags when the transition
 * ends.
 */
using UnityEngine;

public class TransformationTransitionEagle_OUT : TransformationTransition {

	public Vector3 forceToApply;
	public AnimationCurve curveForce;
	
	public override void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod) {
		base.ApplyTransitionMovement(playerController, rigidBod);
		// The curve key runs from 0 to 1 across the transition. Unlike the IN transition, the
		// whole vector, y included, is multiplied by the sprite direction.
		playerController.AddForceToRigidBody(forceToApply * playerController.GetSpriteDirection() * curveForce.Evaluate(this.transitionSince / this.transitionDuration));
	}
	
	public override void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo) {
		base.StopTransition (playerControllerFrom, playerControllerTo);
		playerControllerFrom.SetJumped (false);
		playerControllerFrom.SetIsJumping (false);
	}
}
