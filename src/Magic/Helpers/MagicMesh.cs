/*
 * Builds Unity meshes for flat 2D shapes: a filled polygon from three index-aligned rings, a
 * closed outline offset along each corner's angle bisector with an optional transparent feather
 * ring, and an open polyline strip with transparent ends. The closed-shape builders triangulate
 * the outline with MagicTriangulator, append the feather vertices after the solid ones, and add
 * two triangles per edge linking vertex k to vertex k plus the point count. Solid vertices take
 * the given color, and feather vertices take the same color with alpha 0. UVs are planar, computed
 * from vertex x and y.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Magic.Visual;
using Magic.Tools;

namespace Magic.Helpers
{
    public class MagicMesh
    {
        public enum MeshBuilding_Type
        {
            angleNormals,
            barycenter,
        }

        /// <summary>
        /// Settings read by BuildMesh and BuildMeshFromEdge. The sign of featherOffset picks the
        /// feather direction, offsetFromPoint pushes each moved point along its bisector, and the
        /// uv fields map positions as x*uvScale*uvRatio+uvOffsetX and y*uvScale+uvOffsetY.
        /// </summary>
        public struct MeshBuilding_Param
        {
            public float uvScale;
            public float uvRatio;
            public float uvOffsetX;
            public float uvOffsetY;
            public float featherOffset;
            public Color vertexColor;
            public float offsetFromPoint;
            public float featherXratio;
        }

        /// <summary>
        /// Takes three rings of equal length whose points correspond by index. edges[0] is only
        /// triangulated, in x and y, to get the fill triangles; edges[1] supplies the solid
        /// vertices those triangles index; edges[2] supplies the transparent outer vertices.
        /// Changing the point count of one list without the others breaks the index pairing.
        /// </summary>
        public static Mesh BuildFillMesh(List<Vector3>[] edges, float uvScale, float uvRatio, Color color)
        {
            var _edgesPointCount = edges[0].Count;
            var _vertices = new List<Vector3>(_edgesPointCount);
            var _colors = new List<Color>(_edgesPointCount);
            // uvScale is given per thousand units here: 1000 becomes 1, so a vertex at (2,3) with
            // uvRatio 0.5 maps to uv (1,3).
            uvScale *= 0.001f;
            List<Vector2> _edgesPixel = new List<Vector2>();
            // The Vector3 to Vector2 conversion drops z, so the triangulation sees only x and y.
            for (int i = 0; i < edges[0].Count; i++)
            {
                _edgesPixel.Add(edges[0][i]);
            }
            MagicTriangulator _triangulator = new MagicTriangulator(_edgesPixel);
            // Triangulator indices run 0..n-1 and are reused for the edges[1] vertices, so they
            // are valid only while both rings share order and length.
            List<int> indices = _triangulator.Triangulate();



            for (int k = 0; k < _edgesPointCount; k++)
            {
                _vertices.Add(edges[1][k]);
                _colors.Add(color);
            }

            // Same color with alpha 0, so vertex-color blending fades from the solid ring to the
            // outer ring.
            Color _fadeColor = new Color(color.r, color.g, color.b, 0.0f);

            for (int k = 0; k < _edgesPointCount; k++)
            {
                _vertices.Add(edges[2][k]);
                _colors.Add(_fadeColor);
            }

            // Solid vertex k pairs with outer vertex k+n; for n=4, edge 1 gives triangles (1,5,2)
            // and (2,5,6).
            int _offSet = 0;
            int _index = _offSet + _edgesPointCount;
            int lastEdgePoint = _index - 1;

            for (int k = _offSet; k < _index; k++)
            {
                if (k < lastEdgePoint)
                {
                    indices.Add(k);
                    indices.Add(k + (_edgesPointCount));
                    indices.Add(k + 1);
                    indices.Add(k + 1);
                    indices.Add(k + (_edgesPointCount));
                    indices.Add(k + (_edgesPointCount) + 1);
                }
                else
                {
                    // The closing edge wraps from the last point back to 0: for n=4, k=3 gives
                    // (3,7,0) and (4,0,7).
                    indices.Add(k);
                    indices.Add(k + (_edgesPointCount));
                    indices.Add(_offSet);
                    indices.Add(_index);
                    indices.Add(_offSet);
                    indices.Add((_edgesPointCount) + k);
                }
            }

            var _uvs = new Vector2[_vertices.Count];
            for (int j = 0; j < _uvs.Length; j++)
            {
                _uvs[j] = new Vector2(_vertices[j].x * uvScale * uvRatio, _vertices[j].y * uvScale);
            }

            Mesh _mesh = new Mesh();
            _mesh.vertices = _vertices.ToArray();
            _mesh.triangles = indices.ToArray();
            _mesh.colors = _colors.ToArray();
            _mesh.uv = _uvs;

            _mesh.RecalculateBounds();

            return _mesh;
        }

        /// <summary>
        /// Closed outline builder. Points are triangulated at their original positions and then
        /// moved along their corner bisectors; the triangles still apply because they reference
        /// indices, not positions. When featherSizes is given, it scales the feather per point and
        /// needs an entry for every point.
        /// </summary>
        public static Mesh BuildMesh(Vector2[] _points, MeshBuilding_Param param, List<float> featherSizes = null)
        {
            List<Vector2> _listPoint = new List<Vector2>(_points);
            int _pointCount = _listPoint.Count();
            List<Vector3> _vertices = new List<Vector3>(_pointCount);
            List<Color> _colors = new List<Color>(_pointCount);

            List<Vector2> _normals = new List<Vector2>();


            MagicTriangulator _triangulator = new MagicTriangulator(_listPoint);
            List<int> indices = _triangulator.Triangulate();




            List<Vector2> _listPoint2 = new List<Vector2>(_listPoint);

            for (int k = 0; k < Mathf.Max(_listPoint.Count, 0); k++)
            {
                // Neighbors wrap around, so point 0 takes the last point as previous and the last
                // point takes point 0 as next.
                Vector2 _toPrev = _listPoint[(k == 0) ? _pointCount - 1 : k - 1] - _listPoint[k];
                Vector2 _toNext = _listPoint[(k == _pointCount - 1) ? 0 : k + 1] - _listPoint[k];

                float _angle = MagicGeometry.SignedAngleBetween(_toPrev, _toNext, Vector3.forward);

                // Maps the signed angle into 0..360 and halves it, so rotating toPrev by the
                // result points along the corner's bisector on one consistent side; -90 becomes
                // 270 and then 135.
                if (_angle < 0) _angle = 360.0f - Mathf.Abs(_angle);

                _angle *= 0.5f;
                Vector2 _rot = MagicGeometry.RotateWithQuat(_toPrev, _angle);
                Vector2 _offset = _rot.normalized * param.offsetFromPoint;
                _normals.Add(_rot.normalized);

                // A negative featherOffset grows the solid outline by |featherOffset| (times
                // featherSizes[k]) along the bisector, so the fade ring added below sits back at
                // the offsetFromPoint position. A positive value leaves the solid outline in
                // place.
                if (param.featherOffset < 0f)
                {
                    if (featherSizes == null)
                    {
                        _offset += -(_rot.normalized * param.featherOffset);
                    }
                    else
                    {
                        _offset += -(_rot.normalized * param.featherOffset * featherSizes[k]);
                    }
                }
                // Moved positions go into a copy, so later corners still compute their bisectors
                // from unmoved neighbors.
                _listPoint2[k] += _offset;
            }

            _listPoint = _listPoint2;

            for (int k = 0; k < _pointCount; k++)
            {
                _vertices.Add(new Vector3(_listPoint[k].x, _listPoint[k].y, 0.0f));
                _colors.Add(param.vertexColor);
            }



            // Fade vertex i is solid vertex i minus the bisector times |featherOffset| times its
            // size, because the sign flip cancels featherOffset's sign. With offsetFromPoint 0,
            // featherOffset -2 moves the solid point to p+2d and puts the fade vertex at p;
            // featherOffset +2 keeps the solid point at p and puts the fade vertex at p-2d.
            if (param.featherOffset != 0)
            {
                Color _fadeColor = new Color(param.vertexColor.r, param.vertexColor.g, param.vertexColor.b, 0.0f);

                for (int i = 0; i < _normals.Count; i++)
                {
                    float _normalSign = (param.featherOffset < 0f) ? 1.0f : -1.0f;

                    Vector3 _normal = (Vector3)(_normals[i].normalized * _normalSign);

                    _vertices.Add(_vertices[i] + (_normal) * param.featherOffset * ((featherSizes == null) ? 1f : featherSizes[i]));
                    _colors.Add(_fadeColor);
                }


                // Same strip and wrap pattern as BuildFillMesh, pairing solid vertex k with fade
                // vertex k+pointCount. With featherOffset 0 no fade ring or strip is added, and
                // the mesh is just the triangulated fill.
                int lastEdgePoint = _pointCount - 1;

                for (int k = 0; k < _pointCount; k++)
                {
                    if (k < lastEdgePoint)
                    {
                        indices.Add(k);
                        indices.Add(k + _pointCount);
                        indices.Add(k + 1);
                        indices.Add(k + 1);
                        indices.Add(k + _pointCount);
                        indices.Add(k + _pointCount + 1);
                    }
                    else
                    {
                        indices.Add(k);
                        indices.Add(k + _pointCount);
                        indices.Add(0);
                        indices.Add(_pointCount);
                        indices.Add(0);
                        indices.Add(_pointCount + k);
                    }
                }
            }

            var uvs = new Vector2[_vertices.Count];
            for (int j = 0; j < uvs.Length; j++)
            {
                uvs[j] = new Vector2(_vertices[j].x * param.uvScale * param.uvRatio + param.uvOffsetX, _vertices[j].y * param.uvScale + param.uvOffsetY);
            }

            Mesh mesh = new Mesh();
            mesh.vertices = _vertices.ToArray();
            mesh.triangles = indices.ToArray();
            mesh.colors = _colors.ToArray();
            mesh.uv = uvs;

            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary>
        /// Lifts 2D points to z = 0 and delegates to the Vector3 overload.
        /// </summary>
        public static Mesh BuildMeshFromEdge(Vector2[] pointsParam, MeshBuilding_Param param)
        {
            return BuildMeshFromEdge(pointsParam.Select(point => (Vector3)point).ToArray(), param);
        }

        /// <summary>
        /// Open polyline builder; fewer than 3 points returns null. Only interior points 1..n-2 are
        /// moved and given bisectors, so the endpoints keep their positions and the normals list
        /// has n-2 entries. The z of each input point is dropped.
        /// </summary>
        public static Mesh BuildMeshFromEdge(Vector3[] pointsParam, MeshBuilding_Param param)
        {
            if (pointsParam.Count() < 3)
                return null;

            int _pointCount = pointsParam.Count();
            List<Vector2> _listPoint = new List<Vector2>(_pointCount);
            List<Vector3> _vertices = new List<Vector3>(_pointCount);
            List<Color> _colors = new List<Color>(_pointCount);

            List<Vector2> _normals = new List<Vector2>();

            for (int k = 0; k < _pointCount; k++)
            {
                _listPoint.Add(pointsParam[k]);
            }

            List<int> indices = new List<int>();

            List<Vector2> _listPoint2 = new List<Vector2>(_listPoint);

            for (int k = 1; k < Mathf.Max(_listPoint.Count - 1, 0); k++)
            {
                Vector2 _toPrev = _listPoint[(k == 0) ? _pointCount - 1 : k - 1] - _listPoint[k];
                Vector2 _toNext = _listPoint[(k == _pointCount - 1) ? 0 : k + 1] - _listPoint[k];

                float _angle = MagicGeometry.SignedAngleBetween(_toPrev, _toNext, Vector3.forward);

                if (_angle < 0) _angle = 360.0f - Mathf.Abs(_angle);

                _angle *= 0.5f;
                Vector2 _rot = MagicGeometry.RotateWithQuat(_toPrev, _angle);
                Vector2 _offset = _rot.normalized * param.offsetFromPoint;
                _normals.Add(_rot.normalized);

                if (param.featherOffset < 0f)
                {
                    _offset += -(_rot.normalized * param.featherOffset);
                }

                _listPoint2[k] += _offset;
            }

            _listPoint = _listPoint2;

            // Colors go transparent black for the first point, vertexColor for each interior
            // point, and transparent black for the last. The count still matches the n solid
            // vertices, and the strip fades out at both ends.
            _colors.Add(new Color(0.0f, 0.0f, 0.0f, 0.0f));
            for (int k = 0; k < _pointCount; k++)
            {
                _vertices.Add(new Vector3(_listPoint[k].x, _listPoint[k].y, 0.0f));
                if (k != 0 && k != _pointCount - 1)
                {
                    _colors.Add(param.vertexColor);
                }
            }
            _colors.Add(new Color(0.0f, 0.0f, 0.0f, 0.0f));

            // Without a feather no triangles are added, so the mesh has vertices but no faces.
            if (param.featherOffset != 0)
            {
                Color _fadeColor = new Color(param.vertexColor.r, param.vertexColor.g, param.vertexColor.b, 0.0f);

                // Fade vertex i belongs to interior point i+1 and lands at index n+i, so interior
                // point k's fade vertex is k+n-1.
                for (int i = 0; i < _normals.Count; i++)
                {
                    float _normalSign = (param.featherOffset < 0f) ? 1.0f : -1.0f;

                    Vector3 _normal = (Vector3)(_normals[i].normalized * _normalSign);

                    _vertices.Add(_vertices[i + 1] + (_normal) * param.featherOffset);
                    _colors.Add(_fadeColor);
                }

                // For n=4 the triangles are (0,4,1) at the start cap, (1,4,2) and (2,4,5) from the
                // loop, and (2,3,5) at the end cap; each cap joins an endpoint to its neighbor's
                // fade vertex.
                indices.Add(0);
                indices.Add(_pointCount);
                indices.Add(1);


                int _untilIndex = _pointCount - 2;
                for (int k = 1; k < _untilIndex; k++)
                {
                    indices.Add(k);
                    indices.Add(k + (_pointCount - 1));
                    indices.Add(k + 1);
                    indices.Add(k + 1);
                    indices.Add(k + (_pointCount - 1));
                    indices.Add(k + _pointCount);
                }

                indices.Add(_pointCount - 2);
                indices.Add(_pointCount - 1);
                indices.Add(_pointCount - 2 + (_pointCount - 1));
            }

            var uvs = new Vector2[_vertices.Count];
            for (int j = 0; j < uvs.Length; j++)
            {
                uvs[j] = new Vector2(_vertices[j].x * param.uvScale * param.uvRatio + param.uvOffsetX, _vertices[j].y * param.uvScale + param.uvOffsetY);
            }

            Mesh mesh = new Mesh();
            mesh.vertices = _vertices.ToArray();
            mesh.triangles = indices.ToArray();
            mesh.colors = _colors.ToArray();
            mesh.uv = uvs;

            mesh.RecalculateBounds();

            return mesh;
        }
    }
}
