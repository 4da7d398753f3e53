/*
 * Owns the global Unity time scale: static calls start one slow-motion coroutine at a time, and
 * each frame the time scale is pushed back to 1 unless slow motion, a player's Attack state, a
 * level-design ratio or an offline pause holds it elsewhere. The inSlowMo flag ties the two
 * together, since ResetTimeScale does nothing while it is set, so every coroutine clears it before
 * resetting. Update also raises two alternating 30 Hz tick flags for animation and sends real time
 * to shaders.
 */
using System.Collections;
using Rewired;
using UnityEngine;

public class TimeManager : SingletonMagic<TimeManager>
{
	/// <summary>
	/// True on frames where a 30 Hz tick boundary passed; the odd tick runs 1/60 s after the even
	/// one.
	/// </summary>
	public bool isEvenFrame;

	public bool isOddFrame;

	/// <summary>
	/// Holds the unscaled time of the last even tick; 0 means not yet set and makes
	/// AnimFramesHandling set it up again.
	/// </summary>
	private float lastEvenFrame;

	private float lastOddFrame;

	/// <summary>
	/// Holds the one running slow-motion coroutine, so each new request stops the previous one
	/// first.
	/// </summary>
	private Coroutine slowMotionRun;

	/// <summary>
	/// While true, ResetTimeScale leaves the time scale alone, including the per-frame reset in
	/// CheckNormalTimeScale.
	/// </summary>
	private bool inSlowMo;

	private int unscaledTimeShaderPropertyID;

	/// <summary>
	/// Any value other than 1 stops CheckNormalTimeScale from snapping the time scale back to 1.
	/// </summary>
	public float levelDesignTimeRatio = 1f;

	/// <summary>
	/// The shader ID is looked up once here so Update can reuse it each frame.
	/// </summary>
	public void OnEnable()
	{
		Magic.Helpers.EventManager.AddListener(CustomMessage.AllScenesLoaded, ResetTimeScale);
		Magic.Helpers.EventManager.AddListener(CustomMessage.PlayerDead, OnPlayerDeath);
		unscaledTimeShaderPropertyID = Shader.PropertyToID("_UnscaledTime");
	}

	public void OnDisable()
	{
		Magic.Helpers.EventManager.RemoveListener(CustomMessage.AllScenesLoaded, ResetTimeScale);
		Magic.Helpers.EventManager.RemoveListener(CustomMessage.PlayerDead, OnPlayerDeath);
	}

	public static float CurrentTimeScale => Time.timeScale;

	/// <summary>
	/// smoothDeltaTime is scaled by timeScale and smoothed over recent frames.
	/// </summary>
	public static float SpecialDeltaTime => Time.smoothDeltaTime;

	/// <summary>
	/// Does nothing if the singleton does not exist.
	/// </summary>
	public static void SlowMotion(float speed, float duration)
	{
		if (SingletonMagic<TimeManager>.singleton != null)
		{
			if (SingletonMagic<TimeManager>.singleton.slowMotionRun != null)
			{
				SingletonMagic<TimeManager>.singleton.StopCoroutine(SingletonMagic<TimeManager>.singleton.slowMotionRun);
			}
			SingletonMagic<TimeManager>.singleton.slowMotionRun = SingletonMagic<TimeManager>.singleton.StartCoroutine(SingletonMagic<TimeManager>.singleton.TimedSlowMotion(speed, duration));
		}
	}

	public static void SlowMotionWithFade(float fadeInTime, float speed, float duration, float fadeOutTime)
	{
		if (SingletonMagic<TimeManager>.singleton != null)
		{
			if (SingletonMagic<TimeManager>.singleton.slowMotionRun != null)
			{
				SingletonMagic<TimeManager>.singleton.StopCoroutine(SingletonMagic<TimeManager>.singleton.slowMotionRun);
			}
			SingletonMagic<TimeManager>.singleton.slowMotionRun = SingletonMagic<TimeManager>.singleton.StartCoroutine(SingletonMagic<TimeManager>.singleton.TimedSlowMotionWithFade(fadeInTime, speed, duration, fadeOutTime));
		}
	}

	public static void StopSlowMotion()
	{
		if (SingletonMagic<TimeManager>.singleton != null)
		{
			if (SingletonMagic<TimeManager>.singleton.slowMotionRun != null)
			{
				SingletonMagic<TimeManager>.singleton.StopCoroutine(SingletonMagic<TimeManager>.singleton.slowMotionRun);
			}
			SingletonMagic<TimeManager>.singleton.inSlowMo = false;
			// inSlowMo has to be cleared first, or ResetTimeScale would skip the reset.
			ResetTimeScale();
		}
	}

	public static void FadeInSlowMotion(float fadeInTime, float speed)
	{
		if (SingletonMagic<TimeManager>.singleton != null)
		{
			if (SingletonMagic<TimeManager>.singleton.slowMotionRun != null)
			{
				SingletonMagic<TimeManager>.singleton.StopCoroutine(SingletonMagic<TimeManager>.singleton.slowMotionRun);
			}
			SingletonMagic<TimeManager>.singleton.slowMotionRun = SingletonMagic<TimeManager>.singleton.StartCoroutine(SingletonMagic<TimeManager>.singleton.TimedFadeInSlowMotion(fadeInTime, speed));
		}
	}

	public static void FadeOutSlowMotion(float fadeOutTime, float speed)
	{
		if (SingletonMagic<TimeManager>.singleton != null)
		{
			if (SingletonMagic<TimeManager>.singleton.slowMotionRun != null)
			{
				SingletonMagic<TimeManager>.singleton.StopCoroutine(SingletonMagic<TimeManager>.singleton.slowMotionRun);
			}
			SingletonMagic<TimeManager>.singleton.slowMotionRun = SingletonMagic<TimeManager>.singleton.StartCoroutine(SingletonMagic<TimeManager>.singleton.TimedFadeOutSlowMotion(fadeOutTime, speed));
		}
	}

	/// <summary>
	/// Blends from the current scale to speed over fadeInTime real seconds, holds it for duration,
	/// then blends back to 1. Example: from 1 toward 0.2 with fadeInTime 0.5, after 0.25 s the
	/// ratio is 0.5 and the scale is 0.6.
	/// </summary>
	public IEnumerator TimedSlowMotionWithFade(float fadeInTime, float speed, float duration, float fadeOutTime)
	{
		inSlowMo = true;
		float time = 0f;
		float initialRatio = CurrentTimeScale;
		while (time < fadeInTime)
		{
			float ratio = time / fadeInTime;
			float speedToApply = Mathf.Lerp(initialRatio, speed, ratio);
			SetTimeScale(speedToApply);
			time += Time.unscaledDeltaTime;
			// WaitForSecondsRealtime(0) waits one frame whatever the time scale is, so the fade
			// still moves at scale 0.
			yield return new WaitForSecondsRealtime(0f);
		}
		// The loop ends before the ratio reaches 1, so the exact target is set here; with
		// fadeInTime 0 it is set at once.
		SetTimeScale(speed);
		yield return new WaitForSecondsRealtime(duration);
		time = 0f;
		initialRatio = CurrentTimeScale;
		while (time < fadeOutTime)
		{
			float fadeOutRatio = time / fadeOutTime;
			float fadeOutSpeed = Mathf.Lerp(initialRatio, 1f, fadeOutRatio);
			SetTimeScale(fadeOutSpeed);
			time += Time.unscaledDeltaTime;
			yield return new WaitForSecondsRealtime(0f);
		}
		inSlowMo = false;
		ResetTimeScale();
	}

	/// <summary>
	/// Leaves inSlowMo set and the scale at speed until a fade-out or StopSlowMotion ends it.
	/// </summary>
	public IEnumerator TimedFadeInSlowMotion(float fadeInTime, float speed)
	{
		inSlowMo = true;
		float time = 0f;
		float initialRatio = CurrentTimeScale;
		while (time < fadeInTime)
		{
			float ratio = time / fadeInTime;
			float speedToApply = Mathf.Lerp(initialRatio, speed, ratio);
			SetTimeScale(speedToApply);
			time += Time.unscaledDeltaTime;
			yield return new WaitForSecondsRealtime(0f);
		}
		SetTimeScale(speed);
	}

	public IEnumerator TimedFadeOutSlowMotion(float fadeOutTime, float speed)
	{
		// With no slow motion active there is nothing to fade back from.
		if (!inSlowMo)
		{
			yield break;
		}
		float time = 0f;
		float initialRatio = CurrentTimeScale;
		while (time < fadeOutTime)
		{
			float ratio = time / fadeOutTime;
			float speedToApply = Mathf.Lerp(initialRatio, 1f, ratio);
			SetTimeScale(speedToApply);
			time += Time.unscaledDeltaTime;
			yield return new WaitForSecondsRealtime(0f);
		}
		inSlowMo = false;
		ResetTimeScale();
	}

	/// <summary>
	/// The duration is counted with scaled deltaTime, so speed 0.5 for duration 1 lasts about 2
	/// real seconds.
	/// </summary>
	public IEnumerator TimedSlowMotion(float speed, float duration)
	{
		inSlowMo = true;
		SetTimeScale(speed);
		float time = 0f;
		while (time < duration)
		{
			time += Time.deltaTime;
			yield return null;
		}
		inSlowMo = false;
		ResetTimeScale();
	}

	public static void SetTimeScaleFromLevelDesign(float newTimeScale)
	{
		SingletonMagic<TimeManager>.singleton.levelDesignTimeRatio = newTimeScale;
		SetTimeScale(newTimeScale);
	}

	/// <summary>
	/// Limits the scale to 0..2, so 3 becomes 2 and -1 becomes 0.
	/// </summary>
	public static void SetTimeScale(float newTimeScale)
	{
		Time.timeScale = Mathf.Clamp(newTimeScale, 0f, 2f);
	}

	/// <summary>
	/// The object parameter lets this method be registered as an event listener.
	/// </summary>
	public static void ResetTimeScale(object obj = null)
	{
		// Skipped during slow motion; without a singleton the scale is still forced to 1.
		if (!SingletonMagic<TimeManager>.singleton || !SingletonMagic<TimeManager>.singleton.inSlowMo)
		{
			Time.timeScale = 1f;
			if (SingletonMagic<TimeManager>.singleton)
			{
				SingletonMagic<TimeManager>.singleton.levelDesignTimeRatio = 1f;
			}
		}
	}

	private void Update()
	{
		// Runs first so the flags and shader time below see this frame's scale decision.
		CheckNormalTimeScale();
		AnimFramesHandling();
		UpdateShaderUnscaledTime();
	}

	private void AnimFramesHandling()
	{
		// Sets up the two tick times, half a tick apart. Example: at t=10 the even time is 10.0167
		// and the odd one 10.0333; at t=10.06 the even time moves to 10.05 and sets the flag,
		// while the odd test (10.0667) fails.
		if (lastEvenFrame == 0f || lastOddFrame == 0f)
		{
			lastEvenFrame = Time.unscaledTime + 1f / 60f;
			lastOddFrame = Time.unscaledTime + 1f / 30f;
		}
		float unscaledTime = Time.unscaledTime;
		if (unscaledTime >= lastEvenFrame + 1f / 30f)
		{
			// Catches up over long frames so the flag fires once, not once per missed tick.
			while (lastEvenFrame + 1f / 30f < unscaledTime)
			{
				lastEvenFrame += 1f / 30f;
			}
			isEvenFrame = true;
		}
		else
		{
			isEvenFrame = false;
		}
		if (unscaledTime >= lastOddFrame + 1f / 30f)
		{
			while (lastOddFrame + 1f / 30f < unscaledTime)
			{
				lastOddFrame += 1f / 30f;
			}
			isOddFrame = true;
		}
		else
		{
			isOddFrame = false;
		}
	}

	private void CheckNormalTimeScale()
	{
		// While playing normally, any scale other than 1 is reset unless something below keeps it.
		if (!PauseManager.IsPaused && !CinematicManager.isInCinematic && Time.timeScale != 1f)
		{
			bool shouldResetTimeScale = true;
			foreach (Custom2DController spawnedPlayer in PlayerNetSpawner.SpawnedPlayers)
			{
				// A player in the Attack state keeps the current scale.
				if (spawnedPlayer.stateMachine.IsStateActive("Attack"))
				{
					shouldResetTimeScale = false;
				}
			}
			if (levelDesignTimeRatio != 1f)
			{
				shouldResetTimeScale = false;
			}
			if (shouldResetTimeScale)
			{
				ResetTimeScale();
			}
		}
		else if (PauseManager.IsPaused && !PlayerNetSpawner.isOnline)
		{
			SetTimeScale(0f);
		}
	}

	public void OnPlayerDeath(object param = null)
	{
	}

	private void UpdateShaderUnscaledTime()
	{
		// Gives shaders a clock that keeps running when timeScale is 0.
		Shader.SetGlobalFloat(unscaledTimeShaderPropertyID, Time.unscaledTime);
	}
}
