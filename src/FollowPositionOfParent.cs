/*
 * Detaches from its parent after timeBeforeDetach and then follows the parent's position at the
 * captured local offset, ignoring rotation and scale. It destroys its own GameObject once the
 * parent is gone.
 */
using UnityEngine;
using Magic.Helpers;

public class FollowPositionOfParent : MonoBehaviour {

	Vector3 offset;
	bool init;
	Transform parent;
	public float timeBeforeDetach = 1;
	void Start ()
	{
		init = false;
		if (parent == null)
		{
			parent = transform.parent;
		}
		if (parent != null)
		{
			MagicUtility.RunAfter(this, Init, timeBeforeDetach, false);
		}
		
	}

	void Init()
	{
		init = true;
		offset = transform.localPosition;
		transform.parent = null;
	}

	void LateUpdate()
	{
		if (init)
		{
			if(parent == null)
			{
				MagicGameObject.Destroy(this.gameObject, false);
			}
			else
			{
				transform.position = parent.position + offset;
			}
			
		}
	}
	
}
