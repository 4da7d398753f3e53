/*
 * Runs a character-specific throwing gadget. Activation puts the player into a Puppet state, lets
 * it aim with its axes, and fires a pooled projectile on a button press or a late release. Update
 * drives the phases through initDone and throwDone, which ActivateTrigger clears: Init runs once,
 * UpdateDirection aims each frame, then Grabbable.Throw launches the projectile. The projectile is
 * then watched until it deactivates, exceeds projectileDuration, or the player dies or
 * deactivates, and everything is reset. Between uses the projectile stays inactive and follows
 * toThrowSpawnPos.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;

public class ShifuSpecificTrigger : CharacterSpecificTrigger, IBundleReferences
{
    /// <summary>
    /// Builds a new list on every read, holding only toThrow.
    /// </summary>
    public List<BundleReference> BundleReferences => new List<BundleReference>()
    {
        toThrow
    };

    [Header("Shifu specific")]
    public BundleReference toThrow;
    public Transform toThrowSpawnPos;
    public Transform toRotate;
    public string startAnim;
    public string stopAnim;
    public Rigidbody2D moveRigid;
    
    [Header("Shifu anims")]
    public Animation shifuGPEAnimation;
    public AnimationClip toPlayOnUse;
    public AnimationClip toPlayAfterUse;
    
    [Header("Projectile disable on collision")]
    public CollisionOptions disableProjectileOptions;
    
    private GameObject spawnedToThrown;
    private Rigidbody2D spawnedToThrownR;
    private TrailRenderer trail;

    [Header("Sounds")]
    public string soundOnThrow;
    
    public float minXWhenYDown = 0.3f;
    /// <summary>
    /// Seconds after the throw before the projectile is forcibly returned and the trigger reset.
    /// </summary>
    public float projectileDuration = 3;
    private float timeSinceThrow;
    const float MIN_VEL = 0.5f;

    public override void Awake()
    {
        base.Awake();
        
        spawnedToThrown = PrefabPool.Instantiate(toThrow.Prefab, null);
        spawnedToThrown.SetActive(false);
    }

    /// <summary>
    /// Sets the trigger type, takes the projectile from the pool and caches its rigid body and
    /// trail. It also makes the projectile ungrabbable, unfreezes moveRigid, plays the after-use
    /// clip, deactivates the projectile and hands disableProjectileOptions to its DisableOnTrigger.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        triggerType = TriggerType.Shifu;
        spawnedToThrown = PrefabPool.Instantiate(toThrow.Prefab, null);
        spawnedToThrown.transform.position = toThrowSpawnPos.position;
        spawnedToThrownR = spawnedToThrown.GetComponent<Rigidbody2D>();
        trail = spawnedToThrown.GetComponentInChildren<TrailRenderer>();

        // Falls back to this object's own Rigidbody2D when none is assigned.
        if (moveRigid == null) moveRigid = GetComponent<Rigidbody2D>();
        if (moveRigid) moveRigid.isKinematic = false;
        
        var grab = spawnedToThrown.GetComponent<Grabbable>();
        if (grab) grab.canBeGrabbed = false;

        if (shifuGPEAnimation)
        {
            shifuGPEAnimation.Play(toPlayAfterUse.name);
        }
        spawnedToThrown.SetActive(false);

        var disable = spawnedToThrown.GetComponentInChildren<DisableOnTrigger>();
        if (disable)
        {
            disable.options = disableProjectileOptions;
        }
    }

    private bool initDone;
    private bool throwDone;
    private float timeSinceInit;
    /// <summary>
    /// In degrees. The default of 90 gives toRotate a rotation of zero through angle minus 90.
    /// </summary>
    private float angle = 90f;

    protected override void Update()
    {
        base.Update();
        

        // Cancels the use when the gadget is active but has not thrown and no correct character
        // remains. The player leaves puppet mode and the projectile goes back, inactive, to its
        // spawn point.
        if (triggerActivated && !throwDone && !AtLeastOneCorrectCharacter())
        {
            Exit();
            ResetTrail();
            spawnedToThrown.transform.position = toThrowSpawnPos.position;
            spawnedToThrown.SetActive(false);
            ResetTrigger();
        }
        // The main flow runs only once the trigger is activated, a controller is set and
        // goToAnimPosition is false.
        if (triggerActivated && !goToAnimPosition && controllerTrigger != null)
        {
            if (!initDone)
            {
                Init();
            }

            if (!throwDone)
            {
                timeSinceInit += Time.deltaTime;

                spawnedToThrown.transform.position = toThrowSpawnPos.position;
                // A press throws at once, but a release counts only after 0.5 s from Init. For
                // example, a release at 0.3 s is ignored and one at 0.6 s throws.
                bool throwNow = (controllerTrigger.PlayerInput.GetButtonDown(actionNeeded) ||
                                 (timeSinceInit > 0.5f && controllerTrigger.PlayerInput.GetButtonUp(actionNeeded)));

                // Aiming runs before the throw check, so a throw uses this frame's angle.
                UpdateDirection();

                if (throwNow)
                {
                    throwDone = true;
                    Exit();

                    var gr = spawnedToThrown.GetComponent<Grabbable>();
                    if (gr)
                    {
                        // The throw timer is reset only when the projectile has a Grabbable.
                        timeSinceThrow = 0;
                        gr.Throw(MagicGeometry.Vector2FromAngle(angle));
                        MasterAudio.FireCustomEvent(soundOnThrow, gameObject, $"ShifuSpecificTrigger soundOnThrow ");
                    }
                }
            }
        
        
            // This also runs when the player deactivates or dies before throwing, so the gadget
            // resets in the same frame.
            if (throwDone || !controllerTrigger.gameObject.activeInHierarchy || controllerTrigger.IsDead)
            {
                timeSinceThrow+= Time.deltaTime;
                if (!spawnedToThrown.activeInHierarchy || timeSinceThrow > projectileDuration || !controllerTrigger.gameObject.activeInHierarchy || controllerTrigger.IsDead)
                {
                    ResetTrail();
                    spawnedToThrown.transform.position = toThrowSpawnPos.position;
                    spawnedToThrown.SetActive(false);
                    ResetTrigger();
                    
                    var gr = spawnedToThrown.GetComponent<Grabbable>();
                    if (gr)
                    {
                        gr.canBeGrabbed = false;
                    }

                    if (moveRigid)
                    {
                        moveRigid.isKinematic = false;
                    }
                }
            }
        }
        else
        {
            // While idle, the projectile keeps following the spawn point.
            spawnedToThrown.transform.position = toThrowSpawnPos.position;
        }
    }

    void UpdateDirection()
    {
        float movingDirectionX = controllerTrigger.PlayerInput.GetAxis(0);
        float movingDirectionY = controllerTrigger.PlayerInput.GetAxis(1);


        // The previous angle is passed back in, and the result is kept for the next frame and the
        // throw.
        angle = MovementUtility.Aiming(movingDirectionY, movingDirectionX, angle, controllerTrigger, true);
        // For example, an angle of 90 gives 0° on toRotate and 180 gives 90°.
        toRotate.transform.rotation = Quaternion.Euler(0, 0, (angle-90));
    }

    void Init()
    {
        initDone = true;
        timeSinceInit = 0;
        
        toRotate.gameObject.SetActive(true);
        // Puts the player into the Puppet state, plays startAnim and turns its damage receiver on.
        // initDone stops this from running twice per activation.
        controllerTrigger.stateMachine.TransitionTo("Puppet", null, false);
        controllerTrigger.AnimatorPlay(startAnim);

        controllerTrigger.ActivateDamageReceiver();
    }

    /// <summary>
    /// Hides the aim visual and plays stopAnim at once. The controller's behaviour is reset only
    /// 0.5 s later.
    /// </summary>
    void Exit()
    {
        toRotate.gameObject.SetActive(false);
        
        MagicUtility.RunAfter(this, () => 
            controllerTrigger.ResetBehavior(false, true, false)
        ,0.5f);
        controllerTrigger.AnimatorPlay(stopAnim);
    }

    /// <summary>
    /// Returns the gadget to rest: aim hidden, trail cleared, projectile inactive at the spawn
    /// point and ungrabbable, moveRigid unfrozen.
    /// </summary>
    protected override void OnReset()
    {
        base.OnReset();
        toRotate.gameObject.SetActive(false);
        ResetTrail();
        spawnedToThrown.transform.position = toThrowSpawnPos.position;
        spawnedToThrown.SetActive(false);
        
        var gr = spawnedToThrown.GetComponent<Grabbable>();
        if (gr)
        {
            gr.canBeGrabbed = false;
        }
        
        if (moveRigid)
        {
            moveRigid.isKinematic = false;
        }
    }

    /// <summary>
    /// Clearing the trail before the projectile is moved keeps it from drawing a streak between the
    /// old and new positions.
    /// </summary>
    void ResetTrail()
    {
        var tr = spawnedToThrown.GetComponentInChildren<TrailRenderer>();
        if (tr)
        {
            tr.Clear();
        }
    }

    /// <summary>
    /// Returns early without a controller, after base activation has already run. Otherwise it
    /// plays the use clip with the after-use clip queued and shows the projectile at the player's
    /// position.
    /// </summary>
    protected override void ActivateTrigger()
    {
        base.ActivateTrigger();
        if (!controllerTrigger) return;
        if (shifuGPEAnimation)
        {
            shifuGPEAnimation.Play(toPlayOnUse.name);
            shifuGPEAnimation.PlayQueued(toPlayAfterUse.name);
        }
        
        spawnedToThrown.SetActive(true);
        
        if (moveRigid)
        {
            // Freezes the gadget body in place while it is in use.
            moveRigid.isKinematic = true;
            moveRigid.velocity = Vector2.zero;
        }

        initDone = false;
        throwDone = false;
        // Only the visual is reset. angle keeps its last value until UpdateDirection runs.
        toRotate.localRotation = Quaternion.identity;

        if (spawnedToThrown)
        {
            ResetTrail();
            spawnedToThrown.transform.position = controllerTrigger.GetPosition();
        }
    }

    /// <summary>
    /// True only after the throw and while the trigger is still activated.
    /// </summary>
    protected override bool IsGPEInUse()
    {
        return triggerActivated && throwDone;
    }
    
}
