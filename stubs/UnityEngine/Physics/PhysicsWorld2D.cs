// Stand-in for the engine's 2D physics world (Box2D inside Unity; the real one can't be had here):
// integration, push-out of solid bodies, contacts and the trigger/collision messages, kept plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class PhysicsWorld2D
    {
        private sealed class Entry
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public List<Hull2D> hulls;
            public Vector2 min;
            public Vector2 max;

            public void Refresh()
            {
                hulls = collider.GetHulls();
                Aabb(hulls, out min, out max);
            }
        }

        private sealed class Contact
        {
            public Collider2D a;
            public Collider2D b;
            public bool trigger;
            public Vector2 point;
            public Vector2 normal; // from a to b
            public float separation;
            public Vector2 velocityA;
            public Vector2 velocityB;
        }

        private struct Pair : IEquatable<Pair>
        {
            public readonly Collider2D a;
            public readonly Collider2D b;

            public Pair(Collider2D x, Collider2D y)
            {
                if (RuntimeHelpers.GetHashCode(x) <= RuntimeHelpers.GetHashCode(y))
                {
                    a = x;
                    b = y;
                }
                else
                {
                    a = y;
                    b = x;
                }
            }

            public bool Equals(Pair other)
            {
                return ReferenceEquals(a, other.a) && ReferenceEquals(b, other.b);
            }

            public override bool Equals(object obj)
            {
                return obj is Pair && Equals((Pair)obj);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(a) * 397 ^ RuntimeHelpers.GetHashCode(b);
            }
        }

        private static readonly List<Collider2D> colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        private static readonly HashSet<Pair> ignored = new HashSet<Pair>();
        private static Dictionary<Pair, Contact> contacts = new Dictionary<Pair, Contact>();
        private static readonly Dictionary<Pair, bool> oneWaySolid = new Dictionary<Pair, bool>();
        private static readonly Dictionary<Rigidbody2D, Vector2> stepVelocity = new Dictionary<Rigidbody2D, Vector2>(ReferenceComparer<Rigidbody2D>.Instance);
        private static bool hooked;
        private static bool stepping;

        internal const float ContactDistance = 0.02f;
        private const float Slop = 0.0005f;

        private sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
        {
            public static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();

            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        private static readonly HashSet<object> known = new HashSet<object>(ReferenceComparer<object>.Instance);

        internal static void Register(Collider2D collider)
        {
            Hook();
            if (known.Add(collider))
            {
                colliders.Add(collider);
            }
        }

        internal static void Register(Rigidbody2D body)
        {
            Hook();
            if (known.Add(body))
            {
                bodies.Add(body);
            }
        }

        private static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            EngineHost.FixedStep += AutoStep;
            EngineHost.ResetHooks += Reset;
        }

        // EngineHost.Reset: forgets every collider, body, contact and ignored pair.
        private static void Reset()
        {
            colliders.Clear();
            bodies.Clear();
            known.Clear();
            ignored.Clear();
            contacts = new Dictionary<Pair, Contact>();
            oneWaySolid.Clear();
            stepVelocity.Clear();
        }

        private static void AutoStep()
        {
            if (Physics2D.autoSimulation)
            {
                Step(Time.fixedDeltaTime);
            }
        }

        internal static void Aabb(List<Hull2D> hulls, out Vector2 min, out Vector2 max)
        {
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            for (int i = 0; i < hulls.Count; i++)
            {
                Vector2 a, b;
                hulls[i].GetAabb(out a, out b);
                x0 = Math.Min(x0, a.x);
                y0 = Math.Min(y0, a.y);
                x1 = Math.Max(x1, b.x);
                y1 = Math.Max(y1, b.y);
            }
            min = new Vector2(x0, y0);
            max = new Vector2(x1, y1);
        }

        private static bool AabbOverlap(Vector2 minA, Vector2 maxA, Vector2 minB, Vector2 maxB, float margin)
        {
            return minA.x <= maxB.x + margin && minB.x <= maxA.x + margin && minA.y <= maxB.y + margin && minB.y <= maxA.y + margin;
        }

        internal static List<Collider2D> LiveColliders()
        {
            List<Collider2D> live = new List<Collider2D>();
            for (int i = colliders.Count - 1; i >= 0; i--)
            {
                Collider2D c = colliders[i];
                if (c == null)
                {
                    colliders.RemoveAt(i);
                    known.Remove(c);
                }
            }
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider2D c = colliders[i];
                if (c.IsLive)
                {
                    live.Add(c);
                }
            }
            return live;
        }

        internal static List<Rigidbody2D> LiveBodies()
        {
            List<Rigidbody2D> live = new List<Rigidbody2D>();
            for (int i = bodies.Count - 1; i >= 0; i--)
            {
                if (bodies[i] == null)
                {
                    known.Remove(bodies[i]);
                    bodies.RemoveAt(i);
                }
            }
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody2D b = bodies[i];
                if (b.simulated && b.gameObject.activeInHierarchy)
                {
                    live.Add(b);
                }
            }
            return live;
        }

        internal static void SetIgnore(Collider2D a, Collider2D b, bool ignore)
        {
            Pair p = new Pair(a, b);
            if (ignore)
            {
                ignored.Add(p);
            }
            else
            {
                ignored.Remove(p);
            }
        }

        internal static bool GetIgnore(Collider2D a, Collider2D b)
        {
            return ignored.Contains(new Pair(a, b));
        }

        /// <summary>Whether two colliders may touch at all: not the same body, the layer matrix and IgnoreCollision.</summary>
        internal static bool CanInteract(Collider2D a, Collider2D b)
        {
            if (ReferenceEquals(a, b))
            {
                return false;
            }
            Rigidbody2D ra = a.attachedRigidbody;
            Rigidbody2D rb = b.attachedRigidbody;
            if (ra != null && ReferenceEquals(ra, rb))
            {
                return false;
            }
            if (Physics2D.GetIgnoreLayerCollision(a.Layer, b.Layer))
            {
                return false;
            }
            return !GetIgnore(a, b);
        }

        internal static float ShapeDistance(List<Hull2D> a, List<Hull2D> b, out Vector2 normal, out Vector2 pointA, out Vector2 pointB)
        {
            float best = float.MaxValue;
            normal = new Vector2(0f, 1f);
            pointA = new Vector2(0f, 0f);
            pointB = pointA;
            for (int i = 0; i < a.Count; i++)
            {
                for (int j = 0; j < b.Count; j++)
                {
                    Vector2 n, pa, pb;
                    float d = Geometry2D.Distance(a[i], b[j], out n, out pa, out pb);
                    if (d < best)
                    {
                        best = d;
                        normal = n;
                        pointA = pa;
                        pointB = pb;
                    }
                }
            }
            return best;
        }

        internal static ColliderDistance2D Distance(Collider2D a, Collider2D b)
        {
            ColliderDistance2D result = new ColliderDistance2D();
            if (a == null || b == null || ReferenceEquals(a, b))
            {
                return result;
            }
            List<Hull2D> ha = a.GetHulls();
            List<Hull2D> hb = b.GetHulls();
            if (ha.Count == 0 || hb.Count == 0)
            {
                return result;
            }
            Vector2 n, pa, pb;
            result.dist = ShapeDistance(ha, hb, out n, out pa, out pb);
            result.n = n;
            result.a = pa;
            result.b = pb;
            result.valid = true;
            return result;
        }

        internal static bool Touching(Collider2D a, Collider2D b)
        {
            if (a == null || b == null || !a.IsLive || !b.IsLive || !CanInteract(a, b))
            {
                return false;
            }
            Contact c;
            if (contacts.TryGetValue(new Pair(a, b), out c))
            {
                return true;
            }
            // Unity reports touching only as of the last physics update. This stub falls back to
            // the current shapes when the pair has no stored contact, so colliders moved or
            // enabled since the last step can already count as touching. A trigger pair must
            // actually overlap. A solid pair counts up to ContactDistance apart.
            ColliderDistance2D d = Distance(a, b);
            if (!d.valid)
            {
                return false;
            }
            return a.isTrigger || b.isTrigger ? d.dist < 0f : d.dist <= ContactDistance;
        }

        internal static List<Collider2D> Overlapping(Collider2D collider, ContactFilter2D filter)
        {
            List<Collider2D> result = new List<Collider2D>();
            List<Hull2D> own = collider.GetHulls();
            if (own.Count == 0)
            {
                return result;
            }
            Vector2 min, max;
            Aabb(own, out min, out max);
            List<Collider2D> live = LiveColliders();
            for (int i = 0; i < live.Count; i++)
            {
                Collider2D other = live[i];
                if (ReferenceEquals(other, collider) || !filter.Passes(other))
                {
                    continue;
                }
                Rigidbody2D ra = collider.attachedRigidbody;
                if (ra != null && ReferenceEquals(ra, other.attachedRigidbody))
                {
                    continue;
                }
                List<Hull2D> hb = other.GetHulls();
                Vector2 bmin, bmax;
                Aabb(hb, out bmin, out bmax);
                if (!AabbOverlap(min, max, bmin, bmax, 0f))
                {
                    continue;
                }
                Vector2 n, pa, pb;
                if (ShapeDistance(own, hb, out n, out pa, out pb) <= 0f)
                {
                    result.Add(other);
                }
            }
            return result;
        }

        /// <summary>Colliders whose shapes overlap a query shape, filtered.</summary>
        internal static List<Collider2D> OverlapShape(List<Hull2D> shape, ContactFilter2D filter)
        {
            List<Collider2D> result = new List<Collider2D>();
            Vector2 min, max;
            Aabb(shape, out min, out max);
            List<Collider2D> live = LiveColliders();
            for (int i = 0; i < live.Count; i++)
            {
                Collider2D other = live[i];
                if (!filter.Passes(other))
                {
                    continue;
                }
                List<Hull2D> hb = other.GetHulls();
                if (hb.Count == 0)
                {
                    continue;
                }
                Vector2 bmin, bmax;
                Aabb(hb, out bmin, out bmax);
                if (!AabbOverlap(min, max, bmin, bmax, 0f))
                {
                    continue;
                }
                bool hit = false;
                for (int s = 0; s < shape.Count && !hit; s++)
                {
                    for (int h = 0; h < hb.Count && !hit; h++)
                    {
                        if (shape[s].Count == 1 && shape[s].r <= 0f)
                        {
                            hit = Geometry2D.ContainsPoint(hb[h], shape[s].v[0]);
                        }
                        else
                        {
                            Vector2 n, pa, pb;
                            hit = Geometry2D.Distance(shape[s], hb[h], out n, out pa, out pb) <= 0f;
                        }
                    }
                }
                if (hit)
                {
                    result.Add(other);
                }
            }
            return result;
        }

        internal static List<ContactPoint2D> ContactsOf(Collider2D collider, Rigidbody2D body)
        {
            List<ContactPoint2D> result = new List<ContactPoint2D>();
            foreach (Contact c in contacts.Values)
            {
                if (c.trigger)
                {
                    continue;
                }
                bool isA = collider != null ? ReferenceEquals(c.a, collider) : (c.a != null && ReferenceEquals(c.a.attachedRigidbody, body));
                bool isB = collider != null ? ReferenceEquals(c.b, collider) : (c.b != null && ReferenceEquals(c.b.attachedRigidbody, body));
                if (isA)
                {
                    result.Add(MakePoint(c, false));
                }
                else if (isB)
                {
                    result.Add(MakePoint(c, true));
                }
            }
            return result;
        }

        // The contact seen from one side: "collider" is the other one, the normal points towards the own one.
        private static ContactPoint2D MakePoint(Contact c, bool ownIsB)
        {
            ContactPoint2D p = new ContactPoint2D();
            p.contactPoint = c.point;
            p.contactSeparation = c.separation;
            if (ownIsB)
            {
                p.contactCollider = c.a;
                p.contactOtherCollider = c.b;
                p.contactNormal = c.normal;
                p.contactRelativeVelocity = Geometry2D.Sub(c.velocityA, c.velocityB);
            }
            else
            {
                p.contactCollider = c.b;
                p.contactOtherCollider = c.a;
                p.contactNormal = Geometry2D.Mul(c.normal, -1f);
                p.contactRelativeVelocity = Geometry2D.Sub(c.velocityB, c.velocityA);
            }
            return p;
        }

        internal static int CopyHits(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++)
            {
                results[i] = hits[i];
            }
            return n;
        }

        internal static List<RaycastHit2D> CastCollider(Collider2D collider, Vector2 direction, float distance, ContactFilter2D filter, bool ignoreSiblings)
        {
            List<Hull2D> shape = collider.GetHulls();
            if (shape.Count == 0)
            {
                return new List<RaycastHit2D>();
            }
            Vector2 min, max;
            Aabb(shape, out min, out max);
            Vector2 origin = new Vector2((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f);
            List<RaycastHit2D> hits = Cast(origin, shape, direction, distance, filter, collider);
            if (ignoreSiblings)
            {
                Rigidbody2D body = collider.attachedRigidbody;
                hits.RemoveAll(h => ReferenceEquals(h.collider.gameObject, collider.gameObject) || (body != null && ReferenceEquals(h.collider.attachedRigidbody, body)));
            }
            return hits;
        }

        /// <summary>Sweeps a point (shape null) or a shape from origin along direction; one hit per collider, nearest first.</summary>
        internal static List<RaycastHit2D> Cast(Vector2 origin, List<Hull2D> shape, Vector2 direction, float distance, ContactFilter2D filter, Collider2D exclude)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            if (float.IsNaN(distance) || distance < 0f)
            {
                distance = 0f;
            }
            Vector2 dir = Geometry2D.Normalize(direction);
            bool still = dir.x == 0f && dir.y == 0f;
            if (still)
            {
                distance = 0f;
            }
            List<Hull2D> moving = shape ?? new List<Hull2D> { new Hull2D(new Vector2[] { origin }, 0f) };
            // The box swept by the moving shape, to skip far colliders (when the distance is finite).
            bool bounded = !float.IsInfinity(distance) && distance < 1e7f;
            Vector2 sweepMin, sweepMax;
            Aabb(moving, out sweepMin, out sweepMax);
            if (bounded)
            {
                Vector2 travel = Geometry2D.Mul(dir, distance);
                sweepMin = new Vector2(Math.Min(sweepMin.x, sweepMin.x + travel.x), Math.Min(sweepMin.y, sweepMin.y + travel.y));
                sweepMax = new Vector2(Math.Max(sweepMax.x, sweepMax.x + travel.x), Math.Max(sweepMax.y, sweepMax.y + travel.y));
            }
            List<Collider2D> live = LiveColliders();
            for (int i = 0; i < live.Count; i++)
            {
                Collider2D c = live[i];
                if (ReferenceEquals(c, exclude) || !filter.Passes(c))
                {
                    continue;
                }
                List<Hull2D> targets = c.GetHulls();
                if (targets.Count == 0)
                {
                    continue;
                }
                if (bounded)
                {
                    Vector2 tmin, tmax;
                    Aabb(targets, out tmin, out tmax);
                    if (!AabbOverlap(sweepMin, sweepMax, tmin, tmax, 1e-4f))
                    {
                        continue;
                    }
                }
                float bestT = float.MaxValue;
                Vector2 bestNormal = Geometry2D.Mul(dir, -1f);
                Hull2D bestMoving = null;
                bool startInside = false;
                for (int t = 0; t < targets.Count; t++)
                {
                    for (int m = 0; m < moving.Count; m++)
                    {
                        Hull2D grown = Geometry2D.Minkowski(targets[t], moving[m], origin);
                        float hitT;
                        Vector2 normal;
                        bool inside;
                        if (still)
                        {
                            inside = Geometry2D.ContainsPoint(grown, origin);
                            if (!inside)
                            {
                                continue;
                            }
                            hitT = 0f;
                            normal = Geometry2D.Mul(dir, -1f);
                        }
                        else if (!Geometry2D.Ray(origin, dir, grown, out hitT, out normal, out inside))
                        {
                            continue;
                        }
                        if (inside)
                        {
                            startInside = true;
                        }
                        if (hitT < bestT)
                        {
                            bestT = hitT;
                            bestNormal = normal;
                            bestMoving = moving[m];
                        }
                    }
                }
                if (bestMoving == null || bestT > distance)
                {
                    continue;
                }
                if (startInside && !Physics2D.queriesStartInColliders)
                {
                    continue;
                }
                RaycastHit2D hit = new RaycastHit2D();
                hit.hitCollider = c;
                hit.hitDistance = bestT;
                hit.hitFraction = float.IsInfinity(distance) || distance <= 0f ? 0f : bestT / distance;
                hit.hitNormal = bestNormal;
                Vector2 travel = Geometry2D.Mul(dir, bestT);
                hit.hitCentroid = Geometry2D.Add(origin, travel);
                if (shape == null || startInside)
                {
                    hit.hitPoint = hit.hitCentroid;
                }
                else
                {
                    Vector2[] moved = new Vector2[bestMoving.v.Length];
                    for (int k = 0; k < moved.Length; k++)
                    {
                        moved[k] = Geometry2D.Add(bestMoving.v[k], travel);
                    }
                    hit.hitPoint = Geometry2D.Support(new Hull2D(moved, bestMoving.r), Geometry2D.Mul(bestNormal, -1f));
                }
                hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // ---------------------------------------------------------------- the step

        internal static void Step(float dt)
        {
            if (stepping || dt <= 0f)
            {
                return;
            }
            stepping = true;
            try
            {
                List<Rigidbody2D> live = LiveBodies();
                stepVelocity.Clear();
                for (int i = 0; i < live.Count; i++)
                {
                    stepVelocity[live[i]] = live[i].velocity;
                    Integrate(live[i], dt);
                }
                List<Entry> entries = BuildEntries();
                Resolve(entries, dt);
                UpdateContacts(entries);
            }
            finally
            {
                stepping = false;
            }
        }

        private static void Integrate(Rigidbody2D body, float dt)
        {
            RigidbodyConstraints2D k = body.constraints;
            if (body.bodyType == RigidbodyType2D.Dynamic && body.IsAwake())
            {
                Vector2 g = Physics2D.gravity;
                float gs = body.gravityScale;
                Vector2 v = body.velocity;
                float m = body.mass;
                v = new Vector2(v.x + (g.x * gs + body.forceSum.x / m) * dt, v.y + (g.y * gs + body.forceSum.y / m) * dt);
                float damp = 1f / (1f + dt * Math.Max(0f, body.drag));
                v = new Vector2(v.x * damp, v.y * damp);
                float w = body.angularVelocity + body.torqueSum / Math.Max(0.0001f, body.inertia) * dt;
                w *= 1f / (1f + dt * Math.Max(0f, body.angularDrag));
                if ((k & RigidbodyConstraints2D.FreezePositionX) != 0)
                {
                    v.x = 0f;
                }
                if ((k & RigidbodyConstraints2D.FreezePositionY) != 0)
                {
                    v.y = 0f;
                }
                if ((k & RigidbodyConstraints2D.FreezeRotation) != 0)
                {
                    w = 0f;
                }
                body.velocity = v;
                body.angularVelocity = w;
            }
            body.forceSum = new Vector2(0f, 0f);
            body.torqueSum = 0f;
            if (body.bodyType == RigidbodyType2D.Static)
            {
                body.hasMovePosition = false;
                body.hasMoveRotation = false;
                return;
            }
            if (body.hasMovePosition)
            {
                body.hasMovePosition = false;
                // Unity's MovePosition reaches the target by working out the velocity needed
                // during the next update. Here the position is set straight to the target, and the
                // velocity the body already had is kept as it was.
                body.position = body.movePositionTarget;
            }
            else if (body.IsAwake() || body.bodyType == RigidbodyType2D.Kinematic)
            {
                Vector2 v = body.velocity;
                if (v.x != 0f || v.y != 0f)
                {
                    Vector2 p = body.position;
                    body.position = new Vector2(p.x + v.x * dt, p.y + v.y * dt);
                }
            }
            if (body.hasMoveRotation)
            {
                body.hasMoveRotation = false;
                body.rotation = body.moveRotationTarget;
            }
            else if (body.angularVelocity != 0f && (k & RigidbodyConstraints2D.FreezeRotation) == 0)
            {
                body.rotation = body.rotation + body.angularVelocity * dt;
            }
        }

        private static List<Entry> BuildEntries()
        {
            List<Collider2D> live = LiveColliders();
            List<Entry> entries = new List<Entry>(live.Count);
            for (int i = 0; i < live.Count; i++)
            {
                Entry e = new Entry();
                e.collider = live[i];
                e.body = live[i].attachedRigidbody;
                e.Refresh();
                if (e.hulls.Count > 0)
                {
                    entries.Add(e);
                }
            }
            return entries;
        }

        private static bool IsDynamic(Rigidbody2D body)
        {
            return body != null && body.bodyType == RigidbodyType2D.Dynamic;
        }

        // The one-way platform that governs a pair, if any (returned as the platform's entry index: 0 = a, 1 = b).
        private static PlatformEffector2D OneWay(Entry a, Entry b, out bool platformIsA)
        {
            platformIsA = true;
            PlatformEffector2D p = OneWayOf(a.collider, b.collider);
            if (p != null)
            {
                return p;
            }
            platformIsA = false;
            return OneWayOf(b.collider, a.collider);
        }

        private static PlatformEffector2D OneWayOf(Collider2D platform, Collider2D other)
        {
            if (!platform.usedByEffector)
            {
                return null;
            }
            PlatformEffector2D e = platform.GetComponent<PlatformEffector2D>();
            if (e == null || !e.enabled || !e.useOneWay)
            {
                return null;
            }
            if (e.useColliderMask && (e.colliderMask & (1 << other.Layer)) == 0)
            {
                return null;
            }
            return e;
        }

        private static void Project(List<Hull2D> hulls, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < hulls.Count; i++)
            {
                for (int j = 0; j < hulls[i].v.Length; j++)
                {
                    float d = Geometry2D.Dot(hulls[i].v[j], axis);
                    min = Math.Min(min, d - hulls[i].r);
                    max = Math.Max(max, d + hulls[i].r);
                }
            }
        }

        // Decides whether a one-way pair is solid; keeps the answer while the two stay in touch.
        private static bool OneWaySolid(Pair key, PlatformEffector2D effector, Entry platform, Entry other, float dt)
        {
            bool solid;
            if (oneWaySolid.TryGetValue(key, out solid))
            {
                return solid;
            }
            Vector2 up = effector.SurfaceUp;
            float pmin, pmax, omin, omax;
            Project(platform.hulls, up, out pmin, out pmax);
            Project(other.hulls, up, out omin, out omax);
            Vector2 v = other.body != null ? other.body.velocity : new Vector2(0f, 0f);
            if (platform.body != null)
            {
                v = Geometry2D.Sub(v, platform.body.velocity);
            }
            float along = Geometry2D.Dot(v, up);
            float allowed = Math.Max(0.05f, Math.Abs(along) * dt * 1.5f + 0.02f);
            solid = along <= 0.01f && pmax - omin <= allowed;
            oneWaySolid[key] = solid;
            return solid;
        }

        private static void MoveBody(Rigidbody2D body, Vector2 delta, List<Entry> entries)
        {
            Vector2 p = body.position;
            body.position = new Vector2(p.x + delta.x, p.y + delta.y);
            for (int i = 0; i < entries.Count; i++)
            {
                if (ReferenceEquals(entries[i].body, body))
                {
                    entries[i].Refresh();
                }
            }
        }

        private static void StopInto(Rigidbody2D body, Vector2 n)
        {
            // n points from the obstacle towards the body.
            Vector2 v = body.velocity;
            float vn = Geometry2D.Dot(v, n);
            if (vn < 0f)
            {
                body.velocity = Geometry2D.Sub(v, Geometry2D.Mul(n, vn));
            }
        }

        private static void Resolve(List<Entry> entries, float dt)
        {
            for (int iteration = 0; iteration < 4; iteration++)
            {
                bool moved = false;
                for (int i = 0; i < entries.Count; i++)
                {
                    Entry a = entries[i];
                    if (a.collider.isTrigger)
                    {
                        continue;
                    }
                    for (int j = i + 1; j < entries.Count; j++)
                    {
                        Entry b = entries[j];
                        if (b.collider.isTrigger)
                        {
                            continue;
                        }
                        bool dynA = IsDynamic(a.body);
                        bool dynB = IsDynamic(b.body);
                        if (!dynA && !dynB)
                        {
                            continue;
                        }
                        if (!AabbOverlap(a.min, a.max, b.min, b.max, 0f) || !CanInteract(a.collider, b.collider))
                        {
                            continue;
                        }
                        Pair key = new Pair(a.collider, b.collider);
                        bool platformIsA;
                        PlatformEffector2D effector = OneWay(a, b, out platformIsA);
                        Vector2 n;
                        float depth;
                        if (effector != null)
                        {
                            Entry platform = platformIsA ? a : b;
                            Entry other = platformIsA ? b : a;
                            Vector2 na, pa, pb;
                            if (ShapeDistance(platform.hulls, other.hulls, out na, out pa, out pb) >= -Slop)
                            {
                                continue;
                            }
                            if (!OneWaySolid(key, effector, platform, other, dt))
                            {
                                continue;
                            }
                            Vector2 up = effector.SurfaceUp;
                            float pmin, pmax, omin, omax;
                            Project(platform.hulls, up, out pmin, out pmax);
                            Project(other.hulls, up, out omin, out omax);
                            depth = pmax - omin;
                            n = platformIsA ? up : Geometry2D.Mul(up, -1f);
                        }
                        else
                        {
                            Vector2 pa, pb;
                            float d = ShapeDistance(a.hulls, b.hulls, out n, out pa, out pb);
                            depth = -d;
                        }
                        if (depth <= Slop)
                        {
                            continue;
                        }
                        // n points from a to b.
                        if (dynA && dynB)
                        {
                            // Box2D in Unity solves contacts with mass, friction, bounciness and
                            // spin. This stub only pushes overlapping shapes apart along the
                            // normal and removes the velocity into the obstacle. Two dynamic
                            // bodies each move half the depth whatever their masses. Sideways
                            // velocity is left alone, so bodies never bounce, slow by friction or
                            // start turning on impact.
                            MoveBody(a.body, Geometry2D.Mul(n, -depth * 0.5f), entries);
                            MoveBody(b.body, Geometry2D.Mul(n, depth * 0.5f), entries);
                        }
                        else if (dynA)
                        {
                            MoveBody(a.body, Geometry2D.Mul(n, -depth), entries);
                        }
                        else
                        {
                            MoveBody(b.body, Geometry2D.Mul(n, depth), entries);
                        }
                        if (dynA)
                        {
                            StopInto(a.body, Geometry2D.Mul(n, -1f));
                        }
                        if (dynB)
                        {
                            StopInto(b.body, n);
                        }
                        moved = true;
                    }
                }
                if (!moved)
                {
                    break;
                }
            }
        }

        private static void UpdateContacts(List<Entry> entries)
        {
            Dictionary<Pair, Contact> now = new Dictionary<Pair, Contact>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if (a.body == null && b.body == null)
                    {
                        continue;
                    }
                    if (!AabbOverlap(a.min, a.max, b.min, b.max, ContactDistance) || !CanInteract(a.collider, b.collider))
                    {
                        continue;
                    }
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    if (!trigger && !IsDynamic(a.body) && !IsDynamic(b.body))
                    {
                        continue;
                    }
                    Vector2 n, pa, pb;
                    float d = ShapeDistance(a.hulls, b.hulls, out n, out pa, out pb);
                    Pair key = new Pair(a.collider, b.collider);
                    bool touching = trigger ? d < 0f : d <= ContactDistance;
                    if (touching && !trigger)
                    {
                        bool platformIsA;
                        PlatformEffector2D effector = OneWay(a, b, out platformIsA);
                        if (effector != null)
                        {
                            bool solid;
                            if (oneWaySolid.TryGetValue(key, out solid))
                            {
                                touching = solid;
                            }
                            else
                            {
                                Vector2 toOther = platformIsA ? n : Geometry2D.Mul(n, -1f);
                                float cosHalf = MathF.Cos(effector.surfaceArc * 0.5f * MathF.PI / 180f);
                                touching = Geometry2D.Dot(toOther, effector.SurfaceUp) >= cosHalf - 1e-4f;
                            }
                        }
                    }
                    if (!touching)
                    {
                        continue;
                    }
                    Contact c = new Contact();
                    bool aFirst = ReferenceEquals(key.a, a.collider);
                    c.a = key.a;
                    c.b = key.b;
                    c.trigger = trigger;
                    c.point = new Vector2((pa.x + pb.x) * 0.5f, (pa.y + pb.y) * 0.5f);
                    c.normal = aFirst ? n : Geometry2D.Mul(n, -1f);
                    c.separation = d;
                    c.velocityA = VelocityOf(key.a.attachedRigidbody);
                    c.velocityB = VelocityOf(key.b.attachedRigidbody);
                    now[key] = c;
                }
            }
            // One-way answers last while the pair stays in touch.
            List<Pair> stale = new List<Pair>();
            foreach (Pair p in oneWaySolid.Keys)
            {
                if (now.ContainsKey(p))
                {
                    continue;
                }
                if (p.a == null || p.b == null || !p.a.IsLive || !p.b.IsLive)
                {
                    stale.Add(p);
                    continue;
                }
                ColliderDistance2D d = Distance(p.a, p.b);
                if (!d.valid || d.dist > ContactDistance)
                {
                    stale.Add(p);
                }
            }
            for (int i = 0; i < stale.Count; i++)
            {
                oneWaySolid.Remove(stale[i]);
            }

            Dictionary<Pair, Contact> before = contacts;
            contacts = now;
            List<KeyValuePair<Contact, string>> events = new List<KeyValuePair<Contact, string>>();
            foreach (KeyValuePair<Pair, Contact> kv in now)
            {
                events.Add(new KeyValuePair<Contact, string>(kv.Value, before.ContainsKey(kv.Key) ? "Stay2D" : "Enter2D"));
            }
            foreach (KeyValuePair<Pair, Contact> kv in before)
            {
                if (!now.ContainsKey(kv.Key))
                {
                    events.Add(new KeyValuePair<Contact, string>(kv.Value, "Exit2D"));
                }
            }
            for (int i = 0; i < events.Count; i++)
            {
                Dispatch(events[i].Key, events[i].Value);
            }
        }

        private static Vector2 VelocityOf(Rigidbody2D body)
        {
            if (body == null)
            {
                return new Vector2(0f, 0f);
            }
            Vector2 v;
            return stepVelocity.TryGetValue(body, out v) ? v : body.velocity;
        }

        private static void Dispatch(Contact c, string phase)
        {
            if (c.trigger)
            {
                string message = "OnTrigger" + phase;
                SendToSide(c.a, message, c.b);
                SendToSide(c.b, message, c.a);
            }
            else
            {
                string message = "OnCollision" + phase;
                SendToSide(c.a, message, MakeCollision(c, false));
                SendToSide(c.b, message, MakeCollision(c, true));
            }
        }

        private static Collision2D MakeCollision(Contact c, bool ownIsB)
        {
            Collision2D col = new Collision2D();
            col.ownCollider = ownIsB ? c.b : c.a;
            col.incomingCollider = ownIsB ? c.a : c.b;
            ContactPoint2D p = MakePoint(c, ownIsB);
            // Each collision here carries a single contact point, midway between the two closest
            // points. In Unity, a face-to-face contact between polygons can report two points.
            col.contactPoints = new ContactPoint2D[] { p };
            col.relative = p.contactRelativeVelocity;
            return col;
        }

        private static void SendToSide(Collider2D own, string message, object argument)
        {
            if (own == null)
            {
                return;
            }
            GameObject go = own.gameObject;
            Send(go, message, argument);
            Rigidbody2D body = own.attachedRigidbody;
            if (body != null && !ReferenceEquals(body.gameObject, go))
            {
                Send(body.gameObject, message, argument);
            }
        }

        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        /// <summary>Calls a message method by name on every script of the object (disabled ones too, as the engine does).</summary>
        internal static void Send(GameObject go, string message, object argument)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            MonoBehaviour[] scripts = go.GetComponents<MonoBehaviour>();
            for (int i = 0; i < scripts.Length; i++)
            {
                MonoBehaviour script = scripts[i];
                if (script == null)
                {
                    continue;
                }
                MethodInfo method = Find(script.GetType(), message, argument);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    object result = method.Invoke(script, method.GetParameters().Length == 0 ? null : new object[] { argument });
                    IEnumerator routine = result as IEnumerator;
                    if (routine != null)
                    {
                        script.StartCoroutine(routine);
                    }
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static MethodInfo Find(Type type, string message, object argument)
        {
            string key = type.FullName + ":" + message;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != message)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && argument != null && ps[0].ParameterType.IsInstanceOfType(argument)))
                    {
                        found = m;
                        if (ps.Length == 1)
                        {
                            break;
                        }
                    }
                }
            }
            methodCache[key] = found;
            return found;
        }
    }
}
