/*
 * Turns a pooled effect prefab into an effect attached to a character: Activate stores the firing
 * controller, places the object by the chosen StartPosition, can attach a follow component, starts
 * its animator and particle systems and applies a per-character scale. While the effect is active,
 * Unity's Update, FixedUpdate and LateUpdate are forwarded to each enabled option in OptionList,
 * and each option reaches back to this component through its FX field. Deactivate reverses this:
 * it stops the follow component, the particles, the options and the animator and divides the scale
 * back out. The pool calls Deactivate through OnRelease.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;

[HelpURL("http://studio-wiki.example/w/page/114830641/FX%20Workflow")]
public class CharacterFX : MonoBehaviour, PrefabPool.IPooled
{
    /// <summary>
    /// Activate uses this value to choose which of the four SetPosition methods places the effect.
    /// </summary>
    public enum StartPosition
    {
        OnTarget,
        OnGround,
        OnWall,
        OnBone,
    }

    /// <summary>
    /// Holds one instance of each option type; Init must run (Awake does it) before any option is
    /// used, because the options read the effect through FX.
    /// </summary>
    [System.Serializable]
    public class OptionList
    {
        public FXOptionGround ground = new FXOptionGround();
        public FXOptionHorizontalFlipper horizontalFlipper = new FXOptionHorizontalFlipper();
        public FXOptionOnlyWhenGrounded onlyWhenGrounded = new FXOptionOnlyWhenGrounded();
        public FXOptionScaleWithSpeed scaleWithSpeed = new FXOptionScaleWithSpeed();
        public FXOptionReleaseAfterAnimationOrEmitter releaseAfterAnimationOrEmitter = new FXOptionReleaseAfterAnimationOrEmitter();

        /// <summary>
        /// Gives every option its back-reference to the effect and makes the release option's
        /// enabled flag follow releaseAtEndOfAnimationAndParticles, adding the particle stop
        /// component when that flag is set.
        /// </summary>
        public void Init(CharacterFX fx)
        {
            foreach (var option in this.All)
                option.FX = fx;

            if (fx.releaseAtEndOfAnimationAndParticles)
            {
                fx.gameObject.GetOrAddComponent<StopAndDestroyParticuleEmit>();
                releaseAfterAnimationOrEmitter.enabled = true;
            }
            else
                releaseAfterAnimationOrEmitter.enabled = false;
        }

        private List<CharacterFXOption> all;
        /// <summary>
        /// The list is built once, on first access, in a fixed order, and that order is the order
        /// in which the options get their activation, update and deactivation calls.
        /// </summary>
        public List<CharacterFXOption> All
        {
            get
            {
                if (all == null)
                {
                    all = new List<CharacterFXOption>();
                    all.Add(ground);
                    all.Add(horizontalFlipper);
                    all.Add(onlyWhenGrounded);
                    all.Add(scaleWithSpeed);
                    all.Add(releaseAfterAnimationOrEmitter);
                }

                return all;
            }
        }

        /// <summary>
        /// Null entries are filtered out here, while the update loops in CharacterFX index All
        /// directly and only test enabled.
        /// </summary>
        public IEnumerable<CharacterFXOption> EnabledOptions
        {
            get
            {
                return All.Where((option) => option != null && option.enabled);
            }
        }
    }

    /// <summary>
    /// Extra length for the downward ground cast in SetPositionOnGround; with the default of
    /// infinity the cast length is unbounded.
    /// </summary>
    public float maxDistance = Mathf.Infinity;
    public StartPosition startPosition;
    /// <summary>
    /// Maps an FXEmitter characterType to a bone name, used by the ground, wall and bone
    /// placements.
    /// </summary>
    public SerializableStringDictionary boneNames;
    /// <summary>
    /// Maps an FXEmitter characterType to a uniform factor that Activate multiplies into localScale
    /// and Deactivate divides back out.
    /// </summary>
    public SerializableStringFloatDictionary scales;
    public bool releaseAtEndOfAnimationAndParticles = true;
    public bool applyControllerRotation = true;
    /// <summary>
    /// When set, the controller rotation is applied only once in Activate and not again in every
    /// LateUpdate.
    /// </summary>
    public bool applyCtrlRotOnlyOnActivate;
    public bool applyBoneScale;
    public bool applyBoneRotation;
    public OptionList Options = new OptionList();
    public string animationToPlay;
    /// <summary> indicates fx follows the target when spawn in update </summary> 
    public bool follow;
    /// <summary> offset or added to the start vector </summary> 
    public Vector3 offset;

    public Animator anim { get; private set; }
    public CustomBehavior controller { get; private set; }
    /// <summary>
    /// The follow component added by the last placement; later activations reuse it if it is of the
    /// type they need, and Deactivate disables it.
    /// </summary>
    protected MonoBehaviour followComponent;
    protected bool flipped;
    /// <summary>
    /// The factor last multiplied into localScale, kept so that Deactivate can divide by the same
    /// value.
    /// </summary>
    protected float scaleValue = 1f;

    /// <summary> This prefab is instantiated and spawned ? </summary>
    public bool isActive { get; private set; }

    private ParticleSystem[] particleSystems;

    public IEnumerable<CharacterFXOption> EnabledOptions
    {
        get { return Options.EnabledOptions; }
    }

    /// <summary>
    /// Collects the child particle systems on the first call made while a controller is set, then
    /// caches them; before that the result is null, which is why callers test for null.
    /// </summary>
    public ParticleSystem[] ParticleSystems
    {
        get
        {
            if (controller != null && particleSystems == null)
                particleSystems = GetComponentsInChildren<ParticleSystem>();

            return particleSystems;
        }
    }

    /// <summary>
    /// Options get per-frame calls only between Activate and Deactivate, so an effect sitting in
    /// the pool runs no option logic.
    /// </summary>
    public void Update()
    {
        if (!isActive)
            return;

        for (int i = 0; i < Options.All.Count; i++)
            if (Options.All[i].enabled)
                Options.All[i].Update();
    }

    public void FixedUpdate()
    {
        if (!isActive)
            return;

        for (int i = 0; i < Options.All.Count; i++)
            if (Options.All[i].enabled)
                Options.All[i].FixedUpdate();
    }

    public void LateUpdate()
    {
        if (!isActive)
            return;

        for (int i = 0; i < Options.All.Count; i++)
            if (Options.All[i].enabled)
                Options.All[i].LateUpdate();

        // Rotation is applied again every frame so that the effect turns with the controller,
        // unless it should be applied only on activation.
        if (applyControllerRotation && !applyCtrlRotOnlyOnActivate)
            ApplyControllerRotation();
    }

    /// <summary>
    /// The animator is looked up once and then kept across pool cycles.
    /// </summary>
    public void Awake()
    {
        if (anim == null)
            anim = GetComponent<Animator>();

        Options.Init(this);
    }

    /// <summary>
    /// Sets the release option to wait for particles only when some child system does not loop, and
    /// to wait for animators when any child has one, because looping systems never finish by
    /// themselves.
    /// </summary>
    public void OnValidate()
    {
        int particleSystemsCount = gameObject.GetComponentsInChildren<ParticleSystem>().Where(emitter => !emitter.main.loop).Count();
        int animatorCount = gameObject.GetComponentsInChildren<Animator>().Count();
        Options.releaseAfterAnimationOrEmitter.WaitForParticleSystems = particleSystemsCount > 0;
        Options.releaseAfterAnimationOrEmitter.WaitForAnimators = animatorCount > 0;
    }

    /// <summary> activate this fx </summary>
    /// <param name="cntrlr">controller that fire this fx</param>
    public virtual void Activate(CustomBehavior cntrlr)
    {
        // A second activation while active is ignored, so the controller and position stay those
        // of the first call.
        if (isActive)
            return;

        controller = cntrlr;
        isActive = true;

        // Placement runs first, so that the rotation, the options and the scale below act on the
        // final position.
        switch (startPosition)
        {
            case StartPosition.OnTarget:
                SetPositionOnTarget();
                break;
            case StartPosition.OnGround:
                SetPositionOnGround();
                break;
            case StartPosition.OnWall:
                SetPositionOnWall();
                break;
            case StartPosition.OnBone:
                SetPositionOnBone();
                break;
        }

        scaleValue = 1f;
        // For an object that is inactive in the hierarchy, activation stops here: it is marked
        // active and placed, but no rotation, options, animation, particles or scale are applied.
        if (!gameObject.activeInHierarchy)
            return;

        // This replaces any rotation the ground placement set from the surface normal.
        if (applyControllerRotation)
            ApplyControllerRotation();

        // Options are activated after placement, so the ones that read the position or the
        // controller (the flipper, the grounded check) see the final state.
        if (Options != null)
            for (int i = 0; i < Options.All.Count; i++)
                if (Options.All[i].enabled)
                    Options.All[i].OnActivation(controller);

        if (anim != null)
        {
            anim.enabled = true;
            anim.Play(animationToPlay);
        }

        if (ParticleSystems != null)
        {
            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                // EmissionModule is a handle onto the particle system, so setting enabled on this
                // local copy changes the system itself.
                ParticleSystem.EmissionModule em = ParticleSystems[i].emission;
                em.enabled = true;
                ParticleSystems[i].Play();
            }
        }

        scaleValue = 1f;
        // Example: with scales["Giant"] = 2 and the emitter's characterType "Giant", localScale
        // (1,1,1) becomes (2,2,2), and Deactivate later divides it by 2.
        if (controller && controller.FXEmitter != null && scales.TryGetValue(controller.FXEmitter.characterType, out scaleValue))
            transform.localScale *= scaleValue;
    }

    /// <summary> deactivate this fx </summary>
    public virtual void Deactivate()
    {
        // Deactivating an inactive effect does nothing, so OnRelease and the release options can
        // both call it in turn.
        if (!isActive)
            return;

        // The follow component is disabled first, so it cannot move the object while it is being
        // returned to the pool.
        if (followComponent != null)
            followComponent.enabled = false;

        isActive = false;
        // Clearing the controller before the options are deactivated means an option's
        // OnDeactivation cannot read FX.controller.
        controller = null;

        if (ParticleSystems != null)
        {
            for (int i = 0; i < ParticleSystems.Length; i++)
                ParticleSystems[i].Stop();
        }

        if (Options != null)
            for (int i = 0; i < Options.All.Count; i++)
                if (Options.All[i].enabled)
                    Options.All[i].OnDeactivation();

        if (anim != null)
            anim.enabled = false;

        // Dividing by the same factor undoes the multiply from Activate, so a pooled instance goes
        // back to its original scale.
        if (scaleValue > 0) // meens it is not zero
            transform.localScale /= scaleValue;
    }

    /// <summary> adjust position of the prefab </summary>
    private void SetPositionOnTarget()
    {
        // Used directly by the OnTarget start and as the fallback of the wall and bone placements
        // when they find no wall or bone.
        var target = controller.transform;
        transform.position = target.position;
        transform.position += offset;
        
        if (follow)
        {
            FollowPosition followPosition = followComponent as FollowPosition;
            if (followPosition == null)
                followPosition = gameObject.AddComponent<FollowPosition>();

            followPosition.followThis = target;
            followPosition.enabled = true;
            // FollowPosition places at target - offset, so the offset goes in negated to keep the
            // effect at target + offset as placed above.
            followPosition.offset = -offset;
            followComponent = followPosition;
        }
    }

    private void SetPositionOnGround()
    {
        // Only 2D controllers have the ground check collider and bones this needs; any other
        // controller just takes its position and rotation.
        if (controller is Custom2DController)
        {
            var controller2d = controller as Custom2DController;
            var circleCollider = controller2d.GroundCheckCollider;
            var center = circleCollider.GetCenter();
            var fxEmitter = controller.GetComponent<FXEmitter>();

            string boneName = string.Empty;
            var targetPosition = controller.GetPosition();
            // When this character type has a bone mapped, the cast starts at the bone's x and the
            // fallback position is the bone.
            if (boneNames.TryGetValue(fxEmitter.characterType, out boneName))
            {
                var bone = controller2d.GetBone(boneName);
                targetPosition = controller2d.GetBonePosition(bone);
                center.x = targetPosition.x;
            }

            float radius = circleCollider.GetRadius();
            // Raising the cast origin by two radii lets the circle start above ground it already
            // touches; with radius 0.5 and maxDistance 3 the start is 1 higher and the cast length
            // is 3 + 1 + 10 = 14.
            center.y += radius * 2f;
            RaycastHit2D raycast = Physics2D.CircleCast(center, radius, -controller.transform.up, maxDistance + radius * 2f + 10f, 1 << controller.groundLayer);

            // A hit counts only if its collider is one the ground check also contains, so other
            // colliders on the ground layer are skipped.
            if (raycast && controller2d.GroundCheckComp.ContainsCollider(raycast.collider))
            {
                transform.position = new Vector3(raycast.point.x, raycast.point.y, transform.position.z);

                // Turns the effect so that its up axis lies along the surface normal, which tilts
                // it on slopes.
                transform.rotation = Quaternion.FromToRotation(Vector2.up, raycast.normal);
                transform.position += offset;
            }
            else
            {
                // Without a valid hit, the effect is placed at the target position and takes the
                // controller's rotation, keeping its own z.
                transform.position = new Vector3(targetPosition.x, targetPosition.y, transform.position.z);
                transform.rotation = controller.GetRotation();
                transform.position += offset;
            }

            if (follow)
            {
                var followGround = followComponent as FollowGroundNoRaycast;
                if (followGround == null)
                    followGround = gameObject.AddComponent<FollowGroundNoRaycast>();

                followGround.controllerToFollow = controller2d;
                // The follower follows rotation only when the effect also applies the controller
                // rotation.
                followGround.followRotation = applyControllerRotation;
                followGround.enabled = true;
                followGround.offset = offset;
                followComponent = followGround;
            }
        }
        else
        {
            // This branch places at the controller without adding the offset, unlike the 2D
            // branch.
            transform.position = controller.GetPosition();
            transform.rotation = controller.GetRotation();
        }
    }

    private void SetPositionOnWall()
    {
        if (controller is Custom2DController)
        {
            var controller2d = controller as Custom2DController;
            // Because && binds tighter than ||, this picks the first front-facing check while the
            // controller touches a front wall, or the first back-facing one while it touches a
            // back wall.
            var wall = controller.GetComponentsInChildren<WallCheck>().FirstOrDefault(wc => controller2d.WallFront && wc.isFront || controller2d.WallBack && !wc.isFront);

            if (wall == null)
            {
                SetPositionOnTarget();
                return;
            }

            var fxEmitter = controller.GetComponent<FXEmitter>();

            string boneName = string.Empty;
            float targetHeight = controller.transform.position.y;
            if (boneNames.TryGetValue(fxEmitter.characterType, out boneName))
            {
                var bone = controller2d.GetBone(boneName);
                var targetPosition = controller2d.GetBonePosition(bone);
                targetHeight = targetPosition.y;
            }

            // x comes from the wall hit, y from the mapped bone or else the controller, and z is
            // kept.
            transform.position = new Vector3(wall.hitPosition.x, targetHeight, transform.position.z);
            transform.position += offset;

            if (follow)
            {
                var followWall = followComponent as FollowWall;
                if (followWall == null)
                    followWall = gameObject.AddComponent<FollowWall>();

                followWall.toFollow = controller2d;
                followWall.enabled = true;
                followWall.offset = offset;
                followComponent = followWall;
                // Called right away so that the follower snaps the effect into place before the
                // next physics step.
                followWall.FixedUpdate();
            }
        }
        else
        {
            transform.position = controller.GetPosition();
            transform.rotation = controller.GetRotation();
        }
    }

    private void SetPositionOnBone()
    {
        var fxEmitter = controller.FXEmitter;
        string boneName = null;
        // Without an emitter, a bone name for its character type, or the bone data further down,
        // the effect falls back to target placement.
        if (fxEmitter == null || !boneNames.TryGetValue(fxEmitter.characterType, out boneName))
        {
            SetPositionOnTarget();
            return;
        }

        Vector3 pos;
        CustomAnimator.CustomBoneFloat bone;
        if (controller.customAnimator && controller.customAnimator.TryGetBoneData(boneName, out bone))
        {
            pos = controller.GetBonePosition(bone);

            transform.position = pos;
            transform.position += offset;

            if (applyBoneRotation)
                transform.localRotation = controller.graphics.transform.rotation * Quaternion.Euler(0f, 0f, bone.rotation);

            if (applyBoneScale)
                transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x) * bone.scaleX, Mathf.Sign(transform.localScale.y) * bone.scaleY, transform.localScale.z);
        }
        else
        {
            SetPositionOnTarget();
            return;
        }

        if (follow)
        {
            Spine.Unity.BoneFollower followBone = followComponent as Spine.Unity.BoneFollower;
            if (followBone == null)
                followBone = gameObject.AddComponent<Spine.Unity.BoneFollower>();

            followBone.CustomAnimator = controller.customAnimator;
            // The previous bone of a reused follower is cleared and the name assigned before
            // Initialize is called.
            followBone.bone = null;
            followBone.boneName = boneName;
            followBone.followZPosition = true;
            followBone.followBoneRotation = applyBoneRotation;
            followBone.offset = offset;
            followBone.followBoneScaleXY = applyBoneScale;
            followBone.enabled = true;
            followBone.Initialize();
            followComponent = followBone;
        }
    }

    private void ApplyControllerRotation()
    {
        // Falls back to the identity rotation when no controller is set, for example during a
        // LateUpdate after the controller was destroyed.
        transform.localRotation = controller ? controller.GetRotation() : Quaternion.identity;
    }

    public void OnInstantiate() { }

    /// <summary>
    /// The pool calls this on release; since Deactivate ignores inactive effects, a release that
    /// follows an option's own Deactivate does nothing more.
    /// </summary>
    public void OnRelease()
    {
        Deactivate();
    }
}
