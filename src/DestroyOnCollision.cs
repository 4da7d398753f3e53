/*
 * Turns contacts into damage on the Destructible. Trigger and non-trigger contacts are chosen by
 * the collisionType flags and pass tag and exclude filters. ManageCollision then checks the layer
 * or destroyer match and picks a damage value. Damage comes from a FightCollider in the other
 * object's children, or else from a DamageTrigger aimed at this layer. Without either, the contact
 * is refused or uses baseDamage, depending on needFightColOrDamageTrigger. After a hit, and after
 * each enable, Update waits out the cooldown. It then turns the collider off for one frame and
 * back on, so Unity can report enter events again for colliders still touching it.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Destructible))]
public class DestroyOnCollision : MonoBehaviour
{
    /// <summary>
    /// Flags can be combined; with both bits set, both callbacks accept contacts.
    /// </summary>
    [Flags]
    public enum CollisionType { Trigger = 1 << 0, NonTrigger = 1 << 1 }

    public Collider2D destroyer;

    [BitMask]
    public CollisionType collisionType;
    public LayerMask collisionLayer;

    public bool onlyTag;
    public string tagToTest;

    protected Destructible destructible;

    public float cooldown = 0.5f;
    public bool needFightColOrDamageTrigger = true;
    public float baseDamage = 1;
    public List<GameObject> excludeList = new List<GameObject>();

    /// <summary>
    /// Fetched in Start; the toggle cycle in Update uses this collider.
    /// </summary>
    Collider2D myCol;
    float lastHitTime;
    /// <summary>
    /// Cleared by each accepted hit and by OnEnable; set once the off-frame of the toggle has been
    /// done.
    /// </summary>
    bool didReset;
    bool nextNeedReactivate;

    public void Start()
    {
        destructible = GetComponent<Destructible>();
        myCol = GetComponent<Collider2D>();
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if ((collisionType & CollisionType.NonTrigger) == 0)
            return;

        if (onlyTag && !other.transform.CompareTag(tagToTest))
            return;

        if (excludeList.ContainsCustom(other.gameObject))
            return;

        ManageCollision(other.collider);
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if ((collisionType & CollisionType.Trigger) == 0)
            return;

        if (onlyTag && !other.CompareTag(tagToTest))
            return;

        if (excludeList.ContainsCustom(other.gameObject))
            return;

        ManageCollision(other);
    }

    protected void Update()
    {
        // Nothing happens until cooldown seconds have passed since the last hit or enable.
        if (Time.time - lastHitTime <= cooldown)
            return;

        // Second frame of the toggle: restores the collider turned off on the previous frame.
        if (nextNeedReactivate)
        {
            nextNeedReactivate = false;
            myCol.enabled = true;
        }

        if (myCol && !didReset)
        {
            didReset = true;
            myCol.enabled = false;
            nextNeedReactivate = true;
        }
    }

    protected bool ManageCollision(Collider2D other)
    {
        if (!IsColliderValid(other))
            return false;

        float damage = baseDamage;

        damage = AtLeastOneDamageScript(other);
        // -1 is the marker from AtLeastOneDamageScript for "no FightCollider or matching
        // DamageTrigger found".
        if (damage == -1)
        {
            if (needFightColOrDamageTrigger)
                return false;

            damage = baseDamage;
        }

        var parent = other.GetComponentInParent<FightComponent>();
        // A FightComponent's attack value replaces the damage only when the damage equals
        // baseDamage and the attack value is nonzero. With baseDamage 1, a FightCollider without
        // override and an attack value of 3, the hit deals 3. A DamageTrigger damage of 2 is
        // passed unchanged. The controller goes to Hit for its OnlySandMonk check.
        destructible.Hit(parent && damage == baseDamage ? parent.GetCurrentAttackValue() != 0 ? parent.GetCurrentAttackValue() : damage : damage, parent ? parent.Controller2D : null);

        lastHitTime = Time.time;
        didReset = false;
        return true;
    }

    private float AtLeastOneDamageScript(Collider2D other)
    {
        float damage = -1;
        var fightCol = other.GetComponentInChildren<FightCollider>();

        if (fightCol)
        {
            // An overrideDamageValue of -1 means "use baseDamage".
            damage = fightCol.overrideDamageValue != -1 ? fightCol.overrideDamageValue : baseDamage;
        }
        else
        {
            var trigger = other.GetComponent<DamageTrigger>();
            // The trigger counts only if its layers mask includes this object's layer.
            if (trigger && ((1 << gameObject.layer) & (int)trigger.layers) != 0)
            {
                damage = trigger.damage;
            }
        }
        return damage;
    }

    protected bool IsColliderValid(Collider2D other)
    {
        // Requires this component enabled and the Destructible still alive. The contact must then
        // be the destroyer collider or sit on a layer in collisionLayer.
        return (enabled && destructible && !destructible.wasDestroyed) && ((destroyer != null && other == destroyer) || ((1 << other.gameObject.layer) & (int)collisionLayer) != 0);
    }

    void OnEnable()
    {
        didReset = false;
        // Starting the cooldown here delays the first collider toggle by cooldown seconds after
        // each enable.
        lastHitTime = Time.time;
    }
}
