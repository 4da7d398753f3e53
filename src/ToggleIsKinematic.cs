/*
 * Switches a set of rigidbodies from animation to physics. EnablePhysic disables the Animator so
 * it stops driving the bodies, makes each body dynamic and adds addForce. When
 * delayToAutoBackKinematic is positive, DisablePhysic runs after that delay and turns simulation
 * off, which stops the bodies without setting isKinematic back.
 */
using System.Collections;
using UnityEngine;

public class ToggleIsKinematic : MonoBehaviour
{

    public Rigidbody2D[] rigidBodies;
    public Vector2 addForce;
    public float delayToAutoBackKinematic;
    Animator animator;
    void Start()
    {
        animator = GetComponent<Animator>();
    }
    public void EnablePhysic()
    {
        if (animator)
        {
            animator.enabled = false;
        }
        foreach (var rigidBody in rigidBodies)
        {
            rigidBody.isKinematic = false;
            // The force is applied once at the switch, as a single-step push.
            rigidBody.AddForce(addForce);
        }


        if (delayToAutoBackKinematic > 0)
        {
            // Each call starts its own coroutine, so repeated calls each run DisablePhysic after
            // their own delay.
            StartCoroutine(AutoStop());
        }
    }

    public void DisablePhysic()
    {
        foreach (var rigidBody in rigidBodies)
        {
            rigidBody.simulated = false;
        }
    }

    IEnumerator AutoStop()
    {
        yield return new WaitForSeconds(delayToAutoBackKinematic);
        DisablePhysic();
    }
}
