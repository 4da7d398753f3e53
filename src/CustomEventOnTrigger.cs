/*
 * Fires the MasterAudio custom event eventName at eventTarget when a 2D collider enters this
 * trigger, optionally only for colliders tagged neededTag.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CustomEventOnTrigger : MonoBehaviour
{
	public string eventName;

	public GameObject eventTarget;

	public bool needTag;

	public string neededTag;

	private const string evtLog = " event from CustomEventOnTrigger";

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (!needTag || collision.CompareTag(neededTag))
		{
			MasterAudio.FireCustomEvent(eventName, eventTarget.gameObject, " event from CustomEventOnTrigger");
		}
	}
}
