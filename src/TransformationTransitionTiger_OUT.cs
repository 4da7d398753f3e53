/*
 * Keeps the player running in the facing direction while it leaves the tiger form, then clears the
 * jump flags once the base stop has run.
 */
using UnityEngine;

public class TransformationTransitionTiger_OUT : TransformationTransition {

	public Vector3 forceToApply;
	public AnimationCurve curveForce;

	public override void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod) {
		base.ApplyTransitionMovement(playerController, rigidBod);
		// Builds the same ground mask as the IN transition: the player's ground layer bit OR the
		// OnlyPlayerGround bit.
		TransitionMovement (playerController.GetSpriteDirection(), 1 << playerController.groundLayer | 1 << (LayerMask.NameToLayer("OnlyPlayerGround")), playerController);
	}

	private void TransitionMovement(float horizontal, int layerGround, Custom2DController playerController)
	{
		// Each call feeds the controller's current values into a new parameter set, so tuning
		// changes on the controller take effect on the next call.
		MovementUtility.MouvementParameters param = new MovementUtility.MouvementParameters ();
		param.horizontal = horizontal;
		param.run = true;
		param.controller = playerController;
		param.rigidB2D = playerController.RigidB2D;
		param.maxSlopeAngle = playerController.maxSlopeAngle;
		param.direction = playerController.Direction;
		param.isJumping = playerController.IsJumping;
		param.xDirectionChangeMalusRatioInJump = playerController.xDirectionChangeMalusRatioJumps;
		param.runSpeed = playerController.RunSpeed;
		param.maxRunSpeedX = playerController.MaxRunSpeedX;
		param.maxSpeedY = playerController.maxSpeedY;
		param.maxWalkSpeedX = playerController.MaxWalkSpeedX;
		param.walkSpeed = playerController.WalkSpeed;
		param.useRaycast = true;
		param.compensateSlopeRatio = playerController.compensateSlopeRatio;
		param.compensateSlopeYRatio = playerController.compensateSlopeYRatio;
		param.slopeChecks = playerController.slopeChecks;
		param.slopeRatioPerAngle = playerController.slopeRatioPerAngle;
		MovementUtility.AddForceX (ref param, playerController.debugDraws, layerGround, playerController.IsGrounded);
		// DesiredSpeedX is pinned to 1 after every push, whatever AddForceX computed.
		playerController.DesiredSpeedX = 1.0f;
	}

	public override void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo)
	{
		// The base stop runs first here, before the jump flags are cleared.
		base.StopTransition (playerControllerFrom, playerControllerTo);
		playerControllerFrom.SetJumped (false);
		playerControllerFrom.SetIsJumping (false);
	}
}
