/*
 * On both activation and deactivation, resets the behavior of each referenced controller, passing
 * goOutOfTransform through as its first option.
 */
using Magic.Helpers;
using System;
using UnityEngine;

[AddComponentMenu("Activable/ResetBehaviorTargetActivable")]
public class ResetBehaviorTargetActivable : ReferenceActivable
{
    public bool goOutOfTransform = true;

    private static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Custom2DController) };
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }
    
    public override void OnEnable()
    {
        activationCallbacks[typeof(Custom2DController)] = (bool activated, UnityEngine.Object reference) => { ResetBehavior(activated, reference as Custom2DController); };
        // A GameObject without a Custom2DController resolves to null, which the check in
        // ResetBehavior skips.
        activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) => { ResetBehavior(activated, (reference as GameObject).GetComponent<Custom2DController>()); };
        
        base.OnEnable();
    }

    private void ResetBehavior(bool activated, Custom2DController reference)
    {
        if (!reference) return;

        reference.ResetBehavior(goOutOfTransform, true, false);
    }
}
