/*
 * Turns a set of Behaviours off when the tracked transform is farther than maxixmumDistance from
 * the camera, and back on when it comes within range. OnEnable schedules the polling coroutine
 * after a 2 second delay and picks the wait between checks. OnDisable stops all coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisableWhenFarFromCamera : MonoBehaviour
{
    public Transform toCheck;
    public Behaviour[] toDisable;
    public float maxixmumDistance = 300f;
    public float checkEvery = 2f;
    /// <summary>
    /// Holds the last applied state, so components are switched only when the result changes, not
    /// on every check.
    /// </summary>
    bool lastWasEnable = true;
    WaitForSeconds wait;

    void OnEnable()
    {
        if (toCheck == null)
        {
            toCheck = transform;
        }

        Magic.Helpers.MagicUtility.RunAfter(this, () => StartCoroutine(UpdateCheck() ), 2.0f, false);

        // The interval is fixed once per enable, between half of checkEvery and all of it. With
        // checkEvery 2, each instance waits somewhere between 1 and 2 seconds.
        wait = new WaitForSeconds( UnityEngine.Random.Range(checkEvery * 0.5f, checkEvery));
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator UpdateCheck()
    {
        if (!enabled)
            yield break;

        // An empty toDisable array ends the coroutine at once.
        while (toDisable.Length > 0)
        {

            // This distance includes z, unlike a 2D check.
            if ((SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition() - toCheck.transform.position).sqrMagnitude > maxixmumDistance * maxixmumDistance)
            {
                if (lastWasEnable)
                {
                    foreach (Behaviour b in toDisable)
                    {
                        if (b)
                            b.enabled = false;
                    }
                    lastWasEnable = false;
                }
            }
            else if(!lastWasEnable)
            {
                foreach (Behaviour b in toDisable)
                {
                    if (b)
                        b.enabled = true;
                }
                lastWasEnable = true;
            }
            yield return wait;
        }
    }
}
