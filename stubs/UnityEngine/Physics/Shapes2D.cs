// Stand-in for the engine's 2D physics geometry (Box2D inside Unity; the real one can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A convex piece of a collider in world space: 1 point (circle), 2 points (capsule/edge segment)
    // or a counter-clockwise convex polygon, grown by a radius.
    internal sealed class Hull2D
    {
        public Vector2[] v;
        public float r;

        public Hull2D(Vector2[] v, float r)
        {
            this.v = v;
            this.r = r;
        }

        public int Count
        {
            get { return v.Length; }
        }

        public void GetAabb(out Vector2 min, out Vector2 max)
        {
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            for (int i = 0; i < v.Length; i++)
            {
                x0 = Math.Min(x0, v[i].x);
                y0 = Math.Min(y0, v[i].y);
                x1 = Math.Max(x1, v[i].x);
                y1 = Math.Max(y1, v[i].y);
            }
            min = new Vector2(x0 - r, y0 - r);
            max = new Vector2(x1 + r, y1 + r);
        }
    }

    internal static class Geometry2D
    {
        public const float Epsilon = 1e-6f;

        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        public static float Length(Vector2 a)
        {
            return MathF.Sqrt(a.x * a.x + a.y * a.y);
        }

        public static Vector2 Normalize(Vector2 a)
        {
            float l = Length(a);
            return l > Epsilon ? new Vector2(a.x / l, a.y / l) : new Vector2(0f, 0f);
        }

        public static Vector2 Add(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 Sub(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 Mul(Vector2 a, float s)
        {
            return new Vector2(a.x * s, a.y * s);
        }

        public static float SignedArea(IList<Vector2> p)
        {
            float a = 0f;
            for (int i = 0; i < p.Count; i++)
            {
                Vector2 p0 = p[i];
                Vector2 p1 = p[(i + 1) % p.Count];
                a += p0.x * p1.y - p1.x * p0.y;
            }
            return a * 0.5f;
        }

        // Makes a list of points counter-clockwise (for polygons of 3 or more points).
        public static Vector2[] Ccw(Vector2[] p)
        {
            if (p.Length >= 3 && SignedArea(p) < 0f)
            {
                Vector2[] q = new Vector2[p.Length];
                for (int i = 0; i < p.Length; i++)
                {
                    q[i] = p[p.Length - 1 - i];
                }
                return q;
            }
            return p;
        }

        public static bool IsConvex(Vector2[] p)
        {
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = p[i];
                Vector2 b = p[(i + 1) % p.Length];
                Vector2 c = p[(i + 2) % p.Length];
                if (Cross(Sub(b, a), Sub(c, b)) < -Epsilon)
                {
                    return false;
                }
            }
            return true;
        }

        // Splits a simple polygon into convex pieces (triangles by ear clipping unless already convex).
        public static void Decompose(Vector2[] path, float radius, List<Hull2D> output)
        {
            if (path == null || path.Length == 0)
            {
                return;
            }
            if (path.Length < 3)
            {
                output.Add(new Hull2D((Vector2[])path.Clone(), radius));
                return;
            }
            Vector2[] p = Ccw(path);
            // A convex path becomes one hull whatever its vertex count. Unity's Box2D caps a
            // polygon shape at eight vertices and splits larger convex paths into several shapes.
            if (IsConvex(p))
            {
                output.Add(new Hull2D(p, radius));
                return;
            }
            List<Vector2> rest = new List<Vector2>(p);
            int guard = rest.Count * rest.Count + 10;
            while (rest.Count > 3 && guard-- > 0)
            {
                bool clipped = false;
                for (int i = 0; i < rest.Count; i++)
                {
                    Vector2 a = rest[(i + rest.Count - 1) % rest.Count];
                    Vector2 b = rest[i];
                    Vector2 c = rest[(i + 1) % rest.Count];
                    if (Cross(Sub(b, a), Sub(c, b)) <= Epsilon)
                    {
                        continue;
                    }
                    bool ear = true;
                    for (int j = 0; j < rest.Count && ear; j++)
                    {
                        Vector2 q = rest[j];
                        if (q == a || q == b || q == c)
                        {
                            continue;
                        }
                        if (InTriangle(q, a, b, c))
                        {
                            ear = false;
                        }
                    }
                    if (ear)
                    {
                        output.Add(new Hull2D(new Vector2[] { a, b, c }, radius));
                        rest.RemoveAt(i);
                        clipped = true;
                        break;
                    }
                }
                if (!clipped)
                {
                    break;
                }
            }
            if (rest.Count >= 3)
            {
                output.Add(new Hull2D(Ccw(rest.ToArray()), radius));
            }
        }

        static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            return Cross(Sub(b, a), Sub(p, a)) >= 0f && Cross(Sub(c, b), Sub(p, b)) >= 0f && Cross(Sub(a, c), Sub(p, c)) >= 0f;
        }

        // Convex hull of a point set (monotone chain), counter-clockwise.
        public static Vector2[] ConvexHull(List<Vector2> pts)
        {
            if (pts.Count <= 2)
            {
                return pts.ToArray();
            }
            pts.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            Vector2[] h = new Vector2[pts.Count * 2];
            int k = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                while (k >= 2 && Cross(Sub(h[k - 1], h[k - 2]), Sub(pts[i], h[k - 2])) <= Epsilon)
                {
                    k--;
                }
                h[k++] = pts[i];
            }
            for (int i = pts.Count - 2, t = k + 1; i >= 0; i--)
            {
                while (k >= t && Cross(Sub(h[k - 1], h[k - 2]), Sub(pts[i], h[k - 2])) <= Epsilon)
                {
                    k--;
                }
                h[k++] = pts[i];
            }
            int n = Math.Max(1, k - 1);
            Vector2[] result = new Vector2[n];
            Array.Copy(h, result, n);
            return result;
        }

        public static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = Sub(b, a);
            float l2 = Dot(ab, ab);
            if (l2 < Epsilon * Epsilon)
            {
                return a;
            }
            float t = Math.Clamp(Dot(Sub(p, a), ab) / l2, 0f, 1f);
            return Add(a, Mul(ab, t));
        }

        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 hit)
        {
            hit = a;
            Vector2 r = Sub(b, a);
            Vector2 s = Sub(d, c);
            float den = Cross(r, s);
            if (Math.Abs(den) < Epsilon)
            {
                return false;
            }
            Vector2 ca = Sub(c, a);
            float t = Cross(ca, s) / den;
            float u = Cross(ca, r) / den;
            if (t < 0f || t > 1f || u < 0f || u > 1f)
            {
                return false;
            }
            hit = Add(a, Mul(r, t));
            return true;
        }

        // Closest points between two segments (points are degenerate segments).
        public static float SegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 pa, out Vector2 pb)
        {
            Vector2 hit;
            if (SegmentsCross(a, b, c, d, out hit))
            {
                pa = hit;
                pb = hit;
                return 0f;
            }
            float best = float.MaxValue;
            pa = a;
            pb = c;
            Vector2 q = ClosestOnSegment(a, c, d);
            float dist = Length(Sub(a, q));
            if (dist < best)
            {
                best = dist; pa = a; pb = q;
            }
            q = ClosestOnSegment(b, c, d);
            dist = Length(Sub(b, q));
            if (dist < best)
            {
                best = dist; pa = b; pb = q;
            }
            q = ClosestOnSegment(c, a, b);
            dist = Length(Sub(c, q));
            if (dist < best)
            {
                best = dist; pa = q; pb = c;
            }
            q = ClosestOnSegment(d, a, b);
            dist = Length(Sub(d, q));
            if (dist < best)
            {
                best = dist; pa = q; pb = d;
            }
            return best;
        }

        static bool InsideCore(Hull2D h, Vector2 p)
        {
            if (h.v.Length < 3)
            {
                return false;
            }
            for (int i = 0; i < h.v.Length; i++)
            {
                Vector2 a = h.v[i];
                Vector2 b = h.v[(i + 1) % h.v.Length];
                if (Cross(Sub(b, a), Sub(p, a)) < -Epsilon)
                {
                    return false;
                }
            }
            return true;
        }

        // Distance between the cores (radius ignored); 0 when the cores overlap.
        public static float CoreDistance(Hull2D a, Hull2D b, out Vector2 pa, out Vector2 pb)
        {
            pa = a.v[0];
            pb = b.v[0];
            if (InsideCore(b, a.v[0]) || InsideCore(a, b.v[0]))
            {
                pa = InsideCore(b, a.v[0]) ? a.v[0] : b.v[0];
                pb = pa;
                return 0f;
            }
            float best = float.MaxValue;
            int na = a.v.Length == 1 ? 1 : a.v.Length;
            int nb = b.v.Length == 1 ? 1 : b.v.Length;
            for (int i = 0; i < na; i++)
            {
                Vector2 a0 = a.v[i];
                Vector2 a1 = a.v[(i + 1) % a.v.Length];
                for (int j = 0; j < nb; j++)
                {
                    Vector2 b0 = b.v[j];
                    Vector2 b1 = b.v[(j + 1) % b.v.Length];
                    Vector2 qa, qb;
                    float d = SegmentDistance(a0, a1, b0, b1, out qa, out qb);
                    if (d < best)
                    {
                        best = d;
                        pa = qa;
                        pb = qb;
                    }
                }
            }
            return best;
        }

        static void Project(Hull2D h, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < h.v.Length; i++)
            {
                float d = Dot(h.v[i], axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
            min -= h.r;
            max += h.r;
        }

        static void TryAxis(Hull2D a, Hull2D b, Vector2 axis, ref float bestDepth, ref Vector2 bestAxis)
        {
            if (Dot(axis, axis) < Epsilon)
            {
                return;
            }
            float amin, amax, bmin, bmax;
            Project(a, axis, out amin, out amax);
            Project(b, axis, out bmin, out bmax);
            float d1 = amax - bmin; // push b along +axis
            float d2 = bmax - amin; // push b along -axis
            if (d1 < bestDepth)
            {
                bestDepth = d1;
                bestAxis = axis;
            }
            if (d2 < bestDepth)
            {
                bestDepth = d2;
                bestAxis = Mul(axis, -1f);
            }
        }

        static void EdgeAxes(Hull2D h, Hull2D a, Hull2D b, ref float bestDepth, ref Vector2 bestAxis)
        {
            if (h.v.Length < 2)
            {
                return;
            }
            int n = h.v.Length == 2 ? 1 : h.v.Length;
            for (int i = 0; i < n; i++)
            {
                Vector2 e = Sub(h.v[(i + 1) % h.v.Length], h.v[i]);
                TryAxis(a, b, Normalize(new Vector2(e.y, -e.x)), ref bestDepth, ref bestAxis);
            }
        }

        // Signed distance from hull a to hull b: the normal points from a to b, pointB = pointA + normal * distance.
        public static float Distance(Hull2D a, Hull2D b, out Vector2 normal, out Vector2 pointA, out Vector2 pointB)
        {
            Vector2 ca, cb;
            float core = CoreDistance(a, b, out ca, out cb);
            if (core > 1e-4f)
            {
                normal = Mul(Sub(cb, ca), 1f / core);
                pointA = Add(ca, Mul(normal, a.r));
                pointB = Sub(cb, Mul(normal, b.r));
                return core - a.r - b.r;
            }
            // The cores overlap: the least push along the candidate axes.
            float depth = float.MaxValue;
            Vector2 axis = new Vector2(0f, 1f);
            EdgeAxes(a, a, b, ref depth, ref axis);
            EdgeAxes(b, a, b, ref depth, ref axis);
            if (a.v.Length == 1 && b.v.Length == 1)
            {
                Vector2 d = Sub(b.v[0], a.v[0]);
                if (Dot(d, d) < Epsilon)
                {
                    d = new Vector2(0f, 1f);
                }
                TryAxis(a, b, Normalize(d), ref depth, ref axis);
            }
            if (depth == float.MaxValue)
            {
                TryAxis(a, b, new Vector2(0f, 1f), ref depth, ref axis);
                TryAxis(a, b, new Vector2(1f, 0f), ref depth, ref axis);
            }
            normal = axis;
            pointA = Support(a, axis);
            pointB = Support(b, Mul(axis, -1f));
            return -depth;
        }

        public static Vector2 Support(Hull2D h, Vector2 dir)
        {
            int best = 0;
            float bd = float.MinValue;
            for (int i = 0; i < h.v.Length; i++)
            {
                float d = Dot(h.v[i], dir);
                if (d > bd)
                {
                    bd = d;
                    best = i;
                }
            }
            return Add(h.v[best], Mul(dir, h.r));
        }

        public static float PointDistance(Hull2D h, Vector2 p)
        {
            if (InsideCore(h, p))
            {
                return -h.r;
            }
            float best = float.MaxValue;
            int n = h.v.Length == 1 ? 1 : h.v.Length;
            for (int i = 0; i < n; i++)
            {
                Vector2 q = ClosestOnSegment(p, h.v[i], h.v[(i + 1) % h.v.Length]);
                best = Math.Min(best, Length(Sub(p, q)));
            }
            return best - h.r;
        }

        public static bool ContainsPoint(Hull2D h, Vector2 p)
        {
            if (h.v.Length < 3 && h.r <= 0f)
            {
                return false;
            }
            return PointDistance(h, p) <= 0f;
        }

        static bool RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            Vector2 s = Sub(b, a);
            float den = Cross(d, s);
            if (Math.Abs(den) < Epsilon)
            {
                return false;
            }
            Vector2 ao = Sub(a, o);
            t = Cross(ao, s) / den;
            float u = Cross(ao, d) / den;
            return t >= 0f && u >= -1e-5f && u <= 1f + 1e-5f;
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f;
            Vector2 m = Sub(o, c);
            float b = Dot(m, d);
            float cc = Dot(m, m) - r * r;
            float disc = b * b - cc;
            if (disc < 0f)
            {
                return false;
            }
            t = -b - MathF.Sqrt(disc);
            return t >= 0f;
        }

        // First entry of the ray o + d * t (d of unit length) into the hull. Starting inside gives t = 0.
        public static bool Ray(Vector2 o, Vector2 d, Hull2D h, out float t, out Vector2 normal, out bool startedInside)
        {
            t = 0f;
            normal = Mul(d, -1f);
            startedInside = ContainsPoint(h, o);
            if (startedInside)
            {
                return true;
            }
            float best = float.MaxValue;
            Vector2 bestNormal = normal;
            int n = h.v.Length;
            if (n >= 2)
            {
                for (int side = 0; side < (n == 2 ? 2 : 1); side++)
                {
                    for (int i = 0; i < (n == 2 ? 1 : n); i++)
                    {
                        Vector2 a = h.v[i];
                        Vector2 b = h.v[(i + 1) % n];
                        if (side == 1)
                        {
                            Vector2 tmp = a; a = b; b = tmp;
                        }
                        Vector2 e = Sub(b, a);
                        Vector2 nrm = Normalize(new Vector2(e.y, -e.x));
                        if (Dot(d, nrm) >= 0f)
                        {
                            continue;
                        }
                        float te;
                        if (RaySegment(o, d, Add(a, Mul(nrm, h.r)), Add(b, Mul(nrm, h.r)), out te) && te < best)
                        {
                            best = te;
                            bestNormal = nrm;
                        }
                    }
                }
            }
            if (h.r > 0f)
            {
                for (int i = 0; i < n; i++)
                {
                    float tc;
                    if (RayCircle(o, d, h.v[i], h.r, out tc) && tc < best)
                    {
                        best = tc;
                        bestNormal = Normalize(Sub(Add(o, Mul(d, tc)), h.v[i]));
                    }
                }
            }
            if (best == float.MaxValue)
            {
                return false;
            }
            t = best;
            normal = bestNormal;
            return true;
        }

        // The hull swept against: target grown by the moving shape (Minkowski difference), for casts.
        public static Hull2D Minkowski(Hull2D target, Hull2D moving, Vector2 movingOrigin)
        {
            if (moving.v.Length == 1)
            {
                Vector2 off = Sub(moving.v[0], movingOrigin);
                Vector2[] pts = new Vector2[target.v.Length];
                for (int i = 0; i < pts.Length; i++)
                {
                    pts[i] = Sub(target.v[i], off);
                }
                return new Hull2D(pts, target.r + moving.r);
            }
            List<Vector2> all = new List<Vector2>(target.v.Length * moving.v.Length);
            for (int i = 0; i < target.v.Length; i++)
            {
                for (int j = 0; j < moving.v.Length; j++)
                {
                    all.Add(Sub(target.v[i], Sub(moving.v[j], movingOrigin)));
                }
            }
            return new Hull2D(ConvexHull(all), target.r + moving.r);
        }
    }
}
