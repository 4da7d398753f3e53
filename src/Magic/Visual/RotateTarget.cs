/*
 * On each visible update, turns the object around z so that its local up axis points at target.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class RotateTarget : UpdateOnVisible
    {
        public Transform target;
        Transform myTrans;

        public override void StartVisible()
        {
            myTrans = GetComponent<Transform>();

        }

        public override void UpdateVisible()
        {
            var relative = target.position - myTrans.position;
            relative.Normalize();
            var angle = Mathf.Atan2(relative.y, relative.x) * Mathf.Rad2Deg;
            // Atan2 measures from the x axis, so 90 is taken off to aim the up axis; a target
            // straight above gives 90 - 90 = 0.
            myTrans.rotation = Quaternion.Euler(0, 0, angle - 90);

        }
    }
}
