/*
 * Makes a set of objects blink before toRelease returns to PrefabPool. After firstDisableTime, the
 * objects are hidden for disableDuration each time they have been shown longer than a curve value.
 * Past releaseAfter seconds, fxOnRelease spawns and toRelease is released.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class DisablerByTime : MonoBehaviour, IFxReferences
{
    public GameObject[] toDisable;
    public AnimationCurve disableEveryDisableDuringTime;
    public GameObject toRelease;
    [FxName]
    public string fxOnRelease;

    public float firstDisableTime = 4.5f;
    public float disableDuration = 0.25f;

    public float releaseAfter = 7;

    float lastTime;
    float currentTime;
    float disabledSince;
    bool disabled;

    public List<string> FxReferences { get { return new List<string>() { fxOnRelease }; } }

    /// <summary>
    /// Restarts all timers and shows every object, so a reused instance begins from zero.
    /// </summary>
    void OnEnable()
    {
        currentTime = 0;
        disabledSince = 0;
        lastTime = 0;
        disabled = false;
        EnableAll(true);
    }

    void Update()
    {
        currentTime += Time.deltaTime;

        if (currentTime > releaseAfter)
        {
            FxSpawner.SpawnFx(fxOnRelease, transform.position, Quaternion.identity);
            PrefabPool.Release(toRelease);
            return;
        }

        if (disabled)
        {
            disabledSince += Time.deltaTime;
            if (disabledSince > disableDuration)
            {
                disabled = false;
                EnableAll(true);
                // The shown interval restarts from zero after each hidden period.
                lastTime = 0;
                disabledSince = 0;
            }
        }
        else
        {
            if (currentTime > firstDisableTime)
            {
                lastTime += Time.deltaTime;
                // The curve is read at progress 0..1 between firstDisableTime and releaseAfter,
                // and gives seconds shown before the next hide. With 4.5 and 7, at 5.75 s progress
                // is 0.5, so curve(0.5) = 0.2 hides after 0.2 s shown.
                if (lastTime > disableEveryDisableDuringTime.Evaluate((currentTime - firstDisableTime) / (releaseAfter - firstDisableTime)))
                {
                    disabled = true;
                    EnableAll(false);
                }
            }

        }
    }

    void EnableAll(bool enable)
    {
        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].SetActive(enable);
        }
    }
}
