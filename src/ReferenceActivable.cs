/*
 * Base for activables that apply an action to each referenced object. Subclasses fill
 * activationCallbacks and initCallbacks, keyed by type, before calling base.OnEnable, which adds
 * the Reference handlers and initializes every reference. Activate and Deactivate pass each
 * reference to the callback for its type, either all at once or staggered by offsetDelay in a
 * coroutine. A Reference entry expands into its own References, and its AddEvent is hooked so
 * objects added later are initialized too.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ReferenceActivable : Activable, IUseReference
{
    [ReferenceTooltip]
    public UnityEngine.Object[] references;
    [Tooltip("Will wait this time between activations on each object in reference")]
    public float offsetDelay;

    public abstract Type[] CompatibleTypes { get; }
    protected readonly Dictionary<Type, Action<bool, UnityEngine.Object>> activationCallbacks = new Dictionary<Type, Action<bool, UnityEngine.Object>>();
    protected readonly Dictionary<Type, Action<UnityEngine.Object>> initCallbacks = new Dictionary<Type, Action<UnityEngine.Object>>();

    private List<UnityEngine.Object> gameObjectList;

    /// <summary>
    /// With no references set, the component's own GameObject is the only reference; the one-item
    /// list is built once and then reused.
    /// </summary>
    protected IEnumerable<UnityEngine.Object> References
    {
        get
        {
            if (references != null && references.Length > 0) return references;
            if (gameObjectList == null)
                gameObjectList = new List<UnityEngine.Object>() { this.gameObject };
            return gameObjectList;
        }
    }

    public virtual void OnEnable()
    {
        // The ContainsKey checks keep any Reference handler that a subclass registered first.
        if (!activationCallbacks.ContainsKey(typeof(Reference))) activationCallbacks[typeof(Reference)] = ActivateReference;
        // Unsubscribing before subscribing keeps Initialize attached only once when OnEnable runs
        // again.
        if (!initCallbacks.ContainsKey(typeof(Reference))) initCallbacks[typeof(Reference)] = (reference) => { (reference as Reference).AddEvent -= Initialize; (reference as Reference).AddEvent += Initialize; };
        foreach (UnityEngine.Object reference in References)
            Initialize(reference);
    }

    public override void Activate()
    {
        ActivateReferences(true, References);
    }

    public override void Deactivate()
    {
        ActivateReferences(false, References);
    }

    private void ActivateReferences(bool activated, IEnumerable<UnityEngine.Object> refList)
    {
        if (offsetDelay <= 0) NoDelayActivateReferences(activated, refList);
        else StartCoroutine(DelayedActivateReferences(activated, refList));
    }

    private void NoDelayActivateReferences(bool activated, IEnumerable<UnityEngine.Object> refList)
    {
        foreach (UnityEngine.Object reference in refList)
        {
            if (!reference) continue;
            Action<bool, UnityEngine.Object> callback = MagicUtility.GetValueInTypeDict(activationCallbacks, reference.GetType());
            // Objects whose type has no callback are skipped.
            if (callback != null) callback(activated, reference);
        }
    }

    private IEnumerator DelayedActivateReferences(bool activated, IEnumerable<UnityEngine.Object> refList)
    {
        foreach(UnityEngine.Object reference in refList)
        {
            if (reference)
            {
                Action<bool, UnityEngine.Object> callback = MagicUtility.GetValueInTypeDict(activationCallbacks, reference.GetType());
                if (callback != null) callback(activated, reference);
            }
            // The wait follows every entry, including null ones, so with offsetDelay 0.5 the third
            // entry is handled 1 second after the first.
            yield return new WaitForSeconds(offsetDelay);
        }
    }

    private void ActivateReference(bool activated, UnityEngine.Object reference)
    {
        Reference r = reference as Reference;
        if (r == null) return;
        // Nested references go back through ActivateReferences, so offsetDelay applies inside them
        // too.
        ActivateReferences(activated, r.References);
    }

    private void Initialize(UnityEngine.Object reference)
    {
        if (!reference) return;
        Action<UnityEngine.Object> callback = MagicUtility.GetValueInTypeDict(initCallbacks, reference.GetType());
        if (callback != null) callback(reference);
    }
}
