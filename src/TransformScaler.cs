/*
 * Animates a target transform's scale through a Transformation: it grows to desiredScale over
 * transitionInTime along a curve, holds it, then optionally eases to desiredScaleAfterEnd. A
 * trigger hit that passes the collision options, or enabling the component, plays an optional fx
 * and sound and starts the transformation. Further hits are then blocked for cooldown seconds. The
 * animation coroutine runs on the GlobalGameplayManager singleton, and starting a new one stops
 * the previous one.
 */
using DarkTonic.MasterAudio;
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransformScaler : MonoBehaviour , IFxReferences
{
    [Serializable]
    public class Transformation
    {
        public AnimationCurve transitionInCurve;
        public AnimationCurve transitionOutCurve;

        [Header("Transition In")]
        public float transitionInTime = 2;

        [Header("With Good Scale")]
        public float timeWithDesiredScale = 3;
        public Vector3 desiredScale = Vector3.one;

        [Header("Transition Out")]
        public bool goBackToScaleAtEnd = true;
        public Vector3 desiredScaleAfterEnd = Vector3.one;
        public float transitionOuTime = 2;
    }

    [Header("General")]
    public Transform toScale;
    public bool disableEnable;
    public bool triggerOnEnable;

    [Header("TriggerOnHit")]

    public bool triggerOnHit;
    [Space]
    public CollisionOptions colOption;

    public Transformation tranistionOnHit;

    [FxName]
    public string fxToPlayOnhit;
    public string soundToPlayOnHit;
    public string soundToPlayOnGoBack;
    public GameObject playSoundOn;
    [Space]
    public float cooldown = 2f;
    private bool canBeHit = true;

    /// <summary>
    /// Handle of the running animation on the manager, kept so it can be stopped there.
    /// </summary>
    private Coroutine transformationR;
    /// <summary>
    /// Set when toScale fell back to this object's own transform, so OnEnable does not deactivate
    /// the object it lives on.
    /// </summary>
    private bool toScaleDefaulted;

    /// <summary>
    /// Builds a new list on every access, holding the hit fx name.
    /// </summary>
    public List<string> FxReferences { get { return new List<string>() { fxToPlayOnhit }; } }

    public void StartTransformation(Transformation trans)
    {
        if(transformationR != null)
        {
            // The coroutine is stopped on the manager that started it. Because it runs there, it
            // keeps going when this object is disabled.
            SingletonMagic<GlobalGameplayManager>.singleton.StopCoroutine(transformationR);
            transformationR = null;
        }
        transformationR = SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(StartTransfo(trans));
    }

    private IEnumerator StartTransfo(Transformation trans)
    {
        if(disableEnable)
        {
            toScale.gameObject.SetActive(true);
        }
        float time = 0;
        // Scaling starts from the current scale, so an interrupted animation continues from
        // wherever it stopped.
        Vector3 initScale = toScale.localScale;
        while (time < trans.transitionInTime)
        {
            // Progress is time divided by duration, clamped to 0..1 and mapped by the curve: with
            // transitionInTime 2, at time 1 the curve is read at 0.5.
            toScale.localScale = Vector3.Lerp(initScale, trans.desiredScale, trans.transitionInCurve.Evaluate(Mathf.Clamp(time / trans.transitionInTime, 0, 1)));
            time += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact target because the loop exits before progress reaches 1; with a zero
        // duration only this line applies.
        toScale.localScale = trans.desiredScale;

        yield return new WaitForSeconds(trans.timeWithDesiredScale);

        if (trans.goBackToScaleAtEnd)
        {
            if(soundToPlayOnGoBack != string.Empty)
            {
                MasterAudio.FireCustomEvent(soundToPlayOnGoBack, playSoundOn ? playSoundOn : gameObject, "Transform scaler : ");
            }

            time = 0;
            initScale = toScale.localScale;

            while (time < trans.transitionOuTime)
            {
                toScale.localScale = Vector3.Lerp(initScale, trans.desiredScaleAfterEnd, trans.transitionOutCurve.Evaluate(Mathf.Clamp(time / trans.transitionOuTime, 0, 1)));
                time += Time.deltaTime;
                yield return null;
            }

            toScale.localScale = trans.desiredScaleAfterEnd;

            // The target is hidden again only after a transition out; with goBackToScaleAtEnd
            // false it stays shown at desiredScale.
            if (disableEnable)
            {
                toScale.gameObject.SetActive(false);
            }
        }
    }
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (triggerOnHit && canBeHit && colOption.CheckOptions(collision))
        {
            Trigger();
        }
    }

    private void Trigger()
    {
        if (fxToPlayOnhit != string.Empty && fxToPlayOnhit != "None")
        {
            FxSpawner.SpawnFx(fxToPlayOnhit, toScale.position, default(Quaternion));
        }

        if (soundToPlayOnHit != string.Empty)
        {
            DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(soundToPlayOnHit, playSoundOn ? playSoundOn : gameObject, "Transform scaler : ");
        }
        StartTransformation(tranistionOnHit);
        canBeHit = false;
        // Hits are ignored until this callback runs, cooldown seconds later.
        SingletonMagic<GlobalGameplayManager>.singleton.RunAfter(()=> { canBeHit = true; }, cooldown);
    }

    private void OnEnable()
    {
        if(disableEnable && toScale && !toScaleDefaulted)
        {
            // A set target starts hidden when disableEnable is on, and StartTransfo shows it
            // again.
            toScale.gameObject.SetActive(false);
        }

        // Defaulting happens after the hide check, so a target that was missing is not hidden.
        if(toScale == null)
        {
            toScale = transform;
            toScaleDefaulted = true;
        }

        if(triggerOnEnable)
        {
            Trigger();
        }
    }
}
