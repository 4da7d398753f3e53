/*
 * Transition into the BigPig form. U-turns and the attack collider are switched off on the normal
 * form when IN starts. At the swap, that same outgoing form gets U-turns back and its attack
 * collider off again, while the base class handles damage immunity.
 */
using UnityEngine;

public class TransformationTransitionBigPig_IN : TransformationTransition
{
    public override void StartTransition(PlayerControllerCustom playerController)
    {
        playerController.CanPerformUturn = false;
        playerController.Fight.AttackColliderOff();
        base.StartTransition(playerController);
    }

    public override void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod)
    {
        base.ApplyTransitionMovement(playerController, rigidBod);
    }

    public override void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo)
    {
        playerControllerFrom.CanPerformUturn = true;
        playerControllerFrom.Fight.AttackColliderOff();
        base.StopTransition(playerControllerFrom, playerControllerTo);
    }
}
