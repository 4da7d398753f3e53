/*
 * Restarts PlayMaker FSMs in step with the playback position of whichever listed AudioSource the
 * named playlist controller is currently using, but only while one of the allowed songs plays.
 * Each frame Update finds the active source and turns its sample position into seconds. It passes
 * that time to the one-shot and cycle handlers, which restart their FSMs when the time lands just
 * after a scheduled second. Trigger state is cleared when the source changes, playback stops being
 * eligible, or time jumps backwards, so every event can fire again on the next pass.
 */
using System;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;

public class ActionsDependingOnAudioSourceTime : MonoBehaviour
{
	/// <summary>
	/// Fires its FSMs at startAtSecond and again every duration seconds after it; maxIteration of
	/// -1 removes the end limit.
	/// </summary>
	[Serializable]
	public class MusicCycle
	{
		[Tooltip("Change the name in array")]
		public string Name;

		[Tooltip("When does the cycle start in music")]
		public float startAtSecond;

		[Tooltip("cycle duration")]
		public float duration;

		[Tooltip("To Reset when the cycle triggers")]
		public PlayMakerFSM[] toDo;

		[Tooltip("Cycles action will stop after triggering this times. Set it to -1 to make it infinite")]
		public int maxIteration = -1;

		public float LastTimeTriggered { get; set; }
	}

	[Serializable]
	public class OnShotEvent
	{
		[Tooltip("Change the name in array")]
		public string Name;

		[Tooltip("When does it trigger")]
		public float startAtSecond;

		[Tooltip("To Reset when it triggers")]
		public PlayMakerFSM[] toDo;

		/// <summary>
		/// Set on firing so a one-shot fires once per pass through the song; ResetAllTrigger clears
		/// it.
		/// </summary>
		public bool Triggered { get; set; }
	}

	[Header("Links")]
	public string playlistControllerName;

	public AudioSource[] audioSources;

	public string[] onlyTriggerIfSongName;

	[Header("Actions")]
	public MusicCycle[] allCycles;

	public OnShotEvent[] allOneShotEvents;

	[Header("Parameters")]
	public float maxTimeDiffForTriggeringEvents = 0.1f;

	/// <summary>
	/// Playback seconds from the previous frame; a smaller value now means a loop or backward seek,
	/// and 0 marks triggers as already reset.
	/// </summary>
	private float lastCurrentTime;

	private AudioSource currentAudioSource;

	private PlaylistController playlistC;

	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			// With a null array, every AudioSource on this GameObject is used.
			if (audioSources == null)
			{
				audioSources = GetComponents<AudioSource>();
			}
			ResetAllTrigger();
			lastCurrentTime = 0f;
		}
	}

	private void Start()
	{
		// Until this lookup finds a controller, Update returns at once.
		playlistC = PlaylistController.InstanceByName(playlistControllerName);
	}

	private void PreProcessFSM()
	{
		foreach (MusicCycle musicCycle in allCycles)
		{
			PlayMakerFSM[] toDo = musicCycle.toDo;
			foreach (PlayMakerFSM playMakerFSM in toDo)
			{
				if (playMakerFSM)
				{
					try
					{
						playMakerFSM.Preprocess();
					}
					catch
					{
					}
					playMakerFSM.enabled = false;
				}
			}
		}
		foreach (OnShotEvent onShotEvent in allOneShotEvents)
		{
			PlayMakerFSM[] toDo = onShotEvent.toDo;
			foreach (PlayMakerFSM playMakerFSM in toDo)
			{
				if (playMakerFSM)
				{
					try
					{
						playMakerFSM.Preprocess();
					}
					catch
					{
					}
					playMakerFSM.enabled = false;
				}
			}
		}
	}

	private void ResetAllTrigger()
	{
		foreach (OnShotEvent onShotEvent in allOneShotEvents)
		{
			onShotEvent.Triggered = false;
		}
		foreach (MusicCycle musicCycle in allCycles)
		{
			// Far enough back that the first beat passes the spacing check for any duration below
			// about 100 seconds.
			musicCycle.LastTimeTriggered = -100f;
		}
	}

	private void Update()
	{
		if (PauseManager.IsPaused || TimeManager.CurrentTimeScale <= 0f || !playlistC)
		{
			return;
		}
		if (audioSources != null && audioSources.Length > 0)
		{
			MusicSetting currentlyPlayingSound = playlistC.CurrentlyPlayingSound;
			if (currentlyPlayingSound != null && onlyTriggerIfSongName.ContainsCustom(currentlyPlayingSound.songName))
			{
				AudioSource audioSource = null;
				for (int i = 0; i < audioSources.Length; i++)
				{
					// The first listed source that the controller reports as active and that has a
					// clip wins.
					if (audioSources[i] && playlistC.ActiveAudioSource == audioSources[i] && audioSources[i].clip)
					{
						audioSource = audioSources[i];
						break;
					}
				}
				if (audioSource != null)
				{
					// A different source resets triggers so the new track's events fire from
					// scratch.
					if (audioSource != currentAudioSource)
					{
						AudioSourceReset();
						currentAudioSource = audioSource;
					}
					// Samples over sample rate gives seconds, e.g. 88200 samples at 44100 Hz is 2
					// s.
					float playbackTime = (float)audioSource.timeSamples / (float)audioSource.clip.frequency;
					if (playbackTime < lastCurrentTime)
					{
						ResetAllTrigger();
					}
					OneShotsHandling(playbackTime);
					CycleHandling(playbackTime);
					lastCurrentTime = playbackTime;
				}
				else
				{
					AudioSourceReset();
				}
			}
			else
			{
				AudioSourceReset();
			}
		}
		else
		{
			AudioSourceReset();
		}
	}

	private void AudioSourceReset()
	{
		// Resets only once: after that lastCurrentTime is 0, so frames with no valid source do no
		// further work.
		if (lastCurrentTime != 0f)
		{
			ResetAllTrigger();
			lastCurrentTime = 0f;
		}
	}

	private void CycleHandling(float currentTime)
	{
		for (int i = 0; i < allCycles.Length; i++)
		{
			if (currentTime < allCycles[i].startAtSecond || !ShouldContinueTrigger(allCycles[i], currentTime))
			{
				continue;
			}
			// Wraps elapsed time into one cycle, e.g. start 10, duration 4, time 18.05 gives 0.05,
			// which is within a 0.1 window.
			float timeSinceCycleStart = Mathf.Repeat(currentTime - allCycles[i].startAtSecond, allCycles[i].duration);
			// The second test needs the last firing to be almost a full duration ago, so frames
			// that fall inside the same window don't fire the beat again.
			if (timeSinceCycleStart <= maxTimeDiffForTriggeringEvents && Mathf.Abs(allCycles[i].LastTimeTriggered - currentTime) > allCycles[i].duration - maxTimeDiffForTriggeringEvents)
			{
				// Stores the aligned beat time (18.0 in the example) rather than the frame time,
				// so spacing checks don't drift.
				allCycles[i].LastTimeTriggered = currentTime - timeSinceCycleStart;
				TriggerActions(allCycles[i].toDo);
			}
		}
	}

	private bool ShouldContinueTrigger(MusicCycle cy, float currentTime)
	{
		// e.g. start 10, duration 4, maxIteration 2 allows times up to 18.1, which covers the
		// beats at 10, 14 and 18.
		return cy.maxIteration == -1 || currentTime <= cy.startAtSecond + (float)cy.maxIteration * cy.duration + maxTimeDiffForTriggeringEvents;
	}

	private void OneShotsHandling(float currentTime)
	{
		for (int i = 0; i < allOneShotEvents.Length; i++)
		{
			if (!allOneShotEvents[i].Triggered && currentTime >= allOneShotEvents[i].startAtSecond && Mathf.Abs(allOneShotEvents[i].startAtSecond - currentTime) < maxTimeDiffForTriggeringEvents)
			{
				allOneShotEvents[i].Triggered = true;
				TriggerActions(allOneShotEvents[i].toDo);
			}
		}
	}

	private void TriggerActions(PlayMakerFSM[] actions)
	{
		if (actions == null)
		{
			return;
		}
		for (int i = 0; i < actions.Length; i++)
		{
			if (!(actions[i] == null) && actions[i])
			{
				// Enables each FSM and stops then starts it, so its actions run from the start
				// state even if it was already running.
				actions[i].Fsm.RestartOnEnable = true;
				actions[i].enabled = true;
				actions[i].Fsm.Stop();
				actions[i].Fsm.Start();
			}
		}
	}
}
