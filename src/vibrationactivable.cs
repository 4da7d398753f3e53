/*
 * An activable that starts or stops controller vibration on the referenced player's input. It
 * accepts GameObject, Reference or Custom2DController references. On enable it registers callbacks
 * for GameObject and Custom2DController before the base class's OnEnable runs. Activation passes
 * vibrationValue and duration to Vibration.StartVibration, and deactivation stops vibration on the
 * same input.
 */
using System;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;

[AddComponentMenu("Activable/VibrationActivable")]
public class VibrationActivable : ReferenceActivable
{
    private static readonly Type[] compatibleTypes = new Type[]
    {
        typeof (GameObject),
        typeof (Reference),
        typeof (Custom2DController)
    };

    [CustomToolTip("You should put a PlayersReference in reference", 20)]
    [Tooltip("Vibration total duration")]
    public float duration = 1f;

    public override Type[] CompatibleTypes
    {
        get
        {
            return compatibleTypes;
        }
    }

    [Tooltip("Will multiply all movement by this value")]
    public float vibrationValue = 1f;

    public override void OnEnable()
    {
        // Both callbacks are stored before base.OnEnable() runs, so the table already holds them
        // when the base enable logic starts.
        activationCallbacks[typeof (GameObject)] =
            delegate (bool activated, UnityEngine.Object reference)
            {
                // For a GameObject reference, the Custom2DController is looked up on that object
                // itself with GetComponent.
                ActivateVibration(activated, ((GameObject) reference).GetComponent<Custom2DController>());
            };
        activationCallbacks[typeof (Custom2DController)] =
            delegate (bool activated, UnityEngine.Object reference)
            {
                ActivateVibration(activated, (Custom2DController) reference);
            };
        base.OnEnable();
    }

    private void ActivateVibration(bool activated, Custom2DController reference)
    {
        if (activated)
        {
            // The last argument is passed as false for every vibration started here.
            Vibration.StartVibration(vibrationValue, duration, reference.PlayerInput, false);
        }
        else
        {
            Vibration.StopVibration(reference.PlayerInput);
        }
    }
}
