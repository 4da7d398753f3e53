/*
 * Spins referenced transforms by rotationSpeed degrees per second while active, starting one
 * endless coroutine per transform on activation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotationActivable : ReferenceActivable
{
    [Tooltip("in degrees per second")]
    public Vector3 rotationSpeed = new Vector3(0, 0, 10);
    
    private static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Transform) };
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    public override void OnEnable()
    {
        activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) => { ActivateTransform(activated, (reference as GameObject).transform); };
        activationCallbacks[typeof(Transform)] = (bool activated, UnityEngine.Object reference) => { ActivateTransform(activated, reference as Transform); };
        
        base.OnEnable();
    }

    private void ActivateTransform(bool activated, Transform toRotate)
    {
        if(activated)
        {
            StartCoroutine(RotateOverTime(toRotate));
        }
        else
        {
            // Deactivation stops every coroutine on this component, so all referenced transforms
            // stop together.
            StopAllCoroutines();
        }
    }

    private IEnumerator RotateOverTime(Transform toRotate)
    {
        while(true)
        {
            // The Euler step is scaled by frame time; with the default (0,0,10), a 0.02 s frame
            // adds 0.2 degrees around z.
            toRotate.eulerAngles += Time.deltaTime * rotationSpeed;
            yield return null;
        }
    }
}
