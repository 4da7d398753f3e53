/*
 * Plays back Spine skeleton animation from pre-baked per-frame data instead of posing the skeleton
 * at runtime, driven by the clip and normalized time that Unity's Animator reports. Baked data for
 * one skeleton (setup mesh, bone poses, half-precision vertex positions, full meshes where
 * topology changes, optional vertex colors) lives in a static cache shared by every instance with
 * the same skeletonDataAssetName. Start runs FillAnimData, which loads the data from an asset
 * bundle unless it is cached or already loading, rebuilds meshes and publishes them to the cache.
 * Scene instances then poll the cache and run EndOfInit, which sets initDone. After that, each
 * Update maps the Animator state to a frame index and either swaps the shown mesh or rewrites
 * positions and colors on a per-instance copy.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// Expects a MeshFilter, MeshRenderer and Animator on the same GameObject; the Animator supplies
/// the current clip and time, and this component produces the geometry from the shared baked data.
/// </summary>
public class CustomAnimator : MonoBehaviour
{


    /// <summary>
    /// State shared across all instances; entries stay until UnFillAnimData removes them, whatever
    /// happens to the instances.
    /// </summary>
    public static class AllAnimators
    {
        /// <summary>
        /// Number of enabled halfFPSAnims instances in each update-parity group; OnEnable adds to
        /// the smaller group and OnDisable subtracts, so work is spread across alternating frames.
        /// </summary>
        public static int oddFrameFollowersCount = 0;
        public static int evenFrameFollowersCount = 0;

        /// <summary>
        /// Keyed by skeletonDataAssetName.GetHashCode(); Start, FillAnimData, LoadScriptableObject
        /// and UnFillAnimData all compute the key the same way, so they must keep hashing the same
        /// string.
        /// </summary>
        public static Dictionary<int, AllAnimatorData> allAnimators = new Dictionary<int, AllAnimatorData>();
        [NonSerialized]
        public static Dictionary<int, string> allAnimClipNames = new Dictionary<int, string>();
        /// <summary>
        /// Names whose load has been started; FillAnimData checks it so two instances of the same
        /// skeleton don't both load the bundle. UnFillAnimData removes the entry.
        /// </summary>
        public static List<string> skeletonDataAssetLoading = new List<string>();

        /// <summary>
        /// Appended to skeletonDataAssetName, then stripped again by ChangeExtension in
        /// LoadDataAsset: "Hero" becomes "Hero_animData.asset", then "Hero_animData", then
        /// "hero_animdata" as bundle and asset name.
        /// </summary>
        public readonly static string fileExtension = "_animData.asset";
    }

    /// <summary>
    /// When true, baking samples every 1/30 s instead of 1/45 s, and Update only advances on frames
    /// matching this instance's parity group.
    /// </summary>
    public bool halfFPSAnims = false;

    /// <summary>
    /// Makes Update keep animating while the renderer is off-screen; ForceEvenNotVisible adds other
    /// conditions that do the same.
    /// </summary>
    public bool forceUpdateEvenNotVisible = false;

    /// <summary>
    /// Lets Update keep running while PauseManager reports time as paused.
    /// </summary>
    public bool updateInUnscaledTime = false;

    [HideInInspector]
    public SkeletonAnimator skeletonAnimator = null;
    [Header("Links")]
    public string[] bonesToSave = { "root", "MagicBox", "FXbone", "PhysicCollider", "GrabAttacher", "Bone_Projectile" };
    /// <summary>
    /// Clips named here bake vertex colors for every frame and keep mesh colors. Update checks the
    /// same list by clip name, so it must match what was baked.
    /// </summary>
    public string[] animToSaveVertexColor = new string[0];
    [ReadOnly]
    public List<string> forceMeshSaveClip = new List<string>();

    public string animatorPath = "";
    /// <summary>
    /// Identifies the skeleton's baked data: its hash is the cache key and it also gives the bundle
    /// name.
    /// </summary>
    public string skeletonDataAssetName = "";
    /// <summary>
    /// Material assigned by EndOfInit and MatCheck; OnDestroy and EndOfInit leave it alone and
    /// destroy other per-instance materials.
    /// </summary>
    public Material defaultMat;
    [Header("Data")]
    public string initSkinName = string.Empty;

    /// <summary>
    /// When no player-controlled owner handles the ID color, ApplyColorID clears the "_IdMask"
    /// texture if this is set.
    /// </summary>
    public bool removeColorIdAtStart = false;
    /// <summary>
    /// Makes baking store a full mesh for every frame of every clip.
    /// </summary>
    public bool allMeshesAreSaved = false;


    /// <summary>
    /// Working data filled by baking on this instance; runtime playback reads the static cache
    /// instead, and LoadDataAsset resets this field after a load.
    /// </summary>
    private AllAnimatorData allAnimsData = new AllAnimatorData();
    private MeshRenderer meshRenderer = null;

    public MeshRenderer MeshRenderer
    {
        // Caches GetComponent on first use; Unity's null check makes it look the component up
        // again if the cached renderer was destroyed.
        get => meshRenderer != null ? meshRenderer : meshRenderer = GetComponent<MeshRenderer>(); private set => meshRenderer = value;
    }


    public MeshFilter meshFilter { get; private set; }
    /// <summary>
    /// Set by OnBecameVisible/OnBecameInvisible; while false, Update animates only if
    /// ForceEvenNotVisible holds.
    /// </summary>
    public bool visible { get; set; }
    /// <summary>
    /// Cleared at the start of FillAnimData and set by EndOfInit; Update applies no frames while it
    /// is false.
    /// </summary>
    public bool initDone { get; private set; }

    /// <summary>
    /// One-shot: GetCurrentFrameData invokes it on the next clip-name change and then sets it to
    /// null, so listeners must subscribe again.
    /// </summary>
    public event Action OnAnimChange;

    /// <summary>
    /// Baked data of the clip found by the last GetCurrentFrameData call, or null if that clip had
    /// no data.
    /// </summary>
    public AnimationData CurrentAnimationData { get; private set; }



    #region SerializedData

    /// <summary>
    /// Copies each baked mesh's vertices, UVs and triangles into plain arrays on its FrameData, the
    /// inverse of DeserializeAllMeshes. Colors, normals and other channels are not copied.
    /// </summary>
    private void SerializeAllMeshes()
    {
        // Keys are copied first because writing allAnimsData.data[key] while enumerating the
        // dictionary itself would invalidate the enumerator.
        List<string> keys = new List<string>(allAnimsData.data.Keys);

        foreach (var key in keys)
        {
            var animData = allAnimsData.data[key];
            for (int i = 0; i < animData.allFramesData.Length; i++)
            {
                if (animData.allFramesData[i].triangleModifiedMesh)
                {
                    animData.allFramesData[i].serializedMeshVertices = animData.allFramesData[i].triangleModifiedMesh.vertices;
                    animData.allFramesData[i].serializedMeshUvs = animData.allFramesData[i].triangleModifiedMesh.uv;
                    animData.allFramesData[i].serializedMeshTriangles = animData.allFramesData[i].triangleModifiedMesh.triangles;
                }
            }
            allAnimsData.data[key] = animData;
        }
    }

    /// <summary>
    /// Rebuilds a Mesh for each frame that has serialized arrays but no mesh, then drops the
    /// arrays. It yields once per animation and, unless fast, also between frames whenever
    /// ScenesLoader's update timer asks, spreading the work over several frames.
    /// </summary>
    private IEnumerator DeserializeAllMeshes(AllAnimatorData all, bool fast = false, string name = "")
    {
        for (int i = 0; i < all.data.Values.Count; i++)
        {
            AnimationData AnimData = all.data.Values.ElementAt(i);
            for (int j = 0; j < AnimData.allFramesData.Length; j++)
            {
                // Frames that already hold a mesh, or that baked positions only (no serialized
                // vertices), are left unchanged.
                if (!AnimData.allFramesData[j].triangleModifiedMesh && AnimData.allFramesData[j].serializedMeshVertices != null && AnimData.allFramesData[j].serializedMeshVertices.Length > 0)
                {
                    AnimData.allFramesData[j].triangleModifiedMesh = new Mesh();
                    AnimData.allFramesData[j].triangleModifiedMesh.vertices = AnimData.allFramesData[j].serializedMeshVertices;
                    AnimData.allFramesData[j].triangleModifiedMesh.uv = AnimData.allFramesData[j].serializedMeshUvs;
                    // Triangles are set after vertices because Unity checks triangle indices
                    // against the current vertex count.
                    AnimData.allFramesData[j].triangleModifiedMesh.triangles = AnimData.allFramesData[j].serializedMeshTriangles;
                    // Marked dynamic since Update may later copy this mesh and rewrite its
                    // vertices every frame.
                    AnimData.allFramesData[j].triangleModifiedMesh.MarkDynamic();
                    // Clearing the arrays releases them and leaves triangleModifiedMesh as the
                    // frame's only geometry.
                    AnimData.allFramesData[j].serializedMeshVertices = null;
                    AnimData.allFramesData[j].serializedMeshUvs = null;
                    AnimData.allFramesData[j].serializedMeshTriangles = null;
                }
                if (!fast && ScenesLoader.GameFromBuildScene && SingletonNoEdit<ScenesLoader>.singleton.CheckUpdateTimer())
                {
                    yield return null;
                }
            }
            yield return null;
        }
        yield return null;
    }

    #endregion

    private AnimatorStateInfo stateInfo = new AnimatorStateInfo();
    private Animator animator = null;
    private string currentAnimName = "";
    /// <summary>
    /// Cache key for this instance, set in Start from skeletonDataAssetName; until then it is 0.
    /// </summary>
    private int skelDataCode = 0;
    private List<AnimatorClipInfo> clipInfo = new List<AnimatorClipInfo>();


    /// <summary>
    /// Owning CustomBehavior found in the parents; when present, GetCurrentFrameData normally reads
    /// animator state through it instead of from the Animator.
    /// </summary>
    private CustomBehavior controller = null;
    private FrameData currentFrameData = null;
    /// <summary>
    /// These four remember which baked frame currently supplies the shown geometry and colors, so
    /// Update only swaps meshes or rewrites colors when the source changes.
    /// </summary>
    private AnimationData lastAnimationDataWithTriangles = null;
    private AnimationData lastAnimationDataWithColor = null;
    private FrameData lastFrameDataWithTriangle = null;
    private FrameData lastFrameDataWithColor = null;

    /// <summary>
    /// Parity group chosen in OnEnable for halfFPSAnims; at most one of the two is true.
    /// </summary>
    private bool isEvenFrameWaiter = false;
    private bool isOddFrameWaiter = false;

    /// <summary>
    /// Reset in OnEnable; during the first INIT_TIME seconds Update runs even off-screen and reads
    /// the Animator directly.
    /// </summary>
    private float timeSinceInit = 0;
    private const float INIT_TIME = 1.5f;

    #region Set and optimize anim
    #region Classes

    /// <summary>
    /// Bake and lookup step: 45 samples per second of animation.
    /// </summary>
    private const float FRAME_DURATION = 1f / 45f;
    /// <summary>
    /// Step used for halfFPSAnims (30 samples per second); AnimationTime also uses it as the
    /// snap-to-end margin.
    /// </summary>
    private const float HALF_FRAME_DURATION = 1f / 30f;

    /// <summary>
    /// World-space pose of one baked bone, stored per frame in FrameData.bones.
    /// </summary>
    [Serializable]
    public struct CustomBoneFloat
    {
        public float x;
        public float y;
        public float rotation;
        public float scaleX;
        public float scaleY;

        /// <summary>
        /// Widens half-precision values to floats.
        /// </summary>
        public CustomBoneFloat(Half x, Half y, Half rotation, Half scaleX, Half scaleY)
        {
            this.x = (float)x;
            this.y = (float)y;
            this.rotation = (float)rotation;
            this.scaleX = (float)scaleX;
            this.scaleY = (float)scaleY;
        }

        public CustomBoneFloat(float x, float y, float rotation, float scaleX, float scaleY)
        {
            this.x = x;
            this.y = y;
            this.rotation = rotation;
            this.scaleX = scaleX;
            this.scaleY = scaleY;
        }
        /// <summary>
        /// Byte estimate for five 4-byte floats, used in FrameData.GetSize.
        /// </summary>
        public static int GetSize()
        {
            return 5 * 4;
        }

    }

    /// <summary>
    /// One baked sample of an animation; sample i sits at index i of AnimationData.allFramesData.
    /// </summary>
    [Serializable]
    public class FrameData
    {
        /// <summary>
        /// Index, in the same animation, of the latest frame that stored a full mesh. A frame
        /// without its own mesh uses that frame's mesh as the base for its positions.
        /// </summary>
        public short lastFrameIndexWithVerticeChange;
        /// <summary>
        /// Set only for clips that bake colors, where each frame points to itself; otherwise it
        /// stays 0.
        /// </summary>
        public short lastFrameIndexWithColorChange;

        /// <summary>
        /// True when this frame stores triangleModifiedMesh rather than only vertices.
        /// </summary>
        public bool verticeCountChange = false;
        public bool colorChange = false;

        /// <summary>
        /// Half-precision x/y positions, set only when the frame has no full mesh; its order and
        /// length match the base frame's mesh.
        /// </summary>
        public HalfVector2[] vertices;
        public Color[] vertexColor;
        public CustomBoneFloat[] bones;

        /// <summary>
        /// Full copy of the generated mesh, stored when topology changed or a full save was forced.
        /// </summary>
        public Mesh triangleModifiedMesh;

        //for serialization
        public Vector3[] serializedMeshVertices;
        public Vector2[] serializedMeshUvs;
        public int[] serializedMeshTriangles;

        public FrameData()
        {
        }
        /// <summary>
        /// Rough byte estimate. bones must be non-null. Example with 100 positions, 6 bones and no
        /// mesh or colors: 6 + 400 + 24 + 120 = 550.
        /// </summary>
        public int GetSize()
        {
            return 3 * 2 + (vertices != null ? vertices.Length * 2 * 2 : 0) + (triangleModifiedMesh == null ? 0 : (int)UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(triangleModifiedMesh))
                + (vertexColor != null ? vertexColor.Length * 2 * 2 * 4 : 0) + bones.Length * 2 * 2 + bones.Length * CustomBoneFloat.GetSize();
        }
    }
    [Serializable]
    public class AnimationData
    {
        public FrameData[] allFramesData;
        public AnimationData() { }
        /// <summary>
        /// Sums the frame estimates and adds 4 bytes.
        /// </summary>
        public int GetSize()
        {
            int size = 0;
            for (int i = 0; i < allFramesData.Length; i++)
            {
                size += allFramesData[i].GetSize();
            }

            return size + 4;
        }
    }
    /// <summary>
    /// All baked data for one skeleton. data is keyed by animation name, and GetCurrentFrameData
    /// looks it up by the Unity clip name, so the two must match.
    /// </summary>
    [Serializable]
    public class AllAnimatorData
    {
        /// <summary>
        /// Setup-pose mesh; EndOfInit gives it to the next instance to finish init and then clears
        /// this field.
        /// </summary>
        public Mesh initialMesh = null;
        public SerializableStringIntDictionary boneNamesIndex = new SerializableStringIntDictionary();
        public SerializableStringAnimationData data = new SerializableStringAnimationData();
        public AllAnimatorData() { }
        public int GetSize()
        {
            int size = 0;
            foreach (string key in data.Keys)
            {
                // Adds 30 bytes per entry as an estimate for the key string.
                size += data[key].GetSize() + 2 * 15;
            }

            return size;
        }
    }

    #endregion
    #region Generation

    #region Fill

    public void ClearAnimData()
    {
        allAnimsData = new AllAnimatorData();
    }

    public void FillAnimatorDataOnPrefab(SkeletonDataAsset skeletonDataAsset)
    {
    }

    private void EffectiveFill(SkeletonDataAsset skeletonDataAsset)
    {
    }
    #endregion
    /// <summary>
    /// Bakes every Spine animation: it poses the skeleton at fixed time steps, lets
    /// SkeletonAnimator regenerate the mesh into meshFilter, and records one FrameData per step.
    /// meshFilter must already be set by InitCustomAnimator. The ref counters accumulate across
    /// animations.
    /// </summary>
    private void ParseAllSkeletonData(ref int frameDataCount, ref int verticesCount)
    {
        if (skeletonAnimator == null || skeletonAnimator.Skeleton == null)
        {
            return;
        }
        // The bone index is rebuilt on each bake, so slot numbers follow the current bonesToSave
        // and skeleton.
        allAnimsData.boneNamesIndex.Clear();


        // Setup pose, then world transforms, then BaseLateUpdate, so the mesh in meshFilter
        // matches the pose before anything is read.
        skeletonAnimator.Skeleton.SetToSetupPose();
        skeletonAnimator.Skeleton.UpdateWorldTransform();
        skeletonAnimator.BaseLateUpdate();
        int counterBone = 0;

        // Slots are handed out in skeleton bone order; with bones root, spine, FXbone, root gets 0
        // and FXbone 1, and every frame's bones array has counterBone entries.
        foreach (var item in skeletonAnimator.Skeleton.Bones)
        {
            if (bonesToSave.ContainsCustom(item.Data.Name))
            {
                allAnimsData.boneNamesIndex[item.Data.Name] = counterBone;
                counterBone++;
            }
        }

        foreach (var anim in skeletonAnimator.Skeleton.Data.Animations)
        {
            bool forceSaveCurrentClip = allMeshesAreSaved || forceMeshSaveClip.ContainsCustom(anim.name);

            AnimationData animData = new AnimationData();
            List<FrameData> frameData = new List<FrameData>();

            float counter = 0;
            // These start at zero for each animation, so its first sample stores a full mesh
            // whenever the mesh has vertices. This is what lets later frames point back to index
            // 0.
            int lastMeshVertexCount = 0;
            int lastMeshTriangleCount = 0;
            int[] lastMeshTriangles = new int[0];

            bool currentAnimationHasColor = animToSaveVertexColor.Contains(anim.name);
            Color[] lastVertexColor = new Color[0];

            short lastFrameIndexAdded = 0;
            short lastFrameIndexAddedWithColorChange = 0;
            short frameCounterForIndex = 0;

            // Inclusive of Duration. A 1 s animation at 1/45 s steps gives about 46 samples (0 to
            // 45); GetCurrentFrameData uses the same step, so runtime indices line up.
            while (counter <= anim.Duration)
            {
                // Returning to setup pose first keeps values from the previous sample from
                // carrying over into bones or slots this animation doesn't key.
                skeletonAnimator.Skeleton.SetToSetupPose();
                Spine.SkeletonExtensions.PoseSkeleton(anim, skeletonAnimator.Skeleton, counter, false);
                skeletonAnimator.Skeleton.UpdateWorldTransform();
                skeletonAnimator.BaseLateUpdate();
                FrameData add = new FrameData();


                // A full mesh copy is stored when forced, or when the vertex count, triangle count
                // or triangle order differs from the previous sample; otherwise positions alone
                // are enough because topology is unchanged.
                if (forceSaveCurrentClip ||
                    lastMeshVertexCount != meshFilter.sharedMesh.vertices.Length ||
                    meshFilter.sharedMesh.triangles.Length != lastMeshTriangleCount ||
                    !meshFilter.sharedMesh.triangles.SequenceEqual(lastMeshTriangles))
                {
                    lastFrameIndexAdded = frameCounterForIndex;
                    add.verticeCountChange = true;
                    // Instantiate copies the generated mesh so the frame keeps its own geometry.
                    add.triangleModifiedMesh = Instantiate(meshFilter.sharedMesh);
                    if (!currentAnimationHasColor)
                    {
                        // Colors are dropped from the copy unless this clip bakes colors.
                        add.triangleModifiedMesh.colors = null;
                    }
                }
                else
                {
                    // Only x and y are kept, at half precision; at runtime z comes from the base
                    // mesh.
                    add.vertices = HalfHelper.ToHalfVector2Array(meshFilter.sharedMesh.vertices);
                }

                add.lastFrameIndexWithVerticeChange = lastFrameIndexAdded;

                // In color clips, every frame stores its colors and marks itself as the latest
                // color source.
                if (currentAnimationHasColor)
                {
                    lastFrameIndexAddedWithColorChange = frameCounterForIndex;
                    add.colorChange = true;
                    add.vertexColor = meshFilter.sharedMesh.colors;
                    add.lastFrameIndexWithColorChange = lastFrameIndexAddedWithColorChange;
                }



                frameDataCount++;
                // Topology of this sample becomes the reference for the next sample's comparison.
                lastMeshVertexCount = meshFilter.sharedMesh.vertices.Length;
                lastMeshTriangleCount = meshFilter.sharedMesh.triangles.Length;
                lastMeshTriangles = meshFilter.sharedMesh.triangles;
                lastVertexColor = meshFilter.sharedMesh.colors;
                verticesCount += meshFilter.sharedMesh.vertices.Length;

                // The generated mesh is destroyed only in play mode, after its data has been
                // copied.
                if (Application.isPlaying)
                {
                    MagicGameObject.Destroy(meshFilter.sharedMesh);
                }
                //AddBoneData
                add.bones = new CustomBoneFloat[counterBone];

                foreach (var item in skeletonAnimator.Skeleton.Bones)
                {
                    if (bonesToSave.ContainsCustom(item.Data.Name))
                    {
                        // Slot taken from boneNamesIndex so a bone occupies the same index in
                        // every frame.
                        add.bones[allAnimsData.boneNamesIndex[item.Data.Name]] = (SpineBoneToCustomBone(item));
                    }
                }

                frameData.Add(add);

                counter += halfFPSAnims ? HALF_FRAME_DURATION : FRAME_DURATION;

                frameCounterForIndex++;
            }
            animData.allFramesData = frameData.ToArray();
            allAnimsData.data[anim.Name] = animData;
        }
    }
    #endregion

    /// <summary>
    /// Stores a copy of the setup-pose mesh as initialMesh, which EndOfInit later puts on the
    /// MeshFilter. meshFilter must already be set.
    /// </summary>
    private void RegisterInitialMesh()
    {
        if (!skeletonAnimator)
        {
            skeletonAnimator = GetComponent<SkeletonAnimator>();
        }

        skeletonAnimator.Skeleton.SetToSetupPose();
        skeletonAnimator.Skeleton.UpdateWorldTransform();
        skeletonAnimator.BaseLateUpdate();

        allAnimsData.initialMesh = Instantiate(meshFilter.sharedMesh);
    }

    /// <summary>
    /// Caches the sibling components and looks up the owning CustomBehavior. It must run before
    /// baking or playback, which use meshFilter and animator.
    /// </summary>
    public void InitCustomAnimator()
    {
        meshFilter = GetComponent<MeshFilter>();
        MeshRenderer = GetComponent<MeshRenderer>();
        animator = GetComponent<Animator>();
        if (!controller)
        {
            controller = MagicGameObject.GetComponentInParents<CustomBehavior>(transform);
        }

        // A parent CustomBehavior whose graphics object is another GameObject doesn't own this
        // animator, so controller is cleared here.
        if (controller && controller.graphics && controller.graphics != gameObject)
        { //cas des icones
            controller = null;
        }
    }

    public IEnumerator RemoveSkeletonAnimator()
    {
        yield return null;

        if (!this) yield break;
    }

    /// <summary>
    /// Records world position, WorldRotationX and world scale, not local bone values.
    /// </summary>
    public CustomBoneFloat SpineBoneToCustomBone(Spine.Bone spineBone)
    {
        return new CustomBoneFloat(spineBone.WorldX, spineBone.WorldY, spineBone.WorldRotationX, spineBone.WorldScaleX, spineBone.WorldScaleY);

    }

    /// <summary>
    /// Rebuilds meshes first and only then publishes the data in the shared cache, so instances
    /// polling for the key never see half-built data. The coroutine runs on
    /// PlayerNetSpawner.MyInstance, so it continues if this object is disabled.
    /// </summary>
    public IEnumerator LoadScriptableObject(AnimData newData, bool fast = false)
    {
        yield return PlayerNetSpawner.MyInstance.StartCoroutine(DeserializeAllMeshes(newData.data, fast, skeletonDataAssetName));

        AllAnimators.allAnimators[skeletonDataAssetName.GetHashCode()] = newData.data;
    }


    // --- Unity functions ---




    void OnDestroy()
    {
        // Reading material returns this renderer's own instance; it is destroyed unless it is
        // defaultMat.
        if (meshRenderer != null && meshRenderer.material != null && meshRenderer.material != defaultMat)
        {
            MagicGameObject.Destroy(meshRenderer.material);
        }
    }

    /// <summary>
    /// Runs once the skeleton's data is in the cache (it indexes allAnimators by skelDataCode
    /// directly). It hands over the initial mesh, resets the material and marks init as done.
    /// Prefab assets are skipped.
    /// </summary>
    private void EndOfInit(bool reAffectMat)
    {
        if (this?.gameObject && !MagicGameObject.IsPrefab(gameObject))
        {
            // The cached initial mesh is moved to this MeshFilter and cleared from the cache.
            meshFilter.sharedMesh = AllAnimators.allAnimators[skelDataCode].initialMesh;
            AllAnimators.allAnimators[skelDataCode].initialMesh = null;

            // With reAffectMat, a per-instance material distinct from the shared one is destroyed
            // before defaultMat replaces it.
            if (reAffectMat && meshRenderer.material != null && meshRenderer.material != defaultMat && meshRenderer.material != meshRenderer.sharedMaterial)
            {
                MagicGameObject.Destroy(meshRenderer.material);
            }

            if (reAffectMat || meshRenderer.material == null)
            {
                meshRenderer.material = defaultMat;
            }


            //affect id color

            MagicUtility.RunAfterOneFrame(GlobalGameplayManager.singleton, () =>
            {
                ApplyColorID();
            });

            initDone = true;
        }
    }

    /// <summary>
    /// For player-owned or controlled characters, defers to Custom2DController.ApplyIDColor.
    /// Otherwise it only clears the "_IdMask" texture, and only when removeColorIdAtStart is set.
    /// </summary>
    private void ApplyColorID()
    {
        // Unity's null check: this call runs a frame after scheduling, by which time the object
        // may have been destroyed.
        if (this == null)
        {
            return;
        }
        else if (transform == null)
        {
            return;
        }
        if (!controller)
        {
            controller = MagicGameObject.GetComponentInParents<CustomBehavior>(transform);
        }

        if (controller && controller.Custom2DController && controller.GetIsPlayerOrControlled())
        {
            controller.Custom2DController.ApplyIDColor(removeColorIdAtStart);
        }
        else if (removeColorIdAtStart && MeshRenderer && MeshRenderer.material)
        {
            MeshRenderer.material.SetTexture("_IdMask", null);
        }
    }

    /// <summary>
    /// Created once in Start and reused by every poll in GetAnimatorDataFromAllAnimatorWhenReady.
    /// </summary>
    private WaitForSeconds waitForS;


    void Start()
    {
        // Computed here rather than in a field initializer because skeletonDataAssetName comes
        // from serialized data.
        skelDataCode = skeletonDataAssetName.GetHashCode();
        waitForS = new WaitForSeconds(0.1f);

        // Loads synchronously from the bundle (loadAsync false) on GlobalGameplayManager's
        // coroutine runner.
        SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(FillAnimData(false, false));
    }
    /// <summary>
    /// True when animation must continue while off-screen: the flag is set, init is recent, a
    /// cinematic is playing, the owner is in the "Attack" or "FastRunTransition" state, or a player
    /// owner is transforming or in a transform transition.
    /// </summary>
    private bool ForceEvenNotVisible()
    {
        return forceUpdateEvenNotVisible ||
 timeSinceInit < INIT_TIME ||
        CinematicManager.isInCinematic ||
         (controller ? (controller.stateMachine && (controller.stateMachine.IsStateActive("Attack") || controller.stateMachine.IsStateActive("FastRunTransition")) || (controller.GetIsPlayer() && (controller.Custom2DController.isTransformation || controller.Custom2DController.PlayerController.transformationManager.IsInTransitionTransform_Out || controller.Custom2DController.PlayerController.transformationManager.IsInTransitionTransform_In)))
         : false);
    }
    /// <summary>
    /// Checks the skeleton's bone index, not the current frame; it returns false and logs an error
    /// when there is no current frame, the name is null, or the bone wasn't baked.
    /// </summary>
    public bool ContainsBoneData(string boneName)
    {
        bool result = false;
        if (currentFrameData != null && boneName != null)
        {
            result = AllAnimators.allAnimators[skelDataCode].boneNamesIndex.ContainsKey(boneName);
        }
        if (!result)
        {
            MagicDebug.DebugLogError("Current frame does not contain info on bone : " + boneName + " On object :" + transform.root.name);
        }

        return result;
    }

    /// <summary>
    /// Returns a zeroed pose (scale included) when the bone is missing. A null name passes the
    /// empty-string check, throws inside the dictionary lookup, and is caught and logged.
    /// </summary>
    public CustomBoneFloat GetBoneData (string boneName)
    {
        if (currentFrameData != null && boneName != string.Empty)
        {
            try
            {
                return currentFrameData.bones[AllAnimators.allAnimators[skelDataCode].boneNamesIndex[boneName]];
            }
            catch (Exception ex)
            {
                MagicDebug.DebugLogError("Current frame does not contain info on bone : " + boneName + " On object :" + transform.root.name + "  error :" + ex.Message + ex.StackTrace);
            }
        }
        return new CustomBoneFloat();
    }


    /// <summary>
    /// Same lookup as GetBoneData but through TryGetValue, without exceptions; on failure it logs
    /// an error and outputs a zeroed pose.
    /// </summary>
    public bool TryGetBoneData(string boneName, out CustomBoneFloat boneData)
    {
        int indexBoneData = 0;
        bool result = false;
        if (currentFrameData != null && !string.IsNullOrEmpty(boneName))
        {
            result = AllAnimators.allAnimators[skelDataCode].boneNamesIndex.TryGetValue(boneName, out indexBoneData);
        }
        if (result)
        {
            boneData = currentFrameData.bones[indexBoneData];
        }
        else
        {
            MagicDebug.DebugLogError("Current frame does not contain info on bone : " + boneName + " On object :" + transform.root.name);
            boneData = new CustomBoneFloat();
        }
        return result;
    }

    // --- Public functions ---
    private bool meshChanged;
    /// <summary>
    /// Buffer reused every update so rewriting vertices doesn't allocate a new list.
    /// </summary>
    private List<Vector3> vertices;
    private Vector3 temp;
    private HalfVector2 tempVertice;
    // Update is called once per frame

#pragma warning disable UNT0006 // Incorrect message signature
    public void Update()
#pragma warning restore UNT0006 // Incorrect message signature
    {
        // Paused time stops playback unless updateInUnscaledTime is set; MatCheck and the timer
        // below are skipped as well.
        if (PauseManager.IsTimePaused && !updateInUnscaledTime)
        {
            return;
        }

        if (visible || ForceEvenNotVisible())
        {
            // With halfFPSAnims, frames advance only when TimeManager's parity matches this
            // instance's group, so an even-group instance updates only when isEvenFrame is true.
            if (!halfFPSAnims || (isEvenFrameWaiter && SingletonMagic<TimeManager>.singleton.isEvenFrame) || (isOddFrameWaiter && SingletonMagic<TimeManager>.singleton.isOddFrame))
            {
                // During the first INIT_TIME seconds, state is read straight from the Animator
                // instead of through the controller.
                if (initDone && GetCurrentFrameData(timeSinceInit <= INIT_TIME) && currentFrameData != null)
                {
                    // Color handling is chosen by the current clip name against
                    // animToSaveVertexColor.
                    bool currentAnimationHavingColor = animToSaveVertexColor.Contains(currentAnimName);

                    // If we need to change the mesh
                    if (currentFrameData.verticeCountChange)
                    {
                        // The previous private copy is destroyed before the shared mesh replaces
                        // it.
                        if (meshChanged)
                        {
                            meshChanged = false;
                            Destroy(meshFilter.mesh);
                        }
                        // The baked mesh is shown directly and shared with every instance on the
                        // same frame.
                        meshFilter.sharedMesh = currentFrameData.triangleModifiedMesh;
                        if (currentAnimationHavingColor)
                        {
                            // Reading mesh makes a private copy, so the colors don't alter the
                            // shared baked mesh.
                            meshFilter.mesh.colors = currentFrameData.vertexColor;
                            meshChanged = true;
                        }
                        lastAnimationDataWithTriangles = CurrentAnimationData;
                        lastFrameDataWithTriangle = currentFrameData;
                        lastFrameDataWithColor = currentFrameData;
                    }
                    else
                    {
                        // This frame has positions only; they are written over the mesh of the
                        // last frame that stored one.
                        FrameData lastFrameWithMeshChange = null;

                        // Bounds check so a bad index leaves the current geometry untouched.
                        if (currentFrameData.lastFrameIndexWithVerticeChange >= 0
                            && currentFrameData.lastFrameIndexWithVerticeChange < CurrentAnimationData.allFramesData.Length)
                        {
                            lastFrameWithMeshChange = CurrentAnimationData.allFramesData[currentFrameData.lastFrameIndexWithVerticeChange];
                        }

                        if (lastFrameWithMeshChange != null)
                        {
                            bool changedInstance = false;
                            Mesh meshUpdated = null;

                            // If the base mesh isn't the one shown, it is swapped in. This update
                            // then shows the base frame's own geometry, and this frame's positions
                            // are written on a later update once the base is current.
                            if (lastFrameWithMeshChange != lastFrameDataWithTriangle || CurrentAnimationData != lastAnimationDataWithTriangles)
                            {
                                if (meshChanged)
                                {
                                    meshChanged = false;
                                    Destroy(meshFilter.mesh);
                                }
                                meshFilter.sharedMesh = lastFrameWithMeshChange.triangleModifiedMesh;
                                lastAnimationDataWithTriangles = CurrentAnimationData;
                                lastFrameDataWithTriangle = lastFrameWithMeshChange;
                            }
                            else
                            {
                                // The first read of mesh copies the shared base mesh; later reads
                                // return the same copy until it is destroyed.
                                meshUpdated = meshFilter.mesh;
                                meshUpdated.MarkDynamic();
                                meshChanged = true;
                                changedInstance = true;

                                if (vertices == null)
                                {
                                    vertices = new List<Vector3>();
                                }
                                else
                                {
                                    vertices.Clear();
                                }
                                meshUpdated.GetVertices(vertices);

                                // Loops over the mesh's vertex count and indexes this frame's half
                                // array, which matches it because baking stored positions only
                                // when topology was unchanged. Only x and y are replaced; z stays
                                // from the base.
                                for (int i = 0; i < vertices.Count; i++)
                                {
                                    temp = vertices[i];
                                    tempVertice = currentFrameData.vertices[i];
                                    temp.x = HalfHelper.HalfVector2ToX(tempVertice);
                                    temp.y = HalfHelper.HalfVector2ToY(tempVertice);

                                    vertices[i] = temp;
                                }
                                meshUpdated.SetVertices(vertices);
                            }

                            // For clips without colors this index is 0, which keeps the lookup
                            // inside the array.
                            FrameData lastFrameUsedWithColor = CurrentAnimationData.allFramesData[currentFrameData.lastFrameIndexWithColorChange];

                            if (currentAnimationHavingColor)
                            {
                                // Colors are rewritten when this frame carries new colors or the
                                // color source frame or animation differs from what was applied
                                // last.
                                if (currentFrameData.colorChange
                                || lastFrameUsedWithColor != lastFrameDataWithColor
                                || lastAnimationDataWithColor != CurrentAnimationData)
                                {
                                    // Takes a private copy here if the position branch didn't
                                    // already make one.
                                    if (!changedInstance)
                                    {
                                        meshUpdated = meshFilter.mesh;
                                        meshUpdated.MarkDynamic();
                                        meshChanged = true;
                                    }
                                    meshUpdated.colors = currentFrameData.vertexColor;
                                    lastFrameDataWithColor = lastFrameUsedWithColor;
                                    lastAnimationDataWithColor = CurrentAnimationData;
                                }
                            }
                        }
                    }
                }

            }
        }


        // Runs on every unpaused update, including those where no frame was applied.
        MatCheck();
        // Scaled delta time, so INIT_TIME is counted in game time.
        timeSinceInit += Time.deltaTime;
    }

    /// <summary>
    /// In PvP modes, for controlled characters after init, restores defaultMat if the material or
    /// its main texture is missing. Without a defaultMat it asks the owner to reapply skin 0
    /// instead.
    /// </summary>
    private void MatCheck()
    {
        if (initDone && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && controller && controller.GetIsControlled())
        {
            if (defaultMat)
            {
                if (MeshRenderer.material == null || (MeshRenderer.material != null && (MeshRenderer.material.mainTexture == null)))
                {
                    MagicDebug.DebugLog("Mesh renderer mat or text is null, re affecting default mat", null);
                    MagicDebug.DebugLog("defaultMat : " + defaultMat);
                    MagicDebug.DebugLog("defaultMat text: " + defaultMat.mainTexture);
                    MeshRenderer.material = defaultMat;
                }
            }
            else
            {
                controller.Custom2DController.ChangeSkin(0);
            }
        }
    }


    /// <summary>
    /// Reads layer 0 state from the Animator (without a controller, or when forced, and then shares
    /// the result with the controller) or from the controller's cached values. It then resolves the
    /// clip's baked data and frame. It returns false when there is no clip or no data. It returns
    /// true even when the index is out of range, and then currentFrameData keeps the previous
    /// frame.
    /// </summary>
    public bool GetCurrentFrameData(bool forceGet)
    {
        if (!controller || forceGet)
        {
            stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            animator.GetCurrentAnimatorClipInfo(0, clipInfo);

            if (controller)
            {
                controller.CurrentStateInfo = stateInfo;
                controller.CurrentClipInfo = clipInfo;
            }
        }
        else
        {
            controller.UpdateAnimatorData();
            stateInfo = controller.CurrentStateInfo;
            clipInfo = controller.CurrentClipInfo;
        }




        if (clipInfo != null && clipInfo.Count > 0)
        {


            // Only the first clip of layer 0 is used; other blended clips are ignored.
            AnimatorClipInfo clip = clipInfo[0];


            int clipInstanceId = clip.clip.GetInstanceID();
            string currentClipName = string.Empty;

            if (AllAnimators.allAnimClipNames.ContainsKey(clipInstanceId))
            {
                currentClipName = AllAnimators.allAnimClipNames[clipInstanceId];
            }
            else
            {
                currentClipName = clip.clip.name;
                AllAnimators.allAnimClipNames[clipInstanceId] = currentClipName;
            }

            // Comparison by name, so re-entering the same clip does not fire the event.
            if (OnAnimChange != null && currentClipName != currentAnimName)
            {
                MagicDebug.DebugLog("new anim : " + currentClipName);
                OnAnimChange.Invoke();
                OnAnimChange = null;
            }
            currentAnimName = currentClipName;

            // A missing skeleton key or clip name throws KeyNotFoundException, turned here into a
            // null result.
            try
            {
                CurrentAnimationData = AllAnimators.allAnimators[skelDataCode].data[currentAnimName];
            }
            catch
            {
                CurrentAnimationData = null;
            }
            if (CurrentAnimationData == null)
            {
                MagicDebug.DebugLogError("!#A!" + skelDataCode + " animation data not found : " + currentClipName + " (" + (controller != null ? controller.name : "no controller") + ")");
                return false;
            }

            // Seconds divided by the bake step, times the position in the clip. For a 1 s clip at
            // 1/45 s: looping normalizedTime 2.3 gives 0.3 × 45 = 13.5, so frame 13. Non-looping
            // 1.2 clamps to 1 and gives 45, the last baked sample. The clip length must match the
            // baked Spine duration.
            int frame = (int)(clip.clip.length / (halfFPSAnims ? HALF_FRAME_DURATION : FRAME_DURATION) * (stateInfo.loop ? (stateInfo.normalizedTime % 1) : Mathf.Clamp(stateInfo.normalizedTime, 0, 1)));


            if (frame >= 0 && frame < CurrentAnimationData.allFramesData.Length)
            {
                currentFrameData = CurrentAnimationData.allFramesData[frame];
            }
        }
        else return false;
        return true;
    }

    public void OnBecameVisible()
    {
        // Unity renderer callback; Update uses this flag to skip off-screen work.
        visible = true;
    }
    public void OnBecameInvisible()
    {
        visible = false;
    }

    public void OnDisable()
    {
        // Leaves this instance's parity group; the flags are reassigned on the next OnEnable.
        if (halfFPSAnims)
        {
            if (isEvenFrameWaiter)
            {
                AllAnimators.evenFrameFollowersCount--;
            }
            else if (isOddFrameWaiter)
            {
                AllAnimators.oddFrameFollowersCount--;
            }
        }

        // Forgets which frames supplied geometry and colors, so the first update after re-enable
        // reassigns the mesh.
        lastAnimationDataWithTriangles = null;
        lastFrameDataWithTriangle = null;
        lastFrameDataWithColor = null;
        currentFrameData = null;
        lastAnimationDataWithTriangles = null;
    }
    /// <summary>
    /// Re-running EndOfInit(false) after init reapplies the initial mesh and keeps the current
    /// material unless it is missing.
    /// </summary>
    public void OnEnable()
    {
        if (initDone)
        {
            EndOfInit(false);
        }
        if (!controller)
        {
            controller = MagicGameObject.GetComponentInParents<CustomBehavior>(transform);
        }

        if (halfFPSAnims)
        {
            // Joins the smaller parity group. Even 3 and odd 4 joins even; a 4–4 tie joins odd.
            if (AllAnimators.evenFrameFollowersCount < AllAnimators.oddFrameFollowersCount)
            {
                isEvenFrameWaiter = true;
                isOddFrameWaiter = false;
                AllAnimators.evenFrameFollowersCount++;
            }
            else
            {
                isEvenFrameWaiter = false;
                isOddFrameWaiter = true;
                AllAnimators.oddFrameFollowersCount++;
            }
        }


        // Restarts the INIT_TIME window, during which the instance animates off-screen and reads
        // the Animator directly.
        timeSinceInit = 0;
    }
    #endregion

    #region Anim Data.

    /// <summary>
    /// Converts normalized time to seconds. Reversed mirrors the position inside the current cycle
    /// but keeps the cycle count: 1.25 becomes 1 − 1.25 + 1 + 1 = 1.75. Non-looping results within
    /// HALF_FRAME_DURATION of the end snap to the end: with clipLength 2, 1.98 returns 2.
    /// </summary>
    public float AnimationTime(float normalizedTime, float clipLength, bool loop, bool reversed)
    {
        if (reversed)
        {
            normalizedTime = 1 - normalizedTime + (int)normalizedTime + (int)normalizedTime;
        }

        float result = normalizedTime * clipLength;

        if (loop)
        {
            return result;
        }

        if (clipLength - result < HALF_FRAME_DURATION)
        {
            return clipLength;// It needs to reach the last frame.
        }

        return result;
    }



    #endregion


    public void ClearMesh()
    {
        // Assigning null through mesh removes any geometry from the filter.
        if (meshFilter)
        {
            meshFilter.mesh = null;
        }
    }

    /// <summary>
    /// Polls every 0.1 s until the skeleton's data appears in the cache, then runs EndOfInit(true)
    /// once. It stops when this object is destroyed; until the data arrives, polling continues.
    /// </summary>
    IEnumerator GetAnimatorDataFromAllAnimatorWhenReady()
    {
        while (this && gameObject)
        {
            if (AllAnimators.allAnimators.ContainsKey(skelDataCode))
            {
                EndOfInit(true);
                break;
            }
            yield return waitForS;
        }
    }

    #region Load


    /// <summary>
    /// Loads the baked AnimData from its own bundle file, async or sync, passes it to
    /// LoadScriptableObject to fill the cache, then unloads the bundle. Callers add the name to
    /// skeletonDataAssetLoading beforehand.
    /// </summary>
    private IEnumerator LoadDataAsset(bool loadAsync = true, bool fast = false)
    {
        MagicDebug.DebugLogError(">> LoadDataAsset for : " + skeletonDataAssetName);
        if (!string.IsNullOrEmpty(skeletonDataAssetName))
        {


            AssetBundleCreateRequest requestBundle = null;
            AssetBundleRequest animRequest = null;
            AssetBundle animBundle = null;
            string bundleName = string.Empty;
            // With the extension removed and the name lowercased, the bundle file and the asset
            // inside it share this name.
            bundleName = System.IO.Path.ChangeExtension(skeletonDataAssetName + AllAnimators.fileExtension, null).ToLower();
            string path = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.animData, false) + "/" + bundleName;

            // Without the file, loading stops here and the cache is never filled for this name.
            if (!System.IO.File.Exists(path))
            {
                MagicDebug.DebugLogError("Error fill anim of " + path);
                yield break;
            }

            if (loadAsync)
            {
                try
                {
                    requestBundle = AssetBundle.LoadFromFileAsync(path);
                    MagicDebug.DebugLogError(">> LoadDataAsset bundle exist : " + skeletonDataAssetName);
                }
                catch (Exception ex)
                {
                    MagicDebug.DebugLogError("Error fill anim of " + bundleName + " error :" + ex.Message + ex.StackTrace);
                    yield break;
                }


                if (requestBundle != null)
                {
                    MagicDebug.DebugLogError(">> LoadDataAsset start request bundle : " + skeletonDataAssetName);
                    // Waits until the bundle finishes loading before reading assetBundle.
                    yield return requestBundle;
                    if (requestBundle != null) animBundle = requestBundle.assetBundle;
                    MagicDebug.DebugLogError(">> LoadDataAsset request bundle OK : " + skeletonDataAssetName);
                }
                else
                {
                    MagicDebug.DebugLogError("Cannot get request bundle for anim : " + skeletonDataAssetName);
                }
            }
            else
            {
                animBundle = AssetBundle.LoadFromFile(path);
                // The sync path yields a frame only when there is no ScenesLoader or its update
                // timer asks, so loading can pace itself against other scene work.
                if (!SingletonNoEdit<ScenesLoader>.singleton || SingletonNoEdit<ScenesLoader>.singleton.CheckUpdateTimer())
                {
                    yield return null;
                }
            }


            AnimData data = null;
            if (loadAsync)
            {
                if (animBundle)
                {
                    MagicDebug.DebugLog(">>start loading animdata bundle : " + skeletonDataAssetName + " ; " + Time.time);
                    // The asset inside the bundle uses the same name as the bundle itself.
                    animRequest = animBundle.LoadAssetAsync<AnimData>(bundleName);
                    yield return animRequest;
                    MagicDebug.DebugLog(">>loaded animdata bundle : " + skeletonDataAssetName + " ; " + Time.time);
                    if (animRequest != null && animRequest.asset != null)
                    {
                        data = animRequest.asset as AnimData;
                    }
                    else
                    {
                        MagicDebug.DebugLog("Anim Data loaded but null" + skeletonDataAssetName);
                    }
                }
                else
                {
                    Debug.LogError(">> animBundle null : " + skeletonDataAssetName);
                }
            }
            else
            {
                data = animBundle.LoadAsset<AnimData>(bundleName);
                if (!SingletonNoEdit<ScenesLoader>.singleton || SingletonNoEdit<ScenesLoader>.singleton.CheckUpdateTimer())
                {
                    yield return null;
                }
            }

            if (data != null)
            {
                MagicDebug.DebugLog(">>start loading Scriptable object : " + skeletonDataAssetName + " ; " + Time.time);
                yield return PlayerNetSpawner.MyInstance.StartCoroutine(LoadScriptableObject(data, fast));
                MagicDebug.DebugLog(">>loaded Scriptable object : " + skeletonDataAssetName + " ; " + Time.time);
            }
            else
            {
                MagicDebug.DebugLog("Anim Data loaded but null" + skeletonDataAssetName);
            }
            yield return null;
            // Unload(false) releases the bundle but keeps already loaded objects such as the
            // AnimData alive.
            animBundle.Unload(false);
            // Resets this instance's own working data; playback reads the shared cache.
            allAnimsData = new AllAnimatorData();
        }
        else
        {
            MagicDebug.DebugLogError(name + " is missing skeletonDataAssetName", this.gameObject);
        }
    }

    /// <summary>
    /// Loads this skeleton's data if no one has yet, then, for scene instances, waits for it and
    /// finishes init. Prefab assets in a build scene only trigger the load and never run EndOfInit.
    /// </summary>
    public IEnumerator FillAnimData(bool loadAsync = true, bool fast = false)
    {
        if (this == null || string.IsNullOrEmpty(skeletonDataAssetName))
            yield break;

        // Update stops applying frames until EndOfInit sets this again.
        initDone = false;
        InitCustomAnimator();
        if (ScenesLoader.GameFromBuildScene)
        {

            if (MagicGameObject.IsPrefab(transform.root.gameObject))
            {
                // Skips the load when data is cached or another instance has already started it,
                // so the bundle is loaded once per skeleton.
                if (!AllAnimators.allAnimators.ContainsKey(skeletonDataAssetName.GetHashCode()) && !AllAnimators.skeletonDataAssetLoading.ContainsCustom(skeletonDataAssetName))
                {

                    if (ScenesLoader.GetIsPreLoaded())
                    {
                        //have to be preloaded
                        MagicDebug.DebugLogError("!#A! missing bundle for customAnimator ? " + name + " ; " + skeletonDataAssetName);
                    }

                    // The name is marked before yielding, so instances arriving while the load
                    // runs don't start another one.
                    MagicGameObject.AddUniqueList(AllAnimators.skeletonDataAssetLoading, skeletonDataAssetName);
                    yield return PlayerNetSpawner.MyInstance.StartCoroutine(LoadDataAsset(loadAsync, fast));
                }
            }
            else
            {
                if (!AllAnimators.allAnimators.ContainsKey(skeletonDataAssetName.GetHashCode()) && !AllAnimators.skeletonDataAssetLoading.ContainsCustom(skeletonDataAssetName))
                {
                    if (ScenesLoader.GetIsPreLoaded())
                    {
                        //have to be preloaded
                        MagicDebug.DebugLogError("!#A! runtime load of anim " + name + " ; " + skeletonDataAssetName);
                    }

                    MagicGameObject.AddUniqueList(AllAnimators.skeletonDataAssetLoading, skeletonDataAssetName);
                    yield return PlayerNetSpawner.MyInstance.StartCoroutine(LoadDataAsset(loadAsync, fast));
                }
                // Started even when another instance is loading, since polling waits for whichever
                // load publishes the data.
                PlayerNetSpawner.MyInstance.StartCoroutine(GetAnimatorDataFromAllAnimatorWhenReady());
            }
        }
        else
        {
            // Coroutines below run on PlayerNetSpawner.MyInstance, so this waits for it to exist.
            while (!PlayerNetSpawner.MyInstance)
            {
                yield return null;
            }
            // This path checks only the loading list, not the cache; once a name is listed it
            // isn't loaded again until UnFillAnimData removes it.
            if (!AllAnimators.skeletonDataAssetLoading.ContainsCustom(skeletonDataAssetName))
            {
                MagicGameObject.AddUniqueList(AllAnimators.skeletonDataAssetLoading, skeletonDataAssetName);

                if (!MagicGameObject.IsPrefab(transform.root.gameObject))
                {
                    // Polling starts before the load so it picks up the data as soon as
                    // LoadScriptableObject publishes it.
                    PlayerNetSpawner.MyInstance.StartCoroutine(GetAnimatorDataFromAllAnimatorWhenReady());
                }

                yield return PlayerNetSpawner.MyInstance.StartCoroutine(LoadDataAsset(loadAsync, fast));
            }
            else
            {
                if (!MagicGameObject.IsPrefab(transform.root.gameObject))
                {
                    PlayerNetSpawner.MyInstance.StartCoroutine(GetAnimatorDataFromAllAnimatorWhenReady());
                }
            }
        }
    }

    /// <summary>
    /// Starts synchronous loads, without waiting for them, for the first active CustomAnimator
    /// under the object and every extra animator listed by ICustomAnimatorReferences components.
    /// </summary>
    public static void FillAnimationData(GameObject toLoad, bool fast)
    {
        if (toLoad)
        {
            CustomAnimator toLoadAnimator = toLoad.GetComponentInChildren<CustomAnimator>();
            if (toLoadAnimator)
            {
                PlayerNetSpawner.MyInstance.StartCoroutine(toLoadAnimator.FillAnimData(false, fast));
            }
            ICustomAnimatorReferences[] otherRefs = toLoad.GetComponentsInChildren<ICustomAnimatorReferences>();
            for (int i = 0; i < otherRefs.Length; i++)
            {
                if (otherRefs[i] == null) continue;
                List<CustomAnimator> list = otherRefs[i].AdditionnalCustomAnimatorRefs;
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j])
                    {
                        PlayerNetSpawner.MyInstance.StartCoroutine(list[j].FillAnimData(false, fast));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same loading as FillAnimationData but returns a Coroutine the caller can yield on; returns
    /// null for a missing object.
    /// </summary>
    public static Coroutine FillAnimationDataRoutine(GameObject toLoad, bool fast, bool loadAsync = true)
    {
        if (toLoad)
        {
            ScenesLoader.StepPrint("#### Start fillAnimData routine" + toLoad.name);
            return PlayerNetSpawner.MyInstance.StartCoroutine(EffectiveFillAnimationDataRoutine(toLoad, loadAsync, fast));
        }
        else
        {
            ScenesLoader.StepPrint("#### Start fillAnimData error null prefab");
            return null;
        }

    }

    /// <summary>
    /// Loads one animator at a time, waiting for each, and includes inactive children.
    /// </summary>
    private static IEnumerator EffectiveFillAnimationDataRoutine(GameObject toLoad, bool loadAsync = true, bool fast = false)
    {
        CustomAnimator toLoadAnimator = toLoad.GetComponentInChildren<CustomAnimator>(true);
        if (toLoadAnimator)
        {
            yield return PlayerNetSpawner.MyInstance.StartCoroutine(toLoadAnimator.FillAnimData(loadAsync, fast));
        }

        ICustomAnimatorReferences[] otherRefs = toLoad.GetComponentsInChildren<ICustomAnimatorReferences>(true);
        for (int i = 0; i < otherRefs.Length; i++)
        {
            if (otherRefs[i] == null) continue;
            for (int j = 0; j < otherRefs[i].AdditionnalCustomAnimatorRefs.Count; j++)
            {
                if (otherRefs[i].AdditionnalCustomAnimatorRefs[j])
                {
                    yield return PlayerNetSpawner.MyInstance.StartCoroutine(otherRefs[i].AdditionnalCustomAnimatorRefs[j].FillAnimData(loadAsync, fast));

                }
            }
        }
    }

    /// <summary>
    /// Releases baked data for the first active CustomAnimator under the object and for every extra
    /// animator listed by ICustomAnimatorReferences components.
    /// </summary>
    public static void UnFillAnimationData(GameObject toLoad)
    {
        if (toLoad)
        {
            CustomAnimator toLoadAnimator = toLoad.GetComponentInChildren<CustomAnimator>();
            if (toLoadAnimator)
            {
                toLoadAnimator.UnFillAnimData();
            }
            else MagicDebug.DebugLogError("> No animator : " + toLoad.transform.name);
            ICustomAnimatorReferences[] otherRefs = toLoad.GetComponentsInChildren<ICustomAnimatorReferences>();
            for (int i = 0; i < otherRefs.Length; i++)
            {
                if (otherRefs[i] == null) continue;
                for (int j = 0; j < otherRefs[i].AdditionnalCustomAnimatorRefs.Count; j++)
                {
                    if (otherRefs[i].AdditionnalCustomAnimatorRefs[j])
                    {
                        otherRefs[i].AdditionnalCustomAnimatorRefs[j].UnFillAnimData();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys every baked mesh and the initial mesh for this skeleton and removes its cache
    /// entry. This affects all instances sharing skeletonDataAssetName, not just this one.
    /// </summary>
    public void UnFillAnimData()
    {
        int skelName = skeletonDataAssetName.GetHashCode();

        AllAnimatorData customAnimatorDataToClear = null;

        if (AllAnimators.allAnimators.TryGetValue(skelName, out customAnimatorDataToClear))
        {
            customAnimatorDataToClear.boneNamesIndex.Clear();

            foreach (var item in customAnimatorDataToClear.data)
            {

                for (int i = 0; i < item.Value.allFramesData.Length; i++)
                {
                    Destroy(item.Value.allFramesData[i].triangleModifiedMesh);
                }
            }
            customAnimatorDataToClear.data.Clear();
            Destroy(customAnimatorDataToClear.initialMesh);

            AllAnimators.allAnimators.Remove(skelName);
        }
        else
        {
            MagicDebug.DebugLogError("> No animator with corresponding hash for : " + skeletonDataAssetName + " (" + skelName + ")");
        }

        // Removed even when no cache entry existed, so a later FillAnimData can load the data
        // again.
        AllAnimators.skeletonDataAssetLoading.Remove(skeletonDataAssetName);
    }
    #endregion
}
