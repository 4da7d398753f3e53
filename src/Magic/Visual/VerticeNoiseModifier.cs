/*
 * Adds seeded random jitter to every vertex of a MeshBuilderV3 mesh, as an IMeshModifer with
 * priority 90. The same seed and vertex count give the same offsets on each rebuild. ChangeSeed
 * picks a new seed and triggers a rebuild.
 */
using Magic.Visual;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class VerticeNoiseModifier : MonoBehaviour, IMeshModifer
    {
    public int priority { get { return 90; } }

    public bool enableModifier = true;

    public float Z;

        [HideInInspector]
        public int seed;

        MeshBuilderV3 mb;

        [NaughtyAttributes.Button]
        public void ChangeSeed()
        {
            // The integer overload excludes its upper bound, so int.MaxValue itself is never
            // chosen.
            seed = Random.Range(int.MinValue,int.MaxValue);
            Builder.CompleteBuildMesh(false);
        }

        public float XY = 1;
        public MeshBuilderV3 Builder
        {
            get
            {
                // The builder is fetched on first use, and a warning is logged if the object has
                // none.
                if (!mb)
                {
                    mb = GetComponent<MeshBuilderV3>();
                    if(!mb)
                        Magic.Helpers.MagicDebug.DebugLogWarning("VerticeNoiseModifier : no MeshBuilder in " + this.gameObject);
                }
                return mb;
            }
        }

        public void ApplyModification(ref MeshBuilderV3.MyMesh meshParam)
        {
            if (!enableModifier)
            {
                return;
            }

            // The global random state is saved and restored below, so seeding here leaves other
            // users of UnityEngine.Random on their own sequence.
            Random.State glob = Random.state;
            Random.InitState(seed);
            Vector3[] verticesTemp = meshParam.vertices;
            Vector3[] vertices = new Vector3[verticesTemp.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                // Three draws per vertex, x then y then z. x and y fall within ±XY and z within
                // ±Z.
                vertices[i] = verticesTemp[i]+new Vector3(Random.Range(-XY, XY), Random.Range(-XY, XY), Random.Range(-Z, Z));
            }
            Random.state = glob;

            meshParam.vertices = vertices;
        }

        public bool HasModifications()
        {
            return false;
        }
    }
}
