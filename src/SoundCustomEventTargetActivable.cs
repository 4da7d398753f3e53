using DarkTonic.MasterAudio;
using System;
using UnityEngine;

/// <summary>
/// Used for our own convenience as we might want to target those things later with activables
/// </summary>
[AddComponentMenu("Activable/SoundCustomEventTargetActivable")]
public class SoundCustomEventTargetActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = { typeof(GameObject), typeof(Reference), typeof(Custom2DController), typeof(EventSounds) };

	[Space]
	public string sound;
	public string[] additonnalSounds;


	public override Type[] CompatibleTypes
	{
		get
		{
			return compatibleTypes;
		}
	}


	public override void OnEnable()
	{
		activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) =>
		{
			PlaySound(activated, reference as GameObject);
		};
		activationCallbacks[typeof(Custom2DController)] = (bool activated, UnityEngine.Object reference) =>
		{
			PlaySound(activated, (reference as Custom2DController).gameObject);
		};
		activationCallbacks[typeof(EventSounds)] = (bool activated, UnityEngine.Object reference) =>
		{
			PlaySoundReceiver(activated, reference as EventSounds);
		};
		base.OnEnable();
	}

	private void PlaySound(bool activated, GameObject eventSound)
	{
		if (eventSound == null)
		{
			return;
		}
		var receivers = eventSound.GetComponentsInChildren<ICustomEventReceiver>();
		foreach (var receiver in receivers)
		{
			MasterAudio.FireCustomEvent(sound, receiver, "Event from SoundCustomEventTargetActivable ", gameObject);
			foreach (var otherSounds in additonnalSounds)
			{
				MasterAudio.FireCustomEvent(otherSounds, receiver, "Event from SoundCustomEventTargetActivable ", gameObject);
			}
		}
	}

	private void PlaySoundReceiver(bool activated, ICustomEventReceiver eventSound)
	{
		if (eventSound == null)
		{
			return;
		}

		MasterAudio.FireCustomEvent(sound, eventSound, "Event from SoundCustomEventTargetActivable ", gameObject);
		foreach (var otherSounds in additonnalSounds)
		{
			MasterAudio.FireCustomEvent(otherSounds, eventSound, "Event from SoundCustomEventTargetActivable ", gameObject);
		}
	}
}
