/*
 * Drives gamepad rumble for Rewired players through static calls that set motor strength and store
 * a per-player countdown. Update runs those countdowns down in unscaled time and stops the motors
 * when they expire, so pause and slow motion do not stretch rumble. Timers are kept in two static
 * lists, one for the main motors and one for the Xbox One left trigger motor, each with one reused
 * entry per player. The lists are created in Start, and the option in saved data can turn all
 * vibration off.
 */
using System.Collections.Generic;
using Rewired;
using Rewired.Platforms.XboxOne;
using UnityEngine;

public class Vibration : SingletonMagic<Vibration>
{
	public enum VibrationType
	{
		None,
		Small,
		Medium,
		Strong,
		Extreme
	}

	/// <summary>
	/// Timer entry; time -100 marks a countdown that has ended and whose motors were already
	/// stopped.
	/// </summary>
	public class PlayerAndTime
	{
		public Player player;

		public float time;
	}

	/// <summary>
	/// Entries are never removed; a player's existing entry is reused for each new vibration.
	/// </summary>
	private static List<PlayerAndTime> timeRemainingPerPlayer;

	public float switchAmplitudeRatio = 1.5f;

	private static List<PlayerAndTime> timeRemainingPerPlayerLeftTrigger;

	private float lastTimeCheckInfinite;

	/// <summary>
	/// Period, in real seconds, used by InfiniteVibrationCheck.
	/// </summary>
	private const float INFINITE_CHECK_EVERY = 5f;

	private void Start()
	{
		timeRemainingPerPlayer = new List<PlayerAndTime>();
		timeRemainingPerPlayerLeftTrigger = new List<PlayerAndTime>();
	}

	public static void StartVibration(VibrationType type, Player target, bool checkRealPlayer = false)
	{
		if (target == null)
		{
			return;
		}
		if (checkRealPlayer && !IsRealPlayer(target))
		{
			return;
		}
		// Each level maps to a strength and seconds pair, for example Medium is 0.25 for 0.5 s.
		switch (type)
		{
		case VibrationType.Small:
			StartVibration(0.1f, 0.25f, target);
			break;
		case VibrationType.Medium:
			StartVibration(0.25f, 0.5f, target);
			break;
		case VibrationType.Strong:
			StartVibration(0.5f, 0.5f, target);
			break;
		case VibrationType.Extreme:
			StartVibration(1f, 1f, target);
			break;
		case VibrationType.None:
			break;
		}
	}

	/// <summary>
	/// True only when an active hardware controller's spawned player uses this input, is not AI
	/// and, when online, is owned by the local photon view.
	/// </summary>
	public static bool IsRealPlayer(Player target)
	{
		for (int i = 0; i < PlayerNetSpawner.ActiveHardwareController.Count; i++)
		{
			if (!(PlayerNetSpawner.ActiveHardwareController[i].spawnedPlayer == null) && PlayerNetSpawner.ActiveHardwareController[i].spawnedPlayer.PlayerInput == target && !PlayerNetSpawner.ActiveHardwareController[i].spawnedPlayer.GetIsPlayerIA() && (!PlayerNetSpawner.isOnline || PlayerNetSpawner.ActiveHardwareController[i].spawnedPlayer.MyPhotonView.isMine))
			{
				return true;
			}
		}
		return false;
	}

	public static void StartVibration(float value, float duration, Player target, bool checkRealPlayer = false)
	{
		if (!SaveManager.GetSavedData().optionsGameValues.vibration || target == null || (checkRealPlayer && !IsRealPlayer(target)))
		{
			return;
		}
		// A new call replaces the running strength and restarts the countdown instead of stacking.
		NormalEffectiveVibration(value, target);
		bool timerFound = false;
		for (int i = 0; i < timeRemainingPerPlayer.Count; i++)
		{
			if (timeRemainingPerPlayer[i].player == target)
			{
				timerFound = true;
				timeRemainingPerPlayer[i].time = duration;
				break;
			}
		}
		if (!timerFound)
		{
			timeRemainingPerPlayer.Add(new PlayerAndTime
			{
				player = target,
				time = duration
			});
		}
	}

	private static void SwitchEffectiveVibration(float value, Player target)
	{
	}

	private static void NormalEffectiveVibration(float value, Player target)
	{
		// Online, only the last active controller is driven, and only if it is a joystick;
		// offline, every pad of the player is driven. Both motors get the same value.
		if (PlayerNetSpawner.isOnline)
		{
			Controller lastActiveController = target.controllers.GetLastActiveController();
			if (lastActiveController != null && lastActiveController is Joystick)
			{
				Joystick joystick = lastActiveController as Joystick;
				if (joystick.supportsVibration)
				{
					joystick.SetVibration(value, value);
				}
			}
			return;
		}
		for (int i = 0; i < target.controllers.Joysticks.Count; i++)
		{
			if (target.controllers.Joysticks[i].supportsVibration)
			{
				target.controllers.Joysticks[i].SetVibration(value, value);
			}
		}
	}

	public static void StopVibration(Player target)
	{
		for (int i = 0; i < target.controllers.Joysticks.Count; i++)
		{
			if (target.controllers.Joysticks[i].supportsVibration)
			{
				target.controllers.Joysticks[i].StopVibration();
			}
		}
	}

	public static void StopLeftTriggerVibration(Player target)
	{
		foreach (Joystick joystick in target.controllers.Joysticks)
		{
			// Only pads that expose the Xbox One extension have a trigger motor to address.
			XboxOneGamepadExtension extension = joystick.GetExtension<XboxOneGamepadExtension>();
			if (extension != null)
			{
				extension.SetVibration(XboxOneGamepadMotorType.LeftTriggerMotor, 0f);
			}
		}
	}

	private void Update()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (timeRemainingPerPlayer != null)
		{
			for (int i = 0; i < timeRemainingPerPlayer.Count; i++)
			{
				// Values at or below -100 are already stopped and are skipped.
				if (timeRemainingPerPlayer[i].time > -100f)
				{
					if (timeRemainingPerPlayer[i].time <= 0f)
					{
						// The sentinel is set before stopping so each expired timer stops the
						// motors only once.
						timeRemainingPerPlayer[i].time = -100f;
						StopVibration(timeRemainingPerPlayer[i].player);
					}
					else
					{
						timeRemainingPerPlayer[i].time -= Time.unscaledDeltaTime;
					}
				}
			}
		}
		if (timeRemainingPerPlayerLeftTrigger == null)
		{
			return;
		}
		for (int j = 0; j < timeRemainingPerPlayerLeftTrigger.Count; j++)
		{
			if (!(timeRemainingPerPlayerLeftTrigger[j].time > -100f))
			{
				continue;
			}
			if (timeRemainingPerPlayerLeftTrigger[j].time <= 0f)
			{
				timeRemainingPerPlayerLeftTrigger[j].time = -100f;
				// This stops the trigger motor of the player's pads.
				StopLeftTriggerVibration(timeRemainingPerPlayerLeftTrigger[j].player);
			}
			else
			{
				timeRemainingPerPlayerLeftTrigger[j].time -= Time.unscaledDeltaTime;
			}
		}
	}

	/// <summary>
	/// Adds up real time and stops every player's vibration once more than 5 seconds have passed.
	/// </summary>
	private void InfiniteVibrationCheck()
	{
		lastTimeCheckInfinite += Time.unscaledDeltaTime;
		if (lastTimeCheckInfinite > INFINITE_CHECK_EVERY)
		{
			lastTimeCheckInfinite = 0f;
			StopAllVibration();
		}
	}

	/// <summary>
	/// Stops any pad whose motor 0 is still running while its player has no live timer between 0
	/// and 10 seconds. Example: 0.3 s left keeps the pad running; a timer at -100 lets it be
	/// stopped.
	/// </summary>
	public static void StopAllVibrationOnLeakedOnes()
	{
		for (int i = 0; i < ReInput.players.Players.Count; i++)
		{
			Player player = ReInput.players.Players[i];
			bool hasRunningTimer = false;
			for (int j = 0; j < timeRemainingPerPlayer.Count; j++)
			{
				if (timeRemainingPerPlayer[j].player == player && timeRemainingPerPlayer[j].time < 10f && timeRemainingPerPlayer[j].time > 0f)
				{
					hasRunningTimer = true;
					break;
				}
			}
			if (hasRunningTimer)
			{
				continue;
			}
			for (int k = 0; k < player.controllers.Joysticks.Count; k++)
			{
				if (player.controllers.Joysticks[k].supportsVibration && player.controllers.Joysticks[k].GetVibration(0) > 0f)
				{
					player.controllers.Joysticks[k].StopVibration();
				}
			}
		}
	}

	public static void StopAllVibration()
	{
		for (int i = 0; i < ReInput.players.Players.Count; i++)
		{
			StopVibration(ReInput.players.Players[i]);
		}
	}

	public static void StartLeftTriggerVibration(float value, float duration, Player target)
	{
		if (!SaveManager.GetSavedData().optionsGameValues.vibration || target == null)
		{
			return;
		}
		// Players whose pads lack the extension get no trigger timer.
		foreach (Joystick joystick in target.controllers.Joysticks)
		{
			XboxOneGamepadExtension extension = joystick.GetExtension<XboxOneGamepadExtension>();
			if (extension == null)
			{
				continue;
			}
			extension.SetVibration(XboxOneGamepadMotorType.LeftTriggerMotor, value);
			bool timerFound = false;
			// Inside the pad loop, so with two pads the same player entry is just set twice.
			for (int i = 0; i < timeRemainingPerPlayerLeftTrigger.Count; i++)
			{
				if (timeRemainingPerPlayerLeftTrigger[i].player == target)
				{
					timerFound = true;
					timeRemainingPerPlayerLeftTrigger[i].time = duration;
					break;
				}
			}
			if (!timerFound)
			{
				timeRemainingPerPlayerLeftTrigger.Add(new PlayerAndTime
				{
					player = target,
					time = duration
				});
			}
		}
	}
}
