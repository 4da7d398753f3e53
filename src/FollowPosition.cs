/*
 * Moves one transform to track another's position, and optionally its rotation, each frame. Start
 * can capture the starting separation as offset, so the follower keeps that gap. When the followed
 * object goes inactive, Update hands this GameObject back to PrefabPool. The INeedTransform
 * methods let outside code assign the target and an extra offset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowPosition : MonoBehaviour,INeedTransform,PrefabPool.IPooled
{
    public Transform followThis;
    public Transform moveThis;
    public bool isXLocked;
    public bool isYLocked;
    public bool isZLocked;
    
    public bool isFollowingInRelativePosition;
   
    public Vector3 offset;
    public Vector3 globalOffset;
    public bool followRotation;

    public bool destroyOnDisable;
    public void Start ()
	{
	    if (!moveThis)
	    {
	        moveThis = transform;
	    }

	    if (isFollowingInRelativePosition)
	    {
	       
	        // The offset is subtracted in Update, so the follower stays at its starting separation
	        // from the target.
	        offset = followThis.position- moveThis.position;
           
	    }
	}
	
	
	public void Update () {
        
	    if (!followThis) return;
	    // The release happens before any move, so a released object is not moved this frame.
	    if (!followThis.gameObject.activeInHierarchy)
	    {
            PrefabPool.Release(gameObject, false);
	        return;
	    }
        var toItem = followThis.position;
	    // A locked axis keeps moveThis's own coordinate; globalOffset is added only to unlocked
	    // axes, so locked axes stay where they are.
	    moveThis.position = new Vector3(
	                            isXLocked?moveThis.position.x: toItem.x- offset.x + globalOffset.x,
                                isYLocked ? moveThis.position.y : toItem.y - offset.y + globalOffset.y,
                            isZLocked ? moveThis.position.z : toItem.z - offset.z + globalOffset.z);
        // The rotation is copied whole; locked axes affect position only.
        if (followRotation)
	    {
	        moveThis.rotation = followThis.rotation;
	    }

	}

    void INeedTransform.SetNeededTransform(Transform t)
    {
        followThis = t;
    }

    public void OnInstantiate()
    {
       
    }

    public void OnRelease()
    {
      
    }

    void INeedTransform.SetOffset(Vector3 offset)
    {
        globalOffset = offset;
    }

    public void OnDisable()
    {
        // Only this component is destroyed, not the GameObject.
        if (destroyOnDisable) Destroy(this);
    }
}
