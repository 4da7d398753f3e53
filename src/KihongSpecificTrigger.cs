/*
 * Character-specific trigger that inflates the character. After activation plays SpecificAction to
 * its end, Update forces transformation index 1 with the manager's consumeRessource and
 * inputTransformationControl flags off, and the transformed controller in Controllers[2] takes
 * this trigger's speeds and drag. While inflated, an effect spawns once and a Deflate message is
 * sent every timeBetweenDeflate seconds. The transformation ends if the character rises more than
 * maxFlightHeight above the trigger. Once the character is out of transformation with no
 * transition running, the saved index and flags are restored and the trigger resets.
 */
using System;
using Magic.Helpers;
using UnityEngine;

public class KihongSpecificTrigger : CharacterSpecificTrigger {
    [Header("Kihong Parameters")]
    public float maxFlightHeight = 50f;
    /// <summary>
    /// Seconds between Deflate messages while inflated; zero or less turns the periodic deflate
    /// off.
    /// </summary>
    public float timeBetweenDeflate = 5f;
    public float verticalSpeed = 10f;
    public float horizontalSpeed = 20f;
    public float boostSpeed = 20f;
    public float linearDrag = 1f;

    [CharacterFxName] public string fxToPlay;

    public AnimationClip transformInToOverride;
    public AnimationClip newtransformInAnim;
    public AnimationClip transformOutToOverride;
    public AnimationClip newtransformOutAnim;
    
    private PlayerControllerCustom inflateController;
    private bool actionAnimStarted;
    private bool isInflate;
    /// <summary>
    /// Set when the transformation is entered so the override animations are restored on the way
    /// out; cleared when the height limit has already restored them.
    /// </summary>
    private bool needToReinitOverrideAnim;
    private float timeSinceLastDeflate;
    private bool spawnedFx;
    /// <summary>
    /// Transformation index in use before index 1 was forced; it is written back once the character
    /// leaves the transformation.
    /// </summary>
    private int previousTransformationIndex;

    private static readonly Color gizmosColor = new Color(1, 0.75f, 0.5f, 0.4f);
    private static readonly Color gizmosTopColor = new Color(1, 0.75f, 0.5f, 0.9f);

    public override void Start() {
        base.Start();
        triggerType = TriggerType.Kihong;
    }

    protected override void Update() {
        base.Update();
        if (triggerActivated && !goToAnimPosition && controllerTrigger != null) {
            if (!actionAnimStarted && controllerTrigger.IsAnimatorStateWithTagActive("Action")) {
                actionAnimStarted = true;
            }
            // The action counts as finished when its Action-tagged state ends or passes 95% of its
            // normalized time.
            if (actionAnimStarted && (!controllerTrigger.IsAnimatorStateWithTagActive("Action") || controllerTrigger.GetAnimatorStateTime() > 0.95f)) {
                // An case the anim can't finish correctly, we wait for the Transition to be completely terminated before to activate the turn off input.
                if (!controllerTrigger.transformationManager.IsInTransitionTransform_In && !controllerTrigger.transformationManager.IsInTransitionTransform_Out) {
                    controllerTrigger.FightP.canBeGrabbed = true;
                    controllerTrigger.ActivateDamageReceiver();
                    controllerTrigger.EnableInputs = true;
                    triggerActivated = false;
                    myCol.enabled = true;
                    needToReinitOverrideAnim = true;
                    // The current index is saved before index 1 is forced; both flags switched off
                    // here are set back to true when the transformation ends.
                    previousTransformationIndex = controllerTrigger.transformationManager.TransformationIndex;
                    controllerTrigger.transformationManager.TransformationIndex = 1;
                    controllerTrigger.transformationManager.consumeRessource = false;
                    controllerTrigger.transformationManager.inputTransformationControl = false;
                    controllerTrigger.GoInTransformation();
                    controllerTrigger.transformationManager.Controllers[2].Fight.SetCanReceiveDamages(true);
                    isInflate = true;
                    timeSinceLastDeflate = 0;
                }
            }
        }

        if (controllerTrigger && controllerTrigger.transformationManager.Controllers[2] && isInflate) {
            // Fires once per activation, when the Transformation-tagged state passes 75% of its
            // normalized time; ActivateTrigger clears spawnedFx.
            if (!spawnedFx && controllerTrigger.IsAnimatorStateWithTagActive("Transformation") && controllerTrigger.GetAnimatorStateTime() > 0.75f) {
                spawnedFx = true;
                FxSpawner.SpawnFx(fxToPlay, controllerTrigger, true);
            }
            var distAboveTrigger = controllerTrigger.transformationManager.Controllers[2].transform.position.y - transform.position.y;
            if (distAboveTrigger > maxFlightHeight) {
                controllerTrigger.GoOutOfTransformation();
                controllerTrigger.transformationManager.Controllers[2].ResetScale();
                controllerTrigger.ReinitOverrideAnim(transformInToOverride);
                controllerTrigger.ReinitOverrideAnim(transformOutToOverride);
                // Clearing this keeps the block below from ending the transformation and restoring
                // the overrides a second time.
                needToReinitOverrideAnim = false;
                ResetTrigger();
            }
            // Runs once the character is out of transformation with no transition in progress,
            // including after the height limit, and undoes what was set when the action finished.
            if (!controllerTrigger.transformationManager.IsTransformed && !controllerTrigger.transformationManager.IsInTransitionTransform_In && !controllerTrigger.transformationManager.IsInTransitionTransform_Out) {
                if (needToReinitOverrideAnim) {
                    controllerTrigger.GoOutOfTransformation();
                    controllerTrigger.transformationManager.Controllers[2].ResetScale();
                    controllerTrigger.ReinitOverrideAnim(transformInToOverride);
                    controllerTrigger.ReinitOverrideAnim(transformOutToOverride);
                }
                controllerTrigger.transformationManager.TransformationIndex = previousTransformationIndex;
                controllerTrigger.transformationManager.consumeRessource = true;
                controllerTrigger.transformationManager.inputTransformationControl = true;
                isInflate = false;
                ResetTrigger();
            }
            // With the default of 5, Deflate is sent after a little over five seconds of inflation
            // and the timer restarts from zero.
            timeSinceLastDeflate += Time.deltaTime;
            if (timeBetweenDeflate > 0 && timeSinceLastDeflate > timeBetweenDeflate) {
                timeSinceLastDeflate = 0;
                Deflate();
            }
        }
    }

    private void Deflate() {
        // Goes to the controller cached by ActivateTrigger, so ActivateTrigger must have run
        // first.
        inflateController.SendMessageToStateMachine(PlayerStateMachineMessage.Deflate);
    }

    protected override void ActivateTrigger() {
        base.ActivateTrigger();
        controllerTrigger.EnableInputs = false;
        controllerTrigger.Animator.Play("SpecificAction");
        actionAnimStarted = false;
        spawnedFx = false;
        isInflate = false;
        // Controllers[2] is the transformed controller; its run speed caps at 1.5 times
        // horizontalSpeed, so 20 gives 30.
        inflateController = controllerTrigger.transformationManager.Controllers[2];
        inflateController.runSpeed = horizontalSpeed;
        inflateController.maxRunSpeedX = horizontalSpeed * 1.5f;
        controllerTrigger.OverrideAnimation(transformInToOverride, newtransformInAnim);
        controllerTrigger.OverrideAnimation(transformOutToOverride, newtransformOutAnim);
        // The run parameters live on the state machine, which is cast to the inflatable state
        // machine type.
        var inflatablePigController = inflateController.stateMachine as PlayerStateMachine_InflatablePig;
        inflatablePigController.run.YSpeed = verticalSpeed;
        inflatablePigController.run.MoveFasterVerticalPushForce = boostSpeed;
        inflatablePigController.run.linearDrag = linearDrag;
    }
}
