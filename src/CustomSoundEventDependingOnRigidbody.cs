/*
 * Fires an angle-based MasterAudio custom event once per swing direction, using a transform's
 * local Z rotation and the sign of a rigidbody's horizontal velocity. When the body moves right
 * while tilted past 180 degrees, or left while below 180, the tilt is folded into 0–180 and
 * matched against allEvents. Every ICustomEventReceiver under soundEventReceiver gets the event,
 * and the next one can fire only after the velocity sign flips.
 */
using System;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;

public class CustomSoundEventDependingOnRigidbody : MonoBehaviour
{
	[Serializable]
	public class SoundEventAngle
	{
		public string toPlay;

		public float angle;
	}

	[Header("Links")]
	public Rigidbody2D checkVelocity;

	public GameObject soundEventReceiver;

	public Transform checkRotationOnThis;

	[Header("Events")]
	public SoundEventAngle[] allEvents;

	private float lastPlayedSoundSign;

	private bool playedOnThisSign;

	public void Start()
	{
		allEvents.OrderByDescendingCustom((SoundEventAngle evt) => evt.angle);
	}

	private void Update()
	{
		if (!checkRotationOnThis || !checkVelocity)
		{
			return;
		}
		float z = checkRotationOnThis.localRotation.eulerAngles.z;
		float x = checkVelocity.velocity.x;
		float velocitySign = Mathf.Sign(x);
		if (!playedOnThisSign)
		{
			if (!(Mathf.Sign(x) >= 0f && z > 180f) && !(Mathf.Sign(x) < 0f && z < 180f))
			{
				return;
			}
			if (z > 180f)
			{
				// Folds the tilt, e.g. 300 degrees becomes 60.
				z = 360f - z;
			}
			// The first entry in array order whose angle is below the tilt wins, e.g. entries 60
			// then 30 with tilt 45 fire the 30 event.
			foreach (SoundEventAngle soundEventAngle in allEvents)
			{
				if (soundEventAngle.angle < z)
				{
					ICustomEventReceiver[] componentsInChildren = soundEventReceiver.GetComponentsInChildren<ICustomEventReceiver>();
					foreach (ICustomEventReceiver customEventReceiver in componentsInChildren)
					{
						if (customEventReceiver != null)
						{
							MasterAudio.FireCustomEvent(soundEventAngle.toPlay, customEventReceiver, "Fired by CustomSoundEventDependingOnRigidbody", base.gameObject);
						}
					}
					playedOnThisSign = true;
					lastPlayedSoundSign = velocitySign;
					break;
				}
			}
		}
		else if (velocitySign != lastPlayedSoundSign)
		{
			playedOnThisSign = false;
		}
	}
}
