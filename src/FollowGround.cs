/*
 * Places and tilts this object on the ground found by a downward 2D raycast from a source
 * transform, such as a character's foot set through INeedTransform. The ray runs on each
 * FixedUpdate or on each LateUpdate, depending on inFixedUpdate. A miss disables the listed
 * renderers and behaviours and leaves the pose unchanged. A hit re-enables them, rotates the
 * object toward the surface normal and snaps it to the hit point plus offset, corrected when the
 * hit object has a Rigidbody2D.
 */
using UnityEngine;

public class FollowGround : MonoBehaviour,  INeedTransform {

	public Transform raycastOrigin;
	public Vector3 raycastOriginOffset = Vector3.up*3;
	public bool followRotation = true;

	public bool directRotation = false;
	public Component[] toDesactivateIfNoHit;

	public float maxDist = 20;
	public float maxAngle = 60;
	public LayerMask layerMask;
	public bool followLfoot;
	public bool followRfoot;
	public Vector3 offset;

	public bool inFixedUpdate;

	[HideInInspector]
	public float lastGroundDistance;


	GameObject lastObject;
	Rigidbody2D lastRigid;
	// Use this for initialization
	public void Start ()
	{
		// A zero mask falls back to the layer named Ground.
		if(layerMask == 0)
		{
			layerMask = 1 << LayerMask.NameToLayer("Ground");
		}
	}

	public void FixedUpdate()
	{
		if (inFixedUpdate)
		{
			EffectiveFollowGround();
		}
	}

	public void LateUpdate()
	{
		if (!inFixedUpdate)
		{
			EffectiveFollowGround();
		}
	}

	void EffectiveFollowGround () 
	{
		if (!raycastOrigin)
			return;
		RaycastHit2D hit2D = Physics2D.Raycast(raycastOrigin.position+raycastOriginOffset,Vector2.down,maxDist,layerMask);
		if (!hit2D)
		{
			if(toDesactivateIfNoHit != null)
			{
				foreach (var item in toDesactivateIfNoHit)
				{
					if(item is SpriteRenderer)
					{
						(item as SpriteRenderer).enabled = false;
					}
					else if(item is MonoBehaviour)
					{
						(item as MonoBehaviour).enabled = false;
					}
				}
			}
			return;
		}
		if(toDesactivateIfNoHit != null)
		{
			foreach (var item in toDesactivateIfNoHit)
			{
				if(item is SpriteRenderer)
				{
					(item as SpriteRenderer).enabled = true;
				}
				else if(item is MonoBehaviour)
				{
					(item as MonoBehaviour).enabled = true;
				}
			}
		}
		// Example: a normal of (0.5, 0.87) gives 30 degrees; the cross product's z is 0.5, which
		// is above 0, so the angle becomes -30.
		float angle = followRotation ? Vector2.Angle(hit2D.normal,Vector2.up) : 0;
		if(Vector3.Cross(hit2D.normal,Vector2.up).z > 0)
		{
			angle = -angle;
		}
		lastGroundDistance = hit2D.distance;
		if(lastGroundDistance < maxAngle )
		{	
			// The Rigidbody2D lookup is repeated only when the hit object changes, since
			// lastObject is updated after every hit.
			if(lastObject != hit2D.collider.gameObject)
				lastRigid = hit2D.collider.gameObject.GetComponent<Rigidbody2D>();

			if(lastRigid)
			{
				// The lerp factor is the step time times 20, so a step of 0.02 covers 0.4 of the
				// remaining rotation; directRotation snaps to the angle instead.
				transform.rotation = directRotation ? Quaternion.Euler(0,0,angle) : Quaternion.Lerp(transform.rotation,Quaternion.Euler(0,0,angle),(inFixedUpdate ? Time.fixedDeltaTime : Time.deltaTime)*20) ;
				// Subtracts the gap between the rigidbody's physics position and its collider's
				// transform position from the hit-based placement.
				transform.position = new Vector3(hit2D.point.x,(hit2D.point.y),transform.position.z)+offset - ((Vector3)lastRigid.position - hit2D.collider.transform.position);
			}
			else
			{
				transform.rotation = directRotation ? Quaternion.Euler(0,0,angle) : Quaternion.Lerp(transform.rotation,Quaternion.Euler(0,0,angle),(inFixedUpdate ? Time.fixedDeltaTime : Time.deltaTime)*20) ;
				transform.position = new Vector3(hit2D.point.x,(hit2D.point.y),transform.position.z)+offset;
			}
		}
		lastObject = hit2D.collider.gameObject;

	}
	#region INeedTransform implementation
	void INeedTransform.SetNeededTransform (Transform t)
	{
		if (followLfoot)
		{
			// followLfoot takes precedence over followRfoot; if t has no Custom2DController,
			// raycastOrigin keeps its previous value.
			Custom2DController c2D = t.GetComponent<Custom2DController>();
			if (c2D)
			{
				raycastOrigin = c2D.LeftFoot;
			}
		}
		else if(followRfoot)
		{
			Custom2DController c2D = t.GetComponent<Custom2DController>();
			if (c2D)
			{
				raycastOrigin = c2D.RightFoot;
			}

		}
		else
		{
			raycastOrigin = t;
		}
		
	}

	void INeedTransform.SetOffset (Vector3 offset)
	{
		this.offset = offset;
		
	}
	#endregion
}
