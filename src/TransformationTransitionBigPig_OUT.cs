/*
 * Transition out of the BigPig form. The form is stopped and its spin damped by a very high
 * angular drag, it is turned back upright while airborne, and at the swap its drag, jump flags and
 * U-turns are restored. Start and stop act on the same rigidbody, because OUT starts on the
 * transformed form and that form is passed as from.
 */
using UnityEngine;

public class TransformationTransitionBigPig_OUT : TransformationTransition
{
    private float lastAngDrag;

    public override void StartTransition(PlayerControllerCustom playerController)
    {
        playerController.CanPerformUturn = false;
        lastAngDrag = playerController.GetRigidBody2D().angularDrag;
        playerController.GetRigidBody2D().angularDrag = 99.0f;
        playerController.GetRigidBody2D().velocity = Vector2.zero;
        playerController.Fight.AttackColliderOff();

        base.StartTransition(playerController);
    }

    public override void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod)
    {
        base.ApplyTransitionMovement (playerController, rigidBod);

        if (playerController.isTransformation && !playerController.IsGrounded)
        {
            // A lerp factor of fixedDeltaTime * 5 gives 0.1 at a 0.02 step, closing 10% of the
            // remaining angle each physics step.
            playerController.transform.rotation = Quaternion.Lerp(playerController.transform.rotation, Quaternion.identity, Time.fixedDeltaTime * 5.0f);
        } 
    }

    public override void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo)
    {
        base.StopTransition(playerControllerFrom, playerControllerTo);
        playerControllerFrom.SetJumped (false);
        playerControllerFrom.SetIsJumping (false);

        playerControllerFrom.CanPerformUturn = true;
        playerControllerTo.EnableShadow();

        playerControllerFrom.GetRigidBody2D().angularDrag = lastAngDrag;
    }
}
