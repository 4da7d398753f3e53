/*
 * Links an attached controller or rigidbody to whatever RegisterControllers component its
 * CollidingEnumerator touches. When contact starts, it registers the controller, or the rigidbody
 * when no controller is set, on that object. When contact ends, it removes it again. The event
 * handlers are only subscribed while this component is enabled. On disable it also sends a
 * RemoveFromAllRegisterController message for the attached controller.
 */
using Magic.Helpers;
using UnityEngine;

public class AttachToRegisterControllers : MonoBehaviour
{
    public Rigidbody2D attachedRigidbody;
    public Custom2DController attachedController;
    public CollidingEnumerator colliderCheck;

    public void OnEnable()
    {
        if (colliderCheck)
        {
            colliderCheck.ExitCollidingEvent += OnCollideExit;
            colliderCheck.StartCollidingEvent += OnCollide;
        }
    }

    public void OnDisable()
    {
        if (colliderCheck)
        {
            colliderCheck.ExitCollidingEvent -= OnCollideExit;
            colliderCheck.StartCollidingEvent -= OnCollide;
        }

        if (attachedController)
        {
            // This cleanup message is sent for the controller only.
            EventManager.SendMessage(attachedController, CustomMessage.RemoveFromAllRegisterController);
        }
    }

    public void OnCollide(GameObject collider)
    {
        // The controller takes priority; the rigidbody is registered only when no controller is
        // assigned.
        if (attachedController || attachedRigidbody)
        {
            // GetComponent searches only the touched GameObject itself, not its parents or
            // children, so the RegisterControllers must sit on that object.
            var otherRegisterController = collider.GetComponent<RegisterControllers>();
            if (otherRegisterController != null)
            {
                if (attachedController)
                {
                    otherRegisterController.AddControllerOnPlatform(attachedController);
                }
                else
                {
                    otherRegisterController.AddRigidbodyOnPlatform(attachedRigidbody);
                }
            }
        }
    }

    public void OnCollideExit(GameObject collider)
    {
        if (attachedController || attachedRigidbody)
        {
            var otherRegisterController = collider.GetComponent<RegisterControllers>();
            if (otherRegisterController != null)
            {
                if (attachedController)
                {
                    // Uses the same priority as OnCollide, so whichever object was added is the
                    // one removed.
                    otherRegisterController.RemoveControllerOnPlatform(attachedController);
                }
                else
                {
                    otherRegisterController.RemoveRigidbodyOnPlatform(attachedRigidbody);
                }
            }
        }
    }
}
