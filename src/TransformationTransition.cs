/*
 * Base for per-form transition behaviour, which the manager calls when IN or OUT starts and again
 * at the swap. It can make the player invulnerable by switching off its damage receiver, and it
 * restores the receiver on both forms only if it had been on. ApplyTransitionMovement just
 * advances a clock that the manager resets to 0.
 */
using UnityEngine;
using Magic.Helpers;

public class TransformationTransition : MonoBehaviour
{
    public float            transitionDuration                  = 1.0f;
    public bool             invincibleDuringTransition          = true;

    [HideInInspector]
    public float            transitionSince;
    private bool            damageReceiverWasActivated;

    public virtual void StartTransition(PlayerControllerCustom playerController)
    {
        if(invincibleDuringTransition)
        {
            damageReceiverWasActivated = playerController.GetDamageReceiverActivated();
            playerController.DesactivateDamageReceiver(true);
        }
    }

    public virtual void ApplyTransitionMovement(PlayerControllerCustom playerController, Rigidbody2D rigidBod)
    {
        transitionSince += Time.fixedDeltaTime;
    }

    public virtual void StopTransition(PlayerControllerCustom playerControllerFrom, PlayerControllerCustom playerControllerTo)
    {
        if(invincibleDuringTransition && damageReceiverWasActivated)
        {
            playerControllerFrom.ActivateDamageReceiver();
            playerControllerTo.ActivateDamageReceiver();
        }
    }
}
