/*
 * Stretches one or more lasers from each start transform toward a single target and turns both
 * ends to face each other. Start caches each start's LineRenderer. It runs UpdateLaser every frame
 * through a coroutine only when updateByItself is set and GetComponentInParents finds no
 * ThrowLaser; otherwise something else must call UpdateLaser. The line is drawn along local +y,
 * and the collider is shared, so the last non-null start decides the collider's final size.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class AdaptLaser : MonoBehaviour
{
	public Transform[] startTransform;

	public Transform target;

	public BoxCollider2D laserCollider;

	public bool updateByItself;

	public float laserSizeOffset;

	private LineRenderer[] lineRend;

	private void Start()
	{
		lineRend = new LineRenderer[startTransform.Length];
		for (int i = 0; i < startTransform.Length; i++)
		{
			if (!(startTransform[i] == null))
			{
				lineRend[i] = startTransform[i].GetComponent<LineRenderer>();
			}
		}
		if (updateByItself && (MagicGameObject.GetComponentInParents<ThrowLaser>(base.transform) == null))
		{
			StartCoroutine(CallUpdateLaser());
		}
	}

	private IEnumerator CallUpdateLaser()
	{
		while (true)
		{
			UpdateLaser();
			yield return null;
		}
	}

	public void UpdateLaser()
	{
		if (startTransform.Length == 0 || !target)
		{
			return;
		}
		for (int i = 0; i < startTransform.Length; i++)
		{
			if (startTransform[i] == null)
			{
				continue;
			}
			// Dividing the world distance by this object's world y scale gives local units: a
			// distance of 4 at scale 2 gives a length of 2.
			float laserLength = ((Vector2)startTransform[i].position - (Vector2)target.position).magnitude / base.transform.lossyScale.y;
			if (lineRend != null && lineRend[i])
			{
				lineRend[i].SetPosition(lineRend[i].positionCount - 1, new Vector3(0f, laserLength, 0f));
				if (lineRend[i].positionCount == 3)
				{
					lineRend[i].SetPosition(1, new Vector3(0f, laserLength * 0.5f, 0f));
				}
			}
			laserLength += laserSizeOffset;
			if (laserCollider)
			{
				laserCollider.size = new Vector2(laserCollider.size.x, laserLength);
				laserCollider.offset = new Vector2(laserCollider.offset.x, laserLength * 0.5f);
			}
			Vector3 toTarget = target.position - startTransform[i].position;
			float angleToTarget = Mathf.Atan2(toTarget.y, toTarget.x) * 57.29578f;
			// Atan2 measures from the +x axis, but the laser points along local +y, so 90 is
			// subtracted. A target straight above gives 90 degrees, which becomes a rotation of 0.
			startTransform[i].rotation = Quaternion.AngleAxis(angleToTarget - 90f, Vector3.forward);
			target.rotation = Quaternion.AngleAxis(angleToTarget - 90f, Vector3.forward);
		}
	}
}
