/*
 * Keeps the ground-contact records of the parent Custom2DController's GroundCheck up to date from
 * this object's collisions. Walkable contacts store their normal, slope angle and contact point.
 * Contacts that are too steep are dropped from the ground lists. Any record whose contact timer
 * has run out is marked far away on each physics step.
 */
using UnityEngine;
using Magic.Helpers;

public class SaveAngleOnCollision : MonoBehaviour
{
    private Custom2DController controller;
    private void Start()
    {
        controller = transform.GetComponentInParent<Custom2DController>();
    }

    public void FixedUpdate()
    {
        for (int i = 0; i < controller.GroundCheckComp.ColCount(); i++)
        {
            // An entry whose lastCollidedTime is at or below zero has not been refreshed by
            // OnCollisionStay2D, so its distance is pushed out to 5.
            if (controller.GroundCheckComp.GetAllColliders()[i].lastCollidedTime <= 0)
            {
                controller.GroundCheckComp.GetAllColliders()[i].distanceToController = 5;
            }
        }
    }

    public void OnCollisionStay2D (Collision2D col)
    {
        // Both sides are single-bit masks, so the test passes only when the collider's layer
        // equals the controller's groundLayer.
        if (controller && ((1 << controller.groundLayer) & (1 << col.collider.gameObject.layer)) != 0) {
            ContactPoint2D contact = col.contacts[0];
            // Only contacts whose normal points along the controller's own up, a floor in its
            // frame, are considered.
            if (Vector2.Dot(contact.normal, controller.transform.up) > 0){
                Vector2 normal = contact.normal;
                float angle = MagicGeometry.AngleBetweenVector2(normal, Vector2.up);
                if (Mathf.Abs(angle) < controller.maxSlopeAngle){
                    GroundCheck.ColliderInfo ci = controller.GroundCheckComp.GetCol(col.collider);
                    if (ci != null)
                    {
                        ci.normal = col.contacts[0].normal;
                        ci.angle = angle;
                        ci.distanceToController = 0;
                        ci.colDist.pointB = col.contacts[0].point;
                        // Two physics steps of time, so the record stays live while collisions
                        // keep arriving every step.
                        ci.lastCollidedTime = Time.fixedDeltaTime * 2;
                    }
                } else {
                    controller.GroundCheckComp.RemoveColliderFromAllLists(col.collider);
                    controller.GroundCheckComp.SendIsGrounded();
                }
            }
        }
    }
}
