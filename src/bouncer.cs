/*
 * Pushes a Custom2DController away from this object by applying direction × bounceStrength every
 * physics step for bounceDuration seconds. isCollision decides whether trigger contacts or
 * collision contacts are used, and a layer mask can filter them. The direction points from this
 * object to the other one, or along this object's up when forceDirectionDependOnPosition is off,
 * and its upward part can be capped. A list stops a controller from being bounced again while its
 * bounce is still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Magic.Helpers;

public class Bouncer : MonoBehaviour
{
    [Header("Force")]
    public float bounceStrength;
    public float bounceDuration;

    [Header("Trigger")]
    public bool isCollision;
    public bool useLayerMask;
    [ShowOnCondition("useLayerMask", false)]
    public LayerMask mask;

    [Tooltip("Put it less than 1 if you don't want only vertical movement to be possible")]
    public float maxYNormalizedValue = 1;
    public bool forceDirectionDependOnPosition = true;
    
    private List<Custom2DController> controllerInBounce = new List<Custom2DController>();

    private WaitForFixedUpdate wait = new WaitForFixedUpdate();

    /// <summary>
    /// Deactivating the object stops running Bounce coroutines before they reach their Remove, so
    /// the list is cleared here.
    /// </summary>
    public void OnEnable()
    {
        controllerInBounce.Clear();
    }
    public void OnTriggerEnter2D(Collider2D other)
    {

        // The layer test checks the other object's layer bit in the mask; for example, layer 8
        // tests 1<<8 = 256 against mask.value.
        if (isCollision || (useLayerMask && ((1 << other.gameObject.layer) & mask.value) == 0)) return;
        Custom2DController controller = other.GetComponentInParent<Custom2DController>();
        if (!controller) return;

        Vector3 direction = other.transform.position - transform.position;
        direction.Normalize();
        if (!forceDirectionDependOnPosition) direction = transform.up;

        // The excess above the cap moves into x, and the vector is not renormalized. For example,
        // a cap of 0.8 turns (0.2, 0.98) into (0.38, 0.8). Mathf.Sign(0) is 1, so a push straight
        // up is sent to the right.
        if (direction.y > maxYNormalizedValue)
        {
            var excess = direction.y - maxYNormalizedValue;
            direction.y -= excess;
            direction.x += Mathf.Sign(direction.x) * excess;
        }

        if (controller.CanBounce() && !controllerInBounce.Contains(controller))
        {
            // Starting a coroutine on an inactive GameObject is not allowed, so the trigger path
            // checks this first.
            if (gameObject.activeInHierarchy)
                StartCoroutine(Bounce(controller, direction));

        }
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (!isCollision || (useLayerMask && ((1 << other.gameObject.layer) & mask.value) == 0))
        {
            return;
        }
        Custom2DController controller = other.collider.GetComponentInParent<Custom2DController>();
        if (!controller) return;

        Vector3 direction = other.transform.position - transform.position;
        direction.Normalize();
        if (!forceDirectionDependOnPosition) direction = transform.up;


        if (direction.y > maxYNormalizedValue)
        {
            var excess = direction.y - maxYNormalizedValue;
            direction.y -= excess;
            direction.x += Mathf.Sign(direction.x) * excess;
        }

        if (controller.CanBounce() && !controllerInBounce.Contains(controller))
        {
           StartCoroutine(Bounce(controller, direction));
        }
    }

    private IEnumerator Bounce(Custom2DController controller, Vector2 direction)
    {
        float start = Time.time;
        controllerInBounce.Add(controller);
        // The elapsed time is checked again after each fixed-step wait. A duration of 0 applies no
        // force, and 0.5 at a 0.02 step gives about 25 pushes.
        while (Time.time - start < bounceDuration)
        {
            controller.AddForceToRigidBody(direction * bounceStrength);
            yield return wait;
        }
        controllerInBounce.Remove(controller);
    }
}
