/*
 * Turns a mouse release on this object's collider into an OnClick message sent to every component
 * on the same GameObject.
 */
using UnityEngine;

namespace I2.Loc
{
	public class SimpleButton : MonoBehaviour 
	{
		public void OnMouseUp()
		{
			gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}
}
