/*
 * Builds a filled 2D shape from the PolyLine2D outline on the same object. The outline is
 * triangulated, its points are pushed along their corner bisectors, and an optional ring of
 * transparent vertices feathers the edge. Each polyline point carries a SizePointData whose size
 * scales the feather width, interpolated between points by GetSize; CheckPointValue fills in
 * missing sizes before each build. The same outline can drive a PolygonCollider2D, made one-way
 * through a PlatformEffector2D. Point sizes are copied into savePointData before serialization and
 * written back to the points after deserialization and on enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
namespace Magic.Visual
{
    /// <summary>
    /// Per-point size that scales the feather width at that point.
    /// </summary>
    [Serializable]
    public class SizePointData : Polyline2DPointData
    {
        public float size;
    }

    [Serializable]
    [ExecuteInEditMode]
    [RequireComponent(typeof(PolyLine2D))]
    public class MeshCreator_ProceduralSmoothMesh : MeshCreator, ISerializationCallbackReceiver
    {
        public MagicMesh.MeshBuilding_Type meshBuildingType = default;
        /// <summary>
        /// Distance each outline point moves along its corner bisector.
        /// </summary>
        public float offsetFromPoints;
        /// <summary>
        /// Feather band width, scaled per point by size. A negative value moves the solid edge
        /// along the bisector so the fade ends at the outline, a positive value keeps the edge and
        /// adds the fade past it, and zero builds no band.
        /// </summary>
        public float featherOffset = 10;
        /// <summary>
        /// Planar UV scale; at 0.005, 200 units span one UV unit.
        /// </summary>
        public float uvScale = 0.005f;
        public float uvRatio = 1;
        public float uvOffsetX;
        public float uvOffsetY;
        public bool isCollider;
        public bool isOneWay;
        /// <summary>
        /// With isCollider also set, BuildMesh returns null after updating the collider, so no
        /// visible mesh is built.
        /// </summary>
        public bool isColliderOnly;

        [SerializeField]
        private PolygonCollider2D pc2d;

        [SerializeField]
        private PlatformEffector2D platformEffector2D;

        /// <summary>
        /// Serialized copy of the point sizes, written back to the polyline after deserialization.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private List<SizePointData> savePointData;

        [SerializeField]
        public PolyLine2D polyline2D;

        public override MeshBuilderV3.MyMesh BuildMesh(MeshBuilderGenericParameters meshBuilderGenericParameters,
            bool isBuild)
        {
            // A newly fetched PolyLine2D has its point list replaced with an empty one.
            if (polyline2D == null) {
                polyline2D = GetComponent<PolyLine2D>();
                polyline2D.points = new List<Polyline2DPoint>();
            }
            CheckPointValue();
            // Forced closed because the shape is filled and the feather strip wraps from the last
            // point to the first.
            polyline2D.closed = true;

            List<float> sizes = new List<float>(polyline2D.points.Count);

            // One size per control point; the loops below still index by outline vertex and read
            // sizes through GetSize.
            foreach (var point in polyline2D.points)
                sizes.Add((point.data as SizePointData).size);

            // Local-space outline; its count can exceed the point count, and GetSize maps it back
            // using smoothingLevel.
            List<Vector2> vertices2D =
                    new List<Vector2>(polyline2D.GetPointsLocalSpace2D());

            int currentLength = vertices2D.Count;

            List<Vector3> vertices = new List<Vector3>(currentLength);
            List<Color> colors = new List<Color>(currentLength);
            List<Vector2> normals = new List<Vector2>();
            // Triangulated before any offset, so the fill's indices refer to the first
            // currentLength vertices.
            var triangulator = new MagicTriangulator(vertices2D);
            var triangle = triangulator.Triangulate();

            // The collider uses the outline before any offset is applied.
            if (isCollider) {
                pc2d = gameObject.GetOrAddComponent<PolygonCollider2D>();
                pc2d.points = polyline2D.GetPointsLocalSpace2D();
                if (isOneWay) {
                    pc2d.isTrigger = false;
                    pc2d.usedByEffector = true;
                    platformEffector2D = gameObject.GetAddComponent<PlatformEffector2D>();
                    platformEffector2D.useColliderMask = false;
                    platformEffector2D.useOneWay = true;
                }
                else {
                    MagicGameObject.Destroy(platformEffector2D);
                }
            }
            else if (pc2d) {
                MagicGameObject.Destroy(pc2d);
            }

            // Returning null leaves MeshBuilderV3 with no mesh, since it destroyed the old one
            // before calling this.
            if (isCollider && isColliderOnly) {
                return null;
            }
            List<Vector2> addedPoints = new List<Vector2>(vertices2D);

            // The angle from the previous edge to the next is mapped into 0–360 and halved.
            // Rotating the previous edge by it gives the corner bisector; e.g. a signed −90
            // becomes 270, then 135.
            for (int i = 0; i < Mathf.Max(vertices2D.Count, 0); i++) {
                Vector2 previous = vertices2D[i == 0 ? currentLength - 1 : i - 1] - vertices2D[i];
                Vector2 next = vertices2D[i == currentLength - 1 ? 0 : i + 1] - vertices2D[i];
                    
                float angle = MagicGeometry.SignedAngleBetween(previous, next, Vector3.forward);
                if (angle < 0f) {
                    angle = 360f - Mathf.Abs(angle);
                }
                angle *= 0.5f;

                Vector2 offsetVector = MagicGeometry.RotateWithQuat(previous, angle);

                Vector2 normalizedPointOffset = offsetVector.normalized * offsetFromPoints;
                // Unit bisectors kept for the feather ring; they are not written as mesh normals.
                normals.Add(offsetVector.normalized); // Get the normal from the offset vector

                // For a negative feather the solid point is pushed |featherOffset|·size along the
                // bisector, and the ring built below brings it back to the offset outline.
                if (featherOffset < 0f) {
                    if (sizes == null) {
                        normalizedPointOffset += -(offsetVector.normalized * featherOffset);
                    }
                    else {
                        normalizedPointOffset += -(offsetVector.normalized * featherOffset * GetSize(i));
                    }
                }

                addedPoints[i] += normalizedPointOffset;
            }

            vertices2D = addedPoints;

            // Solid ring: one vertex per outline point in the full tint color.
            for (var i = 0; i < currentLength; i++) {
                vertices.Add(new Vector3(vertices2D[i].x, vertices2D[i].y, 0));
                colors.Add(meshBuilderGenericParameters.color);
            }
            // Adds a second ring at indices currentLength to 2·currentLength−1. Each of its
            // vertices sits at its solid vertex minus the bisector times |featherOffset|·size,
            // with alpha 0, so the color fades across the band.
            if (featherOffset != 0f) {
                Color endColor = new Color(meshBuilderGenericParameters.color.r,
                                           meshBuilderGenericParameters.color.g,
                                           meshBuilderGenericParameters.color.b, 0);

                for (int i = 0; i < normals.Count; i++) {
                    float direction = featherOffset < 0 ? 1 : -1;
                    Vector3 normal = (Vector3) (normals[i].normalized * direction);
                    vertices.Add(vertices[i] + normal * featherOffset * (sizes == null ? 1 : GetSize(i)));
                    colors.Add(endColor);
                }
                // A strip of two triangles per edge joins the two rings, and the last edge wraps
                // to vertices 0 and currentLength. With 4 points, i 0 gives 0,4,1 and 1,4,5, and i
                // 3 gives 3,7,0 and 4,0,7.
                int triLength = currentLength - 1;
                for (int i = 0; i < currentLength; i++) {
                    if (i < triLength) {
                        triangle.Add(i);
                        triangle.Add(i + currentLength);
                        triangle.Add(i + 1);

                        triangle.Add(i + 1);
                        triangle.Add(i + currentLength);
                        triangle.Add(i + currentLength + 1);
                    }
                    else {
                        triangle.Add(i);
                        triangle.Add(i + currentLength);
                        triangle.Add(0);

                        triangle.Add(currentLength);
                        triangle.Add(0);
                        triangle.Add(currentLength + i);
                    }
                }
            }

            // Planar UVs come from the final positions, so the texture doesn't stretch with the
            // shape; uvRatio scales only u.
            Vector2[] uvs = new Vector2[vertices.Count];
            for (var i = 0; i < vertices.Count; i++) {
                uvs[i] = new Vector2(vertices[i].x * uvScale * uvRatio + uvOffsetX,
                                     vertices[i].y * uvScale + uvOffsetY);
            }

            // No normals are returned.
            MeshBuilderV3.MyMesh myMesh = new MeshBuilderV3.MyMesh {
                vertices = vertices.ToArray(),
                triangles = triangle.ToArray(),
                colors = colors.ToArray(),
                uv = uvs
            };

            return myMesh;
        }

        /// <summary>
        /// With smoothingLevel above 1, the outline index divided by smoothingLevel gives the
        /// control point and a fraction, and the size is smoothstepped toward the next point,
        /// wrapping at the end. E.g. level 4 and index 6 give point 1 at fraction 0.5, halfway
        /// between the sizes of points 1 and 2. Otherwise the index is used as a control point
        /// index.
        /// </summary>
        private float GetSize(int interpolatedID)
        {
            if (polyline2D.smoothingLevel > 1) {
                float lerp = (float) interpolatedID / polyline2D.smoothingLevel;
                int originalID = (int) lerp;
                lerp -= originalID;
                return Mathf.SmoothStep((polyline2D.points[originalID].data as SizePointData).size,
                                        (polyline2D.points[originalID == polyline2D.points.Count - 1
                                                                   ? 0
                                                                   : originalID + 1].data as SizePointData).size,
                                        lerp);
            }
            return (polyline2D.points[interpolatedID].data as SizePointData).size;
        }

        private void OnEnable()
        {
            // Reapplies the saved sizes each time the component is enabled.
            AfterDeserialize();
        }

        /// <summary>
        /// Gives each point without data a SizePointData. The size is 1 if the next point also
        /// lacks data; otherwise it is a smoothstep from the previous size (or the next size when
        /// the previous point has no SizePointData) to the next size at
        /// previousDist/(previousDist+nextDist). E.g. sizes 1 and 3 with distances 1 and 3 give t
        /// 0.25, smoothstep 0.15625 and size 1.3125. Points are filled in order, so a newly filled
        /// point serves as the previous one for the next.
        /// </summary>
        private void CheckPointValue()
        {
            if (!polyline2D || polyline2D.points == null) {
                return;
            }
            for (int i = 0; i < polyline2D.points.Count; i++) {
                var point = this.polyline2D.points[i];
                if (point.data == null) {
                    SizePointData data = new SizePointData();
                    if (polyline2D.points[i == polyline2D.points.Count - 1 ? 0 : i + 1].data == null) {
                        data.size = 1;
                    }
                    else
                    {
                        int nextPoint = i == polyline2D.points.Count - 1 ? 0 : i + 1;
                        int previousPoint = i == 0 ? polyline2D.points.Count - 1 : i - 1;
                        float nextDist = Vector2.Distance(polyline2D.points[i].localPosition,
                                                          polyline2D.points[nextPoint].localPosition);
                        float previousDist = Vector2.Distance(polyline2D.points[i].localPosition,
                                                              polyline2D.points[previousPoint].localPosition);
                        SizePointData previousData = polyline2D.points[previousPoint].data as SizePointData;
                        float nextSize = (polyline2D.points[nextPoint].data as SizePointData).size;
                        data.size = Mathf.SmoothStep(previousData != null ? previousData.size : nextSize,
                                                     nextSize, 1f / ((nextDist + previousDist) / previousDist));
                    }
                    polyline2D.points[i].data = data;
                }
            }
        }

        private void OnDestroy()
        {
            // Removes the collider this component created or found.
            if (pc2d) {
                pc2d.Destroy();
            }
        }
        public void OnBeforeSerialize()
        {
            this.BeforeSerialize();
        }

        public void OnAfterDeserialize()
        {
            this.AfterDeserialize();
        }

        public void BeforeSerialize()
        {
            // Snapshots only for active objects that are not prefabs. Data that is null or not
            // SizePointData is skipped, so saved indices match point indices only when every point
            // has one.
            if (!gameObject.IsPrefab() && gameObject.activeSelf && polyline2D != null && polyline2D.points != null) {
                savePointData = new List<SizePointData>();
                foreach (var data in polyline2D.points.Select(linePoint => linePoint.data)) {
                    if (data != null && data is SizePointData) {
                        savePointData.Add((SizePointData) data);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all point data, then reassigns saved entries by index and creates any missing
        /// points. Points past the saved count keep null data until CheckPointValue fills them.
        /// Nothing changes when no sizes were saved.
        /// </summary>
        public void AfterDeserialize()
        {
            if (polyline2D == null || polyline2D.points == null || savePointData == null ||
                savePointData.Count <= 0) {
                return;
            }
            foreach (Polyline2DPoint point in polyline2D.points) {
                if (point != null) {
                    point.data = null;
                }
            }
            for (int i = 0; i < savePointData.Count; i++) {
                if (i < polyline2D.points.Count && i < savePointData.Count) {
                    if (polyline2D.points[i] == null) {
                        polyline2D.points[i] = new Polyline2DPoint();
                    }
                    polyline2D.points[i].data = savePointData[i];
                }
            }
        }
    }
}
