/*
 * Enables a collider only while its rigidbody moves at least minSpeed, and each frame moves that
 * collider one unit ahead of the body along its direction of motion.
 */
using Magic.Helpers;
using UnityEngine;

[RequireComponent(typeof (Collider2D))]
[RequireComponent(typeof (Rigidbody2D))]
public class ActivateColliderAtSpeed : MonoBehaviour
{
    public Collider2D target;
    public float minSpeed;

    private Rigidbody2D rg;

    // Use this for initialization
    public void Awake()
    {
        target.enabled = false;
        rg = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    public void Update()
    {
        target.enabled = rg.velocity.magnitude >= minSpeed;

        Quaternion localRotationInverse = Quaternion.Inverse(transform.rotation);

        // Collider2D.offset is in local space, so the world-space unit velocity is rotated back by
        // the inverse rotation; when the body is still, normalized gives zero and the offset
        // returns to the origin.
        target.offset = localRotationInverse * rg.velocity.normalized;
    }
}
