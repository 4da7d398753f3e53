/*
 * Activates and deactivates Activable lists after a delay, started by Awake, Start, OnEnable or
 * OnDisable according to which flags are set.
 */
using UnityEngine;
using System.Collections;

public class ActivateOnStart : MonoBehaviour
{

    public Activable[] toActivate;
    public Activable[] toDeactivate;

    public float delay;
    public bool unscaledDelay;

    public bool onStart;
    public bool onAwake;
    public bool onDisable;
    public bool onEnable = true;

    // Use this for initialization
    void Awake() {
        // Each set flag starts its own run, so onAwake together with onEnable switches the lists
        // twice.
        if (onAwake)
        {
            StartCoroutine(RunAfter(delay));
        }
    }

    // Use this for initialization
    void Start()
    {
        if (onStart)
        {
            StartCoroutine(RunAfter(delay));
        }
    }

    void OnEnable()
    {
        if (onEnable)
        {
            StartCoroutine(RunAfter(delay));
        }
    }

    void OnDisable()
    {
        if (onDisable)
        {
            // This path uses Invoke, which runs on scaled time and ignores unscaledDelay.
            Invoke("ActivateAll", delay);
        }
    }

    /// <summary>
    /// Subtracts each frame's delta before yielding, so a zero or negative delay switches at once
    /// in the calling frame. With 0.05 s at 0.02 s per frame, it fires on the fourth frame.
    /// </summary>
    public IEnumerator RunAfter(float timeDelay)
    {
        while (timeDelay > 0)
        {
            if (unscaledDelay)
            {
                // Unscaled time keeps counting while Time.timeScale is zero.
                timeDelay -= Time.unscaledDeltaTime;
            }
            else
            {
                timeDelay -= Time.deltaTime;
            }
            yield return null;
        }
        ActivateAll();
    }

    void ActivateAll()
    {
        if (toActivate != null)
        {
            foreach (Activable acti in toActivate)
            {
                if (acti)
                {
                    acti.Activate();
                }
            }
        }
        if (toDeactivate != null)
        {
            foreach (Activable desactiv in toDeactivate)
            {
                if (desactiv)
                {
                    desactiv.Deactivate();
                }
            }
        }
    }
}
