/*
 * Rebuilds the mesh of a sibling MeshBuilder every frame, but only while the renderer is visible
 * or playAlways is set. Start marks the builder as dynamic.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class UpdateMeshBuilder : MonoBehaviour
    {

        MeshBuilder meshbuilder;
        public bool playAlways;

        Renderer rendererComponent;
        /// <summary>
        /// The renderer is fetched on first use and cached after that.
        /// </summary>
        Renderer rend
        {
            get
            {
                if (this.rendererComponent == null)
                {
                    this.rendererComponent = GetComponent<Renderer>();
                }
                return this.rendererComponent;
            }
        }

        void Start()
        {
            meshbuilder = GetComponent<MeshBuilder>();
            // The dynamic flag is only set when a MeshBuilder is present on the same object.
            if (meshbuilder)
            {
                meshbuilder.isDynamic = true;
            }
        }

        void Update()
        {
            if (playAlways || rend.isVisible)
            {
                meshbuilder.CompleteBuildMesh();
            }
        }


    }


}
