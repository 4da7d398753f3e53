/*
 * Turns a MeshCreator's output into a Unity mesh shown by the object's MeshFilter and
 * MeshRenderer. CompleteBuildMesh works in a fixed order: it destroys the previous shared mesh and
 * asks the MeshCreator on the same object for a MyMesh. It then lets each IMeshModifer edit that
 * data in ascending priority and caches the result in mySerializedMesh. Finally it converts the
 * cache to a Mesh and runs each IMeshPostProcess on it. At Awake, CompleteBuildMeshIfNeeded
 * reconverts the cached data when the filter has no mesh, so the creator is only rerun when
 * nothing is cached. MeshCreator, the abstract base for those generators, is declared at the end.
 */
using System;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
namespace Magic.Visual
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class MeshBuilderV3 : MonoBehaviour, IColor, IExcludes_UpdateOnVisibleComponents
    {
        /// <summary>
        /// Plain serializable copy of the mesh arrays; modifiers edit it, and it is cached so the
        /// Mesh can be recreated without rerunning the creator.
        /// </summary>
        [Serializable]
        public class MyMesh
        {
            public Vector2[] uv;
            public Vector3[] vertices;
            public int[] triangles;
            public Color[] colors;
            public Vector3[] normals;
        }

        public static bool buildInProcess;

        private const HideFlags FLAG_EDITOR =
                HideFlags.NotEditable | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild | HideFlags.DontUnloadUnusedAsset;

        /// <summary>
        /// Looked up with GetComponent on the first build when left unassigned.
        /// </summary>
        public MeshCreator currentMeshCreator;
        public MeshBuilderGenericParameters meshBuilderGenericParameters = new MeshBuilderGenericParameters();

        /// <summary>
        /// When set, every Mesh built from the cache is marked dynamic.
        /// </summary>
        public bool dontDestroyInBuild;
        [HideInInspector]
        public MeshFilter myMeshFilter;

        [HideInInspector]
        public MeshRenderer myMeshRenderer;

        /// <summary>
        /// Cached result of the creator plus modifiers; whether it has vertices decides if
        /// CompleteBuildMeshIfNeeded rebuilds from the creator or just reconverts.
        /// </summary>
        public MyMesh mySerializedMesh;
        /// <summary>
        /// Set only by DestroyForBuild; makes OnDisable and OnDestroy leave the renderer and the
        /// mesh alone.
        /// </summary>
        private bool isDestroyForBuild;

        /// <summary>
        /// IColor access to the tint; a new value shows only after a rebuild, because creators read
        /// it while building.
        /// </summary>
        public Color myColor {
            get => meshBuilderGenericParameters.color;
            set => meshBuilderGenericParameters.color = value;
        }

        /// <summary>
        /// Fills missing filter and renderer references through GetOrAddComponent and returns early
        /// when this component is already destroyed; if either is still missing in play mode it
        /// retries with GetComponent.
        /// </summary>
        public void CheckComponentReference()
        {
            // Unity's overloaded bool conversion is false for a destroyed component.
            if (!this || gameObject == null) {
                return;
            }
            if (myMeshFilter == null) {
                myMeshFilter = gameObject.GetOrAddComponent<MeshFilter>();
            }
            if (myMeshRenderer == null) {
                myMeshRenderer = gameObject.GetOrAddComponent<MeshRenderer>();
            }
            if (this == null || gameObject == null) {
                return;
            }
            if (myMeshFilter && myMeshRenderer) {
                return;
            }
            if (Application.isPlaying) {
                if (myMeshFilter == null) {
                    myMeshFilter = GetComponent<MeshFilter>();
                }
                if (myMeshRenderer == null) {
                    myMeshRenderer = GetComponent<MeshRenderer>();
                }
            }
        }

        public void Awake()
        {
            // Falls back to the material's shader when only a material is assigned.
            if (meshBuilderGenericParameters.shader == null && meshBuilderGenericParameters.material != null) {
                meshBuilderGenericParameters.shader = meshBuilderGenericParameters.material.shader;
            }
            CompleteBuildMeshIfNeeded();
        }

        public void OnEnable()
        {
            // Fetches the renderer reference first, since it may still be unset when the
            // component was just added.
            CheckComponentReference();
            if (myMeshRenderer) {
                myMeshRenderer.enabled = true;
            }
        }

        public void OnDisable()
        {
            if (isDestroyForBuild) {
                return;
            }
            // The renderer is hidden only when this component alone is disabled; if the GameObject
            // itself went inactive, the renderer is left enabled.
            if (myMeshRenderer && myMeshRenderer.enabled) {
                if (myMeshRenderer.gameObject && myMeshRenderer.gameObject.activeInHierarchy) {
                    myMeshRenderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// Keeps an existing shared mesh. Otherwise it rebuilds from the creator when no vertices
        /// are cached, or converts the cache directly; that cached path skips the creator,
        /// modifiers, post-processors and material assignment.
        /// </summary>
        public void CompleteBuildMeshIfNeeded()
        {
            if (myMeshFilter != null && myMeshFilter.sharedMesh != null) {
                return;
            }
            if (mySerializedMesh == null || mySerializedMesh.vertices == null ||
                mySerializedMesh.vertices.Length == 0) {
                CompleteBuildMesh();
            }
            else {
                BuildFinalMesh();
            }
        }

        /// <summary>
        /// isBuild is passed on to the creator. A null creator result leaves the old mesh destroyed
        /// and the cache untouched, while the material is still assigned below.
        /// </summary>
        public void CompleteBuildMesh(bool isBuild = false)
        {
            MyMesh currentMesh = BuildInitialMesh(isBuild);
            if (currentMesh != null) {
                mySerializedMesh = currentMesh;
                // Modifiers receive the field by ref, so one may replace the cached object rather
                // than only edit it.
                ApplyMeshModification(ref mySerializedMesh);
                Mesh finalMesh = BuildFinalMesh(isBuild);
                if (finalMesh) {
                    ApplyMeshPostProcess(ref finalMesh);
                }
                else {
                    CleanUp();
                    myMeshRenderer.enabled = false;
                }
            }
            if (myMeshRenderer && meshBuilderGenericParameters.material) {
                myMeshRenderer.sharedMaterial = meshBuilderGenericParameters.material;
            }
        }

        private Mesh BuildFinalMesh(bool isBuild = false)
        {
            // Vertices are assigned before triangles so the indices are valid when Unity checks
            // them; normals are dropped unless there is exactly one per vertex, e.g. 16 normals
            // for 16 vertices.
            Mesh m = new Mesh {
                vertices = mySerializedMesh.vertices,
                triangles = mySerializedMesh.triangles,
                uv = mySerializedMesh.uv,
                colors = mySerializedMesh.colors,
                normals = mySerializedMesh.normals != null &&
                          mySerializedMesh.normals.Length == mySerializedMesh.vertices.Length
                        ? mySerializedMesh.normals
                        : null
            };

            // Bounds are recomputed because the vertex array was set directly.
            m.RecalculateBounds();
            if (dontDestroyInBuild) {
                m.MarkDynamic();
            }
            myMeshFilter.sharedMesh = m;
            // The mesh is already on the filter at this point, so a null return still leaves it
            // there until CompleteBuildMesh cleans it up.
            if (myMeshRenderer && meshBuilderGenericParameters.material == null) {
                return null;
            }
            return m;
        }

        private void ApplyMeshModification(ref MyMesh currentMesh)
        {
            IMeshModifer[] meshModifers = GetComponents<IMeshModifer>();
            if (meshModifers != null) {
                // OrderBy sorts ascending and is stable, so the lowest priority runs first and
                // ties keep GetComponents order.
                foreach (IMeshModifer meshModifer in meshModifers.OrderBy(t => t.priority)) {
                    meshModifer.ApplyModification(ref currentMesh);
                }
            }
        }

        private void ApplyMeshPostProcess(ref Mesh currentMesh)
        {
            IMeshPostProcess[] meshModifers = GetComponents<IMeshPostProcess>();
            if (meshModifers != null) {
                // Same ascending-priority order, applied to the finished Mesh after it is on the
                // filter.
                foreach (IMeshPostProcess meshModifer in meshModifers.OrderBy(t => t.priority)) {
                    meshModifer.ApplyModification(ref currentMesh);
                }
            }
        }

        /// <summary>
        /// Destroys the filter's current shared mesh before asking the creator, so a null creator
        /// result leaves the object with no usable mesh.
        /// </summary>
        private MyMesh BuildInitialMesh(bool isBuild)
        {
            if (myMeshFilter == null) {
                myMeshFilter = GetComponent<MeshFilter>();
            }
            if (myMeshFilter == null) {
                MagicDebug.DebugLogError("missing mesh filter on " + name, gameObject);
            }
            if (myMeshFilter != null && myMeshFilter.sharedMesh) {
                MagicGameObject.Destroy(myMeshFilter.sharedMesh);
            }
            if (currentMeshCreator == null) {
                currentMeshCreator = GetComponent<MeshCreator>();
            }
            if (currentMeshCreator != null) {
                return currentMeshCreator.BuildMesh(meshBuilderGenericParameters, isBuild);
            }
            return null;
        }

        /// <summary>
        /// Destroys and detaches the shared mesh; CompleteBuildMesh calls it when a build yields no
        /// usable Mesh.
        /// </summary>
        public void CleanUp()
        {
            if (myMeshFilter != null) {
                if (myMeshFilter.sharedMesh != null) {
                    MagicGameObject.Destroy(myMeshFilter.sharedMesh);
                }
                myMeshFilter.sharedMesh = null;
            }
        }

        private void OnDestroy()
        {
            // Skipped when destroying for build, so the generated mesh stays on the filter.
            if (!isDestroyForBuild && myMeshFilter != null && myMeshFilter.sharedMesh != null) {
                MagicGameObject.Destroy(myMeshFilter.sharedMesh);
            }
        }

        public void DestroyForBuild()
        {
            // The flag is set before destroying so the callbacks triggered by destruction already
            // see it.
            isDestroyForBuild = true;
            this.Destroy();
        }

        /// <summary>
        /// Clears any hide flags on the filter and renderer so they can be edited in the inspector.
        /// </summary>
        [ContextMenu("Edit Renderer")]
        private void UnhideRenderingComponents()
        {
            if (myMeshFilter) {
                myMeshFilter.hideFlags = HideFlags.None;
            }
            if (myMeshRenderer) {
                myMeshRenderer.hideFlags = HideFlags.None;
            }
        }
    }

    /// <summary>
    /// Base for mesh generators: BuildMesh returns new mesh data or null, and null leaves
    /// MeshBuilderV3 without a mesh.
    /// </summary>
    [Serializable]
    [RequireComponent(typeof(MeshBuilderV3))]
    public abstract class MeshCreator : MonoBehaviour
    {
        /// <summary>
        /// Receives the builder's generic parameters; the creators read the tint color from them.
        /// </summary>
        public abstract MeshBuilderV3.MyMesh BuildMesh(MeshBuilderGenericParameters meshBuilderGenericParameters,
            bool isBuild);
    }
}
