/*
 * Plays a MasterAudio 3D sound group that follows this transform and sets its volume every frame
 * from a curve of the rigidbody's linear or angular speed. Play starts or restarts it, Stop (also
 * called on disable) stops or fades the group, and Update adjusts volume only while a play result
 * is held.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PlaySoundAndChangeVolume : MonoBehaviour
{
	public enum SpeedType
	{
		Velocity,
		AngularVelocity
	}

	public AnimationCurve volumeDependingOnSpeed;

	public string soundGroup = "PC_BB_Gen_Soul_Roll_Lp";

	public Rigidbody2D toCheckSpeed;

	public float fadeOutTime;

	public float inertia = -1f;

	public SpeedType speedToCheck;

	private PlaySoundResult psr;

	private float currentVol = -1f;

	public void Start()
	{
		if (toCheckSpeed == null)
		{
			toCheckSpeed = GetComponent<Rigidbody2D>();
		}
	}

	private void OnDisable()
	{
		Stop();
	}

	public void Play(bool relaunch = true)
	{
		// With relaunch false, a sound that is already playing is left as it is.
		if (toCheckSpeed && (relaunch || psr == null))
		{
			if (psr != null)
			{
				Stop();
			}
			psr = MasterAudio.PlaySound3DFollowTransform(soundGroup, base.transform, volumeDependingOnSpeed.Evaluate(GetSpeed()));
		}
	}

	public void Stop()
	{
		if (psr != null)
		{
			if (fadeOutTime == 0f)
			{
				MasterAudio.StopSoundGroupOfTransform(base.transform, soundGroup);
			}
			else
			{
				MasterAudio.FadeOutSoundGroupOfTransform(base.transform, soundGroup, fadeOutTime);
			}
			psr = null;
		}
	}

	public void Update()
	{
		if (psr != null)
		{
			psr.ActingVariation.AdjustVolume(volumeDependingOnSpeed.Evaluate(GetSpeed()));
		}
	}

	private float GetSpeed()
	{
		if (!toCheckSpeed)
		{
			return 0f;
		}
		float speed = 0f;
		switch (speedToCheck)
		{
		case SpeedType.Velocity:
			speed = toCheckSpeed.velocity.magnitude;
			break;
		case SpeedType.AngularVelocity:
			speed = Mathf.Abs(toCheckSpeed.angularVelocity);
			break;
		}
		// With inertia above 0 the speed is smoothed; the -1 sentinel seeds it with the first
		// reading, and e.g. inertia 5 at 0.02 s moves 0.1 of the way toward the new speed on a
		// SmoothStep curve.
		if (inertia > 0f)
		{
			if (currentVol == -1f)
			{
				currentVol = speed;
			}
			speed = (currentVol = Mathf.SmoothStep(currentVol, speed, Time.deltaTime * inertia));
		}
		return speed;
	}
}
