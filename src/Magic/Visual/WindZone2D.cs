/*
 * Extends the influence sphere into a wind zone that pushes objects inside it. StartVisible makes
 * sure a kinematic Rigidbody2D and a trigger CircleCollider2D of radius main + blend are present.
 * OnEnable and the trigger callbacks keep a set of receivers found through colliders' rigidbodies.
 * Each visible update passes this zone to every receiver, and receivers can call GetForce for the
 * push at their position.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Visual
{
    public class WindZone2D : SettingSphere, IForce2DEmitter
    {
        /// <summary>
        /// A set, so several colliders on one rigidbody register that receiver only once.
        /// </summary>
        HashSet<IForce2DReceiver> force2DReceivers;
        public bool isOmni = true;
        public float force = 20;


        public override void StartVisible()
        {
            base.StartVisible();
            var rb = MagicGameObject.GetAddComponent<Rigidbody2D>(gameObject);
            var collider = MagicGameObject.GetAddComponent<CircleCollider2D>(gameObject);
            rb.bodyType = RigidbodyType2D.Kinematic;
            // The collider radius is in local units, so the physics engine applies the transform
            // scale itself.
            collider.radius = main + blend;
            collider.isTrigger = true;
            // DontSave keeps the components added at runtime or in edit mode out of saved scenes.
            rb.hideFlags = HideFlags.DontSave;
            collider.hideFlags = HideFlags.DontSave;
            gameObject.layer = 23;
            mode = eMode.Update;
        }

        public new void OnEnable()
        {
            base.OnEnable();
            if (force2DReceivers == null)
            {
                force2DReceivers = new HashSet<IForce2DReceiver>();
            }
            // Seeds receivers already inside, since trigger enter does not fire for overlaps
            // existing at enable. The radius is scaled here by hand; the mask holds the layers
            // that collide with layer 23.
            Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, (main + blend) *Mathf.Max(transform.localScale.x,transform.localScale.y), Physics2D.GetLayerCollisionMask(23));
            for (int i = 0; i < cols.Length; i++)
            {
                IForce2DReceiver f = GetForceReceiver(cols[i]);
                if (f != null)
                {
                    force2DReceivers.Add(f);
                }

            }

        }

        IForce2DReceiver GetForceReceiver(Collider2D c)
        {
            // Colliders with no rigidbody are ignored, and the receiver is looked up on the
            // rigidbody's object.
            if (c.attachedRigidbody == null)
            {
                return null;
            }
            return c.attachedRigidbody.GetComponent<IForce2DReceiver>();
        }

        public void OnDisable()
        {
            base.OnDisable();
            force2DReceivers.Clear();
        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            IForce2DReceiver f = GetForceReceiver(collision);
            if (f != null)
            {
                force2DReceivers.Add(f);
            }
        }

        public void OnTriggerExit2D(Collider2D collision)
        {
            IForce2DReceiver f = GetForceReceiver(collision);
            if (f != null)
            {

                force2DReceivers.Remove(f);
            }
        }

        public override void UpdateVisible()
        {
            base.UpdateVisible();
            SendForceToReceivers();

        }

        public void SendForceToReceivers()
        {
            foreach (var force2DReceiver in force2DReceivers)
            {
                force2DReceiver.AddForce2D(this);
            }
        }

        public Vector2 GetForce(Vector2 position) {
            if (isOmni)
            {
                // Omni wind points from the zone's centre out through the position, so its
                // strength is intensity times force. Example: intensity 0.5 and force 20 give 10.
                return GetIntensityAt(position) * (position - (Vector2)transform.position).normalized * force;
            }
            
            // Directional wind blows along the zone's rotated up axis with the same strength
            // falloff.
            return GetIntensityAt(position) * (transform.rotation*Vector2.up) * force;
        }
    }
}
