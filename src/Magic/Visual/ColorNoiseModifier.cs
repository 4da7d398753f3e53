/*
 * Scales the red, green and blue of each vertex color by a random factor between min and max,
 * keeping alpha, using UnityEngine.Random seeded with seed. The global random state is saved
 * before the loop and restored after it, so other users of UnityEngine.Random see no change. The
 * same seed and vertex count give the same factor at each index.
 */
using Magic.Helpers;
using NaughtyAttributes;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class ColorNoiseModifier : MonoBehaviour, IMeshModifer
    {
        public bool enableModifier = true;
        public float min = 0.5f;

        public float max = 2f;

        private MeshBuilderV3 mb;

        [HideInInspector]
        public int seed;

        public int priority { get { return 90; } }

        public MeshBuilderV3 Builder
        {
            get
            {
                if (!mb)
                {
                    mb = GetComponent<MeshBuilderV3>();
                    if (!mb)
                    {
                        MagicDebug.DebugLogWarning("Color Noise Modifier : no MeshBuilder in " + gameObject);
                    }
                }
                return mb;
            }
        }
        [Button]
        public void ChangeSeed()
        {
            // Picks a new seed and has the MeshBuilderV3 rebuild so the new noise appears;
            // int.MaxValue itself is never drawn because the int overload excludes its upper
            // bound.
            seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            Builder.CompleteBuildMesh(false);

        }

        public void ApplyModification(ref MeshBuilderV3.MyMesh meshParam)
        {
            if (!enableModifier)
            {
                return;
            }

            UnityEngine.Random.State oldRandomState = UnityEngine.Random.state;

            UnityEngine.Random.InitState(seed);

            Color[] oldCols = meshParam.colors;
            Color[] newCols = new Color[oldCols.Length];
            for (int i = 0; i < newCols.Length; i++)
            {
                float randomNumber = UnityEngine.Random.Range( min, max);
                Color baseColor = oldCols[i];
                // Example: a factor of 1.5 turns (0.5, 0.4, 0.2, 1) into (0.75, 0.6, 0.3, 1); the
                // color channels may exceed 1.
                newCols[i] = new Color((baseColor.r * randomNumber), (baseColor.g * randomNumber), (baseColor.b * randomNumber), baseColor.a);
            }

            UnityEngine.Random.state = oldRandomState;

            meshParam.colors = newCols;

        }

        public bool HasModifications()
        {
            return false;
        }
    }
}
