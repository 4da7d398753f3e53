/*
 * A MeshBuilderV3 mesh modifier, also run in edit mode, that negates vertex alpha and scales it by
 * intensity. The builder passes the mesh data into ApplyModification, and the colours are replaced
 * with a new array rather than edited in place. A fixed priority of 20 is reported.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class Fluid2DEraser : MonoBehaviour, IMeshModifer
    {
        private MeshFilter filter;
        private MeshRenderer rend;
        private MeshBuilderV3 builder;
        public bool enableModifier = true;

        public int priority { get { return 20; } }

        public float intensity = 1f;

        public MeshFilter Filter
        {
            get
            {
                // Looks up the component on first access and caches it.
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

        public MeshBuilderV3 Builder
        {
            get
            {
                builder = builder ?? GetComponent<MeshBuilderV3>();
                return builder;
            }
        }

        public void Reset()
        {
        }


        public void ApplyModification(ref MeshBuilderV3.MyMesh meshParam)
        {
            if (!enableModifier) return;
            Color[] c = meshParam.colors;
            Color[] invertedColors = new Color[c.Length];

            for (int i = 0; i < c.Length; i++)
            {
                invertedColors[i] = c[i];
                // RGB is untouched. For example, alpha 0.8 becomes −0.8 at intensity 1 and −0.4 at
                // intensity 0.5.
                invertedColors[i].a = -invertedColors[i].a * intensity;
            }
            meshParam.colors = invertedColors;



        }
        /// <summary>
        /// Returns false whatever enableModifier or intensity are set to.
        /// </summary>
        public bool HasModifications() { return false; }
    }




}
