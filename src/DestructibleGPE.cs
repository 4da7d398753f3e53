/*
 * Handles a breakable scene object whose trigger contacts become messages to a
 * DestructibleGPEStatemachine. Contacts on destroyLayer go through attacker rules (sand-monk-only,
 * crush-only, no-player) and send Hited; contacts on touchLayer send Touched. Both store
 * collisionDirection, which the animation steps, explosion methods, physics impulses and FX
 * scaling all read. Initialization snapshots each child Rigidbody2D of visualRoot into a
 * PhysicalPart, so parts can be thrown loose on explosion and put back on reset. Visibility events
 * from the base class pause and resume the state machine, colliders and loose parts, and can
 * auto-reset the object after it has been off camera.
 */
using DarkTonic.MasterAudio;
using Magic.Visual;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;

public class DestructibleGPE : UpdateOnVisible, IFxReferences, IForce2DReceiver {
    /// <summary>
    /// Null fxPositions entries are replaced with this transform during initialization, and
    /// fxPositions[0] is also the centre from which each physical part's outward omniDirection is
    /// measured.
    /// </summary>
    [Header("Reference")]
    [Tooltip("FX spawn position, if null this transform by default")]
    public Transform[] fxPositions;
    public GameObject[] fsmDestroyReceivers;
    public string playMakerEvent;

    public int collectibleMultiplier = 1;

    /// <summary>
    /// When true, a hit from a known attacker is accepted only in the SandMonkPB attack-set case of
    /// OnTriggerEnter2D; hits with no attacker are accepted only if noPlayerCanHit is set.
    /// </summary>
    public bool crushAttackOnly;
    
    [Tooltip("Number of times it can be hit before exploding - A negative number equals infinity")]
    public int touchBeforeExplode = -1;
    public int hitBeforeExplode = 1;

    [Header("Collectible")]
    public bool enableCollectible;

    [Space]
    [Tooltip("Root of the visual containing Animate components : AnimateRotate/AnimateScale")]
    public Transform visualRoot;
    /// <summary>
    /// Set to true by InitializeOnce and Awake; the visibility handlers toggle visualRoot only
    /// while it is true.
    /// </summary>
    [HideInInspector]
    public bool isVisualVisible = false;

    [Header("Animation")]
    [Range(0.01f, 5)]
    public float touchDuration = 1.5f;
    public float idleAmplitude;
    public float idleSpeed;

    [Range(0, 10)]
    public float animationOnTouchMul = 2f;
    [Range(0.01f, 5f)]
    public float hitDuration = 1.5f;
    [Range(0, 10)]
    public float animationOnHitMul = 2f;

    /// <summary>
    /// Sampled at AnimationTime, which runs from 0 towards 1, to scale the push given to each
    /// AnimateRotate in the touch and hit animations.
    /// </summary>
    public AnimationCurve paramAnimation;
    [SerializeField]
    DestructibleGPEStatemachine _statemachine;
    [SerializeField]
    AnimateRotate[] animates;

    /// <summary>
    /// When true, StartPhysicalPart unparents the loose parts to the scene root; otherwise they are
    /// reparented to this transform. ResetPhysicalPart restores the recorded parent in both cases.
    /// </summary>
    public bool noVisualParentInPhysicSimulated;

    /// <summary>
    /// Reciprocals of touchDuration, hitDuration and physicDuration, filled by the initialization
    /// methods and left at 0 until then. As serialized fields, the values written by
    /// InitializePrebuild are kept with the object.
    /// </summary>
    [SerializeField]
    float touchedDurationInv;
    [SerializeField]
    float hitdDurationInv;
    [SerializeField]
    float physicDurationInv;

    [Header("Physic")]
    public LayerMask destroyLayer = 1 << 17;
    public LayerMask touchLayer = 1 << 14;
    /// <summary>
    /// Time base for ExplosedAnimation: 5 adds 0.2 to AnimationTime per second.
    /// </summary>
    public float physicDuration = 5;

    int touchCount;
    int hitCount;
    /// <summary>
    /// Normalized progress of the current touch, hit or explosion animation; this class only ever
    /// increases it, and IsAnimationEnded reports when it reaches 1.
    /// </summary>
    float animationTime;
    public float physicForce = 1;
    public float physicTorqueForce = 2f;
    public float randomForceRatio = 0.2f;
    public float omniForceRatio = 0.5f;
    [SerializeField]
    PhysicalPart[] physicParts;
    /// <summary>
    /// Fraction of the explosion animation after which sprites start to fade. With 0.5, alpha is 1
    /// - (t - 0.5) * 2, so t = 0.75 gives 0.5 and t = 1 gives 0.
    /// </summary>
    public float fadeOutRatio = 0.5f;
    /// <summary>
    /// Shared direction: set by trigger handling and the explosion methods, then read by the
    /// animation steps, the physical impulses and the FX x-scale.
    /// </summary>
    Vector2 collisionDirection;
    const float cooldownCollision = 0.1f;
    /// <summary>
    /// Hits and touches have separate timers, so a trigger arriving within 0.1 s of the last
    /// accepted one of the same kind is dropped.
    /// </summary>
    float timeToEnableTouch;
    float timeToEnableHit;
    [System.NonSerialized]
    public bool isDestroyCompleted;
    [SerializeField]
    Rigidbody2D[] bodies = null;
    [SerializeField]
    SpriteRenderer[] spriteRenderers = null;
    /// <summary>
    /// Gates all four explosion methods; while false they do nothing.
    /// </summary>
    bool isExplosible;

    [Header("FX")]
    public ShakeCam.ShakeCamPreset shakeCamIntensity = ShakeCam.ShakeCamPreset.normal;
    [FxNameAttribute]
    public string spawnOnTouch;
    [FxNameAttribute]
    public string spawnOnHit;
    [FxNameAttribute]
    public string spawnOnDestroy;
    [FxNameAttribute]
    public string toSpawnWhenCantHit;

    public Vibration.VibrationType joystickVibrationTypeOnHit;
    public Vibration.VibrationType joystickVibrationTypeOnDestroy;

    public string soundWhenHit;
    public string soundWhenCantHit;
    public string soundWhenDestroyed;

    const string evtLog_CannotHit = "Destructible CannotHit";

    public DestructibleGPEStatemachine Statemachine {
        get {
            return _statemachine;
        }
        set {
            _statemachine = value;
        }
    }
    public AnimateRotate[] Animates {
        get {
            return animates;
        }
        set {
            animates = value;
        }
    }

    [SerializeField]
    Rigidbody2D mainRigidbody2D;
    [SerializeField]
    Collider2D mainCollider;
    /// <summary>
    /// Time the object last went off camera, recorded only when autoResetOffCam is set. On becoming
    /// visible a reset happens if more than 5 + Random.Range(0, 5) seconds have passed, so the
    /// threshold varies between 5 and 10 seconds.
    /// </summary>
    float resetTimeStart;
    const float autoResetCooldown = 5;
    [Header("Advanced")]
    public bool autoResetOffCam = false;
    public bool isSandMonkOnly;
    public bool noPlayerCanHit;
    Custom2DController lastAttacker;

    public int HitCount {
        get {
            return hitCount;
        }
        set {
            hitCount = value;
        }
    }
    public int TouchCount {
        get {
            return touchCount;
        }
        set {
            touchCount = value;
        }
    }
    public float AnimationTime {
        get {
            return animationTime;
        }
        set {
            animationTime = value;
        }
    }
    public bool IsExplosible {
        get {
            return isExplosible;
        }
        set {
            isExplosible = value;
        }
    }
    public Collider2D MainCollider {
        get {
            return mainCollider;
        }
        set {
            mainCollider = value;
        }
    }

    public Custom2DController LastAttacker {
        get {
            return lastAttacker;
        }
        set {
            lastAttacker = value;
        }
    }

    /// <summary>
    /// Guards InitializeOnce, so the visibility handlers are subscribed only on the first call.
    /// </summary>
    [SerializeField]
    bool wasInit = false;
    public bool WasInit {
        get {
            return wasInit;
        }
        set {
            wasInit = value;
        }
    }

    bool isPhysicActivated;
    /// <summary>
    /// Set when going off camera while parts were simulating, so OnBecameVisibleEvent turns them
    /// back on.
    /// </summary>
    bool physicPausedOffCam;
    public bool IsPhysicActivated {
        get {
            return isPhysicActivated;
        }
        set {
            isPhysicActivated = value;
        }
    }

    public List<string> FxReferences {
        get {
            // Builds a new list on every read with the four FX names in fixed order, including
            // null or empty ones.
            return new List<string>() { spawnOnTouch, spawnOnHit, spawnOnDestroy,toSpawnWhenCantHit }.ToList();
        }
    }

    /// <summary>
    /// Clears IsPhysicActivated before ResetPhysicalPart because that method returns early while
    /// physics is active; without this order, the loose parts would not go back into place. The
    /// state machine is re-enabled only if a renderer is currently visible.
    /// </summary>
    public void ResetDestructible() {
        if (Statemachine == null) {
            Statemachine = MagicGameObject.GetOrAddComponent<DestructibleGPEStatemachine>(gameObject);
        }
        isDestroyCompleted = false;
        IsPhysicActivated = false;
        physicPausedOffCam = false;
        ResetVariables();
        ResetPhysicalPart();
        Statemachine.enabled = visibleRendererCounter > 0;
    }
    /// <summary>
    /// Pauses the object off camera. EnablePhysicalPart(false) also clears IsPhysicActivated, so
    /// physicPausedOffCam is the only record that the parts must resume.
    /// </summary>
    void OnBecameInvisibleEvent() {
        if (Statemachine) {
            Statemachine.enabled = false;
        }
        if (IsPhysicActivated) {
            EnablePhysicalPart(false);
            physicPausedOffCam = true;
        }
        if (autoResetOffCam) {
            resetTimeStart = Time.time;
        }

        if (MainCollider) {
            MainCollider.enabled = false;
        }
        if (mainRigidbody2D) {
            mainRigidbody2D.simulated = false;
        }
        if (isVisualVisible && ! getAllRenderer) {
            visualRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The auto-reset check runs before the resume step and clears physicPausedOffCam, so after a
    /// reset the parts stay restored instead of being thrown loose again. The component itself is
    /// re-enabled here.
    /// </summary>
    void OnBecameVisibleEvent() {
        if (isDestroyCompleted && !autoResetOffCam) {
            return;
        }
        if (Statemachine) {
            Statemachine.enabled = true;
        }
        if (autoResetOffCam) {
            float timeElapsed = Time.time - (autoResetCooldown + Random.Range(0, autoResetCooldown));
            if (resetTimeStart < timeElapsed) {
                physicPausedOffCam = false;
                ResetVariables();
                ResetPhysicalPart();
            }
        }
        if (physicPausedOffCam) {
            physicPausedOffCam = false;
            EnablePhysicalPart(true);
        }
        enabled = true;
        if (MainCollider) {
            MainCollider.enabled = true;
        }
        if (mainRigidbody2D) {
            mainRigidbody2D.simulated = true;
        }
        if (isVisualVisible && !getAllRenderer) {
            visualRoot.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Gathers the visual children and records each Rigidbody2D's parent and local transform. Part
    /// physics and colliders are switched off, so the parts stay static until StartPhysicalPart.
    /// fxPositions needs at least one element whenever any bodies exist.
    /// </summary>
    public void InitializePrebuild() {
        if (mainRigidbody2D == null) {
            mainRigidbody2D = GetComponent<Rigidbody2D>();
        }
        if (Statemachine == null) {
            Statemachine = MagicGameObject.GetOrAddComponent<DestructibleGPEStatemachine>(gameObject);
        }
        if (Statemachine) {
            Statemachine.enabled = false;
        }

        Animates = visualRoot.GetComponentsInChildren<AnimateRotate>();
        bodies = visualRoot.GetComponentsInChildren<Rigidbody2D>();
        physicParts = new PhysicalPart[bodies.Length];
        for (int i = 0; i < bodies.Length; i++) {
            physicParts[i].body2D = bodies[i];

            if (physicParts[i].body2D) {
                physicParts[i].body2D.simulated = false;
            }
            physicParts[i].col2D = bodies[i].GetComponent<Collider2D>();
            if (physicParts[i].col2D) {
                physicParts[i].col2D.enabled = false;
            }
            physicParts[i].parent = bodies[i].transform.parent;
            physicParts[i].transform = bodies[i].transform;
            physicParts[i].localPos = bodies[i].transform.localPosition;
            physicParts[i].localScale = bodies[i].transform.localScale;
            physicParts[i].localRotation = bodies[i].transform.localRotation;
            physicParts[i].animate = bodies[i].GetComponents<AnimateRotate>();
            // The parts are built before the null-replacement loop below, so if fxPositions[0] is
            // still null here the direction is zero. Otherwise it is the unit vector from
            // fxPositions[0] to the part.
            physicParts[i].omniDirection = fxPositions[0] == null ? Vector2.zero : ((Vector2)(physicParts[i].transform.position - fxPositions[0].position)).normalized;
        }
        spriteRenderers = visualRoot.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < fxPositions.Length; i++) {
            if (fxPositions[i] == null) {
                fxPositions[i] = transform;
            }
        }
        touchedDurationInv = 1 / touchDuration;
        hitdDurationInv = 1 / hitDuration;
        physicDurationInv = 1 / physicDuration;

        gameObject.layer = 30;
        MainCollider = GetComponent<Collider2D>();
        Statemachine.Awake();
    }

    /// <summary>
    /// Subscribes the visibility handlers exactly once. In the editor, when the game was not
    /// started from the build scene, it repeats the prebuild gathering so data that was not
    /// prebuilt still exists.
    /// </summary>
    public void InitializeOnce() {
        if (WasInit) {
            return;
        }
        if (mainRigidbody2D == null) {
            mainRigidbody2D = GetComponent<Rigidbody2D>();
        }
        isVisualVisible = true;
        if (Statemachine == null) {
            Statemachine = MagicGameObject.GetOrAddComponent<DestructibleGPEStatemachine>(gameObject);
        }
        WasInit = true;
        _OnBecameVisible += OnBecameVisibleEvent;
        _OnBecameInvisible += OnBecameInvisibleEvent;

        if (Application.isEditor && !ScenesLoader.GameFromBuildScene) {
            if (Statemachine) {
                Statemachine.enabled = false;
            }

            Animates = visualRoot.GetComponentsInChildren<AnimateRotate>();
            bodies = visualRoot.GetComponentsInChildren<Rigidbody2D>();
            spriteRenderers = visualRoot.GetComponentsInChildren<SpriteRenderer>();
            // This runs before the parts are built, so here omniDirection is measured from the
            // replacement transform whenever an entry was null.
            for (int i = 0; i < fxPositions.Length; i++) {
                if (fxPositions[i] == null) {
                    fxPositions[i] = transform;
                }
            }
            physicParts = new PhysicalPart[bodies.Length];
            for (int i = 0; i < bodies.Length; i++) {
                physicParts[i].body2D = bodies[i];

                if (physicParts[i].body2D) {
                    physicParts[i].body2D.simulated = false;
                }
                physicParts[i].col2D = bodies[i].GetComponent<Collider2D>();

                if (physicParts[i].col2D) {
                    physicParts[i].col2D.enabled = false;
                }
                physicParts[i].parent = bodies[i].transform.parent;
                physicParts[i].transform = bodies[i].transform;
                physicParts[i].localPos = bodies[i].transform.localPosition;
                physicParts[i].localScale = bodies[i].transform.localScale;
                physicParts[i].localRotation = bodies[i].transform.localRotation;
                physicParts[i].animate = bodies[i].GetComponents<AnimateRotate>();
                physicParts[i].omniDirection = fxPositions[0] == null ? Vector2.zero : ((Vector2)(physicParts[i].transform.position - fxPositions[0].position)).normalized;
            }
            touchedDurationInv = 1 / touchDuration;
            hitdDurationInv = 1 / hitDuration;
            physicDurationInv = 1 / physicDuration;

            gameObject.layer = 30;
            MainCollider = GetComponent<Collider2D>();
        }
    }

    /// <summary>
    /// Outside play mode this does nothing, so editor-time resets leave the state machine's state
    /// untouched.
    /// </summary>
    public void ResetVariables() {
        if (Application.isPlaying && Statemachine) {
            Statemachine.TransitionTo("Initialize", null, false);
        }
    }

    /// <summary>
    /// Runs the matching visibility handler right away, so the collider, physics and state machine
    /// match the current visibility without waiting for the first visibility event.
    /// </summary>
    public void Awake() {
        InitializeOnce();

        isVisualVisible = true;
        if (visibleRendererCounter == 0) {
            OnBecameInvisibleEvent();
        } else {
            OnBecameVisibleEvent();
        }
    }
    /// <summary>
    /// Ensures exactly one DestructibleGPEStatemachine: it adds one if none exist, or keeps the
    /// first and immediately destroys the rest.
    /// </summary>
    public void FinalizeDestructibleGPE() {
        var comps = GetComponents<DestructibleGPEStatemachine>();
        if (comps.Length == 0) {
            Statemachine = gameObject.AddComponent<DestructibleGPEStatemachine>();
        } else if (comps.Length > 1) {
            for (int i = 1; i < comps.Length; i++) {
                DestroyImmediate(comps[i]);
            }
            Statemachine = comps[0];
        } else {
            Statemachine = comps[0];
        }
        if (mainRigidbody2D == null) {
            mainRigidbody2D = GetComponent<Rigidbody2D>();
        }
    }
    /// <summary>
    /// Unlike ResetVariables, this transitions to Initialize without checking
    /// Application.isPlaying.
    /// </summary>
    public override void StartVisible() {
        if (Statemachine) {
            Statemachine.TransitionTo("Initialize", null,false);
        }
    }

    /// <summary>
    /// Time advances before the curve is sampled. With touchDuration 1.5 and deltatime 0.015, each
    /// call adds 0.01.
    /// </summary>
    public void TouchingAnimation(float deltatime) {
        AnimationTime += deltatime * touchedDurationInv;
        for (int i = 0; i < Animates.Length; i++) {
            Animates[i].AddForce(collisionDirection * paramAnimation.Evaluate(AnimationTime) * animationOnTouchMul);
        }
    }

    /// <summary>
    /// Unlike the touch step, this samples the curve before advancing time, so the first call uses
    /// the current AnimationTime.
    /// </summary>
    public void HitAnimation(float deltatime) {
        for (int i = 0; i < Animates.Length; i++) {
            Animates[i].AddForce(collisionDirection * paramAnimation.Evaluate(AnimationTime) * animationOnHitMul);
        }
        AnimationTime += deltatime * hitdDurationInv;
    }
    /// <summary>
    /// Activating first puts alpha back to 1, undoing the fade left by ExplosedAnimation;
    /// deactivating leaves colors as they are.
    /// </summary>
    public void SetActiveFadeOutSpriteRendererObjects(bool isActive) {
        if (isActive) {
            for (int i = 0; i < spriteRenderers.Length; i++) {
                spriteRenderers[i].color = new Color(spriteRenderers[i].color.r, spriteRenderers[i].color.g, spriteRenderers[i].color.b, 1);
            }
        }
        for (int i = 0; i < spriteRenderers.Length; i++) {
            spriteRenderers[i].gameObject.SetActive(isActive);
        }
    }
    /// <summary>
    /// Alpha changes only once AnimationTime passes fadeOutRatio and then falls linearly to 0 at
    /// AnimationTime 1.
    /// </summary>
    public void ExplosedAnimation(float deltatime) {
        AnimationTime += deltatime * physicDurationInv;
        float fadeOutRatioInv = 1 / (1 - fadeOutRatio);
        if (AnimationTime > fadeOutRatio) {
            for (int i = 0; i < spriteRenderers.Length; i++) {
                spriteRenderers[i].color = new Color(spriteRenderers[i].color.r, spriteRenderers[i].color.g, spriteRenderers[i].color.b, ((AnimationTime - fadeOutRatio) * fadeOutRatioInv) * -1 + 1);
            }
        }
    }

    /// <summary>
    /// The force is stored without normalizing, so its length scales the impulses, animation pushes
    /// and FX x-scale that read collisionDirection.
    /// </summary>
    public void DirectExplosion(Vector2 force) {
        if(! IsExplosible) {
            return;
        }
        collisionDirection = force;
        if (Statemachine) {
            Statemachine.TransitionTo("Exploding", null, false);
        }
    }
    public void NeutralExplosion() {
        if (!IsExplosible) {
            return;
        }
        // A zero direction leaves only the omni and random parts of the physical impulse.
        collisionDirection = new Vector2(0, 0);
        if (Statemachine) {
            Statemachine.TransitionTo("Exploding", null, false);
        }
    }
    public void LeftExplosion() {
        if (!IsExplosible) {
            return;
        }
        collisionDirection = new Vector2(-1, 0);
        if (Statemachine) {
            Statemachine.TransitionTo("Exploding", null, false);
        }
    }
    public void RightExplosion() {
        if (!IsExplosible) {
            return;
        }
        collisionDirection = new Vector2(1, 0);
        if (Statemachine) {
            Statemachine.TransitionTo("Exploding", null, false);
        }
    }
    /// <summary>
    /// The impulse per part is collisionDirection * physicForce + omniDirection * physicForce *
    /// omniForceRatio + a random offset in [-0.5, 0.5] per axis times physicForce *
    /// randomForceRatio. With the defaults and direction (1, 0), a part with omniDirection (0, 1)
    /// gets about (1, 0.5) ± 0.1 per axis. Setting IsPhysicActivated makes ResetPhysicalPart do
    /// nothing until the flag is cleared.
    /// </summary>
    public void StartPhysicalPart() {
        IsPhysicActivated = true;

        float omniForce = physicForce * omniForceRatio;
        float randomForce = physicForce * randomForceRatio;
        for (int i = 0; i < physicParts.Length; i++) {
            physicParts[i].transform.parent = noVisualParentInPhysicSimulated ? null : transform;
            physicParts[i].body2D.simulated = true;
            if (physicParts[i].col2D) {
                physicParts[i].col2D.enabled = true;
            }
            if (physicParts[i].animate != null) {
                foreach (AnimateRotate item in physicParts[i].animate) {
                    // The part's AnimateRotate components are switched off here and switched back
                    // on by ResetPhysicalPart.
                    item.SetActivate(false);
                }
            }
            physicParts[i].body2D.AddForce(collisionDirection * physicForce + physicParts[i].omniDirection * omniForce + (randomForceRatio > 0 ? new Vector2(Random.value - 0.5f, Random.value - 0.5f) * randomForce : Vector2.zero), ForceMode2D.Impulse);
            // Torque is Random.value * (physicForce - 0.5) * physicTorqueForce; the defaults give
            // a value in [0, 1].
            physicParts[i].body2D.AddTorque(Random.value * (physicForce - 0.5f) * physicTorqueForce);
        }
    }
    /// <summary>
    /// Does nothing when the requested state already matches IsPhysicActivated, so repeated pause
    /// or resume calls are harmless. Deactivating also hides each part's GameObject.
    /// </summary>
    public void EnablePhysicalPart(bool isActive) {
        if (IsPhysicActivated == isActive) {
            return;
        }
        IsPhysicActivated = isActive;
        for (int i = 0; i < physicParts.Length; i++) {
            physicParts[i].body2D.simulated = isActive;
            if (physicParts[i].col2D) {
                physicParts[i].col2D.enabled = isActive;
            }
            physicParts[i].body2D.gameObject.SetActive(isActive);
        }
    }
    /// <summary>
    /// Callers must clear IsPhysicActivated first, as ResetDestructible does. SetParent with
    /// worldPositionStays false keeps local values, which are then overwritten with the recorded
    /// snapshot.
    /// </summary>
    public void ResetPhysicalPart() {
        if (IsPhysicActivated) {
            return;
        }
        IsPhysicActivated = false;
        for (int i = 0; i < physicParts.Length; i++) {
            physicParts[i].body2D.simulated = false;
            if (physicParts[i].col2D) {
                physicParts[i].col2D.enabled = false;
            }
            physicParts[i].body2D.gameObject.SetActive(true);
            if (physicParts[i].animate != null) {
                foreach (AnimateRotate aniRotate in physicParts[i].animate) {
                    aniRotate.SetActivate(true);
                }
            }
            physicParts[i].transform.SetParent(physicParts[i].parent, false);
            physicParts[i].transform.localPosition = physicParts[i].localPos;
            physicParts[i].transform.localRotation = physicParts[i].localRotation;
            physicParts[i].transform.localScale = physicParts[i].localScale;
        }
    }

    public bool IsAnimationEnded() {
        return AnimationTime >= 1;
    }

    /// <summary>
    /// Hits need destroyLayer and an expired hit cooldown; objects tagged LavaToStone are ignored.
    /// The attacker is found through a FightCollider's attached object. For example, with
    /// crushAttackOnly set and an ordinary player attack outside the SandMonkPB set, no branch
    /// accepts it and the final else drops it without feedback.
    /// </summary>
    void OnTriggerEnter2D(Collider2D c) {
        int localAttackerLayer = c.gameObject.layer;
        GameObject attackObj = c.gameObject;
        
        float time = Time.time;

        if ((destroyLayer & (1 << localAttackerLayer)) != 0 && time > timeToEnableHit) {
            if (attackObj.CompareTag("LavaToStone")) {
                return;
            }

            FightCollider fightCollider = attackObj.GetComponent<FightCollider>();
            if (fightCollider != null && fightCollider.attachedGameObject != null) {
                //detect attack of a player (include reference in the visual part of the destroyable)
                LastAttacker = fightCollider.attachedGameObject.GetComponent<Custom2DController>();
            } else {
                LastAttacker = null;
            }

            // True when the object is not sand-monk-only, or when the attacker is a SandMonk
            // player. With no attacker and isSandMonkOnly set, it is false, so the first branch
            // then accepts only when noPlayerCanHit is set.
            bool sandMonkOnlyCondition = (isSandMonkOnly == true && LastAttacker != null && LastAttacker.IsPlayerPrefabType(PlayerPrefabType.SandMonk)) || isSandMonkOnly == false;

            if (LastAttacker == null && (noPlayerCanHit == true || (crushAttackOnly == false && sandMonkOnlyCondition == true))) {
                // Without an attacker, the push points from the other collider towards this
                // object.
                collisionDirection = (transform.position - c.transform.position).normalized;
            }else if (LastAttacker != null && noPlayerCanHit == true) {
                SandMonkOnlyHitByAnotherPlayerFeedbackCantDestroy(LastAttacker);
                return;
            }else if (LastAttacker != null && crushAttackOnly == false && sandMonkOnlyCondition == true) {
                // With an attacker, the push is horizontal along the attacker's sprite direction.
                collisionDirection = new Vector2(LastAttacker.GetSpriteDirection(), 0);
            } else if (
                LastAttacker != null && LastAttacker.Fight != null && LastAttacker.Fight.CurrentAnimAttackSetIndex == (int)AnimSetIndex.SandMonkPB) {
                //PB CASE : damage if unless whatever player did the pound below (even if -same- player / like team damage)

                if (sandMonkOnlyCondition == true) {
                    collisionDirection = new Vector2(LastAttacker.GetSpriteDirection(), 0);
                } else {
                    SandMonkOnlyHitByAnotherPlayerFeedbackCantDestroy(LastAttacker);
                    return;
                }

            }else if (isSandMonkOnly == true && LastAttacker && crushAttackOnly == false) {
                SandMonkOnlyHitByAnotherPlayerFeedbackCantDestroy(LastAttacker);
                return;
            } else {
                return;
            }
            // Reached only by the accepting branches; every rejecting branch has already returned,
            // so rejected hits do not start the cooldown.
            timeToEnableHit = time + cooldownCollision;
            if (Statemachine) {
                Statemachine.SendMessageToStateMachine(DestructibleGpeMessage.Hited);
            }
        } else if ((touchLayer & (1 << localAttackerLayer)) != 0 && (destroyLayer & (1 << localAttackerLayer)) == 0 && touchDuration > 0 && time > timeToEnableTouch) {
            collisionDirection = c.attachedRigidbody.velocity.normalized;
            timeToEnableTouch = time + cooldownCollision;
            if (Statemachine) {
                Statemachine.SendMessageToStateMachine(DestructibleGpeMessage.Touched);
            }
        }
    }
    


    
    /// <summary>
    /// Converts a vector to a rotation about Z by its angle in degrees; (0, 1) gives 90.
    /// </summary>
    Quaternion GetOrientation(Vector2 vec2) {
        float angle = Mathf.Atan2(vec2.y, vec2.x) * Mathf.Rad2Deg;
        Quaternion target = Quaternion.AngleAxis(angle, Vector3.forward);
        return target;
    }

    /// <summary>
    /// Plays the rejection feedback: the cannot-hit FX and sound. A player attacker whose state
    /// machine is not in PowerUp is also made to play BreakAttack and has its last attack FX
    /// cleared.
    /// </summary>
    void SandMonkOnlyHitByAnotherPlayerFeedbackCantDestroy(Custom2DController controller) {
        FxSpawner.SpawnFx(toSpawnWhenCantHit, transform.position, default(Quaternion), true);
        GetOrientation(collisionDirection);
        if(soundWhenCantHit != string.Empty ) {
            MasterAudio.FireCustomEvent(soundWhenCantHit, gameObject, evtLog_CannotHit);
        }

        //counter attack only possible if attacked by player, not enemies
        if(controller && controller.GetIsPlayer() && ! controller.stateMachine.IsStateActive("PowerUp")) {
            controller.AnimatorPlay("BreakAttack");
            controller.FightP.ClearLastAttackFXs();
        }
    }

    /// <summary>
    /// Spawns one FX at each fxPositions entry, so the entries must be non-null, as initialization
    /// ensures. The x-scale copies collisionDirection.x, so (-1, 0) mirrors the FX and (1, 0)
    /// leaves it as is.
    /// </summary>
    public void SpawnFx(string fxName) {
        if(fxName == null || fxPositions == null || fxName == string.Empty) {
            return;
        }
        for (int i = 0; i < fxPositions.Length; i++) {
            GameObject spawned = FxSpawner.SpawnFx(fxName, fxPositions[i].position, default(Quaternion), true);
            if(spawned) {
                spawned.transform.localScale = new Vector3(collisionDirection.x, 1, 1);
            }
        }
    }

    /// <summary>
    /// Samples the emitter's force at this object's position and applies it to every AnimateRotate
    /// in Animates.
    /// </summary>
    public void AddForce2D(IForce2DEmitter emitter) {
        Vector2 force = emitter.GetForce(transform.position);
        for (int i = 0; i < Animates.Length; i++) {
            Animates[i].AddForce(force);
        }
    }

    public override void UpdateVisible() {
        
    }

    /// <summary>
    /// Snapshot of a loose part's original parent and local transform, plus its outward direction
    /// from fxPositions[0]. Because it is a struct, fields are written in place through
    /// physicParts[i].
    /// </summary>
    [System.Serializable]
    struct PhysicalPart {
        public Rigidbody2D body2D;
        public Collider2D col2D;
        public Transform transform;
        public Transform parent;
        public AnimateRotate[] animate;
        public Vector3 localPos;
        public Vector3 localScale;
        public Quaternion localRotation;
        public Vector2 omniDirection;
    }
}
