/*
 * Bends the vertices of a MeshBuilderV3 mesh through curves, as one IMeshModifer with priority 20.
 * It measures the mesh extents and turns them into per-axis scale factors. Each vertex is then
 * offset by curves sampled at its scaled position measured from the local origin. Any curve left
 * null contributes no offset. HasModifications always returns false.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class MeshDeformerV2: MonoBehaviour, IMeshModifer
    {
        public int priority { get { return 20; } }

        [Header("Deformation")]
        public AnimationCurve x;
        public AnimationCurve y;
        public AnimationCurve zy;
        public AnimationCurve zx;
        public AnimationCurve verticalStreching;
        public float intensityX = 1;
        public float intensityY = 1;
        public float intensityZ = 1;
        public float verticalStrechingintensity = 1;

        public void ApplyModification(ref MeshBuilderV3.MyMesh mesh)
        {
            // initialiser la nouvelle meshfilter à l'aide de la meshfilter déjà existante
            Vector3[] vertices = mesh.vertices;
            Vector3[] newVertices = new Vector3[vertices.Length];

            // Starting at the float extremes lets the first vertex set both ends of each range.
            // For an empty mesh the second loop never runs, so nothing changes.
            float minXmin = float.MaxValue;
            float minXmax = float.MinValue;
            float minYmin = float.MaxValue;
            float minYmax = float.MinValue;
            float minZmin = float.MaxValue;
            float minZmax = float.MinValue;
            // Each value is checked against both the min and the max, so a single-vertex mesh
            // gets equal min and max.
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                Vector3 currentMeshFilterVertex = mesh.vertices[i];

                if (currentMeshFilterVertex.x < minXmin) { minXmin = currentMeshFilterVertex.x; }
                if (currentMeshFilterVertex.x > minXmax) { minXmax = currentMeshFilterVertex.x; }
                if (currentMeshFilterVertex.y < minYmin) { minYmin = currentMeshFilterVertex.y; }
                if (currentMeshFilterVertex.y > minYmax) { minYmax = currentMeshFilterVertex.y; }
                if (currentMeshFilterVertex.z < minZmin) { minZmin = currentMeshFilterVertex.z; }
                if (currentMeshFilterVertex.z > minZmax) { minZmax = currentMeshFilterVertex.z; }
            }

            float lengthX = minXmax - minXmin;
            float lengthY = minYmax - minYmin;
            float lengthZ = minZmax - minZmin;

            // The 0.1 padding avoids division by zero on a flat axis. A span of 1.9 gives a factor
            // of 0.5.
            Vector3 sizes = new Vector3(1 / (lengthX + 0.1f), 1 / (lengthY + 0.1f), 1 / (lengthZ + 0.1f));
            // Offsets are measured from the local origin, not from the bounds center. For a mesh
            // spanning x 0..2, x = 2 maps to 2 / 2.1 + 0.5 ≈ 1.45, beyond the 0..1 range.
            Vector2 center = new Vector2(0, 0);

            // copier toutes les vertices d'origine dans la nouvelle meshfilter, avec les LANG
            for (int i = 0; i < newVertices.Length; i++)
            {
                Vector3 currentMeshFilterVertex = vertices[i];

                // position entre -0.5 et 0.5
                float xOffset = (currentMeshFilterVertex.x - center.x) * sizes.x + 0.5f;
                float yOffset = (currentMeshFilterVertex.y - center.y) * sizes.y + 0.5f;

                // verticalStreching adds a second y offset sampled at the vertex's own height. zy
                // only contributes when zx is assigned too, and the z sum is scaled by
                // −intensityZ.
                newVertices[i] = new Vector3(
                    currentMeshFilterVertex.x + (x!=null ?  x.Evaluate(yOffset) * intensityX : 0),
                    currentMeshFilterVertex.y + (y!=null ? y.Evaluate(xOffset) * intensityY : 0) + (verticalStreching!=null? verticalStreching.Evaluate(yOffset) * verticalStrechingintensity : 0),
                    currentMeshFilterVertex.z + ((zx!=null ? zx.Evaluate(yOffset) + (zy!=null ?  zy.Evaluate(xOffset) : 0) : 0)) * -intensityZ
                );
            }

            // The new array replaces the vertex array in the struct passed by ref.
            mesh.vertices = newVertices;
        }

        public bool HasModifications()
        {
            return false;
        }
    }
}
