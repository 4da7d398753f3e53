/*
 * Turns trigger and collision contacts into hits on FightComponents. Each contact is filtered by
 * layer mask and attacker state, and the hit FightComponent is found on the contact or its
 * parents, or else through a DamageReceiver. AlreadyHit then decides whether that target must be
 * skipped since the last enable. Tagged contacts from a player or controlled attacker go to
 * HitFromAlly, which sends force only. All others go to NormalHit, which sends damage, stun and
 * force, and AfterHit records landed hits. targetHit, lastProtected and touchCountSinceLastEnable
 * hold this per-activation state, and ResetFightCollider clears them on each enable.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using System;
using static FightCollider;
using static FightComponent;

public class CheapFightCollider : MonoBehaviour
{
    public delegate void OnTriggerEnter(Collider2D ground);
    /// <summary>
    /// Raised for every trigger contact that passes the filter, ground included, after any hit has
    /// been applied.
    /// </summary>
    public event OnTriggerEnter OnTriggerEnterEvent;

    [Header("Links")]
    [Tooltip("The gameobject that have a fightComponent linked to this collider. This is requiered to work but sometimes it's linked in runtime")]
    public GameObject attachedGameObject;

    [Header("Targets")]
    public bool attackOnlyEnemies;
    public bool attackOnlyPlayers;
    public LayerMask shouldNotHitMask;

    [Header("Hit Behavior")]
    public bool damageDilution;
    public bool forceDilution;
    public bool absoluteHitForce = true;
    public bool onlyHitOneTimePerTarget = true;
    public bool generatePowerup = true;

    [Header("Override")]
    public float overrideDamageValue = -1;
    public Vector2 overrideForceValue = Vector2.zero;

    List<FightComponent> targetHit = new List<FightComponent>();
    List<Transform> lastProtected = new List<Transform>();
    [NonSerialized, HideInInspector]
    public int touchCountSinceLastEnable = 1;
    public FightComponent fightComp
    {
        get; set;
    }

    FightColliderInfo fightColliderInfo = new FightColliderInfo();
    /// <summary>
    /// Reused by NormalHit for every hit instead of being allocated each time. HitFromAlly builds
    /// its own instances.
    /// </summary>
    AttackValues attackValues = new AttackValues();

    private void Start()
    {
        if(attachedGameObject)
        {
            // If attachedGameObject is unset, fightComp stays null and every contact is ignored
            // until fightComp is assigned.
            fightComp = attachedGameObject.GetComponent<FightComponent>();
        }
    }
    void OnEnable()
    {
        ResetFightCollider();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // A layer set in shouldNotHitMask is skipped. So are contacts while the attacking player's
        // Animator speed is zero or less.
        if (!enabled || (shouldNotHitMask & (1<<other.gameObject.layer)) ==(1<<other.gameObject.layer) || !fightComp || !fightComp.CustomBehavior || fightComp.Controller2D && fightComp.Controller2D.PlayerController && fightComp.Controller2D.PlayerController.Animator.speed <= 0)
        {
            return;
        }
        if (other.gameObject.layer != fightComp.CustomBehavior.groundLayer)
        {
            ApplyCollision(other.transform, other);
        }
        if (OnTriggerEnterEvent != null)
        {
            OnTriggerEnterEvent(other);
        }
    }
    void OnCollisionEnter2D(Collision2D other)
    {
        if (!enabled || (shouldNotHitMask & (1 << other.gameObject.layer)) == (1 << other.gameObject.layer) || !fightComp || !fightComp.CustomBehavior)
        {
            return;
        }
        if (other.gameObject.layer != fightComp.CustomBehavior.groundLayer)
        {
            // Physical collisions pass no receiver collider, so receiverCollider is null in the
            // AttackValues built from them.
            ApplyCollision(other.transform, null);
        }
    }
    void ApplyCollision(Transform other, Collider2D receiverCol, bool fromTriggerStay = false)
    {
        if(fightComp == null)
        {
            return;
        }
        Action additionnalAction = null;
        FightComponent otherFight = other.GetComponentInParent<FightComponent>();
        if (!otherFight)
        {
            // Fallback when there is no FightComponent: a DamageReceiver forwards the hit to its
            // own fightComp only if its shouldBeHitBy mask contains this collider's layer. Its
            // extra fx spawns only after the hit is sent.
            DamageReceiver dmgR = other.GetComponent<DamageReceiver>();
            if (dmgR && (dmgR.shouldBeHitBy & (1 << gameObject.layer)) != 0)
            {
                otherFight = dmgR.fightComp;

                additionnalAction += () =>
                {
                    dmgR.SpawnFxOnMe();
                };
            }
        }
        bool alreadyHit = AlreadyHit(otherFight);
        if (otherFight && !alreadyHit && otherFight != fightComp)
        {
            if (!fromTriggerStay && other.gameObject.CompareTag("PlayerReceiveHitForceByOtherPlayers") && fightComp.Controller2D && (fightComp.Controller2D.isPlayer || fightComp.Controller2D.isControlled))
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
    /// Returns true when the target must be skipped. The first rule: the target is already in
    /// targetHit and onlyHitOneTimePerTarget is set. The second: a player attack flagged
    /// OnlyHitOneTime has already hit something, unless the target is neither player nor controlled
    /// and CanOnlyHitOneTimeThisObject returns false. The third: the target stands behind one that
    /// blocked, on the same x side and farther away.
    /// </summary>
    bool AlreadyHit(FightComponent otherFight)
    {
        bool result = false;
        bool ordinaryAttack = false;
        bool playerAttack = false;
        ordinaryAttack = onlyHitOneTimePerTarget;
        result = onlyHitOneTimePerTarget && targetHit.Contains(otherFight);

        if (!result && fightComp.CustomBehavior.GetIsPlayer() && (fightComp.CurrentAttack as PlayerAttack).OnlyHitOneTime)
        {
            result = targetHit.Count > 0;
            if (otherFight && !otherFight.CustomBehavior.GetIsPlayerOrControlled())
            {
                result = result && otherFight.CanOnlyHitOneTimeThisObject();
            }
            playerAttack = result;
        }
        if (!result && lastProtected.Count > 0 && attachedGameObject && otherFight && ordinaryAttack && !playerAttack)
        {
            float otherDist = otherFight.transform.position.x - attachedGameObject.transform.position.x;
            foreach (Transform t in lastProtected)
            {
                if (!t)
                    continue;

                float prevDist = t.transform.position.x - attachedGameObject.transform.position.x;
                // Example: attacker at x 0, blocker at x 2, new target at x 5. The signs match and
                // 5 > 2, so the blocker shields it. A target at x -5 is still hit.
                if (Mathf.Sign(prevDist) == Mathf.Sign(otherDist) && Mathf.Abs(otherDist) > Mathf.Abs(prevDist))
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    void HitFromAlly(Transform other, Collider2D receiverCol, FightComponent otherFight, Action additionnalAction)
    {
        Collider2D otherCol = other.GetComponent<Collider2D>();
        if (otherFight && fightComp && attachedGameObject)
        {
            // Keeps the attacker's force magnitudes but points the force away from the attacker,
            // with y measured from the receiver's transform plus its collider offset. An ally left
            // of and above the attacker is pushed by (-fx, +fy).
            Vector2 attackForceModified = new Vector2(Mathf.Sign(other.transform.position.x - attachedGameObject.transform.position.x) * fightComp.GetCurrentForceValue().x,
                Mathf.Sign(other.transform.position.y + otherCol.offset.y- attachedGameObject.transform.position.y) * fightComp.GetCurrentForceValue().y);
            float AttackDirection = other.transform.position.x - transform.position.x;

            FightColliderInfo infoBuffer = new FightColliderInfo(false, false, false, transform, false);
            // Zero damage and zero stun, so the ally only receives the push. It is then recorded
            // in targetHit and pushed once per activation.
            AttackValues attackValues = new AttackValues(0, 0, attackForceModified, AttackDirection, receiverCol, fightComp, false, string.Empty, string.Empty);
            otherFight.ReceiveForceByAlly(infoBuffer, attackValues, true, true);
            if (additionnalAction != null)
            {
                additionnalAction();
            }

            targetHit.Add(otherFight);
        }
    }
    void NormalHit(Transform other, bool fromTriggerStay, Collider2D receiverCol, FightComponent otherFight, Action additionnalAction)
    {
        // attackOnlyEnemies requires a target controller that is neither player nor controlled,
        // and attackOnlyPlayers requires one that is. A target without Controller2D fails either
        // filter.
        bool CanBeHit = otherFight && otherFight.CanReceiveDamages && attachedGameObject
            && (!attackOnlyEnemies || (otherFight.Controller2D && !otherFight.Controller2D.isPlayer &&!otherFight.Controller2D.isControlled))
            && (!attackOnlyPlayers || (otherFight.Controller2D && (otherFight.Controller2D.isPlayer || otherFight.Controller2D.isControlled)));
        bool CanHitEnemy = CanBeHit &&
        (!fightComp.Controller2D || fightComp.Controller2D.CanPVPHitThisController(otherFight.Controller2D));
        if (CanBeHit && CanHitEnemy)
        {
            Vector2 attackForce = GetAttackForce(other);
            float AttackDirection = other.transform.position.x - transform.position.x;
            float attackValue = GetDamageValue();
            float stunValue = GetStunValue();

            fightColliderInfo.Set(attackOnlyEnemies, attackOnlyPlayers, fromTriggerStay, transform, generatePowerup);
            attackValues.Set(attackValue, stunValue, attackForce, AttackDirection, receiverCol, fightComp, false, string.Empty, string.Empty); 

            FightComponent.HitDoneInfo hitInfo = otherFight.ReceivedDamage(fightColliderInfo, attackValues, true, true);

            if (additionnalAction != null)
            {
                additionnalAction();
            }

            AfterHit(other, fromTriggerStay, otherFight, hitInfo);
        }
    }
    void AfterHit(Transform other, bool fromTriggerStay, FightComponent otherFight, FightComponent.HitDoneInfo hitInfo)
    {
        if (hitInfo.hitDone)
        {
            // Trigger-stay hits leave the dilution count alone, but every landed hit is recorded
            // so it is not repeated.
            if (!fromTriggerStay)
            {
                touchCountSinceLastEnable++;
            }
            targetHit.Add(otherFight);
            if (hitInfo.hitBlocked)
            {
                // A blocked hit turns this target into a shield for the targets behind it in
                // AlreadyHit.
                lastProtected.Add(other.transform);
            }
        }
    }

    float GetDamageValue()
    {
        // A value of -1 means no override. Without fightComp the base damage is 0.
        float attackValue = overrideDamageValue != -1 ? overrideDamageValue : (fightComp ? fightComp.GetCurrentAttackValue() : 0);
        if (damageDilution)
        {
            // Half the damage is kept and the other half is divided by the touch count plus one.
            // For 10 damage this gives 10 at count 0, 7.5 at count 1 and 6.25 at count 3.
            attackValue = (0.5f * attackValue) + (attackValue / (touchCountSinceLastEnable + 1) * 0.5f);
        }
        return attackValue;
    }
    float GetStunValue()
    {
        if(fightComp)
        return fightComp.GetCurrentStunValue();
        return 0;
    }
    Vector2 GetAttackForce(Transform other)
    {
        Vector2 attackForce = Vector2.zero;
        if (overrideForceValue == Vector2.zero && fightComp)
        {
            if (absoluteHitForce)
            {
                attackForce = fightComp.GetCurrentForceValue();
                // Absolute mode keeps the configured force and only flips x toward the target's
                // side. Mathf.Sign returns 1 for 0, so a target at the same x is pushed toward
                // positive x.
                attackForce.x *= Mathf.Sign((other.transform.position- attachedGameObject.transform.position).x);
            }
            else
            {
                // Relative mode scales the unit direction to the target by the x force, then adds
                // the y force upward.
                attackForce = (other.transform.position - attachedGameObject.transform.position).normalized * fightComp.GetCurrentForceValue().x;
                attackForce.y += fightComp.GetCurrentForceValue().y;
            }
        }
        else
        {
            if (absoluteHitForce)
            {
                attackForce = overrideForceValue;
                attackForce.x *= Mathf.Sign((other.transform.position - attachedGameObject.transform.position).x);
            }
            else
            {
                attackForce = (other.transform.position - attachedGameObject.transform.position).normalized * overrideForceValue.x;
                if (fightComp)
                {
                    attackForce.y += fightComp.GetCurrentForceValue().y;
                }
            }
        }
        if(fightComp.CurrentAttack != null)
        {
            // The random extra is added along each component's current sign.
            attackForce.x += Mathf.Sign(attackForce.x) * UnityEngine.Random.Range(fightComp.CurrentAttack.addForceRandomX.x, fightComp.CurrentAttack.addForceRandomX.y);
            attackForce.y += Mathf.Sign(attackForce.y) * UnityEngine.Random.Range(fightComp.CurrentAttack.addForceRandomY.x, fightComp.CurrentAttack.addForceRandomY.y);
        }

        if (forceDilution)
        {
            // The same dilution as damage, applied to both components.
            attackForce = (0.5f * attackForce) + (attackForce / (float)(touchCountSinceLastEnable + 1) * 0.5f);
        }

        return attackForce;
    }

    public void ResetFightCollider()
    {
        touchCountSinceLastEnable = 0;
        targetHit.Clear();
        lastProtected.Clear();
    }
}
