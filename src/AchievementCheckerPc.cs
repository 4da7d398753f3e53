/*
 * Bridges achievements to Steam through the Facepunch.Steamworks achievements object, reached via
 * the PlatformManager's current LoaderPc. Init must run first: it stores the loader, subscribes a
 * logging handler, and starts a coroutine that reports success once the loader flags its
 * achievements as initialized. Unlock then triggers an achievement by its Steam id and passes the
 * resulting platform state to the caller's callback. In debug builds a key chord clears every
 * achievement from both the save data and Steam.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;

public class AchievementCheckerPc : AchievementCheckerBase {
	/// <summary>
	/// Set only by the init coroutine once the loader reports achievements ready.
	/// </summary>
	private bool initOk = false;
	/// <summary>
	/// Assigned in Init; the string Unlock does nothing while it is null, and the reset path also
	/// goes through it.
	/// </summary>
	private LoaderPc steamLoader;

	private void Start() {
		
	}

	private void Update() {
		if (!Debug.isDebugBuild) {
			return;
		}

		// Fires on Ctrl+A whichever key goes down second, so the chord works in either press
		// order.
		if (Input.GetKeyDown(KeyCode.A) && Input.GetKey(KeyCode.LeftControl) ||
			Input.GetKey(KeyCode.A) && Input.GetKeyDown(KeyCode.LeftControl)) {
			ResetAllAchievementsStatus();
		}
	}

	

	public void ResetAllAchievementsStatus()
    {
        // Skipped in demo mode or when the platform has not started; otherwise clears the local
        // save flags and the Steam state of every listed achievement.
        if (GlobalSettingsInfo.singleton.demoMode || PlatformManager.Current == null || !PlatformManager.Current.IsStartOK())
        {
            return;
        }
        System.Collections.Generic.List<AchievementData> achievements = GlobalParam.AchievementList.GetAllAchievements();
        AchievementSaveData achievementSaveData = SaveManager.GetSavedData().AchievementSaveData;
      
        foreach (AchievementData achievementData in achievements)
        {
            string uniqueName = achievementData.uniqueName;
            achievementSaveData.Reset(achievementData);

            steamLoader.SteamManager.Achievements.Reset(achievementData.idPerPlatform.steamID);
            
        }

    }
    

	public override void Init(Action<bool> initCallback) {
		initOk = false;
		steamLoader = PlatformManager.Current as LoaderPc;
		// If the loader, its Steam manager or its achievements object is missing, no coroutine
		// starts and initCallback is not invoked.
		if (steamLoader != null && steamLoader.SteamManager != null && steamLoader.SteamManager.Achievements != null) {
			steamLoader.SteamManager.Achievements.OnAchievementStateChanged += AchievementUpdated;
			StartCoroutine(WaitForAchievementInit(initCallback));
		}
    }

	/// <summary>
	/// Logs every public and non-public instance field of the changed achievement through
	/// reflection, wrapped in rich-text color tags for the log console.
	/// </summary>
	private void AchievementUpdated(Facepunch.Steamworks.Achievement obj) {
		Magic.Helpers.MagicDebug.DebugLog("Achievement updated :" + obj.Id + "- " + obj.Name);

        StringBuilder sb = new StringBuilder();

        sb.AppendLine("<color=#88dd88>Achievement updated : " + obj.Id + "</color>");

        FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance |
                                                         BindingFlags.NonPublic |
                                                         BindingFlags.Public);

        foreach (FieldInfo field in fields)
        {
            if (field != null)
            {

                sb.AppendLine("  <color=#aaaaaa>" +field.Name +":</color>\t <color=#fffff>"+ field.GetValue(obj) +"</color>");
            }
        }
        Magic.Helpers.MagicDebug.DebugLog(sb.ToString());
    }

	public override void Unlock(AchievementData achievement, Action<bool> unlockedCallback = null) {
		if (achievement != null)
        {
			Magic.Helpers.MagicDebug.DebugLog(" PC checkeer");
			// Delegates to the string overload using the achievement's Steam id.
			Unlock(achievement.idPerPlatform.steamID, unlockedCallback);
		}
	}

	public override void SendProgression(AchievementData _achievement)
	{
	}

	public void Unlock(string achievement, Action<bool> unlockedCallback = null) {
		if (steamLoader != null && steamLoader.SteamManager.Achievements != null) {
			bool state = steamLoader.SteamManager.Achievements.Trigger(achievement);
			// When Trigger reports false, the achievement is looked up and its own State decides,
			// so one already unlocked on Steam still reports true; an id Find cannot resolve
			// reports false.
			if (!state) {
				Facepunch.Steamworks.Achievement steamachievement = steamLoader.SteamManager.Achievements.Find(achievement);
				state = steamachievement != null && steamachievement.State;
			}
			// The callback receives the final state; without one the state is only logged.
			if (unlockedCallback != null) {
				unlockedCallback.Invoke(state);
			}else {
				Magic.Helpers.MagicDebug.DebugLog("Unlocked achievement : " + achievement + " : " + state);
			}
		}
	}

	/// <summary>
	/// Polls once per frame until the loader sets achievementsInitOk, then reports true; with no
	/// loader it reports false at once.
	/// </summary>
	private IEnumerator WaitForAchievementInit(Action<bool> initCallback) {
		if (steamLoader != null) {
			while (!steamLoader.achievementsInitOk) {
				yield return null;
			}
			initOk = true;
		}else {
			initOk = false;
		}

		initCallback(initOk);
	}
}
