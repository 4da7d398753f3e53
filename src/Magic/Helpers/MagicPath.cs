/*
 * Orders positions along a polyline of vertices, where a higher index means farther along the
 * path. Nearest and farthest vertices come from squared-distance scans. IsFartherOnPath compares
 * the indices of the two nearest vertices; when both positions share one, it uses IsPointAfter's
 * bisector test and then projections onto the adjoining segment. ClosestPointBehind,
 * ClosestIndexBehind and ClosestPointAfter step one vertex back or forward from the nearest one,
 * clamped to the path ends.
 */
using JetBrains.Annotations;

using System.Collections.Generic;

using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicPath
    {
        /// <summary>
        /// Squared distances order points the same as true distances without a square root. The
        /// strict test keeps the lowest index on ties, and an empty array returns -1.
        /// </summary>
        public static int GetIndexOfClosest(Vector2[] pathPoints, Vector2 point)
        {
            int index = -1;
            float minDist = float.MaxValue;
            float newDist;
            for (int i = 0; i < pathPoints.Length; i++)
            {
                newDist = (pathPoints[i] - point).sqrMagnitude;
                if (newDist < minDist)
                {
                    minDist = newDist;
                    index = i;
                }
            }
            return index;
        }

        public static int GetIndexOfClosest(List<Vector2> pathPoints, Vector2 point)
        {
            int index = -1;
            float minDist = float.MaxValue;
            float newDist;
            for (int i = 0; i < pathPoints.Count; i++)
            {
                newDist = (pathPoints[i] - point).sqrMagnitude;
                if (newDist < minDist)
                {
                    minDist = newDist;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Squared distances are never negative, so the first element always beats float.MinValue.
        /// An empty input returns -1.
        /// </summary>
        public static int GetIndexOfFarthest(Vector2[] pathPoints, Vector2 point)
        {
            int index = -1;
            float maxDist = float.MinValue;
            float newDist;
            for (int i = 0; i < pathPoints.Length; i++)
            {
                newDist = (pathPoints[i] - point).sqrMagnitude;
                if (newDist > maxDist)
                {
                    maxDist = newDist;
                    index = i;
                }
            }
            return index;
        }

        public static int GetIndexOfFarthest(List<Vector2> pathPoints, Vector2 point)
        {
            int index = -1;
            float maxDist = float.MinValue;
            float newDist;
            for (int i = 0; i < pathPoints.Count; i++)
            {
                newDist = (pathPoints[i] - point).sqrMagnitude;
                if (newDist > maxDist)
                {
                    maxDist = newDist;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// True when first lies farther along than second. Different nearest vertices decide by
        /// index alone, so indices 3 and 1 give true.
        /// </summary>
        public static bool IsFartherOnPath(Vector2[] pathPoints, Vector2 first, Vector2 second)
        {
            int firstIndex = GetIndexOfClosest(pathPoints, first);
            int secondIndex = GetIndexOfClosest(pathPoints, second);

            if (firstIndex == secondIndex)
            {
                if (pathPoints.Length <= 1)
                {
                    return false;
                }
                bool firstAfter = IsPointAfter(pathPoints, firstIndex, first);
                bool secondAfter = IsPointAfter(pathPoints, firstIndex, second);
                // If one position is past the vertex and the other is before it, the one past it
                // is farther.
                if (firstAfter != secondAfter)
                {
                    return firstAfter;
                }

                Vector2 up = first - pathPoints[firstIndex];
                Vector2 down = second - pathPoints[firstIndex];

                // Both positions are on one side, so each offset is projected onto the adjoining
                // segment. Forward of the vertex, the larger projection is farther; behind it, the
                // direction points back, so the smaller projection is farther. IsPointAfter calls
                // index 0 after and the last index before, so the neighbour used here always
                // exists.
                if (firstAfter)
                {
                    Vector2 dir = pathPoints[firstIndex + 1] - pathPoints[firstIndex];
                    return (Vector2.Dot(up, dir.normalized) > Vector2.Dot(down, dir.normalized));
                }
                else
                {
                    Vector2 dir = pathPoints[firstIndex - 1] - pathPoints[firstIndex];
                    return (Vector2.Dot(up, dir.normalized) < Vector2.Dot(down, dir.normalized));
                }
            }
            else
            {
                return (firstIndex > secondIndex);
            }
        }

        /// <summary>
        /// Returns the nearest vertex, not a projection onto a segment; an empty array makes the -1
        /// index throw.
        /// </summary>
        public static Vector2 ClosestPositionOnPath(Vector2[] pathPoints, Vector2 point)
        {
            return pathPoints[GetIndexOfClosest(pathPoints, point)];
        }

        public static Vector2 ClosestPoint(Vector2[] pathPoints, Vector2 point)
        {
            return pathPoints[GetIndexOfClosest(pathPoints, point)];
        }

        /// <summary>
        /// The vertex itself has a zero offset, so it counts as farther only when pointParam lies
        /// before it. Stepping back therefore yields the vertex at or before pointParam, clamped at
        /// 0.
        /// </summary>
        public static Vector2 ClosestPointBehind(Vector2[] pathPoints, Vector2 pointParam)
        {
            int closestIndex = GetIndexOfClosest(pathPoints, pointParam);
            Vector2 closest = pathPoints[closestIndex];

            if (IsFartherOnPath(pathPoints, closest, pointParam))
            {
                closestIndex = Mathf.Max(0, closestIndex - 1);
                closest = pathPoints[closestIndex];
            }
            return closest;
        }

        public static int ClosestIndexBehind(Vector2[] pathPoints, Vector2 pointParam)
        {
            int closestIndex = GetIndexOfClosest(pathPoints, pointParam);
            Vector2 closest = pathPoints[closestIndex];

            if (IsFartherOnPath(pathPoints, closest, pointParam))
            {
                closestIndex = Mathf.Max(0, closestIndex - 1);
            }
            return closestIndex;
        }

        public static Vector2 ClosestPointAfter(Vector2[] pathPoints, Vector2 pointParam)
        {
            int closestIndex = GetIndexOfClosest(pathPoints, pointParam);
            Vector2 closest = pathPoints[closestIndex];

            // Steps forward unless the nearest vertex already lies past pointParam, clamped to the
            // last index.
            if (!IsFartherOnPath(pathPoints, closest, pointParam))
            {
                closestIndex = Mathf.Min(pathPoints.Length - 1, closestIndex + 1);
                closest = pathPoints[closestIndex];
            }
            return closest;
        }

        /// <summary>
        /// For the path (0,0),(1,0),(1,1) at index 1, the bisector is (-0.5,0.5). Point (1.2,0.5)
        /// leaves a perpendicular offset (0.35,0.35) whose dot with (0,1) is 0.35, so it is after.
        /// Point (0.5,-0.1) gives -0.3, so it is before.
        /// </summary>
        private static bool IsPointAfter(Vector2[] pathPoints, int index, Vector2 point)
        {
            if (index <= 0)
            {
                return true;
            }
            if (index >= pathPoints.Length - 1)
            {
                return false;
            }
            Vector2 FarthestClosextPos = pathPoints[index];
            Vector2 nextPos = pathPoints[index + 1];
            Vector2 prevPos = pathPoints[index - 1];

            Vector2 desiredDir = (nextPos - FarthestClosextPos);
            Vector2 prev = (prevPos - FarthestClosextPos);
            desiredDir.Normalize();
            prev.Normalize();
            Vector2 interpolatedPrevToNextDir = (prev - desiredDir);
            // Halfway between the unit directions to the next and previous vertex, which is the
            // angle bisector at this vertex.
            Vector2 idealDir = desiredDir + (interpolatedPrevToNextDir * 0.5f);

            Vector2 normal = GetNormalGoingThroughPoint(FarthestClosextPos, idealDir + FarthestClosextPos, point);

            float dot = Vector2.Dot(normal, desiredDir);
            return (dot >= 0);
        }

        private static Vector2 GetNormalGoingThroughPoint(Vector2 A, Vector2 B, Vector2 P)
        {
            Vector2 AP = P - A;
            Vector2 AB = B - A;

            Vector2 orthoLine = (Vector2.Dot(AP, AB.normalized) * AB.normalized);

            return AP - orthoLine;
        }
    }
}
