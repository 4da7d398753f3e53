using Magic.Visual;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshBuilder))]
    [ExecuteInEditMode]
    public class MeshOrderingTweak : MonoBehaviour, IMeshModifer
    {
        public float z;
        /// <summary>
        /// At priority 1000 this runs after the other modifiers shown, so the Z shift applies to
        /// the fully deformed vertices.
        /// </summary>
        public int priority { get { return 1000; } }

        /// <summary>
        /// Adds z to every vertex depth and leaves x and y untouched; for example, z = -0.5 moves
        /// the whole mesh half a unit toward a default camera.
        /// </summary>
        public void ApplyModification(ref MeshBuilderV3.MyMesh mesh)
        {
            // initialiser la nouvelle meshfilter à l'aide de la meshfilter déjà existante
            Vector3[] vertices = mesh.vertices;
            Vector3[] newVertices = new Vector3[vertices.Length];


            // copier toutes les vertices d'origine dans la nouvelle meshfilter, avec les LANG
            for (int i = 0; i < newVertices.Length; i++)
            {
                Vector3 currentMeshFilterVertex = vertices[i];

                newVertices[i] = new Vector3(currentMeshFilterVertex.x, currentMeshFilterVertex.y, currentMeshFilterVertex.z + z);
            }

            mesh.vertices = newVertices;
        }

        public bool HasModifications()
        {
            return false;
        }

    }

}
