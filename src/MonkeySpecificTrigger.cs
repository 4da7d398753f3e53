/*
 * Character-specific trigger whose action animation makes a platform appear. Activation plays
 * SpecificAction, and a GrowStick animation event shows the platform with its falling animation.
 * While the Action-tagged state runs, the character is held at a fixed horizontal offset from the
 * trigger. When the animation ends, inputs return. The platform stays until the player attacks,
 * the character is hit, another Monkey trigger activates on that controller, or this trigger
 * resets or is disabled. ResizePlatform and InversePlatform shape the platform from the settings.
 */
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

public class MonkeySpecificTrigger : CharacterSpecificTrigger {
    public enum FallingDirection {
        Right,
        Left
    }
    
    [Header("Monkey Parameters")]
    public GameObject mkPlatform;

    public GameObject mkPlatformFrieze;

    public GameObject[] mkButtonBackground;

    public AnimationClip fallingAnim;

    public AnimationClip disableAnim;

    [Range(50f, 200f)] public float platformLength = 60f;

    public float exteriorPointOffset = 7.5f;

    public float mediumPointOffset = 22.5f;

    public FallingDirection fallingDirection;

    public float growingTime = 1f;

    public AnimationCurve growingScale;

    public float timeBeforeDisable = 0.5f;
    
    private bool actionJustStart;
    private bool actionAnimStarted;
    private bool actionFinished;
    private Animation mkAnimation;
    private BoxCollider2D platformCollider;

    private static readonly Color gizmosColor = new Color(1, 0.75f, 0.5f, 0.4f);

    public override void Start() {
        base.Start();
        triggerType = TriggerType.MonkeyKing;
        mkPlatform.SetActive(false);
        mkAnimation = mkPlatform.GetComponentInChildren<Animation>();
        // The start direction is -1 for a left fall and 1 for a right fall; the horizontal offset
        // gets the opposite sign, positive for Left.
        directionAtAnimBegin = fallingDirection == FallingDirection.Left ? -1 : 1;
        if (fallingDirection == FallingDirection.Left) {
            animHorizontalOffset = animHorizontalOffset.SetSign(1);
        } else {
            animHorizontalOffset = animHorizontalOffset.SetSign(-1);
        }
    }

    protected override void Update() {
        base.Update();
        if (actionAnimStarted && controllerTrigger.IsAnimatorStateWithTagActive("Action")) {
            // Only x is pinned, to the trigger's x plus the offset; y is taken from the
            // character's current position.
            var pos = new Vector3(transform.position.x + animHorizontalOffset, controllerTrigger.transform.position.y);
            controllerTrigger.RigidB2D.MovePosition(pos);
        }
        if (triggerActivated && !goToAnimPosition && controllerTrigger != null) {
            if (actionJustStart && controllerTrigger.IsAnimatorStateWithTagActive("Action")) {
                actionAnimStarted = true;
                actionJustStart = false;
            }
            if (actionAnimStarted && !controllerTrigger.IsAnimatorStateWithTagActive("Action")) { // When the character has finished the anim, he can take inputs again.
                controllerTrigger.FightP.canBeGrabbed = true;
                controllerTrigger.ActivateDamageReceiver();
                controllerTrigger.EnableInputs = true;
                actionFinished = true;
                actionAnimStarted = false;
                controllerTrigger.OnReceiveHit -= StopAction;
            }
            // The attack check applies only to an active player that is neither hidden nor
            // invisible; heavy attack counts only outside the FlyMode state.
            if (actionFinished && controllerTrigger.gameObject.activeInHierarchy && controllerTrigger.GetIsPlayer() && !controllerTrigger.Hidden && !controllerTrigger.Invisible) {
                if (controllerTrigger.inputHandler.GetInputValue(InputType.attack, DisabledType.none) || (!controllerTrigger.stateMachine.IsStateActive("FlyMode") && controllerTrigger.inputHandler.GetInputValue(InputType.heavyAttack, DisabledType.none))) { // If player attack, his platform is destroyed.
                    triggerActivated = false;
                    DisablePlatform();
                }
            }
        }
    }

    private void EnablePlatform() {
        mkPlatform.SetActive(true);
        if (fallingAnim != null) {
            mkAnimation.Play(fallingAnim.name);
        }
    }

    private void DisablePlatform() {
        if (disableAnim != null) {
            mkAnimation.Play(disableAnim.name);
        }
        if (controllerTrigger != null) {
            controllerTrigger.ActivateSpecGPEEvent -= ListenSpecGPEActivation; // Specific trigger.
            controllerTrigger.AnimEvent -= ListenAnimCustomEvent;
        }
        // The object is hidden after timeBeforeDisable seconds (0.5 by default) rather than at
        // once, so the disable animation can play first.
        SingletonMagic<GlobalGameplayManager>.singleton.RunAfter(() => {
                mkPlatform.SetActive(false);
            }, timeBeforeDisable);
    }

    /// <summary>
    /// Counts as active only after the action animation has finished, not while it is still
    /// playing.
    /// </summary>
    public override bool IsActivated() {
        return triggerActivated && actionFinished;
    }

    /// <summary>
    /// Unsubscribes after the first GrowStick event, so the platform is enabled only once per
    /// activation.
    /// </summary>
    private void ListenAnimCustomEvent(string animEventName) {
        if (animEventName == "GrowStick") {
            EnablePlatform();
            controllerTrigger.AnimEvent -= ListenAnimCustomEvent;
        }
    }

    protected override void ActivateTrigger() {
        base.ActivateTrigger();
        controllerTrigger.EnableInputs = false;
        controllerTrigger.Animator.Play("SpecificAction");

        actionAnimStarted = false;
        actionFinished = false;
        actionJustStart = true;
        // The first child of the animation object has its rotation reset, so each activation
        // starts from zero rotation.
        if (mkPlatform.transform.GetChild(0) != null) {
            mkAnimation.transform.GetChild(0).localRotation = Quaternion.Euler(Vector3.zero);
        }
        controllerTrigger.AnimEvent += ListenAnimCustomEvent;
        controllerTrigger.OnReceiveHit += StopAction;
        // The activation is announced before this trigger subscribes its own listener; other
        // Monkey triggers listening on the same controller stop their action in response.
        controllerTrigger.OnActivateSpecGPEEvent(this);
        controllerTrigger.ActivateSpecGPEEvent += ListenSpecGPEActivation;
    }

    /// <summary>
    /// Used when the character is hit, when another Monkey trigger activates, on reset and on
    /// disable mid-action; it marks the action finished and removes the platform.
    /// </summary>
    private void StopAction() {
        triggerActivated = false;
        actionFinished = true;
        actionAnimStarted = false;
        if (controllerTrigger) {
            controllerTrigger.OnReceiveHit -= StopAction;
        }
        DisablePlatform();
    }

    public void ResizePlatform() {
        var frieze = mkPlatformFrieze.GetComponent<PolyLine2D>();
        var friezeMesh = mkPlatformFrieze.GetComponent<MeshBuilderV3>();
        platformCollider = mkPlatform.GetComponentInChildren<BoxCollider2D>();
        if (frieze == null || friezeMesh == null) {
            return;
        }
        // The collider spans platformLength from the pivot, with its offset at half the length;
        // for example, 60 gives size 60 and offset 30.
        platformCollider.size = new Vector2(platformCollider.size.x, platformLength);
        platformCollider.offset = new Vector2(platformCollider.offset.x, platformLength / 2f);

        // The frieze needs at least seven points; with length 60, exterior 7.5 and medium 22.5,
        // they sit at x -7.5, 0, 22.5, 30, 37.5, 60 and 67.5.
        frieze.points[0].localPosition = new Vector2(-exteriorPointOffset, 0);
        frieze.points[1].localPosition = new Vector2(0, 0);
        frieze.points[2].localPosition = new Vector2(mediumPointOffset, 0);
        frieze.points[3].localPosition = new Vector2(platformLength / 2f, 0);
        frieze.points[4].localPosition = new Vector2(platformLength - mediumPointOffset, 0);
        frieze.points[5].localPosition = new Vector2(platformLength, 0);
        frieze.points[6].localPosition = new Vector2(platformLength + exteriorPointOffset, 0);
        friezeMesh.CompleteBuildMesh();

        foreach (var t in mkButtonBackground) {
            // Button backgrounds get a positive x scale for a left fall and a negative one for a
            // right fall, keeping their size.
            var scaleX = Mathf.Abs(t.transform.localScale.x) * (fallingDirection == FallingDirection.Left ? 1 : -1);
            t.transform.localScale = new Vector3(scaleX, t.transform.localScale.y, t.transform.localScale.z);
        }
    }

    public void InversePlatform() { // To call when PM triggers are for platform which go from left to right, instead of right to left.
        if (mkPlatform == null) {
            return;
        }
        mkPlatform.transform.localScale = new Vector3(-mkPlatform.transform.localScale.x, mkPlatform.transform.localScale.y, mkPlatform.transform.localScale.z);
    }

    public override void OnDisable() {
        if (triggerActivated && controllerTrigger) {
            // The controller is also reset to Idle only when the action is unfinished or the
            // character is still moving to its animation position; the platform is removed in
            // every case.
            if (!actionFinished || goToAnimPosition) {
                StopAction();
                controllerTrigger.ResetBehavior(false, true);
                controllerTrigger.AnimatorPlay("Idle");
            }
        }

        DisablePlatform();
        base.OnDisable();
    }

    protected override void ListenSpecGPEActivation(CharacterSpecificTrigger otherGPE) { // Specific if two GPE of the same types.
        var monkeyTrigger = otherGPE as MonkeySpecificTrigger;
        if (otherGPE != this && monkeyTrigger != null) {
            StopAction();
        }
    }

    protected override void OnReset() {
        base.OnReset();
        StopAction();
    }

    protected override bool IsGPEInUse() {
        return triggerActivated && actionFinished;
    }
}
