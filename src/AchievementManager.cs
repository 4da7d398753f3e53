/*
 * Runs the achievement flow as a persistent singleton that builds itself after the first scene
 * load or on first access to Current. It attaches the Steam checker, waits for it to initialize,
 * then, once the save system is ready, reconciles every achievement against the save data. Save
 * data keeps two flags per achievement: done (earned locally) and sent (confirmed by the
 * platform). The callback from AchivementUnlocked sets sent only on a true platform result, so an
 * achievement that fails to send stays done and is sent again on the next check.
 */
using System;
using UnityEngine;
using Magic.Helpers;

public class AchievementManager : SingletonNoEdit<AchievementManager> {
	public delegate void AchievementUnlocked(string achievementName);

	AchievementCheckerBase checker;

	/// <summary>
	/// Static, so it persists across scenes and keeps the manager from being built twice.
	/// </summary>
	private static bool initDone = false;
	public static bool InitDone { get { return initDone; } }

	/// <summary>
	/// True only after the checker reports a successful init; the static Unlock does nothing until
	/// then.
	/// </summary>
	private static bool achievementCheckOk = false;

	/// <summary>
	/// Start of the current ten-second window for NeedSendProgression; every call to Init resets
	/// it.
	/// </summary>
	float TimeReference;

	static Func<bool> ads;

	/// <summary>
	/// Calls Init first, so reading Current builds the manager on demand and also resets
	/// TimeReference.
	/// </summary>
	public static AchievementCheckerBase Current { get { Init(); return singleton.checker; } }

	/// <summary>
	/// Fixed list evaluated one by one through CheckAchievementsStatusByName by
	/// CheckEndLevelAchievement.
	/// </summary>
	AchievementName[] achievementLevelTocheck = new AchievementName[]{ AchievementName.SC1Complete, AchievementName.SkullCanyonCompleted, AchievementName.TaoistTempleCompleted, AchievementName.UnderworldCompleted, AchievementName.FlammingMountainCompleted,
		AchievementName.GameEnding,AchievementName.Undying, AchievementName.SpeedRun};

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	public static void Init() {
		// Application.isPlaying keeps edit-mode calls from creating objects; initDone makes the
		// setup run once.
		if (Application.isPlaying && !initDone) {
			initDone = true;

			GameObject achievementManager = new GameObject("AchievementManager");
			achievementManager.AddComponent<AchievementManager>();
			DontDestroyOnLoad(achievementManager);
			singleton.PickLoader();

			if (singleton.checker) {
				// The checker reports back asynchronously through AchievementCheckerInitDone.
				singleton.checker.Init(singleton.AchievementCheckerInitDone);
			}
		}

		singleton.TimeReference = Time.realtimeSinceStartup;
	}

	void PickLoader() {
		checker = gameObject.AddComponent<AchievementCheckerPc>();
	}

	void AchievementCheckerInitDone(bool initOk) {
		if (initOk) {
			// Reconciliation waits until SaveManager.InitDone, since it reads and writes saved
			// achievement flags.
			this.RunWhenTrue(CheckAllAchievementsStatus, () => SaveManager.InitDone);
		}else {
			Magic.Helpers.MagicDebug.DebugLogError("Achievement checker disabled");
		}
		achievementCheckOk = initOk;
	}

	public void CheckAllAchievementsStatus() {
		// Guard shared by every check: nothing runs in demo mode or before the platform has
		// started.
		if (GlobalSettingsInfo.singleton.demoMode || PlatformManager.Current == null || !PlatformManager.Current.IsStartOK()) {
			return;
		}
		if (checker != null) {
			System.Collections.Generic.List<AchievementData> achievements = GlobalParam.AchievementList.GetAllAchievements();
			AchievementSaveData achievementSaveData = SaveManager.GetSavedData().AchievementSaveData;

			foreach (AchievementData achievementData in achievements) {
				string uniqueName = achievementData.uniqueName;
				// Three cases per achievement: already sent is only logged; done but not sent is
				// sent again; otherwise it is evaluated and, if met, marked done and sent.
				if (achievementSaveData.IsSent(achievementData)) {
					Magic.Helpers.MagicDebug.DebugLog("Achievement " + uniqueName + " is unlocked on platform");
                }else if (achievementSaveData.IsDone(achievementData)) {
					Magic.Helpers.MagicDebug.DebugLog("Achievement " + uniqueName + " is unlocked on save but not on platform. Sending to platform.");
					checker.Unlock(achievementData, AchivementUnlocked(achievementSaveData, achievementData));
				}else {
					// One-shot achievements and ones already flagged AchievementComplete are not
					// evaluated in this sweep.
					if (achievementData.achievement != null && !achievementData.achievement.isOneShoot && !achievementData.achievement.AchievementComplete && achievementData.achievement.CheckIsCompleted()) {
                        // Marked done before sending, so a failed send is retried later from the
                        // done-but-not-sent branch.
                        achievementSaveData.SetDone(achievementData);
						Magic.Helpers.MagicDebug.DebugLog("Achievement " + uniqueName+ " should be unlocked");
						checker.Unlock(achievementData, AchivementUnlocked(achievementSaveData, achievementData));
					}
				}
			}
		}else {
			Magic.Helpers.MagicDebug.DebugLog("Checker null");
		}
	}

	/// <summary>
	/// Same three-way logic as CheckAllAchievementsStatus for a single achievement, but without the
	/// one-shot filter, so one-shot achievements can complete here.
	/// </summary>
	public void CheckAchievementsStatusByName(AchievementName _name, Custom2DController controller = null) {
        Magic.Helpers.MagicDebug.DebugLogError("check ach by name");
        if (GlobalSettingsInfo.singleton.demoMode || PlatformManager.Current == null || !PlatformManager.Current.IsStartOK()) {
			return;
		}
        // In online play a controller whose PhotonView is not owned locally is ignored, so only
        // the local player's actions are evaluated.
        if (controller != null && PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine)
        {
            return;
        }
        Magic.Helpers.MagicDebug.DebugLogError("check achievement by name");

        if (checker != null) {           

            AchievementData achievementData = GlobalParam.AchievementList.GetAchievement(_name);
            AchievementSaveData achievementSaveData = SaveManager.GetSavedData().AchievementSaveData;

            if (achievementData != null)
            {
                string uniqueName = achievementData.uniqueName;
                if (achievementSaveData.IsSent(achievementData))
                {
                    Magic.Helpers.MagicDebug.DebugLog("Achievement " + uniqueName + " is unlocked on platform");
                }
                else if (achievementSaveData.IsDone(achievementData))
                {
                    Magic.Helpers.MagicDebug.DebugLog("Achievement " + uniqueName + " is unlocked on save but not on platform. Sending to platform.");
                    checker.Unlock(achievementData, AchivementUnlocked(achievementSaveData, achievementData));
                }
                else
                {
                    if (achievementData.achievement != null && !achievementData.achievement.AchievementComplete && achievementData.achievement.CheckIsCompleted())
                    {
                        achievementSaveData.SetDone(achievementData);
                        Magic.Helpers.MagicDebug.DebugLog("Achievement " + uniqueName + " should be unlocked");
                        checker.Unlock(achievementData, AchivementUnlocked(achievementSaveData, achievementData));
                    }
                }
            }
            else
            {
                Magic.Helpers.MagicDebug.DebugLogError("Achievement " + _name + " NotFound");
            }
        }
        else
        {
            Magic.Helpers.MagicDebug.DebugLogError("checker null or is not local client");
        }
	}

	/// <summary>
	/// Returns true at most once per ten seconds of real time and restarts the window when it does:
	/// reference 5 and now 16 gives true and moves the reference to 16, while now 12 gives false.
	/// </summary>
	bool NeedSendProgression() {
		float time = Time.realtimeSinceStartup;
		if (time - TimeReference > 10f) {
			TimeReference = time;
			return true;
		}
		return false;
	}

	public void CheckEndLevelAchievement() {
        if (GlobalSettingsInfo.singleton.demoMode || PlatformManager.Current == null || !PlatformManager.Current.IsStartOK())
        {
            return;
        }
        if (checker == null) {
            return;
        }
		for (int i = 0; i < achievementLevelTocheck.Length; i++)
		{
			CheckAchievementsStatusByName(achievementLevelTocheck[i]);
		}
    }

	/// <summary>
	/// Builds the per-send callback: a true platform result marks the achievement sent; false
	/// leaves it done so a later check sends it again.
	/// </summary>
	static Action<bool> AchivementUnlocked(AchievementSaveData achievementSaveData, AchievementData achievementUniqueName) {
		return delegate (bool status) { if (status) { achievementSaveData.SetSent(achievementUniqueName); } };
	}

	/// <summary>
	/// Direct unlock path: skipped in demo mode or until the checker's init has succeeded; marks
	/// done, passing forceSave to the save data, before asking the platform.
	/// </summary>
	public static void Unlock(AchievementData achievementData, bool forceSave = false) {
		if (GlobalSettingsInfo.singleton.demoMode)
			return;
		Init();
		if (Current != null && achievementCheckOk) {
			AchievementSaveData achievementSaveData = SaveManager.GetSavedData().AchievementSaveData;
			achievementSaveData.SetDone(achievementData, forceSave);
			Current.Unlock(achievementData, AchivementUnlocked(achievementSaveData, achievementData));
		}
	}
}
