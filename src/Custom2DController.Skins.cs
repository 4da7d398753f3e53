/*
 * Provides a platformer controller's slide physics on slippery ground, its skin switching, bone
 * and slot queries, and several small data types used elsewhere. SimulateSlide reads ground
 * slipperiness from GroundCheckComp and rewrites forceThisFrame; lastGroundWasSlippy and
 * lastSlipperySpeedFactor carry that state between fixed steps. Skin changes take one of two
 * paths, picked by GlobalGameParam.singleton.newAnimSystem: a material path through LoadedSkins
 * and customAnimator, or a Spine path through Skeleton.skeleton.SetSkin. Both paths store the
 * chosen index in currentSkinID. AnimToHashCode fields stay zero until its Init runs, so Init must
 * be called before any of them is used.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Magic;
using Magic.Helpers;
using Rewired;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using VelveTec;

/// <summary>
/// Custom2 D controller. Could be used by any controllable entity, be player, hero, villain, pet... as long as it is a platformer character
/// </summary>
public partial class Custom2DController : CustomBehavior, PrefabPool.IPooled, IPunObservable
{
    /// <summary>
    /// The delegate event handler for handle custom events from animations on this controller.
    /// </summary>
    /// <param name="e">The event name.</param>
    public delegate void AnimCustomEventHandler(string e);

    public static float alignToIdentitySpeed = 5;

    public static List<Custom2DController> allRealPlayers = new List<Custom2DController>();

    /// <summary>
    /// This function is just here to make the character slide when the ground have the value isSlippery in ground slippy info set to true.
    /// This is done this way because the unity 2d controller is calling the function rigidbody.MovePosition(velocity) in fixed update to simulate the character 
    /// movement and unity always reset the velocity of rigidbody at the end of fixedUpdate. So the only way to have physic behaviour with the 2d controller
    /// is if a component after 2d controller is taking care of registering data from 2d controller and to simulate the physics. So theorically, this simulate 
    /// slide function could be used with any other 2d controller
    /// </summary>
    public void SimulateSlide()
    {
        // Returns before touching forceThisFrame, so god mode or a missing state machine means no
        // slide at all.
        if (stateMachine == null || stateMachine.IsStateActive("GodMode")) return;

        //Stop slide when dash or stick to wall
        if (stateMachine.IsStateActive("Dash") || stateMachine.IsStateActive("StickOnWall"))
        {
            // Dashing or sticking to a wall clears the flag, which skips the whole slide block
            // below for this step.
            lastGroundWasSlippy = false;
        }
        else if (IsGrounded)
        {
            // Ground info is read only while grounded; in the air the flag and speed factor keep
            // their last grounded values, so a slide carries on through a jump.
            GroundSlipperyInfo gsi = GroundCheckComp == null ? null : GroundCheckComp.GetGroundSlipperyInfo();

            if (gsi != null)
            {
                lastGroundWasSlippy = gsi.isSlippery;
                lastSlipperySpeedFactor = gsi.speedModificationFactor;
            }
            else
            {
                // Being grounded with no slippery info counts as ordinary ground and ends the
                // slide.
                lastGroundWasSlippy = false;
            }
        }

        if (lastGroundWasSlippy)
        {
            float SlideInertiaRecuperationRatio = 0.1f;
            // Example: velocity (10, 0), fixedDeltaTime 0.02 and drag 2 give 10 × (1 − 0.002) =
            // 9.98, and the next line makes the recuperation force 9.98 × 2 = 19.96.
            Vector2 newVelInFixedTime = RigidB2D.velocity * (1 - (Time.fixedDeltaTime * SlideInertiaRecuperationRatio));
            Vector2 recuperationSlideForce = (newVelInFixedTime * RigidB2D.drag);
            Vector2 directionCurrentRb = RigidB2D.velocity.normalized;

            // Three cases follow: no horizontal input, or a jump whose wall jump X force is zero,
            // lets inertia drive the force; input against the slide is a half turn; input along it
            // boosts the slide.
            if (forceThisFrame.x == 0 || (isJumping && jumpValues[jumpIndex].wallJumpXForce == 0))
            {
                if (IsGrounded && !isJumping)
                {
                    // Uses the full velocity direction, so the grounded force also takes a Y part,
                    // scaled only by the size of the X recuperation.
                    forceThisFrame = directionCurrentRb * Mathf.Abs(recuperationSlideForce.x) * slippyGroundedInertia;
                }
                else
                {
                    float proposedNewForceinAir = recuperationSlideForce.x * slippyInAirInertia;

                    //Keep speed when the case of leaving a slippy platform in air (but stop if we touch the ground before going faster)
                    if (Mathf.Abs(forceThisFrame.x / 1.5f) > Mathf.Abs(proposedNewForceinAir) && IsGrounded)
                    {
                        lastGroundWasSlippy = false;
                    }
                    else
                    {
                        forceThisFrame.x = proposedNewForceinAir;
                    }
                }
            }
            else if (Mathf.Sign(recuperationSlideForce.x) != Mathf.Sign(forceThisFrame.x))
            {
                if (IsGrounded && !isJumping)
                {
                    // Inertia along the current motion plus a tenth of the player's force, so
                    // turning around on slippery ground only slowly overcomes the slide.
                    forceThisFrame = directionCurrentRb * Mathf.Abs(recuperationSlideForce.x) * slippyGroundedHalfTurnInertia + forceThisFrame / 10;
                }
                else
                {
                    forceThisFrame.x = recuperationSlideForce.x * slippyInAirHalfTurnInertia + forceThisFrame.x / 10;
                }
            }
            else
            {
                if (IsGrounded && !isJumping)
                {
                    float minSpeedSlide = 5;
                    float maxSpeedSlide = 60;

                    // The speed is clamped to 5..60 and divided by 60. Example: a speed of 30
                    // gives 0.5, and a speed of 2 gives 5/60 ≈ 0.083.
                    float speedRecuperation = Mathf.Clamp(RigidB2D.velocity.magnitude, minSpeedSlide, maxSpeedSlide);
                    speedRecuperation = speedRecuperation / (maxSpeedSlide);

                    float sumSpeedSlidePercent = forceThisFrame.x * (1 - (Time.fixedDeltaTime * RigidB2D.drag / 4));
                    // Example with drag 2, fixedDeltaTime 0.02 and ratio 0.5: force × 0.99 ×
                    // factor / 0.98 ≈ 1.01 × force × factor. At ratio 0.083 the divisor is about
                    // 0.997, giving about 0.993 × force × factor, so faster slides keep more of
                    // the input force.
                    forceThisFrame.x = (sumSpeedSlidePercent * lastSlipperySpeedFactor) / (1 - (Time.fixedDeltaTime * RigidB2D.drag * speedRecuperation));
                }
                else
                {
                    // In the air, the same-direction case uses the grounded inertia value; if the
                    // player's own X force is already larger, the slide flag is dropped.
                    float proposedNewForceinAir = recuperationSlideForce.x * slippyGroundedInertia;

                    if (Mathf.Abs(forceThisFrame.x) > Mathf.Abs(proposedNewForceinAir))
                    {
                        lastGroundWasSlippy = false;
                    }
                    else
                    {
                        forceThisFrame.x = proposedNewForceinAir;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The Spine skeleton used by the old animation path; the slot and pose methods below check it
    /// before use.
    /// </summary>
    public SkeletonAnimator Skeleton { get; set; }

    /// <summary>
    /// Set and cleared by SetGhosting.
    /// </summary>
    public bool ghostingFromTrigger { get; set; }
    public PixelShaderPresets pixelShaderPresetsComponent { get; set; }

    /// <summary>
    /// Returns the stored index directly, whereas GetCurrentSkinID recomputes it from the skeleton
    /// on the old path.
    /// </summary>
    public int CurrentSkinID => currentSkinID;

    /// <summary>
    /// Reads the "GrabAttacher" bone in the graphics' local space and returns zero when there is no
    /// customAnimator.
    /// </summary>
    public Vector2 GetGrabbedBoneLocalPosition()
    {
        if (customAnimator != null)
        {
            CustomAnimator.CustomBoneFloat data = customAnimator.GetBoneData("GrabAttacher");
            return new Vector2(data.x, data.y);
        }


        return Vector2.zero;
    }

    /// <summary>
    /// Same bone converted to world space through graphics.transform; without customAnimator it
    /// falls back to the graphics position.
    /// </summary>
    public Vector2 GetGrabbedBonePosition()
    {
        if (customAnimator != null)
        {
            CustomAnimator.CustomBoneFloat data = customAnimator.GetBoneData("GrabAttacher");

            return graphics.transform.TransformPoint(new Vector2(data.x, data.y));
        }


        return graphics.transform.position;
    }

    /// <summary>
    /// Keeps the mask texture in lastColorIdTexture before clearing it, and only when one was set,
    /// so an earlier saved texture is not overwritten with null.
    /// </summary>
    public void RemoveColorId()
    {
        if (customAnimator && customAnimator.MeshRenderer && customAnimator.MeshRenderer.material)
        {
            try
            {
                if (customAnimator.MeshRenderer.material.HasProperty("_IdMask"))
                {
                    var _idMask = customAnimator.MeshRenderer.material.GetTexture("_IdMask");
                    if (_idMask != null)
                    {
                        lastColorIdTexture = _idMask;
                        customAnimator.MeshRenderer.material.SetTexture("_IdMask", null);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Material errors are logged and swallowed, so a bad material never stops the
                // caller.
                MagicDebug.DebugLog("Bad material : " + e.Message);
            }
        }
    }

    public enum IDColorType
    {
        none,
        player1,
        player2,
        player3,
        player4,
        controllable
    }

    public void ApplyIDColor(bool forceToDefault = false)
    {
        if (this == null || gameObject == null || !gameObject.activeInHierarchy)
            return;
    }

    /// <summary>
    /// The returned materials are discarded; the calls only make LoadedSkins load every skin in
    /// allSkinData.
    /// </summary>
    public void LoadAllSkins()
    {
        for (int loop = 0; loop < allSkinData.Length; loop++)
        {
            LoadedSkins.GetSkin(allSkinData[loop], false);
        }
    }

    public void UnloadAllSkins()
    {
        for (int loop = 0; loop < allSkinData.Length; loop++)
        {
            LoadedSkins.Unload(allSkinData[loop]);
        }
    }

    /// <summary>
    /// Clears the override animation before unloading every skin, with the same loop as
    /// UnloadAllSkins.
    /// </summary>
    public void OnDestroy()
    {
        ReinitOverrideAnim(null);
        for (int loop = 0; loop < allSkinData.Length; loop++)
        {
            LoadedSkins.Unload(allSkinData[loop]);
        }
    }

    /// <summary>
    /// Passed to MagicUtility.RunWhenTrue as the condition for applying a new skin material.
    /// </summary>
    private bool IsInitDone()
    {
        var b = customAnimator.initDone;
        return b;
    }


    /// <summary>
    /// Change skin using the skin ID.
    /// </summary>
    /// <param name="id">The skin id.</param>
    public void ChangeSkin(int id)
    {
        if (GlobalGameParam.singleton.newAnimSystem)
        {
            // An out-of-range id, including −1 from a failed name lookup, does nothing and leaves
            // currentSkinID unchanged.
            if (customAnimator && id >= 0 && id < allSkinData.Length)
            {
                // The body is handed to MagicUtility.RunWhenTrue with IsInitDone as the condition,
                // so currentSkinID is set inside the delegate rather than here.
                MagicUtility.RunWhenTrue(SingletonMagic<GlobalGameplayManager>.singleton, delegate ()
                {
                    var mat = LoadedSkins.GetSkin(allSkinData[id], false);
                    if (mat)
                    {
                        // Reading MeshRenderer.material gives the renderer its own instance. The
                        // current instance is destroyed before the swap unless it is the default
                        // material, so the shared default is never destroyed.
                        if (customAnimator.MeshRenderer.material != customAnimator.defaultMat)
                        {
                            DestroyImmediate(customAnimator.MeshRenderer.material);
                        }
                        customAnimator.MeshRenderer.material = mat;
                    }
                    // ApplyIDColor runs and the id is stored even when LoadedSkins returns no
                    // material.
                    ApplyIDColor();
                    currentSkinID = id;
                }, IsInitDone);
            }
        }
        else
        {
            try
            {
                if (Skeleton != null && Skeleton.skeleton != null && id >= 0 && id < allSkinData.Length)
                {
                    // The old path selects the Spine skin by name; any exception is logged and the
                    // id stays as it was.
                    Skeleton.skeleton.SetSkin(allSkinData[id].Name);
                    currentSkinID = id;
                }
            }
            catch (System.Exception e)
            {
                MagicDebug.DebugLogError(e.Message);
            }
        }
    }

    /// <summary>
    /// Change Skin using its name ID.
    /// </summary>
    /// <param name="newSkin">The skin name.</param>
    public void ChangeSkin(string newSkin)
    {
        try
        {
            // When no name matches, FirstOrDefault yields null and IndexOf returns −1, which
            // ChangeSkin(int) ignores. With duplicate names, the first match wins.
            ChangeSkin(System.Array.IndexOf(allSkinData, allSkinData.Where(delegate (SkinData skinData) { return skinData.Name == newSkin; }).FirstOrDefault()));
        }
        catch (System.Exception e)
        {
            MagicDebug.DebugLogError(e.Message);
        }
    }

    /// <summary>
    /// Reinit the skin to adapt to new things like scalerScale.
    /// </summary>
    public void ReinitSkin()
    {
        // Reapplies the stored index through the same path as a normal skin change.
        ChangeSkin(currentSkinID);
    }

    /// <summary>
    /// Change skin to next one in array,if we reached the last one, we change to the first.
    /// </summary>
    public void ChangeSkinToNextOne()
    {
        // −1 means no current skin: there is no skeleton, or the skeleton's skin name is not in
        // allSkinData.
        var id = GetCurrentSkinID();

        if (id != -1)
        {
            // Wraps around; with 3 skins, id 2 gives (2 + 1) % 3 = 0.
            ChangeSkin((id + 1) % allSkinData.Length);
        }
    }

    /// <summary>
    /// Gets the name of the current skin.
    /// </summary>
    /// <returns>The current skin name.</returns>
    public string GetCurrentSkinName()
    {
        // With no skeleton the id is -1 and no name is returned.
        var id = GetCurrentSkinID();

        if (id < 0)
            return null;

        return allSkinData[id].Name;
    }

    /// <summary>
    /// Gets the current skin ID.
    /// </summary>
    /// <returns>The current skin ID.</returns>
    public int GetCurrentSkinID()
    {
        // The new system trusts the stored field; the old one derives the index from the
        // skeleton's active skin name on every call.
        if (GlobalGameParam.singleton.newAnimSystem)
        {
            return currentSkinID;
        }

        if (Skeleton != null && Skeleton.skeleton != null)
        {
            return System.Array.IndexOf(allSkinData.Select(skin => skin.Name).ToArray(), Skeleton.skeleton.Skin.Name);
        }
        return -1;
    }

    /// <summary>
    /// Gets the skin ID from its name.
    /// </summary>
    /// <param name="name">The skin name.</param>
    /// <returns>The skin ID.</returns>
    public int GetSkinID(string name)
    {
        // Returns −1 for an unknown name and the first index when names repeat.
        return System.Array.IndexOf(allSkinData.Select(skin => skin.Name).ToArray(), name);
    }

    /// <summary>
    /// When enabling, the parameters are copied onto skeletonGhost before ghosting starts; when
    /// disabling, newParams is not read.
    /// </summary>
    public void SetGhosting(bool value, SkeletonGhostParameters newParams)
    {
        if (value)
        {
            ghostingFromTrigger = true;
            newParams.ApplyNewParam(AnimationEventHandler.skeletonGhost);
            AnimationEventHandler.EnableGhostingFromController();
        }
        else
        {
            ghostingFromTrigger = false;
            AnimationEventHandler.DisableGhosting();
        }
    }

    /// <summary>
    /// Depth-first search. GetComponentInChildren can return the given transform's own bone, and
    /// only the children of the first bone found are searched further. Returns null when no
    /// SkeletonUtilityBone sits below.
    /// </summary>
    protected Transform FindBone(Transform bone, string boneName)
    {
        SkeletonUtilityBone skeleBone = bone.GetComponentInChildren<SkeletonUtilityBone>();

        if (skeleBone && skeleBone.boneName == boneName)
        {
            return skeleBone.transform;
        }
        else if (skeleBone && skeleBone.transform)
        {
            Transform searchGood = null;
            foreach (Transform transform in skeleBone.transform)
            {
                searchGood = FindBone(transform, boneName);
                if (searchGood != null)
                    break;
            }
            return searchGood;
        }
        return null;
    }

    public Vector3 GetRootBonePosition()
    {
        // The root bone position is simply the controller's own transform position.
        return this.GetTransformPosition();
    }

    public Vector3 GetBoneFXPosition()
    {
        if (customAnimator)
        {
            // The "FXbone" position is converted from graphics-local to world space.
            CustomAnimator.CustomBoneFloat boneFX = customAnimator.GetBoneData("FXbone");
            return graphics.transform.TransformPoint(new Vector3(boneFX.x, boneFX.y, 0));
        }


        return graphics.transform.position;
    }

    public float GetBoneFXRotation()
    {
        if (customAnimator)
        {
            CustomAnimator.CustomBoneFloat boneFX = customAnimator.GetBoneData("FXbone");
            // The rotation is returned as stored in the bone data, with no graphics transform
            // applied; it is 0 without customAnimator.
            return boneFX.rotation;
        }

        return 0;
    }

    /// <summary>
    /// Overwrites the tint and alpha of every slot at once.
    /// </summary>
    public void SetAllSkeletonSlotToColor(Color color)
    {
        if (Skeleton.skeleton != null)
        {
            foreach (Slot slot in Skeleton.skeleton.Slots)
            {
                slot.A = color.a;
                slot.R = color.r;
                slot.G = color.g;
                slot.B = color.b;
            }
        }
    }

    public void SetAlphaToAllSlots(float alpha)
    {
        if (!Skeleton || Skeleton.skeleton == null)
        {
            return;
        }

        foreach (Slot slot in Skeleton.skeleton.Slots)
        {
            slot.A = alpha;
        }
    }

    public void SetTransformAlpha(float alpha)
    {
        if (!Skeleton || Skeleton.skeleton == null)
        {
            return;
        }

        foreach (Slot slot in Skeleton.skeleton.Slots)
        {
            // Slots are matched by their string form, so only a slot named "Transformation" is
            // changed.
            if (slot.ToString() == "Transformation")
            {
                slot.A = alpha;
            }
        }
    }

    public void SetAlphaToAllSlotsButTransform(float alpha)
    {
        if (!Skeleton || Skeleton.skeleton == null)
        {
            return;
        }

        foreach (Slot slot in Skeleton.skeleton.Slots)
        {
            // The complement of SetTransformAlpha: every slot except "Transformation".
            if (slot.ToString() != "Transformation")
            {
                slot.A = alpha;
            }
        }
    }

    public void FadeOutAlphaTransformThenDesactivate(float time)
    {
        // Fades the "Transformation" slot from 1 to 0 over the given time, then calls
        // DesactivateGameObject.
        TordeLinAnimation.FadeAlphaSkeleton(Skeleton, 1.0f, 0.0f, time, DesactivateGameObject, "Transformation");
    }

    public void FadeInTransformAlpha(float time)
    {
        // The reverse fade, 0 to 1, with no callback at the end.
        TordeLinAnimation.FadeAlphaSkeleton(Skeleton, 0.0f, 1.0f, time, null, "Transformation");
    }

    public void ResetSkeletonSlotToSetupPose()
    {
        if (Skeleton != null && Skeleton.skeleton != null)
        {
            // Resets only slots (attachments, colors, draw order), leaving bones posed.
            Skeleton.skeleton.SetSlotsToSetupPose();
        }
    }

    public virtual void ResetSkeletonPose()
    {
        if (Skeleton != null && Skeleton.skeleton != null)
        {
            // Resets both bones and slots to the setup pose.
            Skeleton.skeleton.SetToSetupPose();
        }
    }

    public virtual void ResetBonesToSetupPose()
    {
        if (Skeleton != null && Skeleton.skeleton != null)
        {
            // Resets bones only, keeping slot colors and attachments.
            Skeleton.skeleton.SetBonesToSetupPose();
        }
    }

    public enum AbilitySetPriority
    {
        Both,
        Local_Priority,
        Global_Priority
    }
}

/// <summary>
/// Holds Animator parameter ids so callers avoid hashing strings on each use.
/// </summary>
public static class AnimToHashCode
{
    public static int isJumping,
        speedX,
        speedY,
        isGrounded,
        alwaysGrounded,
        slide,
        jumped,
        wallFront,
        desiredSpeedX,
        nearCliff,
        nearCliffBack,
        horizontal,
        vertical,
        transitionTransformIn,
        transitionTransformOut,
        idleType,
        wallBack,
        dead,
        backwardWalk,
        isElasticJump,
        isElasticJumpReady,
        fly,
        uturnRun,
        gliding;

    /// <summary>
    /// Can be called again safely; each call recomputes the same hashes.
    /// </summary>
    public static void Init()
    {
        isJumping = Animator.StringToHash("IsJumping");
        speedX = Animator.StringToHash("SpeedX");
        speedY = Animator.StringToHash("SpeedY");
        isGrounded = Animator.StringToHash("IsGrounded");
        alwaysGrounded = Animator.StringToHash("AlwaysGrounded");
        slide = Animator.StringToHash("Slide");
        jumped = Animator.StringToHash("Jumped");
        wallFront = Animator.StringToHash("WallFront");
        desiredSpeedX = Animator.StringToHash("DesiredSpeedX");
        nearCliff = Animator.StringToHash("NearCliff");
        nearCliffBack = Animator.StringToHash("NearCliffBack");
        horizontal = Animator.StringToHash("Horizontal");
        vertical = Animator.StringToHash("Vertical");
        transitionTransformIn = Animator.StringToHash("TransitionTransformIn");
        transitionTransformOut = Animator.StringToHash("TransitionTransformOut");
        idleType = Animator.StringToHash("IdleType");
        wallBack = Animator.StringToHash("WallBack");
        dead = Animator.StringToHash("Dead");
        backwardWalk = Animator.StringToHash("BackwardWalk");
        isElasticJump = Animator.StringToHash("IsElasticJump");
        isElasticJumpReady = Animator.StringToHash("IsElasticJumpReady");
        fly = Animator.StringToHash("Fly");
        uturnRun = Animator.StringToHash("UturnRun");
        gliding = Animator.StringToHash("Gliding");
    }
}

public class BonusGraphic
{
    public BonusType type;
    public PlayMakerFSM currentGraphic;
    public GameObject graphicPrefab;

    public BonusGraphic(BonusType type, PlayMakerFSM currentGraphic, GameObject graphicPrefab)
    {
        this.type = type;
        this.currentGraphic = currentGraphic;
        this.graphicPrefab = graphicPrefab;
    }
}

/// <summary>
/// Per-jump tuning read by the controller. SimulateSlide checks wallJumpXForce: a zero value lets
/// slide inertia set the X force during that jump.
/// </summary>
[System.Serializable]
public class JumpValues
{
    [TooltipAttribute("The descriptive name. (Ex : 'normal', 'walljump' ...)")]
    public string name;

    [TooltipAttribute("The run speed will be multiply by this value during jump")]
    public float runXForceMultiplier = 1;

    [Space]
    [TooltipAttribute("The jump will last at least this time in second")]
    public float jumpMinimumDuration;

    [TooltipAttribute("Player can increase jump duration by holding jump button. The jump will last at maximum this time in second. ")]
    public float jumpMaximumDuration;

    [Space]
    [TooltipAttribute("The Y force applied during jump")]
    [FormerlySerializedAs("playerJumpYForce")]
    public float jumpYForce;

    [TooltipAttribute("The Y force applied to the controller will be multiplied by the curve depending on time. 0 is begening of jump, 1 is end")]
    public AnimationCurve jumpForceDuringTime;

    [TooltipAttribute("The run speed will be multiplied by the curve depending on time. 0 is begening of jump, 1 is end")]
    public AnimationCurve runForceXDuringTime;

    [TooltipAttribute("The X force applied during jump after wall Jump")]
    [FormerlySerializedAs("playerJumpXForce")]
    public float wallJumpXForce = 0;

    [TooltipAttribute("The X wall Jump force applied to the controller will be multiplied by the curve depending on time. 0 is begening of jump, 1 is end")]
    [FormerlySerializedAs("jumpForceXDuringTime")]
    public AnimationCurve wallJumpForceXDuringTime;

    [Space]
    [TooltipAttribute("If set to true, the x side of force will be choose at random")]
    public bool randomXForce = false;

    [TooltipAttribute("If set to true, the player can glide in the air by holding jump button")]
    public bool canGlide = false;

    [TooltipAttribute("The customGravity will be multiplied by this ratio during gliding")]
    public float gravityRatioDuringGliding;
}

/// <summary>
/// A snapshot of position, velocity, rotation and input state, with the time it was sent.
/// </summary>
public class PlayerStateData
{
    public Vector3 pos;
    public Vector2 velocity;
    public Quaternion rotation;

    public float horizontal;
    public float vertical;
    public float dash;
    public float verticalDash;
    public bool jump;
    public bool powerUpHold;
    public bool specialAttackHold;
    public bool dashButton;
    public bool negativeScale;


    public float sendTime;
}

[System.Serializable]
public class SkeletonGhostParameters
{
    public float spawnRate = 1;
    public Color color;
    public bool additive;
    public int maximumGhosts;
    public float fadeSpeed = 10;
    public float textureFade = 1;

    /// <summary>
    /// Keeps the field defaults: spawn rate 1, fade speed 10, texture fade 1, and zero or false for
    /// the rest.
    /// </summary>
    public SkeletonGhostParameters()
    {

    }

    public SkeletonGhostParameters(float spawnRate, Color color, bool additive, int maximumGhosts, float fadeSpeed, float textureFade)
    {
        this.spawnRate = spawnRate;
        this.color = color;
        this.additive = additive;
        this.maximumGhosts = maximumGhosts;
        this.fadeSpeed = fadeSpeed;
        this.textureFade = textureFade;
    }

    public void ApplyNewParam(Spine.Unity.Modules.SkeletonGhost ghost)
    {
        // Does nothing when the ghost is missing or destroyed; otherwise it copies all six
        // settings.
        if (ghost)
        {
            ghost.spawnRate = spawnRate;
            ghost.color = color;
            ghost.additive = additive;
            ghost.maximumGhosts = maximumGhosts;
            ghost.fadeSpeed = fadeSpeed;
            ghost.textureFade = textureFade;
        }
    }
}
