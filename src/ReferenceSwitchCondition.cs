/*
 * Base for switch conditions that test a list of Unity objects through per-type callbacks, which
 * subclasses register in OnEnable before calling the base. Callbacks are looked up by each
 * object's runtime type. Reference components are handled here by recursing into their own
 * References with the same all-or-any rule. Update evaluates every reference each frame and calls
 * OnConditionChanged only when the aggregated result flips. OnDisable clears all three callback
 * dictionaries, so subclasses must register theirs again on each enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class ReferenceSwitchCondition : SwitchCondition, IUseReference
{
  public bool triggerOnlyOnce;
  public bool needAllToRespectCondition;

  [ReferenceTooltip]
  public UnityEngine.Object[] references;

  /// <summary>
  /// Last aggregated result; reset on enable so that the first Update finding the condition true
  /// reports a change.
  /// </summary>
  protected bool wasConditionRespected;
  public abstract Type[] CompatibleTypes { get; }

  protected readonly Dictionary<Type, Action<Object>> enableCallback = new Dictionary<Type, Action<Object>>();
  protected readonly Dictionary<Type, Action<Object>> disableCallback = new Dictionary<Type, Action<Object>>();
  protected readonly Dictionary<Type, Func<Object, bool>> respectsConditionCallback = new Dictionary<Type, Func<Object, bool>>();

  public virtual void OnEnable()
  {
    this.wasConditionRespected = false;
    if (this.references.Length == 0)
    {
      // With no references listed, the condition's own GameObject is tested.
      this.references = new Object[] { this.gameObject };
    }
    // These guards keep any Reference callbacks that a subclass registered before calling the
    // base.
    if (!this.enableCallback.ContainsKey(typeof(Reference)))
    {
      this.enableCallback[typeof(Reference)] = this.EnableReference;
    }

    if (!this.disableCallback.ContainsKey(typeof(Reference)))
    {
      this.disableCallback[typeof(Reference)] = this.DisableReference;
    }

    if (!this.respectsConditionCallback.ContainsKey(typeof(Reference)))
    {
      this.respectsConditionCallback[typeof(Reference)] = this.ReferenceRespectsCondition;
    }

    foreach (var obj in this.references)
    {
      this.EnableRef(obj);
    }
  }

  public virtual void OnDisable()
  {
    foreach (var obj in this.references)
    {
      this.DisableRef(obj);
    }

    this.enableCallback.Clear();
    this.disableCallback.Clear();
    this.respectsConditionCallback.Clear();
  }

  public virtual void Update()
  {
    if (!enabled)
    {
      return;
    }

    bool respectCondition;
    if (this.needAllToRespectCondition)
    {
      // For example, with two references where only one passes, the all rule gives false and the
      // any rule gives true.
      respectCondition = this.references.All(this.RespectsCondition);
    }
    else
    {
      respectCondition = this.references.AnyCustom(this.RespectsCondition);
    }

    if (respectCondition != this.wasConditionRespected)
    {
      this.OnConditionChanged(respectCondition, !this.triggerOnlyOnce);
    }
    this.wasConditionRespected = respectCondition;
  }

  private bool RespectsCondition(Object obj)
  {
    // Looks up a callback by the object's runtime type; a type with no callback counts as not
    // respecting the condition. A destroyed object still has its type and goes to its callback;
    // only an unassigned entry has none.
    if (ReferenceEquals(obj, null))
    {
      return false;
    }
    var cb = this.respectsConditionCallback.GetValueInTypeDict(obj.GetType());
    bool res = false;
    if (cb != null)
    {
      res = cb(obj);

    }

    return res;
  }

  private bool ReferenceRespectsCondition(Object obj)
  {
    var referenceComponent = obj as Reference;
    // An empty Reference never satisfies the condition, even under the all rule, where All over
    // nothing would give true.
    if (referenceComponent == null || referenceComponent.References.Count() == 0)
    {
      return false;
    }

    bool res;
    if (this.needAllToRespectCondition)
    {
      res = referenceComponent.References.All(this.RespectsCondition);
    }
    else
    {
      res = referenceComponent.References.Any(this.RespectsCondition);
    }
    return res;
  }

  private void EnableRef(Object obj)
  {
    if (this.enableCallback != null && obj != null)
    {
      var callback = this.enableCallback.GetValueInTypeDict(obj.GetType());
      if (callback != null)
      {
        callback(obj);
      }
    }
  }

  private void DisableRef(Object obj)
  {
    if (this.disableCallback != null && obj != null)
    {
      var callback = this.disableCallback.GetValueInTypeDict(obj.GetType());
      if (callback != null)
      {
        callback(obj);
      }
    }
  }


  private void EnableReference(Object obj)
  {
    var referenceComponent = obj as Reference;
    if (referenceComponent == null)
    {
      return;
    }

    foreach (var enableObj in referenceComponent.References)
    {
      this.EnableRef(enableObj);
    }

    // Objects added to the Reference later are enabled as they arrive; DisableReference removes
    // this subscription.
    referenceComponent.AddEvent += this.EnableRef;
  }

  private void DisableReference(Object obj)
  {
    var referenceComponent = obj as Reference;
    if (referenceComponent == null)
    {
      return;
    }

    referenceComponent.AddEvent -= this.EnableRef;
  }

}
