/*
 * Holds a fighter's combat state: live attack colliders, the current attack's damage and force
 * values, the apply-damage countdown and the stun-armor gauge. Start caches the sibling
 * CustomBehavior, plus Controller2D when it is a Custom2DController, its rigidbody and animator,
 * and the FightCollider on each attack collider. Later calls rely on that cache. Update only ticks
 * the apply-damage countdown. The damage, force and self-interrupt entry points are virtual, and
 * their base versions do little or nothing. Attack colliders are switched from outside through the
 * On/Off methods, and attackColliderAlwaysOn keeps the main collider out of AttackColliderOff.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;
using Magic;
using Magic.Helpers;
using JetBrains.Annotations;

public class FightComponent : MonoBehaviour, IFxReferences
{
    public CustomBehavior CustomBehavior { get; set; }
    public Custom2DController Controller2D { get; set; }

    public bool CanApplyDamage { get; set; }
    public Attack CurrentAttack { get; set; }

    /// <summary>
    /// Reads the raw stored value, passes it through Controller2D.ApplyDamageBonus when a
    /// controller is cached, then scales it by allDamagesMultiplier. The setter stores the raw
    /// value, so a read after a write differs unless the bonus and multiplier are neutral. Example
    /// without a controller: stored 4 with multiplier 1.5 reads back as 6.
    /// </summary>
    public float CurrentAttackValue
    {
        get
        {
            float attackVal = currentAttackValue;

            if (Controller2D)
            {
                attackVal = Controller2D.ApplyDamageBonus(attackVal);
            }

            return attackVal * allDamagesMultiplier;
        }
        set { currentAttackValue = value; }
    }

    public bool HitSomethingThisAttack { get; set; }

    public int CurrentAttackIndex { get; set; }
    public int CurrentAnimAttackSetIndex { get; set; }

    #region INSPECTOR

    public bool blockEveryThing = false;
    public bool attackColliderAlwaysOn = false;
    public float CurrentPowerUpRessource = 0f;
    public bool isStunnable = false;
    public bool isAlwaysStunnable = false;
    /// <summary>
    /// Stun-armor threshold. ApplyStunDamage ignores hits while it is 0, and once
    /// stunDamageReceived rises above it the armor counts as broken.
    /// </summary>
    public float stunLimit = 0f;

    #region fights values

    [Header("fights values")]
    public float canReceiveDamageCooldown = 0.5f;
    public float allDamagesMultiplier = 1f;
    public float grabMaxTimeMultiplier = 1f;
    public bool canInterruptAnimsOfVictims = true;
    public float receiveDamageRatio = 1f;
    public float powerupDamageReceiveRatio = 1f;
    public bool canBeStunnable = true;
    public bool takeIntoSpawnedEnemiesStats = true;

    #endregion

    #region links

    [Header("links")]
    public AttackColliders attackColliders;

    #endregion

    #region Graphics

    [Header("Graphics")]
    [FxName]
    [FormerlySerializedAs("overrideHitFx")]
    public string overrideReceiveHitFx;
    [FxName]
    public string overrideGiveHitFx;

    #endregion

    protected bool canReceiveDamages = true;

    public bool CanReceiveDamages
    {
        get { return canReceiveDamages; }
        set { canReceiveDamages = value; }
    }

    protected const float MAX_DAMAGE = 10f;
    protected float stunDamageReceived = 0f;
    protected float timeSinceLastStunHeal = 0f;
    /// <summary>
    /// With stunhealTime this drains 0.06 of stun damage every 0.2 s while not stunnable, about 0.3
    /// per second.
    /// </summary>
    protected float stunHealValue = 0.06f;
    protected float stunhealTime = 0.2f;
    /// <summary>
    /// Seconds that timeSinceLastHit must exceed, while grounded, before UpdateStunnableState
    /// clears the stun damage.
    /// </summary>
    protected float timeBeforeLeavingStunState = 1f;
    protected float timeSinceLastHit = 0.0f;
    protected float stunduration = -1.0f;

    #endregion

    #region MEMBERS

    protected Animator animator;
    protected Rigidbody2D rigidBod2D;
    protected Vector2 currentForceValue; //force initial a appliquer
    protected float lastServerPowerUpRessourceValueUpdate;
    private float currentAttackValue;
    protected float currentForceMouvementValue;
    protected float currentStunValue;
    protected Coroutine lastHitRotationCoroutine;
    protected BoxCollider2D attackColliderComponent;

    public void SetCanReceiveDamages(bool can)
    {
        CanReceiveDamages = can;
    }

    public float GetCurrentAttackValue()
    {
        return CurrentAttackValue;
    }

    public void SetCurrentAttackValue(float currentAttackValue)
    {
        CurrentAttackValue = currentAttackValue;
    }

    /// <summary>
    /// Because this goes through AttackColliderOff, an always-on main collider stays enabled; only
    /// the special collider is switched off unconditionally.
    /// </summary>
    public void TurnOffAllAttackColliders()
    {
        AttackColliderOff();
        SpecialAttackColliderOff();
    }

    public float GetCurrentForceMouvementValue()
    {
        return currentForceMouvementValue;
    }

    public Vector2 GetCurrentForceValue()
    {
        return currentForceValue;
    }

    public float GetCurrentStunValue()
    {
        return currentStunValue;
    }

    public void SetCurrentStunValue(float currentStunValue)
    {
        this.currentStunValue = currentStunValue;
    }

    /// <summary>
    /// Does nothing without a CustomBehavior, which is logged and can happen before Start runs, or
    /// when the fighter is dead. The main collider is enabled and its FightCollider reset unless
    /// noMainCol is set. Additional colliders join only when additionnalCollidersToo is true, and
    /// any null entry or null collider is skipped.
    /// </summary>
    public void AttackColliderOn(bool additionnalCollidersToo = false, bool noMainCol = false)
    {
        if (!CustomBehavior)
        {
            MagicDebug.DebugLogError("Missing CustomBehavior for : " + name, gameObject);
            return;
        }

        if (CustomBehavior.IsDead)
        {
            return;
        }

        if (!noMainCol)
        {
            if (attackColliders.attackCol)
                attackColliders.attackCol.enabled = true;

            if (attackColliders.attackColFightCollider)
                attackColliders.attackColFightCollider.ResetFightCollider();
        }

        if (additionnalCollidersToo && attackColliders.additionnalAttackColliders != null)
        {
            foreach (var additionnalAttackCollider in attackColliders.additionnalAttackColliders)
            {
                if (additionnalAttackCollider != null && additionnalAttackCollider.attackCol != null)
                {
                    if (additionnalAttackCollider.attackColFightCollider)
                        additionnalAttackCollider.attackColFightCollider.ResetFightCollider();
                    additionnalAttackCollider.attackCol.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Leaves everything on when attackColliderAlwaysOn is set. Otherwise it disables the main
    /// collider and every non-null additional collider, but never the special one.
    /// </summary>
    public void AttackColliderOff()
    {
        if (!attackColliderAlwaysOn)
        {
            if (attackColliders.attackCol)
                attackColliders.attackCol.enabled = false;
            if (attackColliders.additionnalAttackColliders != null)
            {
                for (int i = 0; i < attackColliders.additionnalAttackColliders.Length; i++)
                {
                    if (attackColliders.additionnalAttackColliders[i] != null)
                    {
                        if (attackColliders.additionnalAttackColliders[i].attackCol)
                        {
                            attackColliders.additionnalAttackColliders[i].attackCol.enabled = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same as AttackColliderOff but ignores attackColliderAlwaysOn, so it can force an always-on
    /// collider off.
    /// </summary>
    public void AttackColliderOffEvenAlwaysOn()
    {
        if (attackColliders.attackCol)
            attackColliders.attackCol.enabled = false;
        if (attackColliders.additionnalAttackColliders != null)
        {
            foreach (var additionnalAttackCollider in attackColliders.additionnalAttackColliders)
            {
                if (additionnalAttackCollider != null && additionnalAttackCollider.attackCol != null)
                {
                    additionnalAttackCollider.attackCol.enabled = false;
                }
            }
        }
    }

    public void SpecialAttackColliderOn()
    {
        // Enables the special collider only if it exists, a state machine is present and the
        // GrabIdle state is not active.
        if (attackColliders.specialAttackCol && CustomBehavior.stateMachine && !CustomBehavior.stateMachine.IsStateActive("GrabIdle"))
            attackColliders.specialAttackCol.enabled = true;
    }

    public void SpecialAttackColliderOff()
    {
        if (attackColliders.specialAttackCol)
            attackColliders.specialAttackCol.enabled = false;
    }

    public void SetCurrentForceValue(Vector2 currentForceValue)
    {
        this.currentForceValue = currentForceValue;
    }
	    
    #endregion

    #region Initialization

    protected virtual void Awake()
    {
        CanApplyDamage = true;
    }

    // Use this for initialization
    protected virtual void Start()
    {
        // Cached here rather than in Awake. AttackColliderOn logs an error while this is still
        // missing, and CheckCanApplyDamage reads its Animator once a countdown runs.
        CustomBehavior = GetComponent<CustomBehavior>();

        // For any other CustomBehavior type Controller2D stays null, and CurrentAttackValue then
        // skips the damage bonus.
        if (CustomBehavior is Custom2DController)
        {
            Controller2D = (Custom2DController)CustomBehavior;
        }

        rigidBod2D = CustomBehavior.RigidB2D;
        animator = CustomBehavior.Animator;

        // The FightCollider lookups are written into the shared attackColliders object, so
        // AttackColliderOn can reset them later.
        if (attackColliders.attackCol != null)
        {
            attackColliders.attackColFightCollider = attackColliders.attackCol.transform.GetComponent<FightCollider>();
        }

        if (attackColliders.specialAttackCol != null)
        {
            attackColliders.specialAttackColFightCollider = attackColliders.specialAttackCol.transform.GetComponent<FightCollider>();
        }

        if (attackColliders.additionnalAttackColliders != null)
        {
            foreach (var additionnalAttackCollider in attackColliders.additionnalAttackColliders)
            {
                if (additionnalAttackCollider != null && additionnalAttackCollider.attackCol != null)
                {
                    additionnalAttackCollider.attackColFightCollider = additionnalAttackCollider.attackCol.transform.GetComponent<FightCollider>();
                }
            }
        }

        // AttackColliderOff never switches off an always-on main collider, so its FightCollider
        // has onlyHitOneTimePerTarget cleared here.
        if (attackColliderAlwaysOn && attackColliders.attackColFightCollider)
        {
            attackColliders.attackColFightCollider.onlyHitOneTimePerTarget = false;
        }

    }
    
    #endregion

    #region Update

    protected virtual void Update()
    {
        CheckCanApplyDamage();
    }
    
    #endregion

    #region Damage methods

    public virtual bool CanOnlyHitOneTimeThisObject()
    {
        return true;
    }

    /// <summary>
    /// Only loads the countdown. CheckCanApplyDamage decrements it only while CanApplyDamage is
    /// false, and this method does not clear that flag.
    /// </summary>
    public void WaitAndSetCanApplyDamage()
    {
        waitBeforeCanApplyDamageTime = canReceiveDamageCooldown;
    }

    /// <summary>
    /// Tries, in order, a Custom2DController in the object's parents, one above the FightCollider's
    /// attachedGameObject, a DamageTrigger's Owner and a Projectile's owner. The first one found
    /// wins, and null is returned when none match.
    /// </summary>
    public static Custom2DController TryGetControllerOwner(GameObject go)
    {
        var controller = go.GetComponentInParent<Custom2DController>();

        if (!controller)
        {
            var fightCollider = go.GetComponent<FightCollider>();
            if (fightCollider && fightCollider.attachedGameObject)
            {
                controller = fightCollider.attachedGameObject.GetComponentInParent<Custom2DController>();
            }
        }

        if (!controller)
        {
            var damageTrigger = go.GetComponent<DamageTrigger>();
            if (damageTrigger && damageTrigger.Owner)
            {
                controller = damageTrigger.Owner;
            }
        }

        if (!controller)
        {
            var projectile = go.GetComponent<Projectile>();
            if (projectile && projectile.owner)
            {
                controller = projectile.owner;
            }
        }

        return controller;
    }

    #region BasicDamages

    public class HitInfo
    {
        public HitInfo(GameObject attacker, GameObject victim, float damageValue)
        {
            this.attacker = attacker;
            this.victim = victim;
            this.damageValue = damageValue;
        }

        public GameObject attacker;
        public GameObject victim;
        public float damageValue;
    }

    protected HitInfo hitInfoBuffer = new HitInfo(null, null, 0f);

    public class HitDoneInfo
    {
        public bool hitBlocked = false;
        public bool hitDone = true;
    }

    /// <summary>
    /// ReceivedDamage returns this same instance on every call, so callers must read its fields
    /// before the next call overwrites them.
    /// </summary>
    protected HitDoneInfo hitDoneInfoBuffer = new HitDoneInfo();

    public virtual void ReceivedDamageFromTrigger(FightCollider.FightColliderInfo colliderInfo, FightCollider.AttackValues attackValues, GameObject triggerGo, bool showFx = true, bool vibration = true)
    {

    }

    /// <summary>
    /// The base version resets the shared buffer to a done, unblocked hit and returns it.
    /// </summary>
    public virtual HitDoneInfo ReceivedDamage(FightCollider.FightColliderInfo colliderInfo, FightCollider.AttackValues attackValues, bool showFx = true, bool vibration = true)
    {
        hitDoneInfoBuffer.hitDone = true;
        hitDoneInfoBuffer.hitBlocked = false;
        return hitDoneInfoBuffer;
    }

    public virtual void ReceiveForceByAlly(FightCollider.FightColliderInfo colliderInfo, FightCollider.AttackValues attackValues, bool showFx = true, bool vibration = true)
    {

    }

    private float waitBeforeCanApplyDamageTime = 0f;

    [UsedImplicitly]
    void SetCanApplyDamage()
    {
        CanApplyDamage = true;
    }

    #region ForceApplyingMouvement

    /////////////////////////////////////////////////////////////////////////////////////
    ///force light s'applique d'un bloc, ne bloque pas le personnage
    ///(ex : coup recu : le personnage peut bouger)
    /////////////////////////////////////////////////////////////////////////////////////
    public static void ApplyHitForceLight(Vector2 force, Rigidbody2D rigidB2D, float duration, MonoBehaviour coroutineLauncher, AnimationCurve hitForceCurve = null)
    {
        if (rigidB2D == null)
        {
            return;
        }

        // Velocity is cleared first so the hit force replaces the body's current motion instead of
        // adding to it.
        rigidB2D.velocity = Vector2.zero;
        // The coroutine belongs to coroutineLauncher, so it stops if that behaviour is disabled or
        // destroyed.
        coroutineLauncher.StartCoroutine(MagicAnimation.ApplyForce(rigidB2D, force, duration, hitForceCurve));
    }
    #endregion
    #endregion
    #endregion

    #region Stun

    private bool delayCanApplyDamage = false;

    /// <summary>
    /// Si vous activez cela sans réfléchir, toutes les attaques lourdes de jeu vont changer...
    /// </summary>
    public bool DelayCanApplyDamage
    {
        get { return delayCanApplyDamage; }
        set { delayCanApplyDamage = value; }
    }

    /////////////////////////////////////////////////////////////////////////////////////
    /// S'appel régulièrement sur tout objet pouvant être stun
    ///
    public void CheckCanApplyDamage()
    {
        // The countdown pauses only when an Animator exists, its speed is zero or less, and
        // DelayCanApplyDamage is true; otherwise it drops by the frame time. Example: 0.5 s loaded
        // at 60 fps restores CanApplyDamage after about 30 unpaused frames. If CanApplyDamage is
        // false with no time loaded, nothing here restores it.
        if (!CanApplyDamage)
        {
            if (waitBeforeCanApplyDamageTime > 0f)
            {
                if (!CustomBehavior.Animator || CustomBehavior.Animator.speed > 0f || !DelayCanApplyDamage)
                    waitBeforeCanApplyDamageTime -= Time.deltaTime;

                if (waitBeforeCanApplyDamageTime <= 0f)
                {
                    SetCanApplyDamage();
                }
            }
        }
    }

    /// <summary>
    /// Returns early when stunLimit is 0 or the fighter is always stunnable. The broken flag is
    /// read before adding, so the armor-break fx spawns only on the hit that crosses the limit.
    /// With stunLimit 3 and 2.5 received, a 1.0 hit reaches 3.5 and spawns the fx; a later hit does
    /// not.
    /// </summary>
    public virtual void ApplyStunDamage(float attackStunValue)
    {
        if (stunLimit == 0f || isAlwaysStunnable)
        {
            return;
        }

        bool armorAlreadyBroken = stunDamageReceived > stunLimit;
        stunDamageReceived += attackStunValue;
        if (!armorAlreadyBroken && stunDamageReceived > stunLimit)
        {
            FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.armoredBreakFx, Controller2D, true);
        }
    }

    /// <summary>
    /// Always-stunnable fighters skip all of this. A stunnable fighter that is grounded and past
    /// timeBeforeLeavingStunState has its stun damage zeroed. With that zero, isStunnable becomes
    /// canBeStunnable only when stunLimit is 0 or negative, so a positive limit leaves it false.
    /// Controller2D must be set for this branch.
    /// </summary>
    protected void UpdateStunnableState()
    {
        if (isAlwaysStunnable)
        {
            return;
        }

        if (isStunnable)
        {
            timeSinceLastHit += Time.deltaTime;
            if (Controller2D.IsGrounded && timeSinceLastHit > timeBeforeLeavingStunState)
            {
                stunDamageReceived = 0f;

                isStunnable = canBeStunnable && (isAlwaysStunnable || stunLimit == 0f || stunDamageReceived > stunLimit);
            }
        }
        else if (stunDamageReceived > 0f)
        {
            // Healing runs in steps, and leftover time is carried over rather than reset. For
            // example, 0.23 s accumulated heals 0.06 and keeps 0.03 toward the next step. At most
            // one step runs per call.
            timeSinceLastStunHeal += Time.deltaTime;

            if (timeSinceLastStunHeal > stunhealTime)
            {
                stunDamageReceived -= stunHealValue;

                if (stunDamageReceived < 0f)
                {
                    stunDamageReceived = 0f;
                }

                timeSinceLastStunHeal = (timeSinceLastStunHeal - stunhealTime);
            }
        }
    }

    #endregion

    #region Special Self Interupt

    protected virtual bool InteruptSelf(Vector2 toVictim, FightComponent attackerFightCompParam = null, Transform attackCol = null)
    {
        return false;
    }

    protected virtual bool InteruptSelfAnim(Vector2 toVictim, FightComponent attackerFightCompParam = null, bool canTakeNormalHits = true, Transform attackCol = null)
    {
        return false;
    }

    #endregion

    /// <summary>
    /// Builds a new two-entry list from the override fx names on each read, and those names may be
    /// empty. Assignments are ignored.
    /// </summary>
    public List<string> FxReferences
    {
        get
        {
            return new List<string>() { overrideReceiveHitFx, overrideGiveHitFx };
        }
        set
        {

        }
    }

}
