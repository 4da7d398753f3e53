/*
 * On each constraint update, eases this Spine utility bone toward target plus offset, also in edit
 * mode, and writes the resulting local position into the bone's X and Y.
 */
using UnityEngine;

[RequireComponent (typeof(Spine.Unity.SkeletonUtilityBone))]
[ExecuteInEditMode]
public class IKgoToTarget : Spine.Unity.SkeletonUtilityConstraint
{
    public Transform target;

    public float adjustSpeed = 5;

    public Vector3 offset = Vector3.up * 3.0f;

    override public void DoUpdate()
    {
        if (!target)
        {
            return;
        }

        Vector3 pos = this.transform.position;

        // An adjustSpeed of 5 at 0.02 s per frame closes 10% of the gap each frame.
        pos = Vector3.Lerp(pos, target.position + offset, adjustSpeed * Time.deltaTime);

        this.transform.position = pos;
        utilBone.bone.X = this.transform.localPosition.x;
        utilBone.bone.Y = this.transform.localPosition.y;
    }
}
