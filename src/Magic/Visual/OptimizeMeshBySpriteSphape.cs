/*
 * Deprecated. On Start it builds a mesh from the outline vertices and triangles of the
 * ProceduralGridMesh's sprite. The mesh is scaled by the sprite's texture rectangle size and
 * attached to a new child named "tmp" at the local origin.
 */
using UnityEngine;
namespace Magic.Visual
{
    [RequireComponent(typeof(ProceduralGridMesh))]
    [ExecuteInEditMode]
    [System.Obsolete]
    public class OptimizeMeshBySpriteSphape : MonoBehaviour
    {
        const float magicalConstant = 0.002927f;


        ProceduralGridMesh proceduralGridMesh;
        // Use this for initialization
        void Start()
        {
            proceduralGridMesh = GetComponent<ProceduralGridMesh>();
            Mesh m = new Mesh();
            Vector3[] vertices = new Vector3[proceduralGridMesh.sprite.vertices.Length] ;
            int[] triangles = new int[proceduralGridMesh.sprite.triangles.Length];
            // Width and height of the texture rectangle, each multiplied by the constant.
            Vector2 meshFactor = new Vector2(proceduralGridMesh.sprite.textureRect.width, proceduralGridMesh.sprite.textureRect.height)* magicalConstant;
            for (int i = 0; i < vertices.Length; i++)
            {
                // The factors are swapped: x uses the height factor and y the width factor. For a
                // 100×50 rect the factors are (0.2927, 0.14635), so the vertex (1, 1) becomes
                // (0.14635, 0.2927, 1). Every vertex is placed at z = 1.
                vertices[i] = new Vector3(proceduralGridMesh.sprite.vertices[i].x* meshFactor.y, proceduralGridMesh.sprite.vertices[i].y* meshFactor.x,1);
            }
            // The sprite's index array is copied element by element into the int array the mesh
            // needs.
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = proceduralGridMesh.sprite.triangles[i];
            }

            m.vertices = vertices;
            m.triangles = triangles;
            GameObject newGO = new GameObject("tmp");
            // The renderer receives no material here.
            MeshRenderer renderer = newGO.AddComponent<MeshRenderer>();
            MeshFilter filter = newGO.AddComponent<MeshFilter>();
            filter.mesh = m;
            // Each run of Start adds another child, and nothing here removes ones made earlier.
            newGO.transform.parent = transform;
            newGO.transform.localPosition = Vector3.zero;
        }
    }
}
