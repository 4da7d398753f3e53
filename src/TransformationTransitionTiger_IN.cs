/*
 * Keeps the player running in the direction its sprite faces during the tiger transition, using
 * the shared movement helper with the controller's own tuning.
 */
using UnityEngine;

public class TransformationTransitionTiger_IN : TransformationTransition {

	public override void StartTransition(PlayerControllerCustom playerController)
	{
		base.StartTransition(playerController);
	}

	public override void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod)
	{
		base.ApplyTransitionMovement(playerController, rigidBod);

		// The mask sets the bit of the player's ground layer and that of OnlyPlayerGround. For
		// example, ground layer 8 gives bit value 256.
		TransitionMovement (playerController.GetSpriteDirection(), 1 << playerController.groundLayer | 1 << (LayerMask.NameToLayer("OnlyPlayerGround")), playerController);
	}

	//Movement en transition
	private void TransitionMovement(float horizontal, int layerGround, Custom2DController playerController)
	{
		// Copies the controller's speeds, limits and slope settings into a fresh parameter set,
		// forces run and raycasting on, then lets AddForceX apply the horizontal force.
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
		// The parameter set is passed by ref, so AddForceX may change it, and it is discarded
		// after this call.
		MovementUtility.AddForceX (ref param, playerController.debugDraws, layerGround, playerController.IsGrounded);
		playerController.DesiredSpeedX = 1.0f;
	}

	public override void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo)
	{
		// The attack collider is switched off before the base stop runs.
		playerControllerFrom.Fight.AttackColliderOff();
		base.StopTransition (playerControllerFrom, playerControllerTo);
	}
}
