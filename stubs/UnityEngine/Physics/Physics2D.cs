// Stand-in for the engine's Physics2D queries and settings, answered from the colliders' shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static readonly int[] layerMasks = CreateMasks();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;
        public static bool autoSimulation { get; set; } = true;

        static Physics2D()
        {
            EngineHost.ResetHooks += ResetSettings;
        }

        // EngineHost.Reset: the settings go back to the engine's defaults.
        private static void ResetSettings()
        {
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            queriesStartInColliders = true;
            autoSimulation = true;
            for (int i = 0; i < 32; i++)
            {
                layerMasks[i] = -1;
            }
        }

        private static int[] CreateMasks()
        {
            int[] masks = new int[32];
            for (int i = 0; i < 32; i++)
            {
                masks[i] = -1;
            }
            return masks;
        }

        /// <summary>Runs one physics step by hand (integration, push-out, contacts and their messages).</summary>
        public static bool Simulate(float step)
        {
            PhysicsWorld2D.Step(step);
            return true;
        }

        // ------------------------------------------------------------ layers and pairs

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            IgnoreLayerCollision(layer1, layer2, true);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                throw new ArgumentOutOfRangeException("layer1", "Layer numbers must be between 0 and 31.");
            }
            if (ignore)
            {
                layerMasks[layer1] &= ~(1 << layer2);
                layerMasks[layer2] &= ~(1 << layer1);
            }
            else
            {
                layerMasks[layer1] |= 1 << layer2;
                layerMasks[layer2] |= 1 << layer1;
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                return false;
            }
            return (layerMasks[layer1] & (1 << layer2)) == 0;
        }

        public static int GetLayerCollisionMask(int layer)
        {
            return layer >= 0 && layer < 32 ? layerMasks[layer] : 0;
        }

        public static void SetLayerCollisionMask(int layer, int layerMask)
        {
            if (layer < 0 || layer > 31)
            {
                throw new ArgumentOutOfRangeException("layer", "Layer numbers must be between 0 and 31.");
            }
            for (int other = 0; other < 32; other++)
            {
                bool collide = (layerMask & (1 << other)) != 0;
                if (collide)
                {
                    layerMasks[layer] |= 1 << other;
                    layerMasks[other] |= 1 << layer;
                }
                else
                {
                    layerMasks[layer] &= ~(1 << other);
                    layerMasks[other] &= ~(1 << layer);
                }
            }
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null)
            {
                throw new ArgumentNullException(collider1 == null ? "collider1" : "collider2");
            }
            PhysicsWorld2D.SetIgnore(collider1, collider2, ignore);
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            if (collider1 == null || collider2 == null)
            {
                return false;
            }
            return PhysicsWorld2D.GetIgnore(collider1, collider2);
        }

        // ------------------------------------------------------------ collider pairs

        public static ColliderDistance2D Distance(Collider2D colliderA, Collider2D colliderB)
        {
            return PhysicsWorld2D.Distance(colliderA, colliderB);
        }

        public static bool IsTouching(Collider2D collider1, Collider2D collider2)
        {
            return PhysicsWorld2D.Touching(collider1, collider2);
        }

        public static bool IsTouchingLayers(Collider2D collider)
        {
            return IsTouchingLayers(collider, AllLayers);
        }

        public static bool IsTouchingLayers(Collider2D collider, int layerMask)
        {
            if (collider == null || !collider.IsLive)
            {
                return false;
            }
            List<Collider2D> live = PhysicsWorld2D.LiveColliders();
            for (int i = 0; i < live.Count; i++)
            {
                Collider2D other = live[i];
                if ((layerMask & (1 << other.Layer)) != 0 && PhysicsWorld2D.Touching(collider, other))
                {
                    return true;
                }
            }
            return false;
        }

        // ------------------------------------------------------------ filters

        private static ContactFilter2D Filter(int layerMask, float minDepth, float maxDepth)
        {
            ContactFilter2D filter = new ContactFilter2D();
            filter.useTriggers = queriesHitTriggers;
            filter.SetLayerMask(layerMask);
            if (!float.IsNegativeInfinity(minDepth) || !float.IsPositiveInfinity(maxDepth))
            {
                filter.SetDepth(minDepth, maxDepth);
            }
            return filter;
        }

        private static RaycastHit2D First(List<RaycastHit2D> hits)
        {
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        private static List<Hull2D> Circle(Vector2 center, float radius)
        {
            return new List<Hull2D> { new Hull2D(new Vector2[] { center }, Math.Abs(radius)) };
        }

        private static List<Hull2D> Box(Vector2 center, Vector2 size, float angle)
        {
            float a = angle * (MathF.PI / 180f);
            float c = MathF.Cos(a);
            float s = MathF.Sin(a);
            float hx = Math.Abs(size.x) * 0.5f;
            float hy = Math.Abs(size.y) * 0.5f;
            Vector2[] v = new Vector2[4];
            float[] xs = { -hx, hx, hx, -hx };
            float[] ys = { -hy, -hy, hy, hy };
            for (int i = 0; i < 4; i++)
            {
                v[i] = new Vector2(center.x + xs[i] * c - ys[i] * s, center.y + xs[i] * s + ys[i] * c);
            }
            return new List<Hull2D> { new Hull2D(v, 0f) };
        }

        private static RaycastHit2D[] ToArray(List<RaycastHit2D> hits)
        {
            return hits.ToArray();
        }

        // ------------------------------------------------------------ raycasts

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return Raycast(origin, direction, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth)
        {
            return Raycast(origin, direction, distance, layerMask, minDepth, float.PositiveInfinity);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return First(PhysicsWorld2D.Cast(origin, null, direction, distance, Filter(layerMask, minDepth, maxDepth), null));
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            return RaycastAll(origin, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return ToArray(PhysicsWorld2D.Cast(origin, null, direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results)
        {
            return RaycastNonAlloc(origin, direction, results, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance)
        {
            return RaycastNonAlloc(origin, direction, results, distance, DefaultRaycastLayers);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return PhysicsWorld2D.CopyHits(PhysicsWorld2D.Cast(origin, null, direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null), results);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end)
        {
            return Linecast(start, end, DefaultRaycastLayers);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            Vector2 d = Geometry2D.Sub(end, start);
            return Raycast(start, d, Geometry2D.Length(d), layerMask);
        }

        // ------------------------------------------------------------ circle casts

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction)
        {
            return CircleCast(origin, radius, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            return CircleCast(origin, radius, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return First(PhysicsWorld2D.Cast(origin, Circle(origin, radius), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return ToArray(PhysicsWorld2D.Cast(origin, Circle(origin, radius), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            return CircleCastAll(origin, radius, direction, distance, DefaultRaycastLayers);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return PhysicsWorld2D.CopyHits(PhysicsWorld2D.Cast(origin, Circle(origin, radius), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null), results);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance)
        {
            return CircleCastNonAlloc(origin, radius, direction, results, distance, DefaultRaycastLayers);
        }

        // ------------------------------------------------------------ box casts

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            return First(PhysicsWorld2D.Cast(origin, Box(origin, size, angle), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance)
        {
            return BoxCast(origin, size, angle, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            return ToArray(PhysicsWorld2D.Cast(origin, Box(origin, size, angle), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance)
        {
            return BoxCastAll(origin, size, angle, direction, distance, DefaultRaycastLayers);
        }

        // ------------------------------------------------------------ overlaps

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return OverlapPoint(point, DefaultRaycastLayers);
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            List<Collider2D> found = PhysicsWorld2D.OverlapShape(new List<Hull2D> { new Hull2D(new Vector2[] { point }, 0f) }, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity));
            return found.Count > 0 ? found[0] : null;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius)
        {
            return OverlapCircle(point, radius, DefaultRaycastLayers);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            List<Collider2D> found = PhysicsWorld2D.OverlapShape(Circle(point, radius), Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity));
            return found.Count > 0 ? found[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return OverlapCircleAll(point, radius, DefaultRaycastLayers);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return PhysicsWorld2D.OverlapShape(Circle(point, radius), Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity)).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            return Copy(PhysicsWorld2D.OverlapShape(Circle(point, radius), Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity)), results);
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results)
        {
            return OverlapCircleNonAlloc(point, radius, results, DefaultRaycastLayers);
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            List<Collider2D> found = PhysicsWorld2D.OverlapShape(Box(point, size, angle), Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity));
            return found.Count > 0 ? found[0] : null;
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle)
        {
            return OverlapBox(point, size, angle, DefaultRaycastLayers);
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            return PhysicsWorld2D.OverlapShape(Box(point, size, angle), Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity)).ToArray();
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle)
        {
            return OverlapBoxAll(point, size, angle, DefaultRaycastLayers);
        }

        private static int Copy(List<Collider2D> found, Collider2D[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++)
            {
                results[i] = found[i];
            }
            return n;
        }
    }
}
