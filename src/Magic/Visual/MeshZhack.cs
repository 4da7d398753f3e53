/*
 * Post-processing step that moves the mesh bounds center to the given z while keeping the bounds
 * size. The vertex data is not changed.
 */
using Magic.Visual;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    public class MeshZhack : MonoBehaviour, IMeshPostProcess
    {
        public float z;

    public int priority { get { return 1; } }

        public void ApplyModification(ref Mesh mesh)
        {

            Bounds b = mesh.bounds;
            mesh.bounds = new Bounds(new Vector3(b.center.x,b.center.y,z),b.size);
        }

        public bool HasModifications()
        {
            return false;
        }

    }
}
