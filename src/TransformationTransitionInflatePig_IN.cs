/*
 * Blocks U-turns and the attack collider for the length of the inflate transition, then restores
 * U-turns at the end.
 */
using UnityEngine;

public class TransformationTransitionInflatePig_IN : TransformationTransition
{

    public override void StartTransition(PlayerControllerCustom playerController)
    {
        // Both are done before base.StartTransition runs.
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
        // The attack collider is switched off again at the end rather than back on.
        playerControllerFrom.Fight.AttackColliderOff();
        base.StopTransition(playerControllerFrom, playerControllerTo);
    }
}
