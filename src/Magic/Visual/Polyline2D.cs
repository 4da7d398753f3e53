/*
 * Keeps a 2D polyline as control points in the object's local XY plane and returns either the raw
 * points or a Catmull-Rom smoothed curve, in local or world space. A null list is filled with a
 * default square by Start, which Reset and the minimalPoints setter also rely on. Every smoothed
 * query goes through GetPointsLocalSpace2D, which rewrites the resolution and loops fields that
 * SubdividedEdge then reads for each segment. Editing methods turn world positions into flattened
 * local ones, and TriggerChange notifies subscribers through HugeChange or MinorChange.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace Magic.Visual
{    
    [ExecuteInEditMode]
    public class PolyLine2D : MonoBehaviour {

        public bool    closed        = true;
        public bool    autoLock      = true;
        public int     smoothingLevel = 1;
        public float   resolution    = 0.5f;

        public List<Polyline2DPoint> points;

        /// <summary>
        /// Lower bound on the point count, enforced by RemovePoint and RemovePoints; the setter
        /// keeps it at 2 or more.
        /// </summary>
        private int _minimalPoints = 2;
        public bool editMode;


        public Action HugeChange;
        public Action MinorChange;

        public int minimalPoints 
        {
            get
            { 
                return _minimalPoints;
            }
            set
            {
                // Values below 2 are ignored. A missing or empty list is first rebuilt as the
                // default square, then midpoints are inserted until the minimum is met; going from
                // 4 to 6 points, both inserts fall between indices 2 and 3.
                if (value >= 2)
                {
                    _minimalPoints = value;
                    if (points == null || points.Count == 0) { points = null; Start(); }
                    while (points.Count < _minimalPoints)
                    {
                            InsertPoint(points.Count / 2, 0.5f);
                    }
                }      
            }
        }

        
        /// <summary>
        /// Clearing the list lets Start rebuild the default square; Unity also calls Reset when the
        /// component is reset in the editor.
        /// </summary>
        public void Reset()
        {
            points = null;
            Start();
        }

        public void Start()
        {
            // Only a null list gets the default; an existing list, even an empty one, is left as
            // it is.
            if (points != null) return;
            // The default is a square of side 10 centred on the local origin, listed clockwise
            // from the lower-left corner.
            float startSize = 5f;
            points = new List<Polyline2DPoint>();
            points.Add(new Polyline2DPoint() { localPosition = new Vector2(-startSize, -startSize) });
            points.Add(new Polyline2DPoint() { localPosition = new Vector2(-startSize, startSize) });
            points.Add(new Polyline2DPoint() { localPosition = new Vector2(startSize, startSize) });
            points.Add(new Polyline2DPoint() { localPosition = new Vector2(startSize, -startSize) });
        }

        public Vector3[] GetPointsWorldSpace()
        {
            if (points.Count == 0) Start();
            Vector3[] temp = new Vector3[points.Count];
            for (int i = 0; i < points.Count;i++)
            {
                temp[i] = transform.TransformPoint(points[i].localPosition);
            }
            return temp;
        }

        public Vector3 GetPointWorldSpace(int id)
        {
            if (points.Count == 0) Start();
            return transform.TransformPoint(points[id].localPosition);
        }


        public Vector3[] GetSmoothPointsWorldSpace()
        {
            if (points.Count == 0) Start();
            Vector2[] tempPoints = GetPointsLocalSpace2D();
            Vector3[] temp = new Vector3[tempPoints.Length];
            for (int i = 0; i < tempPoints.Length; i++)
            {
                temp[i] = transform.TransformPoint(tempPoints[i]);
            }
            return temp;
        }

        public Vector3[] GetPointsLocalSpace3D()
        {
            Vector2[] tempPoints = GetPointsLocalSpace2D(smoothingLevel);
            Vector3[] temp       = new Vector3[tempPoints.Length];
            for (int i = 0; i < temp.Length; i++)
            {
                temp[i] = tempPoints[i];
            }
            return temp;
        }

        public Vector2[] GetPointsLocalSpace2D(int customSmoothingLevel = 0)
        {
            int cpt = 0;
            // The stored smoothingLevel decides whether to smooth at all: at 1 or below it is
            // clamped to 1 and the raw points are returned, ignoring customSmoothingLevel.
            if (smoothingLevel <= 1)
            {
                smoothingLevel = 1;
                Vector2[] temp = new Vector2[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    temp[i] = new Vector2(points[i].localPosition.x, points[i].localPosition.y);
                }
                return temp;
            }
            else
            {
                // A custom level of 1 or more overrides the stored one for this call only.
                int tempSmoothing = customSmoothingLevel >= 1 ? customSmoothingLevel : smoothingLevel;              
                // SubdividedEdge reads resolution and loops, so both are set here before any
                // segment is built, and they keep these values after the call.
                resolution        = 1f / tempSmoothing;
                loops             = Mathf.FloorToInt(1f / resolution);
                // A closed line has one segment per point with s samples each; an open line has
                // count-1 segments plus its first point. With 4 points and s = 3 that is 12
                // closed, or 4 + 3 + 3 = 10 open.
                Vector2[] temp    = new Vector2[closed ? points.Count * tempSmoothing : points.Count * tempSmoothing - tempSmoothing + 1];
                for (int p = 0; p < points.Count; p++)
                {
                    Vector2[] subdividedPoints;
                    if (closed)
                    {
                        // Segment p runs from point p to point p+1, with p-1 and p+2 as outer
                        // neighbours, all wrapping; with 4 points, p = 3 uses indices 2, 3, 0 and
                        // 1.
                        subdividedPoints = SubdividedEdge(points[p == 0               ? points.Count - 1 : p - 1].localPosition,
                                                          points[p].localPosition,
                                                          points[p == points.Count - 1 ? 0 : p + 1].localPosition,
                                                          points[p >= points.Count -2 ? p - points.Count + 2 : p + 2].localPosition,
                                                          tempSmoothing);
                    }
                    else
                    {
                        if (p == 0)
                        {
                            // Nothing comes before the first point, so points[0] acts as its own
                            // neighbour; with only two points, points[1] is also the far
                            // neighbour.
                            subdividedPoints = SubdividedEdge(points[0].localPosition,
                                                          points[0].localPosition,
                                                          points[1].localPosition,
                                                          points[points.Count > 2 ? 2 : 1].localPosition,
                                                          tempSmoothing);
                            // SubdividedEdge leaves out the segment start, so the first control
                            // point is prepended here to begin the curve.
                            Vector2[] extendedSubdividedPoints = new Vector2[subdividedPoints.Length + 1];
                            extendedSubdividedPoints[0] = points[0].localPosition;
                            for (int i = 0; i < subdividedPoints.Length; i++)
                            {
                                extendedSubdividedPoints[i + 1] = subdividedPoints[i];
                            }
                            subdividedPoints = extendedSubdividedPoints;
                        }
                        else if (p == points.Count - 1) // Skip last points
                                continue;
                        else if (p == points.Count - 2) // Perfet, but avoid create points > points.Count
                                subdividedPoints = SubdividedEdge(points[p - 1].localPosition,
                                                                 points[p].localPosition,
                                                                 points[p + 1].localPosition,
                                                                 points[p + 1].localPosition,
                                                                 tempSmoothing);
                        else
                        {
                            // Here p lies strictly between 0 and count-2, so the wrapping branches
                            // are never taken. The last segment, handled above, repeats its end
                            // point as the far neighbour, and the final point starts no segment.
                            subdividedPoints = SubdividedEdge(points[p == 0 ? points.Count - 1 : p - 1].localPosition,
                                                              points[p].localPosition,
                                                              points[p == points.Count - 1 ? 0 : p + 1].localPosition,
                                                              points[p >= points.Count - 2 ? p - points.Count + 2 : p + 2].localPosition,
                                                              tempSmoothing);
                        }
                    }
                    int subdividedPointsLength = subdividedPoints.Length;
                    for (int i = 0; i < subdividedPointsLength; i++)
                    {
                        // cpt runs on across all segments, so each segment's samples follow the
                        // previous ones and their sizes add up exactly to temp's length.
                        temp[cpt++] = subdividedPoints[i];
                    }
                }
                return temp;
            }
        }

        public void SetPointsLocalSpace2D(Vector2[] newPoints)
        {
            // Replaces the points in place in the same list object; minimalPoints is not checked.
            points.Clear();
            for (int i = 0; i < newPoints.Length; i++)
            {
                points.Add(new Polyline2DPoint() { localPosition = newPoints[i] });
            }
        }
        
        public Vector2[] GetPointsWorldSpace2D()
        {
            Vector2[] temp = new Vector2[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                temp[i] = transform.TransformPoint(points[i].localPosition);
            }
            return temp;
        }
        private int loops;
        Vector2[] SubdividedEdge(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int currentSmoothingLevel)
        {
            // Samples run from t = resolution to t = loops * resolution, so p1 is skipped; with
            // level 4 that is t = 0.25, 0.5, 0.75 and 1.
            Vector2[] subdividedPoints = new Vector2[currentSmoothingLevel];
            for (int i = 1; i <= loops; i++)
            {
                float t = i * resolution;
                subdividedPoints[i - 1] = GetCatmullRomPosition(t, p0, p1, p2, p3);
            }
            return subdividedPoints;
        }
        
        private Vector2 GetCatmullRomPosition(float x, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            // Uniform Catmull-Rom: it yields p1 at x = 0 and p2 at x = 1, while p0 and p3 only
            // shape the tangents. With p0..p3 at 0, 1, 2 and 3 on a line, c and d are zero and x =
            // 0.5 gives 1.5.
            Vector2 a = 2f * p1;
            Vector2 b = p2 - p0;
            Vector2 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            Vector2 d = -p0 + 3f * p1 - 3f * p2 + p3;
            Vector2 pos = 0.5f * (a + (b * x) + (c * x * x) + (d * x * x * x));
            return pos;
        }

        public int InsertPoint(int previousPointID,float lerpValue)
        {
            // After the last point the neighbour wraps to 0, so the new point goes to the front of
            // the list, between the last and first points.
            int insertPointID = previousPointID == points.Count - 1 ? 0 : previousPointID + 1;
            // Vector3.Lerp clamps lerpValue to 0..1, and 0.5 gives the midpoint.
            Vector3 newPosition = Vector3.Lerp(points[previousPointID].localPosition, points[insertPointID].localPosition, lerpValue);
            points.Insert(insertPointID, new Polyline2DPoint() { localPosition = newPosition });
            return insertPointID;
        }

        public int InsertPointFromPreviousId(int previousPointID, Vector3 inputPosition)
        {
            int insertPointID = previousPointID == points.Count - 1 ? 0 : previousPointID + 1;
            // The world position is brought into local space and its z zeroed, so the point lies
            // in the line's plane.
            Vector3 newPosition = transform.InverseTransformPoint(inputPosition);
            newPosition.z = 0;
            points.Insert(insertPointID, new Polyline2DPoint() { localPosition = newPosition });
            return insertPointID;
        }

        public void InsertPoint(int id, Vector3 inputPosition)
        {
            // Unlike the overload above, id is the insertion index itself, with no wrap-around.
            Vector3 newPosition     = transform.InverseTransformPoint(inputPosition);
            newPosition.z           = 0;
            points.Insert(id, new Polyline2DPoint() { localPosition = newPosition });
        }

        public void AddPoint(Vector3 inputPosition)
        {
            Vector3 newPosition     = transform.InverseTransformPoint(inputPosition);
            newPosition.z           = 0;
            points.Add(new Polyline2DPoint() { localPosition = newPosition });
        }

        public void RemovePoint(int id)
        {
            // Removal is refused unless more than minimalPoints remain, so this never takes the
            // count below the minimum.
            if (points.Count > minimalPoints)
            {
                points.RemoveAt(id);
            }
        }

        public void RemovePoints(List<int> selectIds)
        {
            // The guard subtracts the number of listed ids, repeats and out-of-range ones
            // included.
            if (points.Count - selectIds.Count < minimalPoints)
            {
                return;
            }
            // A new list is built rather than removing from the old one, so earlier removals do
            // not shift the later indices.
            List<Polyline2DPoint> newPoints = new List<Polyline2DPoint>();
            for (int i = 0; i < points.Count; i++)
            {
                if (selectIds.Contains(i))
                    continue;
                newPoints.Add(points[i]);
            }
            points = newPoints;
        }

        public void SetPositionFrom_World_To_Local(int id, Vector3 position)
        {
            Vector3 newPosition     = transform.InverseTransformPoint(position);
            newPosition.z           = 0;
            points[id].localPosition = newPosition;           
        }


        public void TriggerChange(int level)
        {
            // Level 0 raises HugeChange, level 1 raises MinorChange and any other level does
            // nothing; a null delegate is skipped.
            switch (level)
            {
                case 0:
                    if (HugeChange != null) HugeChange();
                    break;
                case 1:
                    if (MinorChange != null) MinorChange();
                    break;
                default:
                    break;
            }
        }

    }

}
