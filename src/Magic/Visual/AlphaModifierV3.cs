/*
 * Applies the same distance-based alpha rewrite as AlphaModifier, but the base alpha comes from
 * the MeshBuilderV3 required on the same object. Colors are copied per vertex with only alpha
 * replaced, and the new array is assigned back to the ref mesh. The Builder property fetches the
 * MeshBuilderV3 once and logs a warning if it is absent.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class AlphaModifierV3 : MonoBehaviour, IMeshModifer
    {
        [Range(0, 1)]
        public float minAlpha;

        [Range(0, 1)]
        public float maxAlpha = 1;


        [Range(0, 100)]
        public float distanceBlendAlpha = 5;

        public bool uniDirectionnal = false;


        [ShowOnCondition("uniDirectionnal", true)]
        public Vector3 blendDirection = new Vector3(0, 1, 0);

        private MeshBuilderV3 builder;
        public MeshBuilderV3 Builder
        {
            get
            {
                if (!builder)
                {
                    builder = GetComponent<MeshBuilderV3>();
                    if (!builder)
                    {
                        MagicDebug.DebugLogWarning("AlphaModifier : no MeshBuilder in " + gameObject);
                    }
                }
                return builder;
            }
        }

        public int priority { get { return 20; } }

        public void ApplyModification(ref MeshBuilderV3.MyMesh meshParam)
        {
            Color[] oldCols = meshParam.colors;
            // The loop runs over the color count and indexes vertices with the same index, so the
            // mesh's colors and vertices arrays are expected to have matching lengths.
            Color[] newCols = new Color[oldCols.Length];

            Vector3[] oldVertices = meshParam.vertices;

            for (int i = 0; i < newCols.Length; i++)
            {
                newCols[i] = oldCols[i];

                if (!uniDirectionnal)
                {
                    Vector3 realDist = oldVertices[i];

                    // Example with blendDirection (1,0,-1): vertex (2,5,-3) passes the x and z
                    // side tests, y is zeroed, and realDist is (2,0,-3) with a magnitude of about
                    // 3.61. Vertex (2,5,3) fails the z test and gets minAlpha.
                    if (blendDirection.x != 0)
                    {
                        if (Mathf.Sign(oldVertices[i].x) != Mathf.Sign(blendDirection.x))
                        {
                            newCols[i].a = minAlpha;
                            continue;
                        }
                    }
                    else
                    {
                        realDist.x = 0f;
                    }


                    if (blendDirection.y != 0)
                    {
                        if (Mathf.Sign(oldVertices[i].y) != Mathf.Sign(blendDirection.y))
                        {
                            newCols[i].a = minAlpha;
                            continue;
                        }
                    }
                    else
                    {
                        realDist.y = 0f;
                    }

                    if (blendDirection.z != 0)
                    {
                        if (Mathf.Sign(oldVertices[i].z) != Mathf.Sign(blendDirection.z))
                        {
                            newCols[i].a = minAlpha;
                            continue;
                        }
                    }
                    else
                    {
                        realDist.z = 0f;
                    }

                    newCols[i].a = Builder.myColor.a * Mathf.Lerp(minAlpha, maxAlpha, Mathf.Clamp(realDist.magnitude / distanceBlendAlpha, 0, 1));
                }
                else
                {
                    // Without side tests, vertex (0,10,0) with distanceBlendAlpha 5 clamps to a
                    // ratio of 1 and gets maxAlpha times myColor.a.
                    newCols[i].a = Builder.myColor.a * Mathf.Lerp(minAlpha, maxAlpha, Mathf.Clamp(oldVertices[i].magnitude / distanceBlendAlpha, 0, 1));
                }

            }

            meshParam.colors = newCols;

        }

        /// <summary>
        /// Returns false unconditionally, whatever the fields hold.
        /// </summary>
        public bool HasModifications()
        {
            return false;
        }
    }

}
