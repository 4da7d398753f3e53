/*
 * Lets animation events switch an assigned 2D effect collider on and off, doing nothing when none
 * is assigned.
 */
using UnityEngine;

public class AnimationFxHandler : MonoBehaviour {
    public Collider2D       colliderFx;


    public AnimationFxHandler() {
    }

    public void FX_Col_ON() {
        if (this.colliderFx) {
            this.colliderFx.enabled = true;
        }
    }

    public void FX_Col_OFF() {
        if (this.colliderFx) {
            this.colliderFx.enabled = false;
        }
    }
}
