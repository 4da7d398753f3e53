/*
 * Turns physics contacts on an attack collider into hits on other fighters. Trigger-enter and
 * collision-enter events, plus a timed trigger-stay loop run from FixedUpdate, all filter the
 * contact and pass it to ApplyCollision. ApplyCollision finds the receiving FightComponent, checks
 * the one-hit rules and then does either a damage-free push on another player or a normal hit with
 * damage, stun and force. The target list, blocked-target list, touch counter and stay list are
 * shared across these paths and are cleared by ResetFightCollider on every enable, so each
 * activation of the collider starts a fresh hit window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Facepunch.Steamworks;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Needs a FightComponent for the attacker, either found on attachedGameObject or set through
/// SetFightComp; without one every contact is ignored.
/// </summary>
public class FightCollider : MonoBehaviour
{
    public delegate void OnTriggerEnter(Collider2D ground);

    [Header("Links")] [Tooltip("The gameobject that have a fightComponent linked to this collider. This is requiered to work but sometimes it's linked in runtime")]
    public GameObject attachedGameObject;
    
    [Header("Targets")] 
    public bool attackOnlyEnemies;
    public bool attackOnlyPlayers;

    /// <summary>
    /// Layers listed here are rejected before any other check in all three contact handlers.
    /// </summary>
    public LayerMask shouldNotHitMask;
    public ZCondition zCondition;
    /// <summary>
    /// Chooses between a fixed force whose x sign points away from the attacker and a force aimed
    /// along the attacker-to-target direction (see GetAttackForce).
    /// </summary>
    public bool absoluteHitForce = true; //if yes then the force will depend only of the FightComponent and the direction of the hit
    public bool        onlyHitOneTimePerTarget = true;
    public bool        generatePowerup         = true;
    
    public bool onTriggerStay = true;
    
    [Header("Hit Behavior")] public bool damageDilution; // hit melee pour faire un roulement en diminuant le pouvoir des coups successifs = true
    public bool forceDilution; // hit melee pour conserver l'élan de l'ennemi = false
    public bool forceFromThisTransform;

    [Header("Override")]
    public float overrideDamageValue = -1;
    /// <summary>
    /// A zero vector means no override, so an override of exactly zero force cannot be expressed.
    /// </summary>
    public Vector2 overrideForceValue = Vector2.zero;
    public string overrideSoundEvt = string.Empty;
    /// <summary>
    /// Used only when above zero, unlike overrideDamageValue.
    /// </summary>
    public float overrideStunValue = -1;
    /// <summary>
    /// Seconds between trigger-stay re-hits; Start replaces zero or a negative value with 0.33.
    /// </summary>
    public float stayCooldown;
    public bool powerUpDamage;

    /// <summary>
    /// Counts hits landed from enter or collision events since the last reset and drives both
    /// dilutions; OnEnable resets it to 0 before the first hit.
    /// </summary>
    [NonSerialized] [HideInInspector] public int touchCountSinceLastEnable = 1;

    private FightComponent fightComp;
    private int levelDesignLayer;
    private Collider2D myCol;

    /// <summary>
    /// Receivers already hit in this window, used by AlreadyHit and AtLeastOneHit.
    /// </summary>
    private List<FightComponent> targetHit = new List<FightComponent>();

    /// <summary>
    /// Transforms of receivers whose hit came back as blocked; targets farther away on the same
    /// side are treated as already hit.
    /// </summary>
    private List<Transform> lastProtected = new List<Transform>();

    /// <summary>
    /// Colliders met by enter or collision events; FixedUpdate walks this list to fake repeated
    /// trigger-stay hits.
    /// </summary>
    private List<Collider2D> inTrigger = new List<Collider2D>(); //this is used for the onTriggerStay

    /// <summary>
    /// One instance each is refilled by NormalHit for every hit instead of being built anew, so any
    /// reference kept to them reflects later hits.
    /// </summary>
    private FightColliderInfo fightColliderInfo = new FightColliderInfo();
    private AttackValues attackValues = new AttackValues();

    private float currentCD  = 0;

    public FightComponent FightComp
    {
        get { return fightComp; }
        set { fightComp = value; }
    }

    public event OnTriggerEnter OnTriggerEnterEvent;

    // Use this for initialization
    private void Start()
    {
        levelDesignLayer = LayerMask.NameToLayer("Level Design");
        myCol            = GetComponent<Collider2D>();

        if (stayCooldown <= 0)
        {
            stayCooldown = 0.33f;
        }
    }

    /// <summary>
    /// OnEnable runs before Start, so a FightComponent on attachedGameObject is picked up and the
    /// hit window is cleared before the first contact.
    /// </summary>
    private void OnEnable()
    {
        if (attachedGameObject)
        {
            FightComp = attachedGameObject.GetComponent<FightComponent>();
        }

        ResetFightCollider();
    }

    /// <summary>
    /// Called only from FixedUpdate, for colliders still touching; it repeats the enter-path
    /// filters and passes fromTriggerStay so the hit is not counted and the collider is not
    /// re-registered.
    /// </summary>
    private void FakeOnTriggerStay2D(Collider2D other)
    {
        if (!onTriggerStay)
        {
            return;
        }
        if (!zCondition.CheckZOfOther(other) || !enabled) return;
        if (((shouldNotHitMask & 1 << other.gameObject.layer) != 0)) return;
        if (!FightComp || !FightComp.CustomBehavior)
        {
            return;
        }

        // While the attacking player's animator speed is zero or below, repeated stay hits are
        // skipped.
        if (FightComp.Controller2D && FightComp.Controller2D.PlayerController &&
            FightComp.Controller2D.PlayerController.Animator.speed <= 0)
        {
            return;
        }

        // Ground and level-design layers never take hits.
        if (other.gameObject.layer != FightComp.CustomBehavior.groundLayer && other.gameObject.layer != levelDesignLayer)
        {
            ApplyCollision(other.transform, other, true);
        }
    }

    /// <summary>
    /// FightCompCheck comes first because attachedGameObject may be given its FightComponent only
    /// at runtime.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        FightCompCheck();
        if (!zCondition.CheckZOfOther(other) || !enabled) return;
        if (((shouldNotHitMask & 1 << other.gameObject.layer) != 0)) return;
        if (!FightComp || !FightComp.CustomBehavior)
        {
            return;
        }

        if (other.gameObject.layer != FightComp.CustomBehavior.groundLayer && other.gameObject.layer != levelDesignLayer)
        {
            ApplyCollision(other.transform, other);
        }

        // Raised after the hit attempt, including for ground and level-design contacts, but not
        // when an earlier check has already returned.
        if (OnTriggerEnterEvent != null)
        {
            OnTriggerEnterEvent(other);
        }
    }

    
    /// <summary>
    /// Leaving the trigger drops the collider so the stay loop stops hitting it; FixedUpdate also
    /// prunes entries that stopped touching.
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        inTrigger.Remove(other);
    }

    private void OnCollisionExit2D(Collision2D other)
    {
        inTrigger.Remove(other.collider);
    }
    
    private void FightCompCheck()
    {
        if (!FightComp && attachedGameObject)
        {
            FightComp = attachedGameObject.GetComponent<FightComponent>();
        }
    }

    public void SetFightComp(FightComponent f)
    {
        FightComp = f;
    }

    /// <summary>
    /// Collision contacts pass no collider, so a null entry goes into inTrigger; FixedUpdate then
    /// removes it on its next pass.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D other)
    {
        FightCompCheck();
        if (!zCondition.CheckZOfOther(other.collider) || !enabled) return;
        if (((shouldNotHitMask & 1 << other.gameObject.layer) != 0)) return;

        if (!FightComp || !FightComp.CustomBehavior)
        {
            return;
        }

        if (other.gameObject.layer != FightComp.CustomBehavior.groundLayer && other.gameObject.layer != levelDesignLayer)
        {
            ApplyCollision(other.transform, null);
        }
    }

    private void ApplyCollision(Transform other, Collider2D receiverCol, bool fromTriggerStay = false)
    {
        // No hits happen until the scene is loaded and the first players have spawned.
        if(!ScenesLoader.GetIsLoaded() || !PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
            return;
        
        if (FightComp == null)
        {
            return;
        }
        
        // Only real enter events register a collider, so stay re-hits reach only colliders first
        // met by an enter.
        if (!fromTriggerStay)
        {
            MagicGameObject.AddUniqueList<List<Collider2D>, Collider2D>(inTrigger, receiverCol);
        }

        Action additionnalAction = null;
        FightComponent otherFight = other.GetComponentInParent<FightComponent>(); //the hit fightComponent
        // Without a FightComponent in the parents, a DamageReceiver on the object can stand in, if
        // its shouldBeHitBy mask contains this object's layer; its FX spawn then runs after the
        // hit.
        if (!otherFight)
        {
            DamageReceiver dmgR = other.GetComponent<DamageReceiver>();
            if (dmgR && ((dmgR.shouldBeHitBy & (1 << gameObject.layer)) != 0))//the hit may be a damage receiver
            {
                otherFight = dmgR.fightComp;
                additionnalAction += delegate { dmgR.SpawnFxOnMe(); };
            }
        }

        // AlreadyHit runs with the FightComp already held; the refresh from attachedGameObject
        // below only affects the hit itself.
        var alreadyHit = AlreadyHit(otherFight);
        
        if (attachedGameObject)
        {
            FightComp = attachedGameObject.GetComponent<FightComponent>();
        }
        
        // Self-hits are refused both by component identity and by comparing the attached object.
        if (otherFight && !alreadyHit && otherFight != FightComp && attachedGameObject != otherFight.gameObject)
        {
            // A player or controlled attacker touching an object tagged for pushes from other
            // players gives a push, not damage; stay events always take the normal path.
            if (!fromTriggerStay && other.gameObject.CompareTag("PlayerReceiveHitForceByOtherPlayers") &&
                FightComp.Controller2D &&
                (FightComp.Controller2D.isPlayer || FightComp.Controller2D.isControlled))
            {
                HitFromAlly(other, receiverCol, otherFight, additionnalAction);
            }
            else
            {
                NormalHit(other, fromTriggerStay, receiverCol, otherFight, additionnalAction);
            }
        }
    }

    /// <summary>
    /// Decides whether this contact must be ignored under the one-hit rules and the shielding by
    /// blocked targets.
    /// </summary>
    private bool AlreadyHit(FightComponent otherFight)
    {
        bool alreadyHit = false;
        bool hitOneTimePerTarget = false;
        bool playerAlreadyHitReceive = false;
        // While this collider belongs to the current attack, one hit per target needs both this
        // collider's flag and the attack's flag; otherwise only this collider's flag counts.
        if (FightComp.attackColliders.FightColliderInAttackColliders(this))
        {
            hitOneTimePerTarget = onlyHitOneTimePerTarget && FightComp.CurrentAttack != null &&
                                  FightComp.CurrentAttack.onlyHitOneTimePerTarget;
            alreadyHit          = hitOneTimePerTarget && targetHit.Contains(otherFight);

            // A player attack marked OnlyHitOneTime stops after any first target; for a target
            // that is not a player or controlled, it stops only if that target's
            // CanOnlyHitOneTimeThisObject also agrees.
            if (!alreadyHit && FightComp.CustomBehavior.GetIsPlayer() && FightComp.CurrentAttack is PlayerAttack &&
                (FightComp.CurrentAttack as PlayerAttack).OnlyHitOneTime)
            {
                alreadyHit = targetHit.Count > 0;
                if (otherFight && !otherFight.CustomBehavior.GetIsPlayerOrControlled()) //< si ce qu'on touche n'est pas un player on n'est sur que les objets hits sont différents
                {
                    alreadyHit = alreadyHit && otherFight.CanOnlyHitOneTimeThisObject();
                }

                playerAlreadyHitReceive = alreadyHit;
            }
        }
        else
        {
            hitOneTimePerTarget = onlyHitOneTimePerTarget;
            alreadyHit          = onlyHitOneTimePerTarget && targetHit.Contains(otherFight);
        }

        // Shielding: a target farther from the attacker on the same side as a blocked target is
        // skipped. Example: attacker at x=0, blocked target at x=2, new target at x=5 gives equal
        // signs and 5 > 2, so it counts as already hit; a target at x=-3 is still hit.
        if (!alreadyHit && lastProtected.Count > 0 && attachedGameObject && otherFight && hitOneTimePerTarget &&
            !playerAlreadyHitReceive)
        {
            var diffFightCompX = (otherFight.transform.position.x - attachedGameObject.transform.position.x);
            foreach (var lastProtectedTransform in lastProtected)
            {
                if (!lastProtectedTransform)
                {
                    continue;
                }

                var diffProtectX = (lastProtectedTransform.transform.position.x -
                                    attachedGameObject.transform.position.x);
                if (Mathf.Sign(diffProtectX) == Mathf.Sign(diffFightCompX) &&
                    Mathf.Abs(diffFightCompX) > Mathf.Abs(diffProtectX))
                {
                    alreadyHit = true;
                    break;
                }
            }
        }

        return alreadyHit;
    }

    /// <summary>
    /// Builds a push with zero damage and zero stun. Each axis takes the sign of the
    /// attacker-to-target offset, the y offset including the target collider's offset, times the
    /// current force component; a target at dx=-1 with force (10,4) and above the attacker gets
    /// (-10,4).
    /// </summary>
    private void HitFromAlly(Transform other, Collider2D receiverCol, FightComponent otherFight, Action additionnalAction)
    {
        var receiverColBox = other.GetComponent<Collider2D>();
        if (otherFight && FightComp && attachedGameObject)
        {
            var uForce = new Vector2(
                Mathf.Sign(other.transform.position.x - attachedGameObject.transform.position.x) *
                FightComp.GetCurrentForceValue().x,
                Mathf.Sign(other.transform.position.y + receiverColBox.offset.y - attachedGameObject.transform.position.y) *
                FightComp.GetCurrentForceValue().y);
            var xDiff = other.transform.position.x - transform.position.x;

            var localFightColliderInfo =
                new FightColliderInfo(false, false,false, transform, false);
            var localAttackValues =
                new AttackValues(0, 0, uForce, xDiff, receiverCol, FightComp, powerUpDamage);

            otherFight.ReceiveForceByAlly(localFightColliderInfo, localAttackValues,
                true, true);
            if (additionnalAction != null)
            {
                additionnalAction();
            }

            // The pushed player counts as hit, so the one-hit rules apply to pushes too.
            targetHit.Add(otherFight);
        }
    }

    private bool AttackEnemy(FightComponent otherFight)
    {
        return otherFight.CustomBehavior && !otherFight.CustomBehavior.GetIsPlayer() &&
               !otherFight.CustomBehavior.GetIsControlled();
    }

    private void NormalHit(Transform other, bool fromTriggerStay, Collider2D receiverCol, FightComponent otherFight,
        Action additionnalAction)
    {
        // The receiver must accept damage and pass both target filters; players-only accepts
        // player or controlled controllers.
        var isReceiverValide =
            (otherFight && otherFight.CanReceiveDamages && attachedGameObject &&
             (!attackOnlyEnemies || AttackEnemy(otherFight)) &&
             (!attackOnlyPlayers || (otherFight.Controller2D && (otherFight.Controller2D.isPlayer || otherFight.Controller2D.isControlled))));
        
        // An attacker without a controller skips the PVP check.
        var receiverCanReceiveDamages =
            isReceiverValide &&
            (FightComp.Controller2D == null || FightComp.Controller2D.CanPVPHitThisController(otherFight.Controller2D));
        if (isReceiverValide && receiverCanReceiveDamages)
        {
            var uForce = GetAttackForce(other);
            var xDiff = other.transform.position.x - transform.position.x;
            var damageValue = GetDamageValue();
            var stunValue = GetStunValue();
            fightColliderInfo.Set(attackOnlyEnemies, attackOnlyPlayers, fromTriggerStay, transform, generatePowerup);
            attackValues.Set(damageValue, stunValue, uForce, xDiff, receiverCol, FightComp, powerUpDamage, overrideSoundEvt);
            // The attacker's additional action, such as the receiver FX, runs after the damage
            // call whatever its result.
            var receiveHitInfo = otherFight.ReceivedDamage(fightColliderInfo, attackValues,true, true);
            if (additionnalAction != null)
            {
                additionnalAction();
            }

            AfterHit(other, fromTriggerStay, otherFight, receiveHitInfo);
        }
    }

    /// <summary>
    /// Only a hit the receiver reports as done is recorded; stay hits do not raise the touch
    /// counter, so they neither add dilution nor increase it.
    /// </summary>
    private void AfterHit(Transform other, bool fromTriggerStay, FightComponent otherFight,
        FightComponent.HitDoneInfo hitInfo)
    {
        if (hitInfo.hitDone)
        {
            if (!fromTriggerStay)
            {
                touchCountSinceLastEnable++;
            }

            targetHit.Add(otherFight);

            // A blocked hit stores the receiver as a shield for AlreadyHit.
            if (hitInfo.hitBlocked)
            {
                lastProtected.Add(other.transform);
            }
        }
    }

    /// <summary>
    /// Dilution mixes half the damage with half of damage/(count+1): with 20 damage, count 0 gives
    /// 20, count 1 gives 15, count 3 gives 12.5, and later hits tend toward 10.
    /// </summary>
    private float GetDamageValue()
    {
        var damageValue = overrideDamageValue != -1
            ? overrideDamageValue
            : FightComp
                ? FightComp.GetCurrentAttackValue()
                : 0;

        if (damageDilution)
        {
            damageValue = 0.5f * damageValue + (damageValue / (touchCountSinceLastEnable + 1)) * 0.5f;
        }

        return damageValue;
    }

    /// <summary>
    /// With no FightComp the stun is 0 even when an override is set.
    /// </summary>
    private float GetStunValue()
    {
        return FightComp
            ? overrideStunValue > 0
                ? overrideStunValue
                : FightComp.GetCurrentStunValue()
            : 0;
    }

    /// <summary>
    /// Builds the push on the receiver. In absolute mode the x part is flipped to point from the
    /// attached object toward the target. Otherwise the unit direction, from this transform or from
    /// the attached object, is scaled by the x force and the current y force is added on top.
    /// </summary>
    private Vector2 GetAttackForce(Transform other)
    {
        var uForce = Vector2.zero;
        if (overrideForceValue == Vector2.zero)
        {
            if (FightComp)
            {
                if (absoluteHitForce)
                {
                    uForce = FightComp.GetCurrentForceValue();
                    uForce.x *= Mathf.Sign((other.transform.position - attachedGameObject.transform.position).x);
                }
                else
                {
                    if (forceFromThisTransform)
                    {
                        uForce = (other.transform.position - transform.position).normalized *
                                 FightComp.GetCurrentForceValue().x;
                    }
                    else
                    {
                        uForce = (other.transform.position - attachedGameObject.transform.position).normalized *
                                 FightComp.GetCurrentForceValue().x;
                    }

                    uForce.y += FightComp.GetCurrentForceValue().y;
                }
            }
        }
        else
        {
            if (absoluteHitForce)
            {
                uForce = overrideForceValue;
                uForce.x *= Mathf.Sign((other.transform.position - attachedGameObject.transform.position).x);
            }
            else
            {
                if (forceFromThisTransform)
                {
                    uForce = (other.transform.position - transform.position).normalized * overrideForceValue.x;
                }
                else
                {
                    uForce = (other.transform.position - attachedGameObject.transform.position).normalized * overrideForceValue.x;
                }

                if (FightComp)
                {
                    uForce.y += FightComp.GetCurrentForceValue().y;
                }
            }
        }

        // The random extra is added along the sign already there; Mathf.Sign returns 1 for zero,
        // so a zero component gets pushed positive. This line needs FightComp, which every caller
        // has already checked.
        if (FightComp.CurrentAttack != null)
        {
            uForce.x += Mathf.Sign(uForce.x) *
                        UnityEngine.Random.Range(FightComp.CurrentAttack.addForceRandomX.x,
                            FightComp.CurrentAttack.addForceRandomX.y);
            uForce.y += Mathf.Sign(uForce.y) *
                        UnityEngine.Random.Range(FightComp.CurrentAttack.addForceRandomY.x,
                            FightComp.CurrentAttack.addForceRandomY.y);
        }

        // Same half-plus-half formula as damage dilution, applied to both axes.
        if (forceDilution)
        {
            uForce = 0.5f * uForce + (uForce / (touchCountSinceLastEnable + 1)) * 0.5f;
        }

        return uForce;
    }

    /// <summary>
    /// Clears every piece of per-window state; called on enable and may be called by other code to
    /// open a new hit window.
    /// </summary>
    public void ResetFightCollider()
    {
        touchCountSinceLastEnable = 0;
        targetHit.Clear();
        lastProtected.Clear();
        inTrigger.Clear();
    }

    public bool AtLeastOneHit()
    {
        return targetHit.Count > 0;
    }

    /// <summary>
    /// Describes how the hit was made, handed to the receiver with each hit.
    /// </summary>
    public class FightColliderInfo
    {
        public bool attackOnlyEnemies;
        public bool attackOnlyPlayers;
        public bool fromOnTriggerStayEvent;
        public Transform colliderTransform;
        public bool generatePowerup;

        public FightColliderInfo()
        {
        }

        public FightColliderInfo(bool attackOnlyEnemies, bool attackOnlyPlayers, bool fromOnTriggerStayEvent,
            Transform colliderTransform, bool generatePowerup)
        {
            this.attackOnlyEnemies = attackOnlyEnemies;
            this.attackOnlyPlayers = attackOnlyPlayers;
            this.fromOnTriggerStayEvent = fromOnTriggerStayEvent;
            this.colliderTransform = colliderTransform;
            this.generatePowerup = generatePowerup;
        }

        public void Set(bool attackOnlyEnemies, bool attackOnlyPlayers, bool fromOnTriggerStayEvent,
            Transform colliderTransform, bool generatePowerup)
        {
            this.attackOnlyEnemies = attackOnlyEnemies;
            this.attackOnlyPlayers = attackOnlyPlayers;
            this.fromOnTriggerStayEvent = fromOnTriggerStayEvent;
            this.colliderTransform = colliderTransform;
            this.generatePowerup = generatePowerup;
        }
    }

    /// <summary>
    /// Damage, stun, force and attacker data handed to the receiver with each hit.
    /// </summary>
    public class AttackValues
    {
        public float damage;
        public float stun;
        public Vector2 force;
        /// <summary>
        /// Target x minus this collider's x, not the attached object's.
        /// </summary>
        public float xDiffAttackerToVictim;
        public Collider2D receiverCollider;
        public FightComponent attackerFightComponent;
        public string overrideSoundEvt;
        public bool powerUpDamage;
        public string overrideHitFx;

        public AttackValues()
        {
        }

        public AttackValues(float damage, float stun, Vector2 force, float xDiffAttackerToVictim,
            Collider2D receiverCollider, FightComponent attackerFightComponent, bool powerUpDamage,
            string overrideSoundEvt = "", string overrideHitFx = "")
        {
            this.damage = damage;
            this.stun = stun;
            this.force = force;
            this.xDiffAttackerToVictim = xDiffAttackerToVictim;
            this.receiverCollider = receiverCollider;
            this.attackerFightComponent = attackerFightComponent;
            this.overrideSoundEvt = overrideSoundEvt;
            this.powerUpDamage = powerUpDamage;
            this.overrideHitFx = overrideHitFx;
        }

        public void Set(float damage, float stun, Vector2 force, float xDiffAttackerToVictim,
            Collider2D receiverCollider, FightComponent attackerFightComponent, bool powerUpDamage,
            string overrideSoundEvt = "", string overrideHitFx = "")
        {
            this.damage = damage;
            this.stun = stun;
            this.force = force;
            this.xDiffAttackerToVictim = xDiffAttackerToVictim;
            this.receiverCollider = receiverCollider;
            this.attackerFightComponent = attackerFightComponent;
            this.overrideSoundEvt = overrideSoundEvt;
            this.powerUpDamage = powerUpDamage;
            this.overrideHitFx = overrideHitFx;
        }
    }

    /// <summary>
    /// Time.deltaTime reads the fixed step inside FixedUpdate. Once the cooldown runs out it is
    /// reloaded, and every registered collider still enabled, active and touching is hit again;
    /// with 0.33 and a 0.02 step that happens about every 17 steps.
    /// </summary>
    private void FixedUpdate()
    {
        if (onTriggerStay)
        {
            if (currentCD > 0)
            {
                currentCD -= Time.deltaTime;
            }
            else
            {
                currentCD = stayCooldown;

                for (var i = 0; i < inTrigger.Count; i++)
                {
                    // Entries are removed while the loop runs, and i is stepped back so the
                    // element shifted into place is not skipped; a disabled own collider empties
                    // the list.
                    if (!inTrigger[i] || !inTrigger[i].enabled ||
                        !inTrigger[i].gameObject.activeInHierarchy ||
                        !myCol.enabled || !myCol.IsTouching(inTrigger[i]))
                    {
                        inTrigger.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        FakeOnTriggerStay2D(inTrigger[i]);
                    }
                }
            }
        }
    }
}
