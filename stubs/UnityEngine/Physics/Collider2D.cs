// Stand-in for the engine's 2D colliders (Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D,
// EdgeCollider2D, CapsuleCollider2D): shapes through the transform, as the plain physics reads them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public partial class Collider2D : Behaviour
    {
        private Vector2 offsetField;
        private bool isTriggerField;

        public Collider2D()
        {
            PhysicsWorld2D.Register(this);
        }

        internal override void EngineEnable()
        {
            base.EngineEnable();
            PhysicsWorld2D.Register(this);
        }

        public Vector2 offset
        {
            get { return offsetField; }
            set { offsetField = value; }
        }

        public bool isTrigger
        {
            get { return isTriggerField; }
            set { isTriggerField = value; }
        }

        public bool usedByEffector { get; set; }

        public PhysicsMaterial2D sharedMaterial { get; set; }

        /// <summary>The nearest Rigidbody2D on this object or up its parents.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                Transform t = transform;
                while (t != null)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                    t = t.parent;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                List<Hull2D> hulls = GetHulls();
                if (hulls.Count == 0)
                {
                    Vector3 p = transform.position;
                    return new Bounds(new Vector3(p.x, p.y, p.z), Vector3.zero);
                }
                Vector2 min, max;
                PhysicsWorld2D.Aabb(hulls, out min, out max);
                float z = transform.position.z;
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, z), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        /// <summary>True when the collider takes part in the physics: alive, enabled and active.</summary>
        internal bool IsLive
        {
            get
            {
                if (this == null || !enabled)
                {
                    return false;
                }
                GameObject go = gameObject;
                if (go == null || !go.activeInHierarchy)
                {
                    return false;
                }
                Rigidbody2D body = attachedRigidbody;
                return body == null || body.simulated;
            }
        }

        internal int Layer
        {
            get { return gameObject.layer; }
        }

        internal Vector2 World(float x, float y)
        {
            Vector3 p = transform.TransformPoint(new Vector3(x + offsetField.x, y + offsetField.y, 0f));
            return new Vector2(p.x, p.y);
        }

        internal float WorldScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal List<Hull2D> GetHulls()
        {
            List<Hull2D> list = new List<Hull2D>();
            BuildHulls(list);
            return list;
        }

        internal virtual void BuildHulls(List<Hull2D> output)
        {
        }

        public bool OverlapPoint(Vector2 point)
        {
            List<Hull2D> hulls = GetHulls();
            for (int i = 0; i < hulls.Count; i++)
            {
                if (Geometry2D.ContainsPoint(hulls[i], point))
                {
                    return true;
                }
            }
            return false;
        }

        public ColliderDistance2D Distance(Collider2D collider)
        {
            return Physics2D.Distance(this, collider);
        }

        public bool IsTouching(Collider2D collider)
        {
            return Physics2D.IsTouching(this, collider);
        }

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers)
        {
            return Physics2D.IsTouchingLayers(this, layerMask);
        }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            List<Collider2D> found = PhysicsWorld2D.Overlapping(this, contactFilter);
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++)
            {
                results[i] = found[i];
            }
            return n;
        }

        public int GetContacts(ContactPoint2D[] contacts)
        {
            List<ContactPoint2D> found = PhysicsWorld2D.ContactsOf(this, null);
            int n = Math.Min(found.Count, contacts.Length);
            for (int i = 0; i < n; i++)
            {
                contacts[i] = found[i];
            }
            return n;
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, bool ignoreSiblingColliders = true)
        {
            ContactFilter2D filter = new ContactFilter2D();
            filter.useTriggers = Physics2D.queriesHitTriggers;
            List<RaycastHit2D> hits = PhysicsWorld2D.CastCollider(this, direction, distance, filter, ignoreSiblingColliders);
            return PhysicsWorld2D.CopyHits(hits, results);
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        private Vector2 sizeField = new Vector2(1f, 1f);

        public Vector2 size
        {
            get { return sizeField; }
            set { sizeField = value; }
        }

        public float edgeRadius { get; set; }

        internal override void BuildHulls(List<Hull2D> output)
        {
            float hx = sizeField.x * 0.5f;
            float hy = sizeField.y * 0.5f;
            Vector2[] v = new Vector2[] { World(-hx, -hy), World(hx, -hy), World(hx, hy), World(-hx, hy) };
            output.Add(new Hull2D(Geometry2D.Ccw(v), edgeRadius * WorldScale));
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        private float radiusField = 0.5f;

        public float radius
        {
            get { return radiusField; }
            set { radiusField = value; }
        }

        internal override void BuildHulls(List<Hull2D> output)
        {
            output.Add(new Hull2D(new Vector2[] { World(0f, 0f) }, Math.Abs(radiusField) * WorldScale));
        }
    }

    public partial class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

        public Vector2[] points
        {
            get { return (Vector2[])paths[0].Clone(); }
            set { paths[0] = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public int GetTotalPointCount()
        {
            int n = 0;
            for (int i = 0; i < paths.Count; i++)
            {
                n += paths[i].Length;
            }
            return n;
        }

        internal override void BuildHulls(List<Hull2D> output)
        {
            for (int i = 0; i < paths.Count; i++)
            {
                Vector2[] local = paths[i];
                if (local.Length == 0)
                {
                    continue;
                }
                Vector2[] world = new Vector2[local.Length];
                for (int j = 0; j < local.Length; j++)
                {
                    world[j] = World(local[j].x, local[j].y);
                }
                // Each piece gets a radius of zero, so nothing grows it; Unity's 2D polygon shapes
                // carry a thin skin set by Physics2D.defaultContactOffset around them.
                Geometry2D.Decompose(world, 0f, output);
            }
        }
    }

    public partial class EdgeCollider2D : Collider2D
    {
        private Vector2[] pointsField = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get { return (Vector2[])pointsField.Clone(); }
            set { pointsField = value != null && value.Length >= 2 ? (Vector2[])value.Clone() : new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) }; }
        }

        public int pointCount
        {
            get { return pointsField.Length; }
        }

        public float edgeRadius { get; set; }

        internal override void BuildHulls(List<Hull2D> output)
        {
            float r = edgeRadius * WorldScale;
            Vector2 prev = World(pointsField[0].x, pointsField[0].y);
            for (int i = 1; i < pointsField.Length; i++)
            {
                Vector2 next = World(pointsField[i].x, pointsField[i].y);
                output.Add(new Hull2D(new Vector2[] { prev, next }, r));
                prev = next;
            }
        }
    }
}
