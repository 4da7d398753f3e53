/*
 * Each frame, stretches a two-point LineRenderer from a start transform plus an offset to a named
 * bone of a CustomAnimator skeleton plus an offset. Both ends can optionally be pinned to one
 * fixed Z.
 */
using UnityEngine;

public class AdaptLineRendererToBone : MonoBehaviour
{
	public LineRenderer lineRenderer;
	public Transform start;
	public Vector3 startOffset;
	public CustomAnimator skeletonToFollow;
	public string boneName;
	public Vector3 endOffset;
	public bool setZToValue;
	public float zValue;

	void Start ()
	{
		if (lineRenderer == null) 
		{
			lineRenderer = GetComponent<LineRenderer>();
		}
		if (start == null) 
			start = transform;
	}

	void Update()
	{
		// Does nothing until every reference is set and a bone name is given.
		if (!lineRenderer || !start || !skeletonToFollow || string.IsNullOrEmpty(boneName))
			return;

		Vector3 startPos = start.position + startOffset;
		if (setZToValue)
			startPos.z = zValue;

		CustomAnimator.CustomBoneFloat bone = skeletonToFollow.GetBoneData(boneName);
		// Bone x and y are treated as local to the skeleton's transform, with z taken as 0, and
		// are converted to world space.
		Vector3 localpos = skeletonToFollow.transform.TransformPoint(new Vector3(bone.x, bone.y, 0));
		Vector3 endPos = localpos + endOffset;
		if (setZToValue)
			endPos.z = zValue;


		if (lineRenderer.useWorldSpace)
		{
			lineRenderer.SetPosition(0, startPos);
			lineRenderer.SetPosition(1, endPos);
		}
		else
		{
			// In local-space mode, the world points are converted into the line renderer's own
			// transform space.
			lineRenderer.SetPosition(0, lineRenderer.transform.InverseTransformPoint(startPos));
			lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(endPos));
		}
	}
}
