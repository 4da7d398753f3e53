/*
 * Acts as a mesh modifier at ordering value 100. Its ApplyModification reads the vertex, UV and
 * color arrays and assigns the same arrays straight back, so the mesh data leaves as it arrived.
 * It also holds hidden start and end points and lazily fetched MeshFilter, MeshRenderer and
 * MeshBuilder accessors.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class FaceOrdering : MonoBehaviour, IMeshModifer
    {
        public enum eDeformType
        {
            Linear,
            Radial
        }
        [HideInInspector]
        public Vector3 start;
        [HideInInspector]

        public Vector3 end;

        private MeshFilter filter;
        private MeshRenderer rend;
        private MeshBuilder builder;

        public int priority { get { return 100; } }

        public MeshFilter Filter
        {
            get
            {
                // Uses ?? so the component is fetched only while the cached field is a true null
                // reference; a destroyed component is not fetched again.
                filter = filter ?? GetComponent<MeshFilter>();
                return filter;
            }
        }

        public MeshRenderer Rend
        {
            get
            {
                rend = rend ?? GetComponent<MeshRenderer>();
                return rend;
            }
        }

        public MeshBuilder Builder
        {
            get
            {
                builder = builder ?? GetComponent<MeshBuilder>();
                return builder;
            }
        }

        public void ApplyModification(ref MeshBuilderV3.MyMesh mesh)
        {
            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            Color[] colors = mesh.colors;

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.colors = colors;
        }

        public bool HasModifications()
        {
            return false;
        }
    }

}
