/*
 * Watches the distance between checkDist and the toSnap body. The first time it drops below
 * minDist, it enables the linked Monkey trigger, disables the listed behaviours, freezes toSnap
 * and glides it onto snapPos. The glide interpolates position and rotation over timeToSnap
 * seconds, then sets them exactly and disables this component.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class MonkeyGPE_TwoParts : MonoBehaviour {
    public Transform snapPos;

    public Rigidbody2D toSnap;

    public float minDist = 1.5f;

    public MonkeySpecificTrigger toEnable;

    public Behaviour[] toDisable;

    public Transform checkDist;

    public float timeToSnap;

    public string soundOnSnap;
    
    private bool done;

    public void Update() {
        if (done) {
            return;
        }

        // Squared distances are compared, so the default minDist of 1.5 means a squared distance
        // under 2.25.
        if ((checkDist.transform.position - toSnap.transform.position).sqrMagnitude < minDist * minDist) {
            done = true;
            toEnable.enabled = true;
            for (var i = 0; i < toDisable.Length; i++) {
                toDisable[i].enabled = false;
            }

            toSnap.constraints = RigidbodyConstraints2D.FreezeAll;
            toSnap.velocity = Vector2.zero;
            toSnap.isKinematic = true;
            StartCoroutine(Snap());
        }
    }

    private IEnumerator Snap() {
        if (soundOnSnap != string.Empty) {
            MasterAudio.FireCustomEvent(soundOnSnap, gameObject, "MonkeyGPE_TwoParts Snap");
        }
        var initialPos = toSnap.position;
        var initialRot = toSnap.transform.rotation;

        toSnap.velocity = Vector2.zero;
        toSnap.angularVelocity = 0f;

        var newPos = snapPos.position;
        var time = 0f;

        // With a timeToSnap of zero the loop is skipped and toSnap is placed on snapPos at once.
        while (time < timeToSnap) {
            toSnap.transform.rotation = Quaternion.Lerp(initialRot, snapPos.rotation, time / timeToSnap);
            toSnap.transform.position = Vector3.Lerp(initialPos, newPos, time / timeToSnap);
            time += Time.deltaTime;
            yield return null;
        }
        toSnap.transform.rotation = snapPos.rotation;
        toSnap.transform.position = newPos;
        enabled = false;
    }
}
