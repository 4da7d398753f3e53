/*
 * Base class for switch conditions. Subclasses report a status through OnConditionChanged, which
 * records it and raises ConditionChangedEvent for the subscribed Switch conditions.
 */
using Magic.Helpers;
using System;
using UnityEngine;

public abstract class SwitchCondition : MonoBehaviour, IAliasedComponent
{
    public string alias;
    public string Alias { get { return this.alias; } }

    public SimpleReference triggerReference;

    public bool LastStatus { get; private set; }

    public event Action<SwitchCondition, bool, bool> ConditionChangedEvent;

    protected void OnConditionChanged(bool newStatus, bool reset = false, GameObject trigger = null)
    {
        // A disabled component reports nothing and keeps its previous LastStatus.
        if (!this.enabled)
        {
            return;
        }

        if (this.triggerReference != null && trigger != null)
        {
            this.triggerReference.AddReference(trigger);
        }

        // A reset pulse is stored as false, so a Switch enabled later reads no lasting status from
        // it.
        this.LastStatus = !reset && newStatus;
        if (this.ConditionChangedEvent != null)
        {
            this.ConditionChangedEvent(this, newStatus, reset);
        }
    }
}
