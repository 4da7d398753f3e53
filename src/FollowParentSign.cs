/*
 * Each frame after updates, passes the sign of each parent scale axis, as 1 or -1, to SetSign on
 * the matching axis of this object's local scale. With changeYSignToX set, the X axis takes the
 * sign of the parent's Y axis instead of its X. Nothing happens without a parent.
 */
using UnityEngine;

using Magic.Helpers;

public class FollowParentSign : MonoBehaviour
{
    public bool changeYSignToX;


	void LateUpdate ()
    {
        var t = transform.parent;
        if (t)
        {
            if (!changeYSignToX)
            {
                // Mathf.Sign returns 1 for zero, so a parent axis scaled to zero counts as
                // positive.
                transform.localScale = new Vector3(transform.localScale.x.SetSign((int)Mathf.Sign(t.transform.localScale.x)),
                    transform.localScale.y.SetSign((int)Mathf.Sign(t.transform.localScale.y)),
                    transform.localScale.z.SetSign((int)Mathf.Sign(t.transform.localScale.z)));
            }
            else
            {
                transform.localScale = new Vector3(transform.localScale.x.SetSign((int)Mathf.Sign(t.transform.localScale.y)),
                    transform.localScale.y.SetSign((int)Mathf.Sign(t.transform.localScale.y)),
                    transform.localScale.z.SetSign((int)Mathf.Sign(t.transform.localScale.z)));
            }
        }

    }
}
