/*
 * Fills activation callbacks that return the referenced GameObject, or a Custom2DController's
 * GameObject, to PrefabPool. The callbacks are set before base.OnEnable is called.
 */
using System;
using UnityEngine;

[AddComponentMenu("Activable/DestroyActivable")]
public class DestroyActivable : ReferenceActivable
{
    static readonly Type[] compatibleTypes = new[] { typeof(GameObject), typeof(Reference), typeof(Custom2DController) };
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    public override void OnEnable()
    {
        activationCallbacks[typeof(GameObject)] = (activated, reference) => DoDestroy(activated, (GameObject)reference);
        activationCallbacks[typeof(Custom2DController)] = (activated, reference) => DoDestroy(activated, ((Custom2DController)reference).gameObject);
        
        base.OnEnable();
    }

    /// <summary>
    /// The activated flag is not read, so both activation states release the object.
    /// </summary>
    void DoDestroy(bool activated, GameObject toRelease)
    {
        PrefabPool.Release(toRelease);
    }
}
