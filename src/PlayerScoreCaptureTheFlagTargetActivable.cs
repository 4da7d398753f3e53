/*
 * On activation, adds a capture-the-flag score through the global gameplay manager for the
 * controller of each referenced player; deactivation does nothing.
 */
using Magic.Helpers;
using System;
using UnityEngine;

[AddComponentMenu("Activable/PlayerScoreCaptureTheFlagTargetActivable")]
public class PlayerScoreCaptureTheFlagTargetActivable : ReferenceActivable
{
    private static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Custom2DController) };
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    public override void OnEnable()
    {
        // A GameObject without a Custom2DController resolves to null, which Score ignores.
        activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) => { Score(activated, (reference as GameObject).GetComponent<Custom2DController>()); };
        activationCallbacks[typeof(Custom2DController)] = (bool activated, UnityEngine.Object reference) => { Score(activated, reference as Custom2DController); };
        
        base.OnEnable();
    }

    private void Score(bool activated, Custom2DController controller)
    {
        if (controller == null || !activated) return;
        SingletonMagic<GlobalGameplayManager>.singleton.captureTheFlagBehavior.AddScore(controller);
    }
}
