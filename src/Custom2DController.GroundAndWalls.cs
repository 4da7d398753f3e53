/*
 * Partial of a 2D character controller that keeps ground, wall, jump, scale, facing and slide
 * state consistent with physics, the animator and the state machine. Per-frame updaters tick jump
 * counters and cooldowns, feed speed to the animator and drop slide mode when no slide trigger is
 * near. Ground handling swaps layer masks between normal and secondary ground, and the static
 * align helpers tilt the body toward the slope or back to upright depending on IsGrounded and
 * CustomGravity. SetIsGrounded, the wall setters and FlipCharacter share WallFront, WallBack,
 * PerformUturn and the ground check component. Ground-layer switches clear the ground check and
 * force IsGrounded false before CheckOnceGrounded, so grounding is recomputed against the new
 * mask.
 */
using UnityEngine;

/// <summary>
/// 2D raycast controller.
/// </summary>
public partial class Custom2DController: CustomBehavior, PrefabPool.IPooled, IPunObservable //player and ennemy classes inherit from this class
{
    /// <summary>
    /// Does nothing unless Slide is set. It scans a radius of 10 around the visual center on the
    /// "Level Design" layer, and slide mode ends only when none of the overlapping colliders is
    /// tagged SlideTrigger.
    /// </summary>
    private void UpdateSlideCheck() {
        // Cheking if we leave slide mode
        if (Slide)  {
            bool mustLeaveSlide = true;
            Collider2D[] colliders = Physics2D.OverlapCircleAll(Transform.position + (Vector3)VisualCenterOffset, 10, 1 << LayerMask.NameToLayer("Level Design"));
            foreach (Collider2D col in colliders) {
                // One tagged collider is enough to stay in slide, so the scan stops at the first
                // match.
                if (col.gameObject.CompareTag("SlideTrigger")) {
                    mustLeaveSlide = false;
                    break;
                }
            }
            if (mustLeaveSlide) {
                // Leaves through SetSlide so the state machine receives SlideExit when the Slide
                // state is active, then broadcasts PlayerLeaveSlide.
                SetSlide(false, null);
                Magic.Helpers.EventManager.SendMessage(this, CustomMessage.PlayerLeaveSlide);
            }
        }
    }

    #region Animator
    /// <summary>
    /// Horizontal speed is sent as an absolute value, so facing has no effect on it; vertical speed
    /// keeps its sign. Nothing is written without an initialized animator, updateAnimationParam and
    /// hasSpeedAnimParam.
    /// </summary>
    protected virtual void UpdateAnimationParameters() {
        if (Animator && Animator.isInitialized && updateAnimationParam) {   //only if we have an animator
            if (hasSpeedAnimParam) {
                Animator.SetFloat(AnimToHashCode.speedX,Mathf.Abs(RigidB2D.velocity.x));
                Animator.SetFloat(AnimToHashCode.speedY, RigidB2D.velocity.y);
            }
        }
    }
    #endregion

    #region Jump
    /// <summary>
    /// Per-frame bookkeeping for jumps, air power-ups and cooldowns, driven by IsGrounded and
    /// IsJumping.
    /// </summary>
    private void UpdateTimeValues() {
		if(!IsGrounded) {
            timeSinceNotGrounded += Time.deltaTime;
            // Coyote rule: after leaving ground without jumping, the first jump is lost once the
            // airborne time passes the global grace time. Example: maxPossibleJumps 2 and a grace
            // of 0.1 s leave AvailableJumps at 1 after 0.12 s of falling. Because the test
            // requires a full jump count, it fires at most once per fall.
            if (AvailableJumps == maxPossibleJumps && timeSinceNotGrounded > GlobalGameParam.singleton.timeAfterFallingWhenPlayerStillCanJump) {
                // Non-players always lose the jump; players keep it while FlyMode is active.
                if (!GetIsPlayer() || !stateMachine.IsStateActive("FlyMode")) {
                    AvailableJumps--;
                }
            }
        }
        else {
            timeSinceNotGrounded = 0f;
            // Jumps are refilled only when not mid-jump, so the frame a jump starts on the ground
            // does not restore its cost.
            if (!IsJumping) {
                AvailableJumps = maxPossibleJumps;
            }
            // An air power-up is re-enabled only once the PowerUp state has ended.
            if (canPowerUpInAir == false) {
                if (stateMachine.IsStateActive("PowerUp") == false) {
                    canPowerUpInAir = true;
                }
            }
        }

        // For AI that nobody controls, IsJumping is cleared when the Jump animator state ends.
        // startedJumpAnim ensures the flag is not cleared before that state has begun playing.
        if (!isPlayer && !isControlled) { //stop animation
            if (IsJumping && IsAnimatorStateWithNameActive("Jump")) {
                startedJumpAnim = true;
            }
            if (IsJumping && startedJumpAnim && !IsAnimatorStateWithNameActive("Jump")) {
                //update this value when animation finishes playing.
                IsJumping = false;
            }
        }

        // Cooldowns count down by frame time and may end slightly below zero; they are only ever
        // compared with > 0.
        if (glidingCD>0f) {
            glidingCD -= Time.deltaTime;
        }
		if(CanJumpCd>0f) {
			CanJumpCd -= Time.deltaTime;
		}
	}
	#endregion

	#region Scale
	/// <summary>
	/// Computes the desired scale and divides it by every ancestor's localScale, so the local scale
	/// gives the intended overall size under scaled parents. Example: normalScale (1,1,1),
	/// sizeBonusRatio 1.5, ScaleRatio 1, one parent at (2,2,1) gives (0.75,0.75,1.5). SetLocalScale
	/// is called only when this differs from the cached lastScale.
	/// </summary>
	public void UpdateScale(){
        var targetScale = normalScale * sizeBonusRatio.value * ScaleRatio.value;
        var parent = Transform.parent;
        while (parent)
        {
            targetScale = new Vector3(targetScale.x / parent.localScale.x, targetScale.y / parent.localScale.y, targetScale.z / parent.localScale.z);
            parent = parent.parent;
        }
        if (targetScale != lastScale) {
            SetLocalScale(targetScale, lastScale);
            lastScale = targetScale;
        }
    }

    /// <summary>
    /// Puts both ratios back to 1 and applies normalScale twice, through SetLocalScale and
    /// SetLocalScaleForce. No parent compensation is applied here, unlike UpdateScale.
    /// </summary>
    public void ResetScale() {
        sizeBonusRatio.value = 1f;
		ScaleRatio.value = 1f;
        SetLocalScale(normalScale, lastScale);
        lastScale = normalScale;
        SetLocalScaleForce(normalScale);
    }

    /// <summary>
    /// Returns the cached target from the last update, not the transform's current localScale.
    /// </summary>
    public Vector3 GetScale() { 
        return lastScale;
    }

    /// <summary>
    /// Same parent-compensated computation as UpdateScale, but only refreshes the cache, so a
    /// following UpdateScale with unchanged ratios applies nothing.
    /// </summary>
    public void UpdateLastScale() {
        var targetScale = normalScale * sizeBonusRatio.value * ScaleRatio.value;
        var parent = Transform.parent;
        while (parent)
        {
            targetScale = new Vector3(targetScale.x / parent.localScale.x, targetScale.y / parent.localScale.y, targetScale.z / parent.localScale.z);
            parent = parent.parent;
        }
        lastScale = targetScale;
    }

    #endregion

    #region Input
    private void UpdateRotation()
    {
    }
    
    /// <summary>
    /// A negative id is ignored and the previous Rewired player stays assigned.
    /// </summary>
    public void UpdatePlayerInput(int id)
    {
        if (id>= 0) { 
            playerIdInputs = id;
            PlayerInput = Rewired.ReInput.players.GetPlayer(playerIdInputs);
        }
    }
    #endregion

    #region Abilities
    /// <summary>
    /// Combines the global and local ability sets according to AbilitySetPriorityMode. Both needs
    /// both sets to allow the ability, Local_Priority looks only at the local set, and
    /// Global_Priority looks only at the global one. A missing local set yields false in Both and
    /// Local modes, and any other mode yields false.
    /// </summary>
    public bool IsAbilityAvailable(AbilityType type) {
        switch (AbilitySetPriorityMode)
        {
            case AbilitySetPriority.Both:
                return LocalAbilitySets != null && GlobalAbilitySet.IsAbilityAvailable(type) && LocalAbilitySets.IsAbilityAvailable(type);
            case AbilitySetPriority.Global_Priority:
                return GlobalAbilitySet.IsAbilityAvailable(type);
            case AbilitySetPriority.Local_Priority:
                return LocalAbilitySets != null && LocalAbilitySets.IsAbilityAvailable(type);
            default:
                return false;
        }
    }

    /// <summary>
    /// Overrides are read only from the global set, whatever the priority mode.
    /// </summary>
    public bool IsAbilityOveride(AbilityType type) {
        return GlobalAbilitySet.IsAbilityOveride(type);
    }
    #endregion

    #region Physics
    /// <summary>
    /// Ignored while Thrown. When hit-animated or ejected, the first contact sets HitDirection to 1
    /// if the contact lies on the side the sprite faces and -1 otherwise. Example: contact x 5,
    /// body x 3, facing right gives Sign 1, equal to facing, so 1. Mathf.Sign(0) is 1, so a contact
    /// straight below counts as right. A hit-ground effect then spawns at the contact.
    /// </summary>
    public virtual void OnCollisionWithGround(Collision2D col) {
        if (stateMachine.IsStateActive("Thrown"))
            return;
        // GetContacts fills the preallocated allContacts buffer; the count cannot exceed its
        // length.
        int nbContacts = col.GetContacts(allContacts);
        if (nbContacts > 0 && (IsAnimatorStateWithTagActive("Hit") || Ejected)) {
            Vector2 hitgroundPoint = allContacts[0].point;
            float hitDir = Mathf.Sign(hitgroundPoint.x - GetPosition().x);
            Animator.SetFloat("HitDirection", hitDir != Mathf.Sign(GetSpriteDirection()) ? -1 : 1);

            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.hitGroundFx, hitgroundPoint, default(Quaternion), true);
        }
    }

    public void DisableGroundCheck() {
        GroundCheckCollider.enabled = false;
        // Clearing the stored ground contacts as well as disabling the collider means they are not
        // reused once the check is enabled again.
        GroundCheckComp.Clear();
    }

    public void EnableGroundCheck()
    {
        if (GroundCheckCollider)
            GroundCheckCollider.enabled = true;
    }

    public void SetCollidersBoneFollowersToFixedUpdate(bool isFixed) {
        // Null entries are skipped here; EnableCollidersBoneFollowers below touches every entry.
        for(int i=0; i< colliderBoneFollowers.Length; i++) {
            if (colliderBoneFollowers[i] != null)
                colliderBoneFollowers[i].inFixedUpdate = isFixed;
        }
    }

    public void EnableCollidersBoneFollowers(bool enableParam) {
        for (int index = 0; index < colliderBoneFollowers.Length; index++)
        {
            colliderBoneFollowers[index].enabled = enableParam;
            if (!enableParam)
            {
                // Disabled followers are snapped back to their parent's origin.
                colliderBoneFollowers[index].transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Decides whether the current spot counts as safe. canBeOffGround is widened in turn by the
    /// parameter, the AlwaysFlyMode rule while in FlyMode, the CanSpawnInTheAir rule, a corner grab
    /// when corners count as safe, and a player's elastic jump or glide. The result also needs the
    /// character alive, not stuck on a wall, and not upside down unless ReverseGravitySpecialRule
    /// is active.
    /// </summary>
    public bool IsOnSafePlace(bool cornerIsSafe = true, bool canBeOffGroundParam = false) {
        bool canBeOffGround = canBeOffGroundParam;

        if (SingletonMagic<GlobalGameplayManager>.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) && stateMachine.IsStateActive("FlyMode"))
        {
            canBeOffGround = true;
        }

        if (SingletonMagic<GlobalGameplayManager>.singleton.specialRules.IsRuleActive(SpecialRules.RuleType.CanSpawnInTheAir))
        {
            canBeOffGround = true;
        }

        if (!canBeOffGround)
        {
            // Evaluated only while still false, so an earlier true is never overwritten.
            canBeOffGround = cornerIsSafe && stateMachine.IsStateActive("GrabCorner");
        }

        if (!canBeOffGround && GetIsPlayer() && PlayerController && PlayerController.underworldSoul)
        {
            canBeOffGround = PlayerController.underworldSoul.isElasticJumping || PlayerController.underworldSoul.glidingRatio > 0.0f;
        }

        // Example: with cornerIsSafe false, grabbing a corner makes cornerOk false even when
        // grounded.
        bool cornerOk = !stateMachine.IsStateActive("StickOnWall") && (cornerIsSafe || !stateMachine.IsStateActive("GrabCorner"));
        return (IsGrounded || canBeOffGround) && !IsDead && (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) || !WalkOnRoof()) && cornerOk;
    }

    /// <summary>
    /// Moves ground detection and physics onto the secondary ground layers. The physic colliders
    /// move to SecondaryGroundCollider, and the ground and wall checks see only SecondaryGround.
    /// </summary>
    public virtual void SetToSecondaryGround() 
    {
        int secondaryLayer = LayerMask.NameToLayer("SecondaryGround");
        int secondaryLayerColliders = LayerMask.NameToLayer("SecondaryGroundCollider");

        groundLayer = secondaryLayer;
        colliders.SetActive(true);
        if (PhysicColComp != null && PhysicColComp.Length > 0)
        {
            // Only the first collider's layer is remembered, so SetToNormalGround returns every
            // physic collider to that one layer.
            lastPhysicLayer = PhysicColComp[0].gameObject.layer;
            foreach (var col in PhysicColComp)
            {
                col.gameObject.layer = secondaryLayerColliders;
            }
        }

        GroundCheckComp.layers = (1 << secondaryLayer);
        if (Wallchecks != null)
        {
            foreach (var check in Wallchecks)
            {
                if (check)
                    check.layerGround = (1 << secondaryLayer);
            }
    
        }

        if (!Magic.Helpers.MagicLinq.ContainsCustom(PhysicColComp, damageReceiverCollider))
        {
            DesactivateDamageReceiver(true); //we are on secondary ground and will never get hurt
        }

        // Order matters: stored contacts are cleared and IsGrounded forced false before
        // CheckOnceGrounded, so grounding is re-detected with the new mask rather than carried
        // over.
        GroundCheckComp.Clear();
        BlockDamageReceiverChanges();
        UseSecondaryGround = true;
        IsGrounded = false;
        GroundCheckComp.CheckOnceGrounded();
    }

    /// <summary>
    /// Reverses SetToSecondaryGround: masks go back to "Ground", the damage receiver is unblocked
    /// and reactivated, and Fight damage is re-enabled.
    /// </summary>
    public virtual void SetToNormalGround() 
    {
        int normalLayer = LayerMask.NameToLayer("Ground");
        groundLayer = normalLayer;
        colliders.SetActive(true);
        // A lastPhysicLayer of 0 (Unity's Default layer) is treated as nothing saved, and the
        // collider layers are left as they are.
        if (lastPhysicLayer != 0 && PhysicColComp != null && PhysicColComp.Length > 0)
        {
            foreach (var col in PhysicColComp)
            {
                if (col)
                    col.gameObject.layer = lastPhysicLayer;
            }
        }
        // Null for any controller that is not an AI2DController, which skips the
        // character-collision reapply.
        AI2DController ai = this is AI2DController ? this as AI2DController : null;
        if (ai && ai.characterCollider) {
            ai.ApplyCharacterCollision();
        }

        if (GroundCheckComp)
        {
            GroundCheckComp.layers = (1 << groundLayer);
        }

        if (Wallchecks != null)
        {
            foreach (var check in Wallchecks)
            {
                if (check)
                    check.layerGround = (1 << groundLayer);
            }

        }
        if (GroundCheckComp)
            GroundCheckComp.Clear();
        UnBlockDamageReceiverChanges();
        ActivateDamageReceiver();
        UseSecondaryGround = false;
        Fight.CanApplyDamage = true;
        IsGrounded = false;
        if (GroundCheckComp)
            GroundCheckComp.CheckOnceGrounded();
    }

    /// <summary>
    /// Tilts toward the last averaged ground angle only while no u-turn is pending (PerformUturn
    /// &lt;= 0).
    /// </summary>
    public static void AlignToGround(Custom2DController controller, float alignToGroundRatio = 1f)
    {
        if (controller.PerformUturn <= 0)
        {
            float newAngle = controller.LastAverageAngle;
            // Angles of 180 or more are read as tilts the other way, mirrored around 360 before
            // clamping to [-maxSlopeAngle/2, maxSlopeAngle]. Example with maxSlopeAngle 40: 30
            // stays 30, 50 becomes 40, 350 stays 350, 300 becomes 320.
            if (newAngle < 180)
            {
                newAngle = Mathf.Clamp(controller.LastAverageAngle, -controller.maxSlopeAngle * 0.5f, controller.maxSlopeAngle);
            }
            else
            {
                newAngle = 360 - Mathf.Clamp(360 - controller.LastAverageAngle, -controller.maxSlopeAngle * 0.5f, controller.maxSlopeAngle);
            }

            if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
            {
                // Under reverse gravity the target is turned upside down.
                newAngle += 180.0f;
            }

            if (controller.IsGrounded)
            {
                // No rotation is applied when the stored angle is NaN or exactly -1.
                if (!float.IsNaN(controller.LastAverageAngle) && controller.LastAverageAngle != -1)
                {
                    // The lerp factor is a per-step fraction; for example 0.02 s × speed 10 ×
                    // ratio 1 covers 20% of the remaining turn each call, and Quaternion.Lerp
                    // clamps factors above 1.
                    controller.SetRotation(Quaternion.Lerp(controller.GetTransformRotation(), Quaternion.Euler(0f, 0f, newAngle), Time.fixedDeltaTime * controller.alignToGroundSpeed * alignToGroundRatio));
                }
            }
            else 
            {
                // In the air the body returns to upright, or to 180 degrees when CustomGravity is
                // negative, at its own speed and ratio.
                var wantedRotation = controller.CustomGravity >= 0 ? Quaternion.identity : Quaternion.Euler(0, 0, 180.0f);
                controller.SetRotation(Quaternion.Lerp(controller.GetTransformRotation(), wantedRotation, Time.fixedDeltaTime * alignToIdentitySpeed * controller.AlignToIdentityRatio));
            }
        }
    }

    /// <summary>
    /// Same clamping as AlignToGround, but a lerp factor of 1 jumps straight to the target. It is
    /// gated on the Uturn animator tag instead of PerformUturn and adds no reverse-gravity flip.
    /// </summary>
    public static void InstantAlignToGround(Custom2DController controller)
    {
        if (!controller.IsAnimatorStateWithTagActive("Uturn"))
        {
            float newAngle = controller.LastAverageAngle; 
            if (newAngle < 180)
            {
                newAngle = Mathf.Clamp(controller.LastAverageAngle, -controller.maxSlopeAngle * 0.5f, controller.maxSlopeAngle);
            }
            else
            {
                newAngle = 360 - Mathf.Clamp(360 - controller.LastAverageAngle, -controller.maxSlopeAngle * 0.5f, controller.maxSlopeAngle);
            }

            if (controller.IsGrounded)
            {
                if (!float.IsNaN(controller.LastAverageAngle) && controller.LastAverageAngle != -1)
                {
                    controller.SetRotation(Quaternion.Lerp(controller.transform.rotation, Quaternion.Euler(0f, 0f, newAngle), 1f));
                }
            }
            else
            {
                controller.SetRotation(Quaternion.Lerp(controller.transform.rotation, Quaternion.Euler(0f, 0f, (controller.CustomGravity >= 0 ? 0.0f : 180.0f)), 1f));
            }
        }
    }

    /// <summary>
    /// A single ray starts 2 units above the position and runs 5 units down, so ground up to 3
    /// units below is found. Only controller.groundLayer is tested.
    /// </summary>
    public static void AlignToGroundWithRaycast(Custom2DController controller, bool notGroundedToo = false, float rotationspeed = 5f)
    {
        if (!controller.IsAnimatorStateWithTagActive("Uturn"))
        {
            if (controller.IsGrounded || notGroundedToo)
            {
                int layer = 1 << controller.groundLayer;
                RaycastHit2D middleCast = Physics2D.Raycast(controller.GetPosition() + Vector3.up * 2f, Vector2.down, 5f, layer);
                if (middleCast)
                {
                    // Vector3.Angle is unsigned (0–180); the cross product's z sign makes it
                    // signed. Example: normal (0.5, 0.866) gives z = 0.5 > 0, so the angle becomes
                    // -30.
                    float angle = Vector3.Angle(middleCast.normal, Vector2.up);
                    if (Vector3.Cross(middleCast.normal, Vector2.up).z > 0)
                    {
                        angle = -angle;
                    }
                    // This limit is GlobalGameParam's maxSlopeAngle, not the controller's own
                    // field used by AlignToGround.
                    if (Mathf.Abs(angle) < GlobalGameParam.singleton.maxSlopeAngle)
                    {
                        controller.SetRotation(Quaternion.Lerp(Quaternion.Euler(0, 0, controller.GetRigidBody2DRotation()), Quaternion.Euler(0, 0, angle), Time.fixedDeltaTime * rotationspeed));
                    }
                    else
                    {
                        // Ground that is too steep, or no hit at all, ungrounds the character and
                        // clears the ground check, so the next detection starts fresh.
                        controller.IsGrounded = false;
                        controller.GroundCheckComp.Clear();
                    }
                }
                else
                {
                    controller.IsGrounded = false;
                    controller.GroundCheckComp.Clear();
                }
            }
            else
            {
                // When airborne and notGroundedToo is false, the body returns upright at twice the
                // grounded speed.
                controller.SetRotation(Quaternion.Lerp(Quaternion.Euler(0, 0, controller.GetRigidBody2DRotation()), Quaternion.Euler(0, 0, (controller.CustomGravity >= 0 ? 0.0f : 180.0f)), Time.fixedDeltaTime * rotationspeed * 2.0f));
            }
        }
    }

    /// <summary>
    /// Two rays start 5 units up and run 13 units down, 3 units to either side; leftCast starts at
    /// +3 on x and rightCast at -3.
    /// </summary>
    public static void AlignToGroundWithMultipleRaycast(Custom2DController controller, bool notGroundedToo = false, float rotationspeed = 5f)
    {
        if (!controller.IsAnimatorStateWithTagActive("Uturn"))
        {
            if (controller.IsGrounded || notGroundedToo)
            {
                int layer = 1 << controller.groundLayer;
                RaycastHit2D leftCast = Physics2D.Raycast(controller.GetPosition() + Vector3.right * 3f + Vector3.up * 5f, Vector2.down, 13f, layer);
                RaycastHit2D rightCast = Physics2D.Raycast(controller.GetPosition() - Vector3.right * 3f + Vector3.up * 5f, Vector2.down, 13f, layer);
                if (rightCast || leftCast)
                {
                    // Hit normals are summed. One hit uses its own normal, and since Vector3.Angle
                    // ignores length, two hits give the angle of their average direction.
                    Vector2 normal = Vector2.zero;
                    normal += rightCast ? rightCast.normal : Vector2.zero;
                    normal += leftCast ? leftCast.normal : Vector2.zero;
                    float angle = Vector3.Angle(normal, Vector2.up);
                    if (Vector3.Cross(normal, Vector2.up).z > 0)
                    {
                        angle = -angle;
                    }
                    if (Mathf.Abs(angle) < GlobalGameParam.singleton.maxSlopeAngle)
                    {
                        controller.SetRotation(Quaternion.Lerp(Quaternion.Euler(0, 0, controller.GetRigidBody2DRotation()), Quaternion.Euler(0, 0, angle), Time.fixedDeltaTime * rotationspeed));
                    }
                    else
                    {
                        controller.IsGrounded = false;
                        controller.GroundCheckComp.Clear();
                    }
                }
                else
                {
                    controller.IsGrounded = false;
                    controller.GroundCheckComp.Clear();
                }
            }
            else
            {
                controller.SetRotation(Quaternion.Lerp(Quaternion.Euler(0, 0, controller.GetRigidBody2DRotation()), Quaternion.Euler(0, 0, (controller.CustomGravity >= 0 ? 0.0f : 180.0f)), Time.fixedDeltaTime * rotationspeed * 2.0f));
            }
        }
    }

    /// <summary>
    /// Acts only when the ground check reports a one-way platform. The best collider is excluded
    /// from ground detection and its collision is ignored for 0.5 s, so the body drops through
    /// instead of being regrounded at once.
    /// </summary>
    public virtual void FallFromOnWayPlatform()
    {
        if (GroundCheckComp.isOnOneWay)
        {// if standing on one way we fall
            GroundCheck.ColliderInfo col = GroundCheckComp.GetBestCol(true);
            if (col != null && col.col != null)
            {
                IsGrounded = false;
                Animator.SetBool("IsGrounded", false);
                GroundCheckComp.excludeList.Add(col.col);

                OneWayColliderHandler.ForceIgnore(col.col, 0.5f);
            }
        }
    }

    /// <summary>
    /// Flips onto the ceiling: nudges the body by half the visual-center height (local space),
    /// stops it, sets gravity to inversedGravity and ungrounds.
    /// </summary>
    public void FlipCharacterVertical() {
        Transform.Translate(new Vector3(0f, VisualCenterOffset.y * 0.5f, 0f));
        RigidB2D.velocity = Vector2.zero;
        CustomGravity = inversedGravity;
        GroundCheckComp.Clear();
        IsGrounded = false;
        // Interpolation is switched off around the 180-degree z rotation and then set to
        // Interpolate, so the turn is not smoothed across frames.
        RigidB2D.interpolation = RigidbodyInterpolation2D.None;
        Transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, Transform.localRotation.eulerAngles.z + 180f));
        RigidB2D.interpolation = RigidbodyInterpolation2D.Interpolate;
    }

    public void StartVerticalUturnProcess()
    {
        // Negating toggles the gravity direction, so a second call restores it; stored contacts
        // are cleared because the old ground no longer applies.
        CustomGravity *= -1f;
        GroundCheckComp.Clear();
        IsGrounded = false;
        RigidB2D.velocity = Vector2.zero;
    }

    public void FallFromRoof()
    {
        if (WalkOnRoof())
            GravityChange();
    }

    public void GravityChange()
    {
        GroundCheckComp.FallFromRoof();
        IsGrounded = false;
        RigidB2D.velocity = Vector2.zero;
    }

    /// <summary>
    /// Upside down means the rigidbody rotation is strictly between 90 and 270 or between -270 and
    /// -90. Examples: 180 and -200 give true; 90 and 300 give false.
    /// </summary>
    public bool WalkOnRoof()
    {
        bool walkOnRoof = false;
        float rotation = GetRigidBody2DRotation();
        if ((rotation > 90 && rotation < 270) || (rotation < -90 && rotation > -270))
        {
            walkOnRoof = true;
        }
        return walkOnRoof;
    }


    /// <summary>
    /// While grabbing a corner or AlwaysGrounded, requests to unground are ignored. WasGrounded
    /// keeps the previous value so landing and takeoff can be told apart.
    /// </summary>
    public void SetIsGrounded(bool isG)
    {
        if (stateMachine.IsStateActive("GrabCorner") || AlwaysGrounded)
        {
            if (!isG)
                return;
        }
        WasGrounded = IsGrounded;
        IsGrounded = isG;

        // Runs on every grounded call: refills jumps, resets a player's wall jump and air dashes,
        // and clears Jumped and Ejected.
        if (IsGrounded)
        {
            ResetGravityInertia();
            if (!IsJumping)
            {
                AvailableJumps = maxPossibleJumps;
            }

            if (GetIsPlayer())
            {
                PlayerController.wallJumpDoneSinceLastGrounded = false;
                if (PlayerController.canAirDash) {
                    PlayerController.ResetAvailableAirDash();
                }
            }

            Jumped = false;
            // The landing block runs only on the air-to-ground transition, so repeated true calls
            // spawn one landing effect per landing.
            if (!WasGrounded)
            {
                FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.onLanding, this, true);

                AI2DController ai = this is AI2DController ? this as AI2DController : null;
                if (GetIsPlayerOrControlled() || (ai != null && ai.separatedPhysicAndCharacterCol))
                {
                    if (!stateMachine.IsStateActive("Dead"))
                    {
                        EnableCharacterColliderWhenPossible();
                    }
                    if (GetIsPlayer() && !PlayerController.stateMachine.IsStateActive("Attack")) {
                        PlayerController.FightP.EffectiveReadyForNextAttack(false);
                    }
                }

                bool stateIsAttack = stateMachine.IsStateActive("Attack");
                bool playLanding = !AlwaysGrounded;
                if (updateAnimationParam)
                    Animator.SetBool("IsJumping", false);
                // A grounded or air attack that is not a Crush, outside a corner grab, suppresses
                // the landing animation.
                if (isPlayer && stateIsAttack && FightP.currentAttackSet.type != PlayerAttackSetType.Crush && !stateMachine.IsStateActive("GrabCorner")) //avoid landing anim if doing ground and air attack
                {
                    playLanding = false;
                }
                // SkipNextLandingAnim is one-shot: it is consumed on this landing.
                if (SkipNextLandingAnim) {
                    SkipNextLandingAnim = false;
                    playLanding = false;
                }
                if(updateAnimationParam && playLanding)
                {
                    // Any pending trigger-reset coroutine is stopped first, so only one 0.15 s
                    // Landing reset is active.
                    if (landingCoroutine != null)
                        StopCoroutine(landingCoroutine);
                    landingCoroutine = StartCoroutine(Magic.Helpers.MagicAnimation.SetTriggerAndReset(Animator, "Landing", 0.15f));
                }
                if (updateAnimationParam)
                {
                    Animator.SetBool(AnimToHashCode.jumped, Jumped);
                }
                SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.SetIsThrow(false);
            }
            Ejected = false;
        }
        else if (!IsGrounded && WasGrounded)
        {
            // On takeoff Landing is reset, so a trigger still pending from the ground does not
            // fire in the air.
            Jumped = true;
            if (updateAnimationParam && Animator.gameObject.activeInHierarchy)
            {
                Animator.SetBool(AnimToHashCode.jumped, Jumped);
                Animator.ResetTrigger("Landing");
            }
        }


        if (Animator && Animator.isInitialized)
        {
            // The animator sees grounded when AlwaysGrounded is set, even if IsGrounded is false.
            Animator.SetBool(AnimToHashCode.isGrounded, AlwaysGrounded || IsGrounded);
        }
    }

    public override bool GetIsGrounded() {
        return IsGrounded;
    }

    public float TimeSinceGrounded() {
		return timeSinceGrounded;
	}

    /// <summary>
    /// Direction 0 gives false; 1 checks the right wall, and any other non-zero value checks the
    /// left wall.
    /// </summary>
    public bool IsGoingToWall() {
        return Direction!=0 && (Direction == 1 ? GetWallAtRight() : GetWallAtLeft());
    }

    public override float GetSpriteDirection()
    {
        // Facing comes from the sign of the x scale; exactly zero counts as left (-1).
        return Transform.localScale.x > .0f ? 1f : -1f;
    }

    public void SetWallCurrentDirection()
    {
        // The WallHit reaction plays only when an ejected player newly touches a front wall, and
        // it clears Ejected.
        if(Ejected && !WallFront && GetIsPlayer()) {
            Animator.SetFloat("HitDirection", 1);
            AnimatorPlay("WallHit");
            Ejected = false;
        }
        WallFront = true;
        Animator.SetBool(AnimToHashCode.wallFront, WallFront);
    }

    public void UnsetWallCurrentDirection()
    {
        WallFront = false;
        Animator.SetBool(AnimToHashCode.wallFront, WallFront);
    }

    public void RefreshWallFront() {
        Animator.SetBool(AnimToHashCode.wallFront, WallFront);
    }

    public void SetWallBackDirection()
    {
        // Same reaction for a back wall with HitDirection -1, but Ejected stays set here.
        if (Ejected && !WallBack && GetIsPlayer()) {
            Animator.SetFloat("HitDirection", -1);
            AnimatorPlay("WallHit");
        }
        WallBack = true;
        if (GetIsPlayerOrControlled()) //not ennemis animators are parameters are not set yet
        {
            Animator.SetBool(AnimToHashCode.wallBack, WallBack);
        }
    }

    public float GetWallFrontAngle() {
        return WallFrontComp.lastAngle;
    }

    public void UnsetWallBackDirection()
    {
        if (WallBack)
        {
            WallBack = false;
        }
        if (GetIsPlayerOrControlled()) //not ennemis animators are parameters are not set yet
        {
            Animator.SetBool(AnimToHashCode.wallBack, WallBack);
        }
    }

    /// <summary>
    /// Front and back walls are mapped to world sides through facing. Example: facing right (1)
    /// with WallBack means a wall on the left.
    /// </summary>
    public bool GetWallAtLeft()
    {
        return (WallBack && GetSpriteDirection()==1f) || (WallFront && GetSpriteDirection() == -1f);
    }
    public bool GetWallAtRight()
    {
        return (WallBack && GetSpriteDirection() == -1f) || (WallFront && GetSpriteDirection() == 1f);
    }

    public float GetDirection()
    {
        return Direction;
    }

	public void SetCanFlipCharacter(bool val) {
		CanFlipCharacter = val;
	}

	/// <summary>
	/// Remote online copies never flip themselves. The condition reads (CanFlipCharacter &amp;&amp;
	/// NoCanFlipTime &lt;= 0) || force, so force bypasses both gates.
	/// </summary>
	public override void FlipCharacter(bool force=false)
	{
		if (PlayerNetSpawner.isOnline && !MyPhotonView.isMine)
			return;
		if (CanFlipCharacter && NoCanFlipTime<=0f || force)
		{	//change here to flip character
            // On the skeleton path the skeleton, the colliders and the listed objects are
            // mirrored, but Transform's x scale is left unchanged, so GetSpriteDirection does not
            // change on this path.
            if (!GlobalGameParam.singleton.newAnimSystem && skeletonUtility)
            {
                skeletonUtility.skeletonRenderer.skeleton.FlipX = !skeletonUtility.skeletonRenderer.skeleton.FlipX;
                colliders.transform.localScale = new Vector3(colliders.transform.localScale.x * -1, colliders.transform.localScale.y, colliders.transform.localScale.z);

                foreach (var obj in gameObjectsToFlip) {
                    if (obj) 
                        obj.transform.localScale = new Vector3(obj.transform.localScale.x * -1, obj.transform.localScale.y, obj.transform.localScale.z);
                }
            }
			else {
				Transform.localScale = new Vector3(Transform.localScale.x * -1, Transform.localScale.y, Transform.localScale.z);
            }

			// Wall checks run immediately so WallFront and WallBack match the new facing before
			// the next physics step.
			if (Wallchecks != null) {
				foreach (WallCheck check in Wallchecks) {
					check.FixedUpdate ();
				}
			}

			if(GroundCheckComp)
				GroundCheckComp.JustFlippedCharacter();
		}
		// PerformUturn is cleared even when the flip was refused.
		PerformUturn = 0f;
	}

	/// <summary>
	/// Removes velocity into a wall. Example: vx -3 with a wall at left becomes 0, while vx 2 is
	/// kept.
	/// </summary>
	public void UpdateWallForce()
	{
		if (GetWallAtLeft() )
		{
			RigidB2D.velocity = new Vector2(Mathf.Clamp(RigidB2D.velocity.x, 0f, float.MaxValue), RigidB2D.velocity.y);
		}
		if (GetWallAtRight())
		{
			RigidB2D.velocity = new Vector2(Mathf.Clamp(RigidB2D.velocity.x, float.MinValue, 0f), RigidB2D.velocity.y);
		}
	}

    public virtual void MeshDirectionChoose(float horizontal, bool force = false, bool forceFlip = false, float minHorChangeRatio = 1f, bool verticalMin=true) {
        // While NoUturnTime is positive and not forced, each call only counts it down by the fixed
        // step.
        if (NoUturnTime > 0f && !force) {
            NoUturnTime -= Time.fixedDeltaTime;
            return;
        }
        if ((CanPerformUturn && !LastHitWasStun) || force) {
            float vertical = inputHandler ? inputHandler.data.vertical : 0f;
            // A change needs input against facing beyond min(0.9, minHorizontalChangeSide ×
            // ratio), or, with verticalMin, any opposite input while |vertical| < 0.25. Example:
            // facing right with threshold 0.5, horizontal -0.3 flips at vertical 0.1 but not at
            // 0.6.
            bool changeDirection = GetSpriteDirection() > 0.0f && (horizontal < -Mathf.Min(0.9f, minHorizontalChangeSide* minHorChangeRatio) || (verticalMin && horizontal < 0f && Mathf.Abs(vertical) < 0.25f));
            changeDirection = changeDirection || (GetSpriteDirection() < 0.0f && (horizontal > Mathf.Min(0.9f, minHorizontalChangeSide * minHorChangeRatio) || (verticalMin && horizontal > 0f && Mathf.Abs(vertical) < 0.25f)));
   

            if (horizontal != 0 && changeDirection)
            {
                if (PerformUturn <= 0 || forceFlip)
                {
                    // Jumping, LandingHit, Grabbed_Thrown or forceFlip flip at once; otherwise an
                    // animated u-turn starts. Only jump flips are sent by RPC here.
                    if (IsJumping || IsAnimatorStateWithNameActive("LandingHit") || IsAnimatorStateWithNameActive("Grabbed_Thrown") || forceFlip)
                    {
                        if (IsJumping && PlayerNetSpawner.isOnline && MyPhotonView.isMine)
                        {
                            MyPhotonView.RPC("FlipCharacterJumpRPC", PhotonTargets.Others);
                        }

                        PerformUturn = 0;
                        FlipCharacter(force);
                    }
                    else
                    {
                        EffectivePerformUturn();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Storing Time.time makes PerformUturn positive, which holds off AlignToGround and further
    /// u-turns in MeshDirectionChoose until it is set back to 0, as FlipCharacter does. Owners also
    /// replay the u-turn on other clients by RPC.
    /// </summary>
    public void EffectivePerformUturn() {
        if (PlayerNetSpawner.isOnline && MyPhotonView.isMine) {
            MyPhotonView.RPC("UTurnRPC", PhotonTargets.Others);
        }

        PerformUturn = Time.time;
        Animator.SetTrigger("Uturn");
        OnPerformUturn();
    }

    /// <summary>
    /// Empty hook called at the end of EffectivePerformUturn, for subclasses to react to a u-turn.
    /// </summary>
    public virtual void OnPerformUturn() {

    }

	public virtual void EnableCharacterCollider(bool enabled) {

	}

    public virtual void EnableCharacterColliderWhenPossible() {}

    public virtual void ToPlayOnBounce() {

	}

	public override bool CanBounce() {
		// Bouncing is refused only while PowerUp is active; without a state machine it is allowed.
		bool isP =  !(stateMachine && stateMachine.IsStateActive("PowerUp"));
		return isP;	
	}

	public override void SetPushed(bool isPushed, Transform origin=null, bool disable = false) {
		// The animator bool is written only on change and only if the "Pushed" parameter exists.
		if (isPushed != Pushed && Magic.Helpers.MagicAnimation.HasParameter(Animator, animatorParams, "Pushed")) {
			Animator.SetBool("Pushed", isPushed);
		}
		Pushed = isPushed;

		if (Pushed) {
			// A push cancels ejection and forces Idle. Inputs are cut only when disable is set,
			// and ending the push re-enables inputs whether or not they were cut.
			if (Ejected) {
                Ejected = false;
                AnimatorPlay("Idle");
            }
			if(disable)
				EnableInputs = false;
		} else {
			EnableInputs = true;
		}
	}

	public override bool IsPushed() {
		return Pushed;
	}

	#endregion
	#region SlideState
	public bool CanGoToSlide() {
		// Requires none of the listed states to be active and the deepest active state to carry at
		// least one tag.
		return !stateMachine.IsStateActive("Slide") && !stateMachine.IsStateActive("Attack") && !stateMachine.IsStateActive("Dash") && !stateMachine.IsStateActive("GodMode") && !stateMachine.IsStateActive("PowerUp") && stateMachine.GetLowestActiveState(stateMachine.rootState).tags.Count > 0;
	}

	public void SetSlide(bool slide, SlideTriggerParam param = null) {

		if (slide) {
			// Entering is ignored while StickOnWall or ChangePlayer is active. When a transition
			// is not allowed, the state machine receives SlideEnterNew with the parameters
			// instead.
			if (!stateMachine.IsStateActive("StickOnWall") && !stateMachine.IsStateActive("ChangePlayer")) {
				Slide = slide;
				if (CanGoToSlide()) {
					stateMachine.TransitionTo("Slide", param);
				} else {
					stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.SlideEnterNew, param);
				}
			}
		}
		else {
			// While the Slide state is active, leaving only sends SlideExit and does not clear
			// Slide here; otherwise the flag is cleared directly.
			if (stateMachine.IsStateActive("Slide")) {
				stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.SlideExit);
			}
			else {
				Slide = slide;
			}
		}
	}	

    /// <summary>
    /// The obstacle argument is not used here; only the flag is set.
    /// </summary>
    public virtual void StartAvoidObstacle(GameObject obstacle) {
        IsInObstacleTrigger = true;
    }

    public virtual void StopAvoidObstacle() {
        IsInObstacleTrigger = false;
    }

    public virtual void SetIsInAvoidObstacle() {
        IsInObstacleTrigger = true;
    }

	#endregion
}
