// Stand-in for spine-unity's components (Spine.Unity, Spine.Unity.Modules; the real runtime can't be had here).
// No mesh is drawn and no skeleton file is read: a SkeletonDataAsset gives a SkeletonData holding just a
// root bone. SkeletonAnimation advances its AnimationState each frame (Update) and raises UpdateLocal,
// UpdateWorld and UpdateComplete around the world transform.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);

    public interface ISkeletonComponent
    {
    }

    public interface IAnimationStateComponent
    {
    }

    public interface ISkeletonAnimation
    {
        event UpdateBonesDelegate UpdateLocal;
        event UpdateBonesDelegate UpdateWorld;
        event UpdateBonesDelegate UpdateComplete;
    }

    public partial class AtlasAsset : ScriptableObject
    {
        public Material[] materials = new Material[0];
    }

    public partial class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets = new AtlasAsset[0];
        public string[] fromAnimation = new string[0];
        public string[] toAnimation = new string[0];
        public float[] duration = new float[0];
        public float defaultMix;

        [NonSerialized]
        private SkeletonData skeletonData;
        [NonSerialized]
        private AnimationStateData stateData;

        /// <summary>
        /// The quiet argument is ignored in this stub, which never loads a file and so never logs.
        /// In spine-unity, quiet keeps load errors off the console.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null)
            {
                skeletonData = new SkeletonData { Name = name };
                skeletonData.AddBone("root");
            }
            return skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            if (stateData == null)
            {
                SkeletonData data = GetSkeletonData(false);
                stateData = new AnimationStateData(data) { DefaultMix = defaultMix };
                int count = Math.Min(fromAnimation.Length, Math.Min(toAnimation.Length, duration.Length));
                for (int i = 0; i < count; i++)
                {
                    Animation from = data.FindAnimation(fromAnimation[i]);
                    Animation to = data.FindAnimation(toAnimation[i]);
                    if (from != null && to != null)
                    {
                        stateData.SetMix(from, to, duration[i]);
                    }
                }
            }
            return stateData;
        }
    }

    /// <summary>Holds a Skeleton built from its SkeletonDataAsset; draws nothing.</summary>
    public partial class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public bool initialFlipX;
        public bool initialFlipY;

        [NonSerialized]
        public bool valid;
        [NonSerialized]
        public Skeleton skeleton;

        private readonly Dictionary<Material, Material> customMaterialOverride = new Dictionary<Material, Material>();
        private readonly Dictionary<Slot, Material> customSlotMaterials = new Dictionary<Slot, Material>();

        [field: NonSerialized]
        public event SkeletonRendererDelegate OnRebuild;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public Dictionary<Material, Material> CustomMaterialOverride
        {
            get { return customMaterialOverride; }
        }

        public Dictionary<Slot, Material> CustomSlotMaterials
        {
            get { return customSlotMaterials; }
        }

        public virtual void Awake()
        {
            Initialize(false);
        }

        /// <summary>Builds the skeleton from the data asset (again when overwrite).</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            valid = false;
            skeleton = null;
            if (skeletonDataAsset == null)
            {
                return;
            }
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null)
            {
                return;
            }
            valid = true;
            skeleton = new Skeleton(data) { FlipX = initialFlipX, FlipY = initialFlipY };
            // In this stub, a skin name that is missing from the data is skipped silently. In
            // spine-unity, Skeleton.SetSkin throws for an unknown skin name.
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default" && data.FindSkin(initialSkinName) != null)
            {
                skeleton.SetSkin(initialSkinName);
            }
            skeleton.SetToSetupPose();
            skeleton.UpdateWorldTransform();
            if (OnRebuild != null)
            {
                OnRebuild(this);
            }
        }

        /// <summary>
        /// This body is empty in this stub, so nothing is drawn. In spine-unity, SkeletonRenderer
        /// builds and assigns the skeleton's mesh here each frame.
        /// </summary>
        public virtual void LateUpdate()
        {
        }
    }

    /// <summary>A skeleton driven by an AnimationState: each frame Update(Time.deltaTime) advances and applies it.</summary>
    public partial class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation, IAnimationStateComponent
    {
        [NonSerialized]
        public AnimationState state;
        public bool loop;
        public float timeScale = 1f;
        [SerializeField]
        protected string _animationName;

        [field: NonSerialized]
        protected event UpdateBonesDelegate _UpdateLocal;
        [field: NonSerialized]
        protected event UpdateBonesDelegate _UpdateWorld;
        [field: NonSerialized]
        protected event UpdateBonesDelegate _UpdateComplete;

        public event UpdateBonesDelegate UpdateLocal { add { _UpdateLocal += value; } remove { _UpdateLocal -= value; } }
        public event UpdateBonesDelegate UpdateWorld { add { _UpdateWorld += value; } remove { _UpdateWorld -= value; } }
        public event UpdateBonesDelegate UpdateComplete { add { _UpdateComplete += value; } remove { _UpdateComplete -= value; } }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            base.Initialize(overwrite);
            if (!valid)
            {
                return;
            }
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(_animationName))
            {
                state.SetAnimation(0, _animationName, loop);
                Update(0f);
            }
        }

        public void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            if (!valid)
            {
                return;
            }
            state.Update(deltaTime * timeScale);
            state.Apply(skeleton);
            if (_UpdateLocal != null)
            {
                _UpdateLocal(this);
            }
            skeleton.UpdateWorldTransform();
            if (_UpdateWorld != null)
            {
                _UpdateWorld(this);
                skeleton.UpdateWorldTransform();
            }
            if (_UpdateComplete != null)
            {
                _UpdateComplete(this);
            }
        }
    }

    /// <summary>A skeleton posed from an Animator (no Mecanim clips are sampled here: the pose stays the setup pose).</summary>
    public partial class SkeletonAnimator : SkeletonRenderer, ISkeletonAnimation
    {
        /// <summary>Keeps the skeleton updated while off screen (a flag of the project's copy).</summary>
        public bool forceUpdateEvenNotVisible;

        [field: NonSerialized]
        protected event UpdateBonesDelegate _UpdateLocal;
        [field: NonSerialized]
        protected event UpdateBonesDelegate _UpdateWorld;
        [field: NonSerialized]
        protected event UpdateBonesDelegate _UpdateComplete;

        public event UpdateBonesDelegate UpdateLocal { add { _UpdateLocal += value; } remove { _UpdateLocal -= value; } }
        public event UpdateBonesDelegate UpdateWorld { add { _UpdateWorld += value; } remove { _UpdateWorld -= value; } }
        public event UpdateBonesDelegate UpdateComplete { add { _UpdateComplete += value; } remove { _UpdateComplete -= value; } }

        /// <summary>Runs the bone update of a frame: UpdateLocal, world transform, UpdateWorld, UpdateComplete.</summary>
        public void BaseLateUpdate()
        {
            if (!valid)
            {
                return;
            }
            if (_UpdateLocal != null)
            {
                _UpdateLocal(this);
            }
            skeleton.UpdateWorldTransform();
            if (_UpdateWorld != null)
            {
                _UpdateWorld(this);
                skeleton.UpdateWorldTransform();
            }
            if (_UpdateComplete != null)
            {
                _UpdateComplete(this);
            }
        }

        public override void LateUpdate()
        {
            BaseLateUpdate();
        }
    }

    /// <summary>A skeleton in the UI (a Graphic: its colour is the UI colour); plays through its AnimationState (nothing is drawn).</summary>
    public partial class SkeletonGraphic : UnityEngine.UI.MaskableGraphic, ISkeletonComponent, IAnimationStateComponent, ISkeletonAnimation
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public bool initialFlipX;
        public bool initialFlipY;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        public bool unscaledTime;

        [NonSerialized]
        protected Skeleton skeleton;
        [NonSerialized]
        protected AnimationState state;

        [field: NonSerialized]
        public event UpdateBonesDelegate UpdateLocal;
        [field: NonSerialized]
        public event UpdateBonesDelegate UpdateWorld;
        [field: NonSerialized]
        public event UpdateBonesDelegate UpdateComplete;

        public bool IsValid { get { return skeleton != null; } }

        protected override void Awake()
        {
            base.Awake();
            if (!IsValid)
            {
                Initialize(false);
            }
        }

        public void Clear()
        {
            skeleton = null;
            state = null;
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
            {
                return;
            }
            if (skeletonDataAsset == null)
            {
                return;
            }
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null)
            {
                return;
            }
            skeleton = new Skeleton(data) { FlipX = initialFlipX, FlipY = initialFlipY };
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default" && data.FindSkin(initialSkinName) != null)
            {
                skeleton.SetSkin(initialSkinName);
            }
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                state.SetAnimation(0, startingAnimation, startingLoop);
                Update(0f);
            }
        }

        /// <summary>Plays the animation on track 0 (starting the skeleton first if needed).</summary>
        public void PlayAnim(string animationName, bool loop)
        {
            if (!IsValid)
            {
                Initialize(false);
            }
            if (state == null || string.IsNullOrEmpty(animationName))
            {
                return;
            }
            state.SetAnimation(0, animationName, loop);
        }

        public virtual void Update()
        {
            if (freeze)
            {
                return;
            }
            Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            if (!IsValid)
            {
                return;
            }
            state.Update(deltaTime * timeScale);
            state.Apply(skeleton);
            if (UpdateLocal != null) UpdateLocal(this);
            skeleton.UpdateWorldTransform();
            if (UpdateWorld != null)
            {
                UpdateWorld(this);
                skeleton.UpdateWorldTransform();
            }
            if (UpdateComplete != null) UpdateComplete(this);
        }

        /// <summary>Rebuilds the mesh (nothing is drawn here).</summary>
        public void UpdateMesh()
        {
        }
    }

    /// <summary>Keeps child SkeletonUtilityBones and constraints updated from the skeleton.</summary>
    public partial class SkeletonUtility : MonoBehaviour
    {
        [NonSerialized]
        public SkeletonRenderer skeletonRenderer;
        [NonSerialized]
        public ISkeletonAnimation skeletonAnimation;
        [NonSerialized]
        public List<SkeletonUtilityBone> boneComponents = new List<SkeletonUtilityBone>();
        [NonSerialized]
        public List<SkeletonUtilityConstraint> constraintComponents = new List<SkeletonUtilityConstraint>();

        [NonSerialized]
        private bool hooked;

        protected virtual void Awake()
        {
            if (skeletonRenderer == null)
            {
                skeletonRenderer = GetComponent<SkeletonRenderer>();
            }
            if (skeletonAnimation == null)
            {
                skeletonAnimation = GetComponent<SkeletonRenderer>() as ISkeletonAnimation;
            }
        }

        protected virtual void OnEnable()
        {
            Awake();
            if (skeletonAnimation != null && !hooked)
            {
                skeletonAnimation.UpdateLocal += UpdateLocal;
                skeletonAnimation.UpdateWorld += UpdateWorld;
                skeletonAnimation.UpdateComplete += UpdateComplete;
                hooked = true;
            }
        }

        protected virtual void OnDisable()
        {
            if (skeletonAnimation != null && hooked)
            {
                skeletonAnimation.UpdateLocal -= UpdateLocal;
                skeletonAnimation.UpdateWorld -= UpdateWorld;
                skeletonAnimation.UpdateComplete -= UpdateComplete;
                hooked = false;
            }
        }

        public void RegisterBone(SkeletonUtilityBone bone)
        {
            if (!boneComponents.Contains(bone)) boneComponents.Add(bone);
        }

        public void UnregisterBone(SkeletonUtilityBone bone)
        {
            boneComponents.Remove(bone);
        }

        public void RegisterConstraint(SkeletonUtilityConstraint constraint)
        {
            if (!constraintComponents.Contains(constraint)) constraintComponents.Add(constraint);
        }

        public void UnregisterConstraint(SkeletonUtilityConstraint constraint)
        {
            constraintComponents.Remove(constraint);
        }

        private void UpdateLocal(ISkeletonAnimation animated)
        {
            foreach (SkeletonUtilityBone bone in boneComponents.ToArray())
            {
                bone.DoUpdate(SkeletonUtilityBone.UpdatePhase.Local);
            }
        }

        private void UpdateWorld(ISkeletonAnimation animated)
        {
            foreach (SkeletonUtilityBone bone in boneComponents.ToArray())
            {
                bone.DoUpdate(SkeletonUtilityBone.UpdatePhase.World);
            }
            foreach (SkeletonUtilityConstraint constraint in constraintComponents.ToArray())
            {
                constraint.DoUpdate();
            }
        }

        private void UpdateComplete(ISkeletonAnimation animated)
        {
            foreach (SkeletonUtilityBone bone in boneComponents.ToArray())
            {
                bone.DoUpdate(SkeletonUtilityBone.UpdatePhase.Complete);
            }
        }
    }

    /// <summary>
    /// A transform following (Follow mode) or driving (Override mode, blended by overrideAlpha) a bone.
    /// </summary>
    public partial class SkeletonUtilityBone : MonoBehaviour
    {
        public enum Mode
        {
            Follow,
            Override
        }

        public enum UpdatePhase
        {
            Local,
            World,
            Complete
        }

        public string boneName;
        public Mode mode;
        public bool position = true;
        public bool rotation = true;
        public bool scale = true;
        public bool zPosition = true;
        [Range(0f, 1f)]
        public float overrideAlpha = 1f;
        [NonSerialized]
        public SkeletonUtility hierarchy;
        [NonSerialized]
        public Bone bone;

        protected virtual void OnEnable()
        {
            hierarchy = GetComponentInParent<SkeletonUtility>();
            if (hierarchy != null)
            {
                hierarchy.RegisterBone(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (hierarchy != null)
            {
                hierarchy.UnregisterBone(this);
            }
        }

        public void DoUpdate(UpdatePhase phase)
        {
            if (hierarchy == null || hierarchy.skeletonRenderer == null)
            {
                return;
            }
            Skeleton skeleton = hierarchy.skeletonRenderer.skeleton;
            if (skeleton == null)
            {
                return;
            }
            if (bone == null)
            {
                if (string.IsNullOrEmpty(boneName))
                {
                    return;
                }
                bone = skeleton.FindBone(boneName);
                if (bone == null)
                {
                    return;
                }
            }
            if (mode == Mode.Follow)
            {
                if (phase == UpdatePhase.Local)
                {
                    return;
                }
                if (position)
                {
                    transform.localPosition = new Vector3(bone.worldX, bone.worldY, zPosition ? 0f : transform.localPosition.z);
                }
                if (rotation)
                {
                    transform.localRotation = Quaternion.Euler(0f, 0f, bone.WorldRotationX);
                }
                if (scale)
                {
                    transform.localScale = new Vector3(bone.WorldScaleX, bone.WorldScaleY, 1f);
                }
            }
            else if (phase == UpdatePhase.Local)
            {
                // In Override mode this stub writes back only position and rotation and ignores
                // the scale flag. spine-unity also lerps the bone's scale toward the transform's
                // local scale by overrideAlpha.
                if (position)
                {
                    Vector3 local = transform.localPosition;
                    bone.x = Mathf.Lerp(bone.x, local.x, overrideAlpha);
                    bone.y = Mathf.Lerp(bone.y, local.y, overrideAlpha);
                }
                if (rotation)
                {
                    float angle = Mathf.LerpAngle(bone.rotation, transform.localRotation.eulerAngles.z, overrideAlpha);
                    bone.rotation = angle;
                }
            }
        }
    }

    /// <summary>A component acting on a SkeletonUtilityBone each frame (DoUpdate after the world transform).</summary>
    [RequireComponent(typeof(SkeletonUtilityBone))]
    public abstract partial class SkeletonUtilityConstraint : MonoBehaviour
    {
        [NonSerialized]
        protected SkeletonUtilityBone utilBone;
        [NonSerialized]
        protected SkeletonUtility hierarchy;

        protected virtual void OnEnable()
        {
            utilBone = GetComponent<SkeletonUtilityBone>();
            hierarchy = GetComponentInParent<SkeletonUtility>();
            if (hierarchy != null)
            {
                hierarchy.RegisterConstraint(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (hierarchy != null)
            {
                hierarchy.UnregisterConstraint(this);
            }
        }

        public abstract void DoUpdate();
    }

    // ----- inspector attributes -----

    public abstract partial class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = string.Empty;
        public string startsWith = string.Empty;
        public bool includeNone = true;
        public bool fallbackToTextField;
    }

    public partial class SpineSlot : SpineAttributeBase
    {
        public bool containsBoundingBoxes;

        public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.containsBoundingBoxes = containsBoundingBoxes;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    public partial class SpineBone : SpineAttributeBase
    {
        public SpineBone(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    public partial class SpineAttachment : SpineAttributeBase
    {
        public bool returnAttachmentPath;
        public bool currentSkinOnly;
        public bool placeholdersOnly;
        public string skinField = string.Empty;
        public string slotField = string.Empty;

        public SpineAttachment(bool currentSkinOnly = true, bool returnAttachmentPath = false, bool placeholdersOnly = false, string slotField = "", string dataField = "", string skinField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.currentSkinOnly = currentSkinOnly;
            this.returnAttachmentPath = returnAttachmentPath;
            this.placeholdersOnly = placeholdersOnly;
            this.slotField = slotField;
            this.dataField = dataField;
            this.skinField = skinField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }
}

namespace Spine.Unity.Modules
{
    /// <summary>Ghost trail settings (no ghosts are drawn here).</summary>
    public partial class SkeletonGhost : MonoBehaviour
    {
        public bool ghostingEnabled = true;
        public float spawnRate = 0.05f;
        public Color32 color = new Color32(0xFF, 0xFF, 0xFF, 0x00);
        public bool additive = true;
        public int maximumGhosts = 10;
        public float fadeSpeed = 10f;
        [Range(0f, 1f)]
        public float textureFade = 1f;
    }

    /// <summary>Splits a skeleton's rendering at given slots (nothing is drawn here).</summary>
    public partial class SkeletonRenderSeparator : MonoBehaviour
    {
    }

    /// <summary>Material overrides applied to its SkeletonRenderer's CustomMaterialOverride/CustomSlotMaterials while enabled.</summary>
    public partial class SkeletonRendererCustomMaterials : MonoBehaviour
    {
        [Serializable]
        public struct SlotMaterialOverride
        {
            public bool overrideDisabled;
            [SpineSlot]
            public string slotName;
            public Material material;
        }

        [Serializable]
        public struct AtlasMaterialOverride
        {
            public bool overrideDisabled;
            public Material originalMaterial;
            public Material replacementMaterial;
        }

        public SkeletonRenderer skeletonRenderer;
        [SerializeField]
        protected List<SlotMaterialOverride> customSlotMaterials = new List<SlotMaterialOverride>();
        [SerializeField]
        protected List<AtlasMaterialOverride> customMaterialOverrides = new List<AtlasMaterialOverride>();

        private void OnEnable()
        {
            if (skeletonRenderer == null)
            {
                skeletonRenderer = GetComponent<SkeletonRenderer>();
            }
            if (skeletonRenderer == null)
            {
                return;
            }
            skeletonRenderer.Initialize(false);
            foreach (AtlasMaterialOverride entry in customMaterialOverrides)
            {
                if (!entry.overrideDisabled && entry.originalMaterial != null)
                {
                    skeletonRenderer.CustomMaterialOverride[entry.originalMaterial] = entry.replacementMaterial;
                }
            }
            if (skeletonRenderer.skeleton != null)
            {
                foreach (SlotMaterialOverride entry in customSlotMaterials)
                {
                    Slot slot = entry.overrideDisabled || string.IsNullOrEmpty(entry.slotName) ? null : skeletonRenderer.skeleton.FindSlot(entry.slotName);
                    if (slot != null)
                    {
                        skeletonRenderer.CustomSlotMaterials[slot] = entry.material;
                    }
                }
            }
        }

        private void OnDisable()
        {
            if (skeletonRenderer == null)
            {
                return;
            }
            foreach (AtlasMaterialOverride entry in customMaterialOverrides)
            {
                Material current;
                if (entry.originalMaterial != null && skeletonRenderer.CustomMaterialOverride.TryGetValue(entry.originalMaterial, out current) && current == entry.replacementMaterial)
                {
                    skeletonRenderer.CustomMaterialOverride.Remove(entry.originalMaterial);
                }
            }
            if (skeletonRenderer.skeleton != null)
            {
                foreach (SlotMaterialOverride entry in customSlotMaterials)
                {
                    Slot slot = string.IsNullOrEmpty(entry.slotName) ? null : skeletonRenderer.skeleton.FindSlot(entry.slotName);
                    if (slot != null)
                    {
                        skeletonRenderer.CustomSlotMaterials.Remove(slot);
                    }
                }
            }
        }
    }
}

namespace Spine.Unity
{
}

namespace Spine
{
    /// <summary>spine-unity's pose helpers on the runtime types.</summary>
    public static partial class SkeletonExtensions
    {
        /// <summary>Poses the skeleton with the animation at time (no events).</summary>
        public static void PoseSkeleton(this Animation animation, Skeleton skeleton, float time, bool loop = false)
        {
            animation.Apply(skeleton, time, time, loop, null);
        }
    }
}
