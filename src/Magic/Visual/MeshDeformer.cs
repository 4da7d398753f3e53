/*
 * Deprecated curve-based bend for a mesh. ApplyDerfomation must be called explicitly, because
 * Start does nothing. It reads the MeshFilter's shared mesh and replaces it with a new deformed
 * copy. Every vertex gets a normalized position across the mesh bounds. Its x is then shifted by a
 * curve sampled at its normalized height, its y by a curve sampled at its normalized width, and
 * its z by two curves combined. Because the deformed mesh becomes the new source, repeated calls
 * stack their effect.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [Obsolete("Use MeshDerformerV2 instead")]
    public class MeshDeformer: MonoBehaviour
    {
        [Header("Deformation")]
        public AnimationCurve x;
        public float intensityX = 1;
        public float intensityY = 1;
        public float intensityZ = 1;

        public AnimationCurve intensityXcurve;
        public AnimationCurve y;
        public AnimationCurve intensityYcurve;
        public AnimationCurve zy;
        public AnimationCurve zx;
        public AnimationCurve intensityZcurve;

        MeshFilter myMeshFilter;
        ProceduralGridMesh myProceduralGridMesh;
        Cloud3D cloud3D;

        /// <summary>
        /// Missing offset curves become flat zero curves and missing intensity curves flat ones, so
        /// unassigned curves leave vertices where they are.
        /// </summary>
        void Awake()
        {
            if (x == null)
                x = new AnimationCurve(new Keyframe(0, 0));

            if (y == null)
                y = new AnimationCurve(new Keyframe(0, 0));

            if (zx == null)
                zx = new AnimationCurve(new Keyframe(0, 0));

            if (zy == null)
                zy = new AnimationCurve(new Keyframe(0, 0));

            if (intensityXcurve == null)
                intensityXcurve = new AnimationCurve(new Keyframe(0, 1));

            if (intensityYcurve == null)
                intensityYcurve = new AnimationCurve(new Keyframe(0, 1));

            if (intensityZcurve == null)
                intensityZcurve = new AnimationCurve(new Keyframe(0, 1));


        }

        public void Start()
        {
        }

        /// <summary>
        /// The component lookups happen on every call rather than in Awake, so components added
        /// later are still found.
        /// </summary>
        public void ApplyDerfomation()
        {
            myMeshFilter = GetComponent<MeshFilter>();
            myProceduralGridMesh = GetComponent<ProceduralGridMesh>();
            cloud3D = GetComponent<Cloud3D>();
            // Without a MeshFilter the error is logged and the mesh is left as it is.
            if (!myMeshFilter)
            {
                Helpers.MagicDebug.DebugLogError("Alex > " + name + " Need mesh in meshFilter Component.");
            }
            else
                myMeshFilter.sharedMesh = DeformMesh();

        }

        Mesh DeformMesh()
        {
            // initialiser la nouvelle meshfilter à l'aide de la meshfilter déjà existante
            Mesh mesh = myMeshFilter.sharedMesh;

            // The 0.1 padding keeps a flat axis from dividing by zero. A size of 0 gives a factor
            // of 10, and a width of 1.9 gives 1 / 2.0 = 0.5.
            Vector3 sizes = new Vector3(1 / (mesh.bounds.size.x+0.1f), 1 / (mesh.bounds.size.y+0.1f), 1 / (mesh.bounds.size.z+0.1f));

            Vector3[] newVertices = new Vector3[mesh.vertices.Length];
            // copier toutes les vertices d'origine dans la nouvelle meshfilter, avec les LANG
            for (int i = 0; i < newVertices.Length; i++)
            {
                Vector3 currentMeshFilterVertex = mesh.vertices[i];

                // position entre -0.5 et 0.5 
                float xOffset = (currentMeshFilterVertex.x - mesh.bounds.center.x) * sizes.x + 0.5f;
                // Example: for bounds centered at 0 with a height of 2, a vertex at y = 1 gets 1 ×
                // (1 / 2.1) + 0.5 ≈ 0.98.
                float yOffset = (currentMeshFilterVertex.y - mesh.bounds.center.y) * sizes.y + 0.5f;

                // The axes cross over: x moves by curves sampled at the normalized height and y by
                // curves sampled at the normalized width. z is scaled by −intensityZ, so positive
                // curve values push vertices toward −z. The z intensity curve is sampled at the
                // height.
                newVertices[i] = new Vector3(
                    currentMeshFilterVertex.x + x.Evaluate(yOffset) * intensityX * intensityXcurve.Evaluate(yOffset),
                    currentMeshFilterVertex.y + y.Evaluate(xOffset) * intensityY * intensityYcurve.Evaluate(xOffset),
                    currentMeshFilterVertex.z + (zx.Evaluate(yOffset) + zy.Evaluate(xOffset)) * -intensityZ * intensityZcurve.Evaluate(yOffset)
                );
            }

            // uv, triangles and colors are carried over, while bounds and normals are recomputed
            // because vertices moved. Other channels such as tangents are not copied.
            Mesh m = new Mesh()
            {
                vertices = newVertices,
                uv = mesh.uv,
                triangles = mesh.triangles,
                colors = mesh.colors
            };

            m.RecalculateBounds();
            m.RecalculateNormals();
            return m;

        }
    }
}
