// Stand-in for the engine's 2D physics data types (RaycastHit2D, ContactFilter2D, ContactPoint2D, ColliderDistance2D, Collision2D, PhysicsMaterial2D, the enums) and the 3D Collider name (the real engine can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public partial struct RaycastHit2D
    {
        internal Collider2D hitCollider;
        internal Vector2 hitPoint;
        internal Vector2 hitNormal;
        /// <summary>
        /// The centroid and fraction are stored, but this stub gives them no public getters, unlike
        /// Unity's RaycastHit2D, which has centroid and fraction properties.
        /// </summary>
        internal Vector2 hitCentroid;
        internal float hitDistance;
        internal float hitFraction;

        public Collider2D collider
        {
            get { return hitCollider; }
        }

        public Vector2 point
        {
            get { return hitPoint; }
            set { hitPoint = value; }
        }

        public Vector2 normal
        {
            get { return hitNormal; }
            set { hitNormal = value; }
        }

        public float distance
        {
            get { return hitDistance; }
            set { hitDistance = value; }
        }

        public Transform transform
        {
            get
            {
                if (hitCollider == null)
                {
                    return null;
                }
                Rigidbody2D body = hitCollider.attachedRigidbody;
                return body != null ? body.transform : hitCollider.transform;
            }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.hitCollider != null;
        }
    }

    public partial struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public bool useOutsideDepth;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }

        public void SetDepth(float min, float max)
        {
            minDepth = min;
            maxDepth = max;
            useDepth = true;
        }

        internal bool Passes(Collider2D collider)
        {
            if (!useTriggers && collider.isTrigger)
            {
                return false;
            }
            if (useLayerMask && ((int)layerMask & (1 << collider.gameObject.layer)) == 0)
            {
                return false;
            }
            if (useDepth)
            {
                float z = collider.transform.position.z;
                bool inside = z >= minDepth && z <= maxDepth;
                if (inside == useOutsideDepth)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public partial struct ContactPoint2D
    {
        internal Vector2 contactPoint;
        internal Vector2 contactNormal;
        /// <summary>
        /// The separation, relative velocity and this contact's collider are stored but have no
        /// public getters in this stub, unlike Unity's ContactPoint2D, which has separation,
        /// relativeVelocity, collider and otherCollider.
        /// </summary>
        internal float contactSeparation;
        internal Collider2D contactCollider;
        internal Collider2D contactOtherCollider;
        internal Vector2 contactRelativeVelocity;

        public Vector2 point
        {
            get { return contactPoint; }
        }

        // Points from the other collider towards this one.
        public Vector2 normal
        {
            get { return contactNormal; }
        }

        public Rigidbody2D rigidbody
        {
            get { return contactCollider != null ? contactCollider.attachedRigidbody : null; }
        }

        public Rigidbody2D otherRigidbody
        {
            get { return contactOtherCollider != null ? contactOtherCollider.attachedRigidbody : null; }
        }
    }

    public partial struct ColliderDistance2D
    {
        internal float dist;
        internal Vector2 n;
        internal Vector2 a;
        internal Vector2 b;
        internal bool valid;

        public float distance
        {
            get { return dist; }
            set { dist = value; }
        }

        // Points from pointA towards pointB when apart; pointB = pointA + normal * distance.
        public Vector2 normal
        {
            get { return n; }
        }

        public Vector2 pointA
        {
            get { return a; }
            set { a = value; }
        }

        public Vector2 pointB
        {
            get { return b; }
            set { b = value; }
        }

        public bool isOverlapped
        {
            get { return valid && dist < 0f; }
        }

        public bool isValid
        {
            get { return valid; }
            set { valid = value; }
        }
    }

    // What a collision message hands to each side: "collider" is the other collider.
    public partial class Collision2D
    {
        internal Collider2D ownCollider;
        internal Collider2D incomingCollider;
        internal ContactPoint2D[] contactPoints = new ContactPoint2D[0];
        internal Vector2 relative;

        public Collider2D collider
        {
            get { return incomingCollider; }
        }

        public Rigidbody2D rigidbody
        {
            get { return incomingCollider != null ? incomingCollider.attachedRigidbody : null; }
        }

        public Transform transform
        {
            get
            {
                Rigidbody2D body = rigidbody;
                if (body != null)
                {
                    return body.transform;
                }
                return incomingCollider != null ? incomingCollider.transform : null;
            }
        }

        public GameObject gameObject
        {
            get
            {
                Transform t = transform;
                return t != null ? t.gameObject : null;
            }
        }

        public ContactPoint2D[] contacts
        {
            get { return (ContactPoint2D[])contactPoints.Clone(); }
        }

        public Vector2 relativeVelocity
        {
            get { return relative; }
        }

        public int GetContacts(ContactPoint2D[] result)
        {
            int n = Math.Min(result.Length, contactPoints.Length);
            Array.Copy(contactPoints, result, n);
            return n;
        }
    }

    public partial class PhysicsMaterial2D : Object
    {
    }

    // The 3D collider: named by two trigger handlers only.
    public partial class Collider : Component
    {
    }
}
