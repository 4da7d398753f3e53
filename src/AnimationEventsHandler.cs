/*
 * Connects a character's animation to its gameplay systems. Most public methods are thin
 * forwarders to the controller, fight component, player controller, MasterAudio, the FX spawner,
 * camera shake, controller vibration and shader presets, and many first check that the reference
 * they need exists. OnEnable resolves those references from the parent CustomBehavior. The larger
 * part turns the MagicBox bone's animated motion into rigidbody motion. LateUpdate samples the
 * bone each frame and adds up its delta, and FixedUpdate spends that sum through MoveFromMagicBox
 * as a force or a capped translation. SetCanMoveMagicBox and SetCannotMoveMagicBox gate this loop,
 * and ResetMagicBox clears its state.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Spine.Unity.Modules;
using Spine.Unity;
using DarkTonic.MasterAudio;

using Magic.Helpers;
using Magic;
using static ShakeCam;

/// <summary>
/// This class is attached ontop of any skeleton prefab the Spine animation data is attached to.
/// </summary>
public class AnimationEventsHandler : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Its localScale multiplies the MagicBox bone coordinates in OnEnable and LateUpdate, so the
    /// scale directly sizes every sampled delta. It is read without a null check, so it must be
    /// assigned.
    /// </summary>
    public Transform graphics;   // Should be the graphics transform of a character  
    public Transform collidersTransform;   // Should be the Transform of HitBoxes of the character

    public GameObject controllerGameObject;

    /// <summary>
    /// Its GameObject is the source passed to every MasterAudio event fired by Sound and FootStep.
    /// When it is unassigned, those methods and SoundAndExit return without playing anything.
    /// </summary>
    public Transform eventSound;
    /// <summary>
    /// Used by DialogSound only. Without it DialogSound does nothing, including its stop-all event.
    /// </summary>
    public Transform dialogEventSound;

    /// <summary>
    /// Chooses how MoveFromMagicBox applies the computed step. Forces adds it to the rigidbody as a
    /// force. Translation moves the rigidbody toward an accumulated target position. OverrideForces
    /// reports true only in Translation mode.
    /// </summary>
    public MagicBoxMovementType magicBoxMovementType = MagicBoxMovementType.Translation;

    /// <summary>
    /// Caps the length of each Translation step. The cap is multiplied by fixedDeltaTime * 50, so
    /// at a 0.02 s physics step a value of 5 allows at most 5 units per step, and at 0.01 s only
    /// 2.5.
    /// </summary>
    public float maxMagicBoxTargetTranslateSpeed = 5f;

    /// <summary>
    /// Final multiplier on the step in both the attack-override path and the bone-delta path. It is
    /// applied before the cliff check and the mode switch.
    /// </summary>
    public float magicBoxMoveRatio = 1f;

    public SkeletonGhost skeletonGhost;

    [SerializeField]
    public SkeletonGhostParameters[] skeletonGhostFromAnimPreset;

    /// <summary>
    /// Bone position, scaled by graphics.localScale, from the last LateUpdate sample. The next
    /// delta is measured from it.
    /// </summary>
    Vector2 lastMagicBoxPos = Vector2.zero;
    /// <summary>
    /// Sum of the bone deltas gathered by LateUpdate since the last completed MoveFromMagicBox.
    /// Several frames can add to it before one physics step uses it. A step that returns early, for
    /// example while the controller is frozen, leaves it intact.
    /// </summary>
    Vector2 totalMagicBoxPosDiff = Vector2.zero;
    /// <summary>
    /// Extra displacement queued through AddOffsetToNextMagicBoxPos. It is added only to the
    /// Translation MovePosition, but it is cleared at the end of every completed step, so in Forces
    /// mode it is discarded.
    /// </summary>
    Vector2 offsetMagicBox = Vector2.zero;

    public PixelShaderPresets pixelShaderPresetsComponent;

    TransformationManager transformationManager = null;
    /// <summary>
    /// When nothing was assigned, the getter fills the field from playerController on first use.
    /// That lookup needs playerController, so the transform-transition events rely on a player.
    /// </summary>
    public TransformationManager TransformationManager { get => transformationManager ? transformationManager : transformationManager = playerController.transformationManager; set => transformationManager = value; }

    /// <summary>
    /// AttachedFxAnim plays the same state name on every animator in this list. A null list makes
    /// that call a no-op.
    /// </summary>
    public List<Animator> attachedFxAnimators { get; set; }

    /// <summary>
    /// Stays null when the parent CustomBehavior is not a Custom2DController. In that case most
    /// events below do nothing, and SpawnFX and SpawnGroundFX fall back to customBehavior.
    /// </summary>
    Custom2DController controller;
    // For both enemies and player
    CustomBehavior customBehavior;

    FightComponent fightComp;
    PlayerControllerCustom playerController;
    AI2DController enemyController;

    /// <summary>
    /// Taken from the controller's physics collider in OnEnable. The ground-recalibration events
    /// toggle it and do nothing when it is missing.
    /// </summary>
    Spine.Unity.BoneFollower physicsBonefollower;

    /// <summary>
    /// Gate for the whole MagicBox motion. While it is false, LateUpdate resets the MagicBox state
    /// every frame and MoveFromMagicBox returns at once.
    /// </summary>
    bool canMoveMagicBox = false;

    /// <summary>
    /// Animation name from the previous LateUpdate sample. A delta is taken only when the current
    /// name matches it.
    /// </summary>
    string lastPlayingAnim;

    /// <summary>
    /// World position that Translation mode steers the rigidbody toward. Vector2.zero doubles as
    /// the "not started" marker: the next Translation step re-bases it on the current rigidbody
    /// position.
    /// </summary>
    Vector2 targetMagicBoxTranslate = Vector2.zero;
    Vector2 initialMagicBoxPosition = Vector2.zero;
    /// <summary>
    /// Running sum of the unclamped per-step differences already handed out.
    /// initialMagicBoxPosition + doneMagicBoxMvmt is where the target tracking assumes the body is.
    /// </summary>
    Vector2 doneMagicBoxMvmt = Vector2.zero;

    /// <summary>
    /// Filled by TryGetBoneData. Its x and y are read as the bone position before graphics scaling.
    /// </summary>
    [SerializeField]
    CustomAnimator.CustomBoneFloat magicBox;

    #endregion

    #region 2D Controller Base Functions

    /// <summary>
    /// Each reference is looked up only while it is still empty, so values set in the inspector or
    /// by an earlier enable are kept. The order matters: controller comes from customBehavior,
    /// controllerGameObject comes from controller, and the fight, player and enemy components are
    /// then read from that GameObject.
    /// </summary>
    void OnEnable()
    {
        if (!customBehavior)
        {
            customBehavior = transform.GetComponentInParent<CustomBehavior>();
        }

        if (!controller && customBehavior && customBehavior is Custom2DController)
        {
            controller = (Custom2DController)customBehavior;
        }

        if (!controllerGameObject && controller)
        {
            controllerGameObject = controller.transform.gameObject;
        }

        if (controllerGameObject)
        {
            if (!fightComp)
            {
                fightComp = controllerGameObject.GetComponent<FightComponent>();
            }

            if (!playerController)
            {
                playerController = controllerGameObject.GetComponent<PlayerControllerCustom>();
            }

            if (!enemyController)
            {
                enemyController = controllerGameObject.GetComponent<AI2DController>();
            }
        }

        if (controller && controller.physicCol)
        {
            physicsBonefollower = controller.physicCol.GetComponent<Spine.Unity.BoneFollower>();
        }

        if (controller && controller.customAnimator)
        {
            // Reads the current bone so the seed below starts from the present pose. Without a
            // controller and animator, the seed uses the serialized magicBox value.
            controller.customAnimator.TryGetBoneData("MagicBox", out magicBox);
        }

        lastMagicBoxPos = new Vector2(magicBox.x * graphics.localScale.x, magicBox.y * graphics.localScale.y);

        if (pixelShaderPresetsComponent == null)
        {
            pixelShaderPresetsComponent = GetComponent<PixelShaderPresets>();
        }
    }

    /// <summary>
    /// Runs at physics rate and consumes the deltas that LateUpdate collects at frame rate.
    /// </summary>
    void FixedUpdate()
    {
        MoveFromMagicBox();
    }

    /// <summary>
    /// Turns the motion collected since the previous physics step into rigidbody motion. For an
    /// attack whose CurrentAttack overrides MagicBox movement, the step comes from the attack's
    /// fixed x/y forces instead of the bone. Otherwise the step is the accumulated bone delta,
    /// scaled according to the current state.
    /// </summary>
    void MoveFromMagicBox(bool fromLateUpdate = false)
    {
        if (!canMoveMagicBox || !controller || controller.Frozen) { return; }

        bool isInAttackState = IsInAttackState();
        bool isInDash = controller.stateMachine.IsStateActive("Dash");
        bool isInBirth = controller.IsAnimatorStateWithTagActive("Birth");

        Vector2 finalMovePosDiff = Vector2.zero;

        if (isInAttackState && controller.Fight.CurrentAttack.overrideMagicBoxMovement)
        {
            // In the override case the step stays zero unless an Attack-tagged animator state is
            // active. It also stays zero during a player special attack until ReleaseSpecialAttack
            // plays. The bone delta gathered meanwhile is still cleared at the end.
            if (controller.IsAnimatorStateWithTagActive("Attack"))
            {
                bool specialAttackAndUsingCustomPosition = controller.GetIsPlayer() && controller.FightP.CurrentPlayerAttack.isSpecialAttack && !controller.IsAnimatorStateWithNameActive("ReleaseSpecialAttack");
                if (!specialAttackAndUsingCustomPosition)
                {
                    // Each step's displacement is the facing sign times the attack's force times
                    // the controller's current ratio. Example: facing -1, xMovementForce 0.2 and
                    // ratio 1 give x = -0.2 before time scaling.
                    finalMovePosDiff = new Vector2(controller.GetSpriteDirection() * controller.Fight.CurrentAttack.xMovementForce * controller.CurrentXAnimMovementRatio, controller.Fight.CurrentAttack.yMovementForce * controller.CurrentYAnimMovementRatio);

                    if (fromLateUpdate)
                    {
                        finalMovePosDiff *= Time.deltaTime / Time.fixedDeltaTime;
                    }
                    else
                    {
                        // fixedDeltaTime * 50 equals 1 at a 0.02 s physics step, so the forces are
                        // tuned per 0.02 s step. At 0.01 s each step moves half as far and the
                        // speed per second stays the same. Online slow motion then cuts the step
                        // to a tenth.
                        finalMovePosDiff *= Time.fixedDeltaTime * 50f;

                        if (controller.isInSlowMotionOnline)
                        {
                            finalMovePosDiff *= 0.1f;
                        }
                    }
                }
            }
        }
        else
        {
            // If both ratios were zero, every attack or dash step would be zero, so both are
            // restored to 1 here. This write stays on the controller.
            if (controller.CurrentXAnimMovementRatio == 0f && controller.CurrentYAnimMovementRatio == 0f)
            {
                controller.CurrentXAnimMovementRatio = 1f;
                controller.CurrentYAnimMovementRatio = 1f;
            } 
            
            // An attack or dash scales the bone delta by the current ratios, a Birth-tagged state
            // doubles it, and any other state leaves it as it is. Example: delta (0.3, 0.1) during
            // Birth, with both animationForce values at 1, gives (0.6, 0.2).
            finalMovePosDiff = new Vector2((totalMagicBoxPosDiff.x) * ((isInAttackState || isInDash) ? controller.CurrentXAnimMovementRatio : isInBirth ? 2f : 1f), (totalMagicBoxPosDiff.y) * ((isInAttackState || isInDash) ? controller.CurrentYAnimMovementRatio : isInBirth ? 2f : 1f));
            finalMovePosDiff.x *= controller.animationForceXValue;
            finalMovePosDiff.y *= controller.animationForceYValue;
        }

        finalMovePosDiff *= magicBoxMoveRatio;

        // During attacks, the horizontal part is dropped when it points toward a detected cliff on
        // the side the sprite faces. The vertical part is kept.
        if (isInAttackState && controller.nearCliffCheck)
        {
            if ((controller.nearCliffCheck.CliffRight && controller.GetSpriteDirection() > 0f && finalMovePosDiff.x > 0f) || controller.nearCliffCheck.CliffLeft && controller.GetSpriteDirection() < 0f && finalMovePosDiff.x < 0f)
            {
                finalMovePosDiff.x = 0f;
            }
        }

        switch (magicBoxMovementType)
        {
            case MagicBoxMovementType.Forces:

                // Downward motion is dropped while grounded, so a descending bone does not push a
                // grounded body down. The Translation case repeats the same rule.
                if (controller.IsGrounded && finalMovePosDiff.y < 0f) { finalMovePosDiff.y = 0f; }

                // The step is rotated by the controller's rotation, so on a tilted controller it
                // follows the body's local axes.
                controller.AddForceToRigidBody((Vector2)(controller.transform.rotation * finalMovePosDiff));

                break;
            case MagicBoxMovementType.Translation:

                if (controller.IsGrounded && finalMovePosDiff.y < 0f) { finalMovePosDiff.y = 0f; }

                // A zero target means tracking has not started since the last reset, so the target
                // and its origin are taken from the current rigidbody position.
                if (targetMagicBoxTranslate == Vector2.zero)
                {
                    initialMagicBoxPosition = controller.RigidB2D.position;
                    targetMagicBoxTranslate = initialMagicBoxPosition;
                    doneMagicBoxMvmt = Vector2.zero;
                }

                targetMagicBoxTranslate += finalMovePosDiff;

                // Remaining distance is every step added so far minus what was already handed out.
                // doneMagicBoxMvmt later advances by this full value, not the clamped one, so any
                // part above the speed cap is dropped rather than carried into later steps.
                // Example: remaining (8, 0) with a cap of 5 moves (5, 0) and drops the other 3.
                Vector2 rigidTargetPosDiff = targetMagicBoxTranslate - (initialMagicBoxPosition + doneMagicBoxMvmt);

                Vector2 newRigidMvmt = rigidTargetPosDiff;

                Vector2 targetMvmt = Vector2.MoveTowards(Vector2.zero, rigidTargetPosDiff, maxMagicBoxTargetTranslateSpeed * Time.fixedDeltaTime * 50f);

                // Rotation and the platform term below change only the applied move, not the
                // target bookkeeping.
                targetMvmt = (Vector2)(controller.transform.rotation * targetMvmt);

                if (controller.IsGrounded && controller.GroundCheckComp.isOnPlatformMover)
                {
                    // Adds three quarters of the ground's velocity over one physics step, so the
                    // body also travels with a moving platform.
                    targetMvmt += controller.GroundVelocity * 0.75f * Time.fixedDeltaTime;
                }

                if ((targetMvmt + offsetMagicBox) != Vector2.zero)
                {
                    if (GlobalEditorParam.instance.debug1 && controller.isPlayer && (targetMvmt + offsetMagicBox) != Vector2.zero)
                    {
                        MagicDebug.DebugLogError("MagicBox " + (targetMvmt + offsetMagicBox));
                    }

                    // Mathf.Sign returns 1 for 0, so a zero x counts as rightward. The 0.5
                    // threshold below stops that case from being blocked.
                    float wantedXDir = Mathf.Sign((targetMvmt + offsetMagicBox).x);

                    bool wallsAtSide = false;

                    // Players in HollywoodMode skip the wall test.
                    if (!controller.GetIsPlayer() || !controller.PlayerController.HollywoodMode)
                    {
                        // Only an x move larger than 0.5 toward a wall on that same side is
                        // blocked. Smaller moves and moves away from the wall go through. A
                        // blocked step moves nothing at all, not even its y part.
                        if (Mathf.Abs((targetMvmt + offsetMagicBox).x) > 0.5f && (
                            (controller.GetWallAtLeft() && wantedXDir < 0f) ||
                            (controller.GetWallAtRight() && wantedXDir >= 0f)
                            )
                        )
                        {
                            wallsAtSide = true;
                        }
                    }

                    if (!wallsAtSide)
                    {
                        controller.RigidB2D.MovePosition(controller.RigidB2D.position + targetMvmt + offsetMagicBox);

                        // UNDERWORLD MVMT ADDED
                        if (controller.GetIsPlayer() && controller.PlayerController && controller.PlayerController.underworldSoul)
                        {
                            // The underworld soul's rigidbody gets the same displacement as the
                            // player.
                            controller.PlayerController.underworldSoul.rigid.MovePosition(controller.PlayerController.underworldSoul.rigid.position + targetMvmt + offsetMagicBox);
                        }
                    }
                }

                // This runs even when the move was zero or blocked by a wall, so blocked motion is
                // not replayed in later steps.
                doneMagicBoxMvmt += newRigidMvmt;

                break;
        }

        // Both accumulators are cleared after every completed step in either mode, so each bone
        // delta and each offset is used once.
        offsetMagicBox = Vector2.zero;

        totalMagicBoxPosDiff = Vector2.zero;
    }

    /// <summary>
    /// True when any of five named state-machine states is active. Both the override branch and the
    /// cliff check depend on it.
    /// </summary>
    bool IsInAttackState()
    {
        return (controller.stateMachine.IsStateActive("Attack") || controller.stateMachine.IsStateActive("NormalAttack") || controller.stateMachine.IsStateActive("GroundAir_FlyAttack") || controller.stateMachine.IsStateActive("TeleportToPlayer") || controller.stateMachine.IsStateActive("BearAttack"));
    }

    public bool OverrideForces()
    {
        return canMoveMagicBox && magicBoxMovementType == MagicBoxMovementType.Translation;
    }

    /// <summary>
    /// Also requires that tracking has started and that the target has moved away from its starting
    /// point. The Y variant below compares only the y parts.
    /// </summary>
    public bool OverrideForcesWithMovement()
    {
        return OverrideForces() && targetMagicBoxTranslate != Vector2.zero && targetMagicBoxTranslate != initialMagicBoxPosition;
    }

    public bool OverrideForcesWithYMovement()
    {
        return OverrideForces() && targetMagicBoxTranslate != Vector2.zero && targetMagicBoxTranslate.y != initialMagicBoxPosition.y;
    }

    /// <summary>
    /// Offsets add up until the next completed MoveFromMagicBox, which applies them with the
    /// Translation move and clears them. ResetMagicBox also drops them.
    /// </summary>
    public void AddOffsetToNextMagicBoxPos(Vector2 offsetMagicBox)
    {
        this.offsetMagicBox += offsetMagicBox;
    }

    #endregion

    #region Skeleton Animation Events

    public void SetCanMoveMagicBox()
    {
        canMoveMagicBox = true;
    }

    /// <summary>
    /// Besides closing the gate, this clears the accumulators and the Translation target, so the
    /// next enable starts tracking from the body's current position.
    /// </summary>
    public void SetCannotMoveMagicBox()
    {
        canMoveMagicBox = false;

        ResetMagicBox();
    }

    public bool GetCanMoveMagicBox()
    {
        return canMoveMagicBox;
    }

    /// <summary>
    /// LateUpdate runs after Update and after animator evaluation, so the bone read here reflects
    /// this frame's pose. This method only collects deltas; moving the body is left to FixedUpdate.
    /// </summary>
    void LateUpdate()
    {
        if (!controller) { return; }

        // Resetting on every disabled frame keeps anything gathered before the gate closed out of
        // the first step after SetCanMoveMagicBox.
        if (!canMoveMagicBox)
        {
            ResetMagicBox();
            return;
        }

        // If the bone cannot be read, nothing is sampled and lastPlayingAnim keeps its old value.
        if (!controller.customAnimator.TryGetBoneData("MagicBox", out magicBox))
        {
            return;
        }

        string playingAnimName = controller.GetCurrentAnimNameNoAlloc();

        // A delta is taken only when the animation is unchanged since the last frame. On an
        // animation switch, the jump between the two clips' bone positions is skipped.
        // lastMagicBoxPos is seeded from the new clip's sample on that frame, so the first delta
        // in the new clip is measured within that clip.
        if (canMoveMagicBox && lastPlayingAnim == playingAnimName)
        {
            // Example: bone x moving from 1.0 to 1.2, with localScale.x 2 and sprite direction -1,
            // adds -0.4 to the x accumulator.
            Vector2 currentMagicBoxPos = new Vector2(magicBox.x * graphics.localScale.x, magicBox.y * graphics.localScale.y);

            Vector2 currentPosDiff = currentMagicBoxPos - lastMagicBoxPos;

            currentPosDiff.x *= controller.GetSpriteDirection();

            totalMagicBoxPosDiff += currentPosDiff;

            lastMagicBoxPos = currentMagicBoxPos;
        }
        else
        {
            lastMagicBoxPos = new Vector2(magicBox.x * graphics.localScale.x, magicBox.y * graphics.localScale.y);
        }

        lastPlayingAnim = playingAnimName;
    }

    /// <summary>
    /// Clears the bone accumulator, the queued offset and the Translation target.
    /// initialMagicBoxPosition and doneMagicBoxMvmt are not touched, because the next Translation
    /// step re-bases them once the target is zero.
    /// </summary>
    public void ResetMagicBox()
    {
        totalMagicBoxPosDiff = Vector2.zero;

        // The reference for the next delta is re-seeded from the first sampled frame after a
        // reset, so a bone that starts away from zero gives no jump.
        lastMagicBoxPos = Vector2.zero;
        lastPlayingAnim = null;

        offsetMagicBox = Vector2.zero;

        targetMagicBoxTranslate = Vector2.zero;
    }

    /// <summary>
    /// This method and its disable twin forward a flag to the controller's collider bone followers.
    /// Without a controller they do nothing.
    /// </summary>
    public void EnableCollidersBoneFollowers()
    {
        if (controller)
        {
            controller.EnableCollidersBoneFollowers(true);
        }
    }

    public void DisableCollidersBoneFollowers()
    {
        if (controller)
        {
            controller.EnableCollidersBoneFollowers(false);
        }
    }

    /// <summary>
    /// Acts for players only. This method and the off variant pass the same 3.5f along unchanged.
    /// </summary>
    public void ActivatePowerFxOnWeapon()
    {        
        if (playerController)
        {
            playerController.ActivatePowerFxOnWeapon(true, 3.5f);
        }
    }

    public void DesactivatePowerFxOnWeapon()
    {        
        if (playerController)
        {
            playerController.ActivatePowerFxOnWeapon(false, 3.5f);
        }
    }

    public void AttachedFxAnim(string anim)
    {
        if (attachedFxAnimators != null)
        {
            foreach (Animator animator in attachedFxAnimators)
            {
                animator.Play(anim);
            }
        }
    }

    /// <summary>
    /// The flip is deferred by one frame through RunAfterOneFrame, while the vertical flip below
    /// runs at once.
    /// </summary>
    public void FlipCharacter()
    {
        if (controller) { MagicUtility.RunAfterOneFrame(this, () => { controller.FlipCharacter(false); }); }
    }

    public void FlipCharacterVertical()
    {
        if (controller) { controller.FlipCharacterVertical(); }
    }

    public void ActivateCape()
    {
        if (controller && controller.isPlayer && controller.PlayerController) { controller.PlayerController.ActivateCape(true); }
    }

    public void DesactivateCape()
    {
        if (controller && controller.isPlayer && controller.PlayerController) { controller.PlayerController.ActivateCape(false); }
    }

    public void EndOfAttackFromAnimationEvent()
    {
        // Nothing handled here now
    }

    /// <summary>
    /// Both transition events go through the TransformationManager property, which resolves the
    /// manager from the player controller on first use.
    /// </summary>
    public void EndTransitionTransformIN()
    {
        TransformationManager.EndTransitionTransformIN();
    }

    public void EndTransitionTransformOut()
    {
        TransformationManager.EndTransitionTransformOUT();
    }

    public void EnableCharacterCollider()
    {
        if (controller) { controller.EnableCharacterCollider(true); }
    }

    public void DisableCharacterCollider()
    {
        if (controller) { controller.EnableCharacterCollider(false); }
    }

    public void Attack_ColOn()
    {
        AttackColOn();
    }

    /// <summary>
    /// A call with no arguments binds to this overload, because C# prefers a candidate that needs
    /// no default arguments. It then passes false explicitly to reach the two-parameter version.
    /// </summary>
    public void AttackColOn()
    {
        AttackColOn(false);
    }

    /// <summary>
    /// Without a FightComponent the call is ignored. The two flags decide whether the additional
    /// colliders join in and whether the main collider is left off.
    /// </summary>
    public void AttackColOn(bool additionnalToo = false, bool noMainCol = false)
    {
        if (!fightComp)
        {
            return;
        }

        fightComp.AttackColliderOn(additionnalToo, noMainCol);
    }

    /// <summary>
    /// Turns on the main collider and the additional colliders.
    /// </summary>
    public void AllAttackCollidersColOn()
    {
        AttackColOn(true);
    }

    /// <summary>
    /// Turns on only the additional colliders and leaves the main collider off.
    /// </summary>
    public void OnlyAdditionalAttackCollidersOn()
    {
        AttackColOn(true, true);
    }

    public void Attack_ColOff()
    {
        AttackColOff();
    }

    public void AttackColOff()
    {       
        if (fightComp)
        {
            fightComp.AttackColliderOff();
        }
    }

    /// <summary>
    /// This method and SpecialAttackColOff call the FightComponent directly, so they require one on
    /// the controller GameObject.
    /// </summary>
    public void SpecialAttackColOn()
    {       
        fightComp.SpecialAttackColliderOn();
    }

    public void SpecialAttackColOff()
    {        
        fightComp.SpecialAttackColliderOff();
    }

    public void EnableControllerGroundRecalibration()
    {
        if (physicsBonefollower != null)
        {
            physicsBonefollower.useRecalibrationWhenGroundedController = true;
        }
    }

    public void DisableControllerGroundRecalibration()
    {
        if (physicsBonefollower != null)
        {
            physicsBonefollower.useRecalibrationWhenGroundedController = false;
        }
    }

    /// <summary>
    /// DisableInput, WillNeverMove and WillMove write to playerController without a check, so they
    /// require a player.
    /// </summary>
    public void DisableInput()
    {
        playerController.EnableInputs = false;
    }

    public void EnableInput()
    {
        if (playerController)
        {
            playerController.EnableInputs = true;
        }
    }

    public void WillNeverMove()
    {
        playerController.WillNeverMove = true;
    }

    public void WillMove()
    {
        playerController.WillNeverMove = false;
    }

    /// <summary>
    /// The ratio is multiplied by the current attack value from the FightComponent. For example,
    /// ratio 0.5 and attack value 4 pass 2. UpdateForceValue uses the same product.
    /// </summary>
    public void AddForceStart(float forceRatio)
    {
        if (playerController)
        {
            playerController.AddForceStart(forceRatio * fightComp.GetCurrentAttackValue());
        }
    }

    public void UpdateForceValue(float forceRatio)
    {
        if (playerController)
        {
            playerController.UpdateForceValue(forceRatio * fightComp.GetCurrentAttackValue());
        }
    }

    public void AddForceStop()
    {
        if (playerController)
        {
            playerController.AddForceStop();
        }
    }

    /// <summary>
    /// When the parent behavior is not a Custom2DController, the FX is spawned for that behavior
    /// with no visibility check. Otherwise CanSpawnFx decides whether anything spawns.
    /// </summary>
    public void SpawnFX(string name)
    {
        if (customBehavior && !controller)
        {
            FxSpawner.SpawnFx(name, customBehavior, true); // Ok BossCustomController is CustomBehavior
        }
        else if (CanSpawnFx())
        {
            GameObject fx = FxSpawner.SpawnFx(name, controller, true);
            if (fx && controller.GetIsPlayer() && controller.stateMachine.IsStateActive("Attack") || controller.stateMachine.IsStateActive("PowerUp"))
            {
                controller.FightP.AddLastAttackFX(fx);
            }
        }
    }

    public void SpawnGroundFX(string name)
    {
        if (customBehavior && !controller)
        {
            FxSpawner.SpawnFx(name, customBehavior, true); // Ok BossCustomController is CustomBehavior
        }
        else if (CanSpawnFx())
        {
            FxSpawner.SpawnFx(name, controller, true);
        }
    }

    /// <summary>
    /// Returns false when there is no controller or the controller is invisible. For a Kihong-type
    /// player it also returns false when the transformation manager is missing, when the player is
    /// in transformation but not yet transformed, or when a transition out is running. Every other
    /// player and every non-player gets true.
    /// </summary>
    private bool CanSpawnFx()
    {
        bool result = false; if (controller && !controller.Invisible) { if (controller.GetIsPlayer() && controller.PlayerController) { if (controller.PlayerController.IsPlayerPrefabType(PlayerPrefabType.Kihong)) { if (controller.PlayerController.transformationManager) { if (!controller.PlayerController.isTransformation || controller.PlayerController.transformationManager.IsTransformed) { if (!controller.PlayerController.transformationManager.IsInTransitionTransform_Out) { result = true; } } } } else { result = true; } } else { result = true; } } return (result);
    }

    const string enemyHitGroundStr = "Enemy_Hit_Ground";

    const string eventFromAnimStr = "Event from animation ";

    /// <summary>
    /// Plays a MasterAudio custom event by name on eventSound, subject to NoAnimSoundsSpecialRule.
    /// The enemy ground-hit name plays only if the current attack has hit nothing yet, and it then
    /// also starts shake index 3.
    /// </summary>
    public void Sound(string name)
    {
        if (!eventSound)
        {
            return;
        }

        if (!NoAnimSoundsSpecialRule.CanPlaySound(customBehavior))
        {
            return;
        }

        switch (name)
        {
            case enemyHitGroundStr:
                if (!fightComp.HitSomethingThisAttack)
                {
                    MasterAudio.FireCustomEvent(enemyHitGroundStr, eventSound.gameObject, eventFromAnimStr);
                    ShakeCamera(3);
                }
                break;
            default:
                MasterAudio.FireCustomEvent(name, eventSound.gameObject, eventFromAnimStr);
                break;
        }
    }

    /// <summary>
    /// The exit sound also goes through Sound, so the eventSound and NoAnimSoundsSpecialRule checks
    /// are applied again when it plays.
    /// </summary>
    public void SoundAndExit(string name)
    {
        if (!eventSound)
        {
            return;
        }

        Sound(name);

        if (controller && controller.customAnimator)
        {
            // A handler is added on every call; CustomAnimator fires the handlers on the next
            // animation change and then drops them, so each call gives one exit sound.
            controller.customAnimator.OnAnimChange += (() => { Sound(name + GlobalGameParam.singleton.onExitSoundSuffix); });
        }
    }

    const string dialogEventFromAnimStr = "Event from animation ";

    /// <summary>
    /// Stops all dialog events before firing the new one. Unlike Sound, it skips the
    /// NoAnimSoundsSpecialRule check.
    /// </summary>
    public void DialogSound(string name)
    {
        if (!dialogEventSound)
        {
            return;
        }

        MasterAudio.FireCustomEvent("_Evt_Dialog_StopAll", dialogEventSound.gameObject, dialogEventFromAnimStr);

        switch (name)
        {
            case enemyHitGroundStr:
                if (!fightComp.HitSomethingThisAttack)
                {
                    MasterAudio.FireCustomEvent(enemyHitGroundStr, dialogEventSound.gameObject, dialogEventFromAnimStr);
                    ShakeCamera(3);
                }
                break;
            default:
                MasterAudio.FireCustomEvent(name, dialogEventSound.gameObject, dialogEventFromAnimStr);
                break;
        }
    }

    const string FOOTSTEP_BASE = "FootStep";
    const string FOOTSTEP_RUN = "Run";
    const string FOOTSTEP_WALK = "Walk";
    const string FOOTSTEP_LAND_LGT = "Land_Lgt";
    const string FOOTSTEP_LAND_HVY = "Land_Hvy";
    const string FOOTSTEP_DEFAULT = "Default";
    const string FOOTSTEP_DEBUG = "Event from animation (Footstep) ";
    const string ANIM_DESIRED_SPEEDX = "DesiredSpeedX";

    public void FootStep_Run()
    {
        FootStep(FOOTSTEP_RUN);
    }

    public void FootStep_Walk()
    {
        FootStep(FOOTSTEP_WALK);
    }

    public void FootStep_Land_Lgt()
    {
        FootStep(FOOTSTEP_LAND_LGT);
    }

    public void FootStep_Land_Hvy()
    {
        FootStep(FOOTSTEP_LAND_HVY);
    }

    /// <summary>
    /// Run and walk steps play only when the animator's DesiredSpeedX agrees with the step type. At
    /// 0.3 or above only Run plays, and below it only Walk. Example: DesiredSpeedX 0.5 with a Walk
    /// event plays nothing. Landing types skip this test.
    /// </summary>
    private void FootStep(string type)
    {
        if (!eventSound || string.IsNullOrEmpty(type))
        {
            return;
        }

        if (type != FOOTSTEP_LAND_LGT && type != FOOTSTEP_LAND_HVY) // Always play the Lnd sounds
        {
            float desiredSpeedX = controller.Animator.GetFloat(ANIM_DESIRED_SPEEDX);
            bool willRun = type == FOOTSTEP_RUN;
            bool doRun = desiredSpeedX >= 0.3f;
            if (willRun != doRun)
            {
                return;
            }
        }

        // The event name is FootStep_Type_Ground. If MasterAudio has no event by that name, the
        // ground part is replaced by Default, giving for example FootStep_Run_Default.
        StringBuilder finalName = new StringBuilder(FOOTSTEP_BASE);

        finalName.Append('_');
        finalName.Append(type);
        finalName.Append('_');

        string groundName = controller.GroundCheckComp.GetGroundType();

        finalName.Append(groundName);

        string finalNameStr = finalName.ToString();

        if (!MasterAudio.CustomEventExists(finalNameStr)) // Try again but with "Default"
        {
            // Removes exactly the ground name from the end of the builder and keeps the
            // FootStep_Type_ prefix.
            finalName.Remove(finalName.Length - groundName.Length, groundName.Length);
            finalName.Append(FOOTSTEP_DEFAULT);
            finalNameStr = finalName.ToString();
        }

        MasterAudio.FireCustomEvent(finalNameStr, eventSound.gameObject, FOOTSTEP_DEBUG);
    }

    /// <summary>
    /// Each grab event sends one message to the player state machine and is ignored for
    /// non-players.
    /// </summary>
    public void GrabON()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.grabON); }
    }

    public void GrabOFF()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.grabOFF); }
    }

    public void EndOfGrabAnim()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrabAnim); }
    }

    public void EndOfGrab()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.endOfGrab); }
    }

    public void InterruptGrabIdle()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.InteruptGrabIdle); }
    }

    public void ExitGrabCorner()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.ExitGrabCorner); }
    }

    public void FlipGrabbedCharacter()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.FlipGrabbedCharacter); }
    }

    public void Interrupt()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.Interrupt); }
    }

    public void CanChooseToMove()
    {
        if (controller) { controller.CanChooseToMove = true; }
    }

    public void CannotChooseToMove()
    {
        if (controller) { controller.CanChooseToMove = false; }
    }

    public void CanChooseToAttack()
    {
        if (controller && controller.FightE) { controller.FightE.CanChooseToAttack = true; }
    }

    public void CannotChooseToAttack()
    {
        if (controller && controller.FightE) { controller.FightE.CanChooseToAttack = false; }
    }

    public void CanPerformUturn()
    {
        if (controller) { controller.CanPerformUturn = true; }
    }

    public void CannotPerformUturn()
    {
        if (controller) { controller.CanPerformUturn = false; }
    }

    /// <summary>
    /// Clears both the animator trigger and the controller's PerformUturn value.
    /// </summary>
    public void UnTriggerUturn()
    {
        if (controller)
        {
            controller.Animator.ResetTrigger("Uturn");
            controller.PerformUturn = 0f;
        }
    }

    /// <summary>
    /// Turns off the power-up FX before moving the state machine straight to NormalMovement.
    /// </summary>
    public void EndOfPowerUp()
    {
        if (playerController)
        {
            playerController.FightP.TurnOffAllPowerUpFx();
            playerController.stateMachine.TransitionTo("NormalMovement");
        }
    }

    public void Start_PowerUp_FX()
    {
        if (playerController)
        {
            playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.PowerUpFxStarted);
        }
    }

    /// <summary>
    /// A string that does not parse as an int becomes index 0. SpawnProjectiles sends -1 instead of
    /// an index.
    /// </summary>
    public void SpawnProjectile(string projectileIndex)
    {
        int projectileIndexInt = 0;
        if (!int.TryParse(projectileIndex, out projectileIndexInt)) { projectileIndexInt = 0; }
        if (controller) { controller.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.SpawnProjectile, projectileIndexInt); }
    }

    public void SpawnProjectiles()
    {
        if (controller) { controller.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.SpawnProjectile, -1); }
    }

    public void SpawnEnemy()
    {
        if (controller) { controller.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.SpawnEnemy); }
    }

    public void SetOnlyTransformationVisible()
    {
        if (playerController && !playerController.IsDead) { playerController.SetOnlyTransformationVisible(); }
    }

    public void SetAllButTransformationVisible()
    {
        if (playerController) { playerController.SetAllButTransformationVisible(); }
    }

    /// <summary>
    /// A non-zero value sets the time scale to 1 - value, clamped to the range 0 to 1, and only for
    /// a player with an enemy nearby. Zero always calls ResetTimeScale. Example: 0.7 gives 0.3, and
    /// 1.5 gives 0.
    /// </summary>
    public void SlowMotion(float value)
    {
        if (value != 0f)
        {
            if (playerController && playerController.EnemyNearPlayer()) { TimeManager.SetTimeScale(Mathf.Clamp(1f - value, 0f, 1f)); }
        }
        else
        {
            ResetTimeScale();
        }
    }

    public void ResetTimeScale()
    {
        TimeManager.ResetTimeScale(null);
    }

    /// <summary>
    /// The ray starts one unit above the FX bone and runs six units down against the ground layer
    /// only, so it finds ground up to five units below the bone. Without a hit, nothing spawns.
    /// </summary>
    public void SpawnExplosion()
    {
        // Raycast against the ground to get the position
        Vector2 originPosition = controller.GetBoneFXPosition();
        RaycastHit2D groundHit = Physics2D.Raycast(originPosition + Vector2.up, Vector2.down, 6f, 1 << controller.groundLayer);

        if (groundHit)
        {
            // Vector2.Angle is unsigned. The cross product's z equals the normal's x, so a normal
            // leaning right makes the angle negative. Example: normal (0.5, 0.87) gives 30, which
            // becomes -30 and tilts the explosion to match the slope.
            float angle = Vector2.Angle(groundHit.normal, Vector2.up);
            if (Vector3.Cross(groundHit.normal, Vector2.up).z > 0) { angle = -angle; }

            // Spawn the explosion with the right angle
            GameObject explosion = FxSpawner.SpawnFx("SmokeExplosionAttackNormal", groundHit.point, Quaternion.Euler(0, 0, angle), true);

            // Set current 2Dcontroller as the fxObject so the FightColliders detect the collisions
            if (explosion)
            {
                FightCollider[] listFxObject = explosion.transform.GetComponentsInChildren<FightCollider>();
                foreach (FightCollider fxObject in listFxObject)
                {
                    fxObject.attachedGameObject = controllerGameObject;
                }
            }
        }
    }

    /// <summary>
    /// Vibrates every activated hardware controller that has a spawned player. The four vibration
    /// variants differ only in the two numbers passed to StartVibration.
    /// </summary>
    public void VibrationAllControllersExtraSmall()
    {
        for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; ++i)
        {
            if (PlayerNetSpawner.hardwareController[i].activated && PlayerNetSpawner.hardwareController[i].spawnedPlayer) { Vibration.StartVibration(0.1f, 0.5f, PlayerNetSpawner.hardwareController[i].spawnedPlayer.PlayerInput, true); }
        }
    }

    public void VibrationAllControllersSmall()
    {
        for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; ++i)
        {
            if (PlayerNetSpawner.hardwareController[i].activated && PlayerNetSpawner.hardwareController[i].spawnedPlayer) { Vibration.StartVibration(0.25f, 0.5f, PlayerNetSpawner.hardwareController[i].spawnedPlayer.PlayerInput, true); }
        }
    }

    public void VibrationAllControllersMedium()
    {
        for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; ++i)
        {
            if (PlayerNetSpawner.hardwareController[i].activated && PlayerNetSpawner.hardwareController[i].spawnedPlayer) { Vibration.StartVibration(0.5f, 0.5f, PlayerNetSpawner.hardwareController[i].spawnedPlayer.PlayerInput, true); }
        }
    }

    public void VibrationAllControllersStrong()
    {
        for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; ++i)
        {
            if (PlayerNetSpawner.hardwareController[i].activated && PlayerNetSpawner.hardwareController[i].spawnedPlayer) { Vibration.StartVibration(1f, 1f, PlayerNetSpawner.hardwareController[i].spawnedPlayer.PlayerInput, true); }
        }
    }

    /// 0 = light / 1 = normal / 2 = heavy / 3 = ultra Heavy
    public void ShakeCamera(string factorIndex)
    {
        int factorIndexInt = 0;
        if (!int.TryParse(factorIndex, out factorIndexInt)) { factorIndexInt = 0; }
        ShakeCamera(factorIndexInt);
    }

    /// <summary>
    /// Any index outside 0 to 3 shakes nothing. The string overload turns unparsable text into 0.
    /// </summary>
    public void ShakeCamera(int factorIndex)
    {
        switch (factorIndex)
        {
            case 0:
                ShakeCamInstance.StartCamShake(ShakeCamPreset.light);
                break;
            case 1:
                ShakeCamInstance.StartCamShake(ShakeCamPreset.normal);
                break;
            case 2:
                ShakeCamInstance.StartCamShake(ShakeCamPreset.heavy);
                break;
            case 3:
                ShakeCamInstance.StartCamShake(ShakeCamPreset.ultraHeavy);
                break;
        }
    }

    public void ResetSkeletonPose()
    {
        if (controller) { controller.ResetSkeletonPose(); }
    }

    public void ResetSkeletonSlotToSetupPose()
    {
        if (controller) { controller.ResetSkeletonSlotToSetupPose(); }
    }

    public void ResetBonesToSetupPose()
    {
        if (controller) { controller.ResetBonesToSetupPose(); }
    }

    public void GetPreviousVel()
    {
        if (playerController) { playerController.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.GetPreviousVel); }
    }

    public void SpawnSpecialAttack()
    {
        controller.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.SpawnSpecialAttack);
    }

    /// <summary>
    /// The player and enemy checks are independent. A player with EveryStartEndAnim has its bones
    /// reset to the setup pose, while an enemy with shouldResetSkeletonPoseEachAnim gets
    /// ResetSkeletonPose.
    /// </summary>
    public void EveryStartAnim()
    {
        if (playerController && playerController.EveryStartEndAnim)
        {
            controller.ResetBonesToSetupPose();
        }

        if (enemyController && enemyController.shouldResetSkeletonPoseEachAnim)
        {
            controller.ResetSkeletonPose();
        }
    }

    public void EveryExitAnim()
    {
        // doesn't reset anything
    }

    public void StopIdleWaitingAnim()
    {
        controller.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.StopIdleWaitingAnim);
    }

    public void ResetPerformJumpTrigger()
    {
        controller.Animator.ResetTrigger("PerformJump");
    }

    public void EnableDamageReceiverCollider()
    {
        if (controller) { controller.ActivateDamageReceiver(); }
    }

    public void DisableDamageReceiverCollider()
    {
        if (controller) { controller.DesactivateDamageReceiver(true); }
    }

    /// <summary>
    /// Zeroes the attack set and attack index both on FightP and in the animator floats, so the two
    /// stay in step.
    /// </summary>
    public void ResetAttackSetIndex()
    {
        if (playerController)
        {
            playerController.FightP.CurrentAnimAttackSetIndex = 0;
            playerController.FightP.CurrentAttackIndex = 0;
            playerController.Animator.SetFloat("AttackSet_Index", 0f);
            playerController.Animator.SetFloat("AttackIndex", 0f);
        }
    }

    /// <summary>
    /// The layer methods use the controller's animator and need a controller. Remove and Add set
    /// the weight at once. The fade variants move it through a coroutine with a duration argument
    /// of 0.5.
    /// </summary>
    public void RemoveAnimLayer(int index)
    {
        controller.Animator.SetLayerWeight(index, 0f);
    }

    public void AddAnimLayer(int index)
    {
        controller.Animator.SetLayerWeight(index, 1f);
    }

    public void AddAnimLayerOne()
    {
        controller.Animator.SetLayerWeight(1, 1f);
    }

    /// <summary>
    /// The coroutine is started on the controller, so its lifetime follows the controller rather
    /// than this component.
    /// </summary>
    public void FadeOutLayer(int index)
    {
        controller.StartCoroutine(MagicAnimation.ChangeLayerWeight(controller.Animator, index, 0f, 0.5f));
    }

    public void FadeInLayer(int index)
    {
        controller.StartCoroutine(MagicAnimation.ChangeLayerWeight(controller.Animator, index, 1f, 0.5f));
    }

    public void ResetLanding()
    {
        controller.Animator.ResetTrigger("Landing");
    }

    public void ResetPerformJump()
    {
        controller.Animator.ResetTrigger("PerformJump");
    }

    /// <summary>
    /// Turns ghosting on without checking ghostingFromTrigger. EnableGhosting and DisableGhosting
    /// leave the ghost alone while that flag is set.
    /// </summary>
    public void EnableGhostingFromController()
    {
        if (skeletonGhost)
        {
            skeletonGhost.ghostingEnabled = true;
        }
    }

    /// <summary>
    /// A valid index applies that preset first. An invalid index still enables ghosting with the
    /// current parameters.
    /// </summary>
    public void EnableGhosting(int ghostingParam)
    {
        if (skeletonGhost && !controller.ghostingFromTrigger)
        {
            if (ghostingParam >= 0 && ghostingParam < skeletonGhostFromAnimPreset.Length)
            {
                skeletonGhostFromAnimPreset[ghostingParam].ApplyNewParam(skeletonGhost);
            }

            skeletonGhost.ghostingEnabled = true;
        }
    }

    public void DisableGhosting()
    {
        if (skeletonGhost && !controller.ghostingFromTrigger)
        {
            skeletonGhost.ghostingEnabled = false;
        }
    }

    /// <summary>
    /// type must be the exact name of a PlayerAttackFx.eModel member, because Enum.Parse throws
    /// otherwise. The FX is placed at the FX bone with the bone's rotation, and its fight collider
    /// is attached to the controller's GameObject.
    /// </summary>
    public void SpawnPlayerAttackFx(string type)
    {
        GameObject SpawnedFx = FxSpawner.SpawnFx("PlayerAttackFx", controller.GetBoneFXPosition(), Quaternion.Euler(0, 0, controller.GetBoneFXRotation()), false);

        if (SpawnedFx)
        {
            PlayerAttackFx playerAttackFx = SpawnedFx.GetComponent<PlayerAttackFx>();

            if (playerAttackFx)
            {
                playerAttackFx.Initialize((PlayerAttackFx.eModel)Enum.Parse(typeof(PlayerAttackFx.eModel), type));
                playerAttackFx.fightCollider.attachedGameObject = controller.gameObject;
            }
        }
    }

    /// <summary>
    /// The one-argument form uses priority 1 and blend 1. Every preset method does nothing without
    /// a PixelShaderPresets component.
    /// </summary>
    public void ChangeSkeletonShaderPreset(string newPreset)
    {
        if (pixelShaderPresetsComponent)
        {
            pixelShaderPresetsComponent.ApplyChange(newPreset, 1f, 1f);
        }
    }

    public void ChangeSkeletonShaderPreset(string newPreset, float priority, float blend = 1f)
    {
        if (pixelShaderPresetsComponent)
        {
            pixelShaderPresetsComponent.ApplyChange(newPreset, priority, blend);
        }
    }

    public void ResetSkeletonShaderPresetToDefault()
    {
        if (pixelShaderPresetsComponent)
        {
            pixelShaderPresetsComponent.ResetToDefault();
        }
    }

    public void RemoveSkeletonShaderPreset(string toRemove)
    {
        if (pixelShaderPresetsComponent)
        {
            pixelShaderPresetsComponent.RemoveChanges(toRemove);
        }
    }

    public void CustomControllerEvent(string eventName)
    {
        if (controller)
        {
            controller.OnAnimEvent(eventName);
        }
    }
}
#endregion
