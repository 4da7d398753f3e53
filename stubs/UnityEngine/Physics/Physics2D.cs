// Stand-in for the engine's Physics2D queries and settings, answered from the colliders' shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics2D
    {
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

        // ------------------------------------------------------------ layers and pairs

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
            // Unity answers this from the contacts found at the last physics update. Here a pair
            // with no stored contact is measured from the colliders' present shapes, so a move
            // made since the last step counts at once.
            return PhysicsWorld2D.Touching(collider1, collider2);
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

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return First(PhysicsWorld2D.Cast(origin, null, direction, distance, Filter(layerMask, minDepth, maxDepth), null));
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return PhysicsWorld2D.CopyHits(PhysicsWorld2D.Cast(origin, null, direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null), results);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            Vector2 d = Geometry2D.Sub(end, start);
            return Raycast(start, d, Geometry2D.Length(d), layerMask);
        }

        // ------------------------------------------------------------ circle casts

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return First(PhysicsWorld2D.Cast(origin, Circle(origin, radius), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return ToArray(PhysicsWorld2D.Cast(origin, Circle(origin, radius), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return PhysicsWorld2D.CopyHits(PhysicsWorld2D.Cast(origin, Circle(origin, radius), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null), results);
        }

        // ------------------------------------------------------------ box casts

        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            return ToArray(PhysicsWorld2D.Cast(origin, Box(origin, size, angle), direction, distance, Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity), null));
        }

        // ------------------------------------------------------------ overlaps

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return PhysicsWorld2D.OverlapShape(Circle(point, radius), Filter(layerMask, float.NegativeInfinity, float.PositiveInfinity)).ToArray();
        }
    }
}
