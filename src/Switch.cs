/*
 * Combines several SwitchConditions with AND, OR or XOR and, when the combined result changes,
 * runs a list of delayed Activate or Deactivate calls on other Activables. Each Condition wrapper
 * subscribes to its trigger in OnEnable and keeps the respectedConditions set up to date. It then
 * compares the combined result with lastStatus to decide whether to fire. Activation runs as a
 * coroutine, and a new activation cancels one still waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

[AddComponentMenu("Activable/Switch")]
public class Switch : Activable
{
    public delegate void ActivatedEventHandler(bool activated);
    public event ActivatedEventHandler Activated;

    public enum LogicalConnector
    {
        AND, OR, XOR
    }

    [Serializable]
    public class Condition
    {
        public bool not;
        public SwitchCondition trigger;

        public Switch sw { get; set; }

        /// <summary>
        /// not inverts the incoming status before the set is updated. Example with OR: a pulse
        /// arrives with reset and the set goes from 0 to 1 entry, so the result becomes true
        /// against lastStatus false and the switch activates. The entry is then removed and
        /// lastStatus recomputed to false, so the next pulse fires again.
        /// </summary>
        public void OnConditionChanged(SwitchCondition condition, bool newStatus, bool reset = false)
        {
            if (this.not)
            {
                newStatus = !newStatus;
            }

            if (newStatus)
            {
                this.sw.respectedConditions.Add(condition);
            }
            else
            {
                this.sw.respectedConditions.Remove(condition);
            }

            bool lastRespected = this.sw.AreConditionsRespected();

            if (lastRespected != this.sw.lastStatus)
            {
                if (lastRespected)
                {
                    this.sw.Activate();
                }
                else
                {
                    this.sw.Deactivate();
                }
            }

            if (reset)// Reset the switch to the way it was set up in the editor
            {
                this.sw.respectedConditions.Remove(condition);
                this.sw.lastStatus = this.sw.AreConditionsRespected();
            }
            else
            {
                this.sw.lastStatus = lastRespected;
            }
        }
    }

    [Serializable]
    public class Activation
    {
        public bool activate;
        public float timeBeforeActivation;
        public Activable activable;
        public bool reverseOnSwitchDeactivate = true;
    }

    public bool toggle;
    public Activation[] activations;
    public LogicalConnector logicalConnector;
    public Condition[] conditions;

    private bool lastStatus;
    private bool lastToggleActivation;
    [HideInInspector]
    [SerializeField]
    private string comment;
    /// <summary>
    /// Holds each respected trigger once, so two Conditions sharing the same trigger count as one
    /// entry.
    /// </summary>
    private readonly HashSet<SwitchCondition> respectedConditions  = new HashSet<SwitchCondition>();

    #region Activation/Deactivation

    public virtual void OnEnable()
    {
        foreach (Condition condition in this.conditions)
        {
            if (condition.trigger == null)
            {
                continue;
            }

            condition.sw = this;
            condition.trigger.ConditionChangedEvent += condition.OnConditionChanged;
            // Feeds the trigger's current status right away, so the switch starts in step with its
            // conditions.
            condition.OnConditionChanged(condition.trigger, condition.trigger.LastStatus);
        }
    }

    public virtual void OnDisable()
    {
        this.respectedConditions.Clear();
        foreach (Condition condition in this.conditions)
        {
            if (condition != null && condition.trigger != null)
            {
                condition.trigger.ConditionChangedEvent -= condition.OnConditionChanged;
            }
        }
    }

    public override void Activate()
    {
        if (!this.gameObject.GetActive())
        {
            return;
        }

        // For a toggle switch every Activate call flips the output: the first call sends true, the
        // second false, and so on. A normal switch always sends true.
        this.lastToggleActivation = !this.lastToggleActivation;
        bool activated = !this.toggle || this.lastToggleActivation;

        // Cancels activations still waiting on their delay, so only the latest call takes effect.
        this.StopAllCoroutines();
        this.StartCoroutine(this.WaitAndActivate(activated));

        // The event fires at once, before any delayed activation has run.
        if (this.Activated != null)
        {
            this.Activated(activated);
        }
    }

    public override void Deactivate()
    {
        if (!this.gameObject.GetActive())
        {
            return;
        }

        // A toggle switch changes only on Activate, so deactivation is ignored.
        if (this.toggle)
        {
            return;
        }

        this.StopAllCoroutines();
        this.StartCoroutine(this.WaitAndActivate(false));

        if (this.Activated != null)
        {
            this.Activated(false);
        }
    }

    protected IEnumerator WaitAndActivate(bool activate)
    {
        foreach (Activation activation in this.activations)
        {
            if (!activation.activable)
            {
                continue;
            }

            // Delays add up in order: with delays of 1 and 2 seconds, the second activable is set
            // about 3 seconds after the call.
            if (activation.timeBeforeActivation > 0)
            {
                yield return new WaitForSeconds(activation.timeBeforeActivation);
            }

            if (activation.reverseOnSwitchDeactivate)
            {
                // Matching values activate and differing ones deactivate, so an entry with
                // activate false acts as the inverse of the switch. Without reversing, the
                // configured value is applied on both edges.
                this.SetActive(activation, activation.activate == activate);
            }
            else
            {
                this.SetActive(activation, activation.activate);
            }
        }
    }

    private void SetActive(Activation activation, bool activate)
    {
        if (activate)
        {
            activation.activable.Activate();
        }
        else
        {
            activation.activable.Deactivate();
        }
    }

    private bool AreConditionsRespected()
    {
        switch (this.logicalConnector)
        {
            case LogicalConnector.AND:
                // AND needs every configured condition respected, for example 3 of 3; XOR needs
                // exactly one.
                return respectedConditions.Count == conditions.Length;
            case LogicalConnector.OR:
                return respectedConditions.Count >= 1;
            case LogicalConnector.XOR:
                return respectedConditions.Count == 1;
        }
        return false;
    }
    #endregion // Activation/Deactivation
}
