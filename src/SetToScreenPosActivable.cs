/*
 * With follow set, activation starts a coroutine that places the referenced transform every frame
 * at screenPos in the main camera's viewport, with z set to 0 and offset added, until
 * deactivation. Only one such coroutine is kept, so activating another reference takes over from
 * the previous one.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Activable/SetToScreenPosActivable")]
public class SetToScreenPosActivable : ReferenceActivable
{
    private static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Transform) };
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    [Tooltip("If set to true, will follow until desactivate")]
    public bool follow;
    [Tooltip("screenPos, between 0 and 1")]
    public Vector2 screenPos;
    public Vector3 offset;

    private Coroutine run;

    public override void OnEnable()
    {
        activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) => { ActivateTransform(activated, (reference as GameObject).transform); };
        activationCallbacks[typeof(Transform)] = (bool activated, UnityEngine.Object reference) => { ActivateTransform(activated, reference as Transform); };
        
        base.OnEnable();
    }

    private void ActivateTransform(bool activated, Transform toMove)
    {
        if (activated)
        {
            // Without follow, activation moves nothing.
            if (follow)
            {
                if (run != null) StopCoroutine(run);
                run = StartCoroutine(MoveOverTime(toMove));
            }
        }
        else
        {
            if (run != null) StopCoroutine(run);
        }
    }

    private IEnumerator MoveOverTime(Transform toMove)
    {
        while (true)
        {
            // The depth passed is the negated camera z, so for a camera component at z -10 the
            // depth is 10; screenPos (0.5, 0.5) is the screen centre.
            Vector3 newPos = Camera.main.ViewportToWorldPoint(new Vector3(screenPos.x, screenPos.y, -SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition().z));
            newPos.z = 0;
            newPos += offset;
            toMove.position = newPos;
            yield return null;
        }
    }
}
