/*
 * Rewrites each vertex's alpha from its distance to the mesh origin, as a mesh modifier.
 * ApplyModification copies every incoming color, replaces only its alpha, and assigns the new
 * array back through the ref parameter, so the caller receives a fresh color array. Alpha blends
 * from minAlpha to maxAlpha, reaching maxAlpha at distanceBlendAlpha units. It is then scaled by
 * the alpha of the MeshBuilder's myColor, found through the lazily cached Builder property; Filter
 * and Rend cache their components the same way.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [ExecuteInEditMode]
    public class AlphaModifier : MonoBehaviour, IMeshModifer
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

        private MeshFilter filter;
        /// <summary>
        /// Fetches the MeshFilter on first use and caches it. Unity's overloaded bool test also
        /// fetches again once the cached component is destroyed, and a missing component only logs
        /// a warning and returns null.
        /// </summary>
        public MeshFilter Filter
        {
            get
            {
                if (!filter)
                {
                    filter = GetComponent<MeshFilter>();
                    if (!filter)
                    {
                        MagicDebug.DebugLogWarning("AlphaModifier : no MeshFilter in " + gameObject);
                    }
                }
                return filter;
            }
        }

        private MeshRenderer rend;
        public MeshRenderer Rend
        {
            get
            {
                if (!rend)
                {
                    rend = GetComponent<MeshRenderer>();
                    if (!rend)
                    {
                        MagicDebug.DebugLogWarning("AlphaModifier : no MeshRenderer in " + gameObject);
                    }
                }
                return rend;
            }
        }

        private MeshBuilder builder;
        public MeshBuilder Builder
        {
            get
            {
                if (!builder)
                {
                    builder = GetComponent<MeshBuilder>();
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
            Color[] newCols = new Color[oldCols.Length];

            Vector3[] oldVertices = meshParam.vertices;

            for (int i = 0; i < newCols.Length; i++)
            {
                newCols[i] = oldCols[i];

                // With uniDirectionnal false, each nonzero blendDirection axis acts as a side
                // test, and zeroed axes are dropped from the distance. Mathf.Sign returns 1 for
                // zero, so a coordinate of 0 counts as the positive side.
                if (!uniDirectionnal)
                {
                    Vector3 realDist = oldVertices[i];

                    if (blendDirection.x != 0)
                    {
                        // A vertex on the opposite side of any tested axis gets minAlpha directly,
                        // without the Builder alpha factor, and the remaining axes are skipped.
                        if (Mathf.Sign(oldVertices[i].x) != Mathf.Sign(blendDirection.x))
                        {
                            newCols[i].a = minAlpha;
                            continue;
                        }
                    } else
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
                    } else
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
                    } else
                    {
                        realDist.z = 0f;
                    }

                    // Example with blendDirection (0,1,0), distanceBlendAlpha 5, minAlpha 0 and
                    // maxAlpha 1: vertex (3,4,0) keeps only y, so the magnitude is 4 and the ratio
                    // 0.8, and alpha is 0.8 times myColor.a. Beyond 5 units the clamp holds it at
                    // maxAlpha.
                    newCols[i].a = Builder.myColor.a * Mathf.Lerp(minAlpha, maxAlpha, Mathf.Clamp( realDist.magnitude / distanceBlendAlpha, 0, 1));
                } else
                {
                    // Here the full vertex distance is used with no side test, so every vertex
                    // gets the blended alpha.
                    newCols[i].a = Builder.myColor.a * Mathf.Lerp(minAlpha, maxAlpha, Mathf.Clamp(oldVertices[i].magnitude / distanceBlendAlpha, 0, 1));
                }

            }

            meshParam.colors = newCols;

        }

        public bool HasModifications()
        {
            return false;
        }
    }
}
