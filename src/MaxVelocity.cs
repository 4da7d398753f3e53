/*
 * Caps the Rigidbody2D's speed at maxVelocity every physics step while keeping its direction;
 * squared values are compared, so no square root is taken.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class MaxVelocity : MonoBehaviour {
    private Rigidbody2D myRigid;
    public float maxVelocity = 50f;

    private void Start() {
        if (myRigid == null) {
            myRigid = GetComponentInParent<Rigidbody2D>();
        }
    }

    private void FixedUpdate() {
        if (myRigid.velocity.sqrMagnitude > maxVelocity * maxVelocity) {
            myRigid.velocity = myRigid.velocity.normalized * maxVelocity;
        }
    }
}
