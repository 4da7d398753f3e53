/*
 * Turns the object around z to face its direction of travel, scaled by speed. Per-frame distance
 * times velocityMul, clamped to 0..1, is both the blend toward the new heading and a multiplier on
 * the result, so a still object turns back to zero rotation.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class RotateForwardVelocity : MonoBehaviour
    {
        Transform myTrans;
        Vector2 lastPosition;
        Vector2 currentPosition;
        
            public float velocityMul;
        float velocity;
        float lastZrot;
        void Start () {
            myTrans = GetComponent<Transform>();
        }
        void Update () {
            currentPosition = myTrans.position;
            velocity = Mathf.Clamp01(Vector2.Distance(currentPosition, lastPosition) * velocityMul);
            // Example: weight 0.5, last angle 0, heading 90 gives a lerp of 45 times 0.5, so 22.5
            // degrees.
            var zRot = (Mathf.Lerp(lastZrot,Mathf.Atan2(currentPosition.y - lastPosition.y, currentPosition.x - lastPosition.x) * Mathf.Rad2Deg,velocity)*velocity);
            // Angles past vertical are mirrored, 120 to 60 and -120 to -60, so the object never
            // turns past upright.
            if (zRot>90)
            {
                zRot = -zRot + 180;
            }else if (zRot < -90)
            {
                zRot = -zRot - 180;
            }
            myTrans.rotation = Quaternion.Euler(0, 0, zRot);
            lastZrot = zRot;
            lastPosition = currentPosition;
        
        }
    }
}
