/*
 * Undoes a combined mesh in the editor and restores the pieces it replaced. When the serialized
 * flag is set and the editor is not playing, Start removes this object's MeshRenderer, its
 * MeshFilter and that filter's shared mesh. It then deletes child objects whose names begin with
 * "Combined_", along with their meshes, and brings the children's renderers back according to
 * hideMode. Each call to Start first applies the scale helper and then flips the flag, and
 * BuildCombine calls Start only while the flag is set.
 */
using UnityEngine;
using Magic.Helpers;
namespace Magic.Visual
{
    [DisallowMultipleComponent]
    public class CombineMeshBuilder : MonoBehaviour
    {
        public float OrderingOffset;
        public enum eHideMode { Build,DestroyGO, DestroyRenderer }
        /// <summary>
        /// DestroyGO reactivates the children's GameObjects and DestroyRenderer re-enables their
        /// renderers. Build matches no case in Start, so under Build nothing is restored.
        /// </summary>
        public eHideMode hideMode = eHideMode.DestroyGO;

        /// <summary>
        /// Serialized but hidden, so the toggle state is saved with the scene and keeps its value
        /// between editor sessions.
        /// </summary>
        [SerializeField][HideInInspector]
        bool isDestroyed = false;

        public Vector3 scale = Vector3.one;
        [NaughtyAttributes.Button]
        public void Start()
        {
            MagicGameObject.SetLocalscaleWithoutAffectingChildrens(this.transform, scale);
            if (isDestroyed && !Application.isPlaying)
            {
                if (this.GetComponent<MeshRenderer>() != null)
                {
                    DestroyImmediate(this.GetComponent<MeshRenderer>());
                    DestroyImmediate(this.GetComponent<MeshFilter>().sharedMesh);
                    DestroyImmediate(this.GetComponent<MeshFilter>());
                }
                MeshRenderer[] renderers = this.gameObject.GetComponentsInChildren<MeshRenderer>();
                foreach (var mr in renderers)
                {
                    // The length check keeps Substring(0, 9) from throwing on short names. A name
                    // that is exactly "Combined_", nine characters long, is not deleted.
                    if (mr.name.Length > 9 && mr.name.Substring(0, 9) == "Combined_")
                    {
                        DestroyImmediate(mr.GetComponent<MeshFilter>().sharedMesh);
                        DestroyImmediate(mr.gameObject);
                    }
                }

                // Passing true includes inactive children, which DestroyGO needs because those
                // objects were deactivated.
                MeshRenderer[] renderersInactive = this.gameObject.GetComponentsInChildren<MeshRenderer>(true);
                switch (hideMode)
                {
                    case eHideMode.DestroyGO:
                        for (int i = 0; i < renderersInactive.Length; i++)
                        {
                            renderersInactive[i].gameObject.SetActive(true);
                        }
                        break;

                    case eHideMode.DestroyRenderer:
                        for (int i = 0; i < renderersInactive.Length; i++)
                        {
                            renderersInactive[i].enabled = true;
                        }
                        break;
                }
            }
            // The flag flips on every call, including play-mode calls where the cleanup block was
            // skipped.
            isDestroyed = !isDestroyed;
        }

        public void BuildCombine()
        {
            if (isDestroyed)
                Start();
        }
    }
}
