/*
 * Loads a destination chosen by type, first removing players and keeping per-map stats if those
 * options are set. The load happens either directly or through the end-of-level stats screen,
 * which gets EffectiveLoad as its callback. Selector types fall back to Normal when the global
 * parameters turn that selector off. EffectiveLoad loads the named scene, or the checkpoint when
 * no scene name is given, and logs any exception instead of rethrowing it.
 */
using Magic.Helpers;
using UnityEngine;

[AddComponentMenu ("Activable/LoadSceneActivable")]
public class LoadSceneActivable : Activable
{
	public LoadType type;
	public string toLoad;
	[TooltipAttribute ("If Set to true, will not reset data per map of players when loading new map. Useful for bonus level for exemple")]
	[ShowOnCondition ("triggerEndOfLevelStats", true)]
	public bool preventStatsResetOnNewMap;
	public Destination checkPointToLoad;
	public bool removePlayers;
	public bool isOnlineSelectionScene;

	public bool forceAdventureMode = true;
	[Header ("Stats")]
	public bool triggerEndOfLevelStats = true;

	public override void Activate ()
	{
		MagicDebug.DebugLog ("demo mode:" + GlobalSettingsInfo.singleton.demoMode);
		switch (type) {
		case LoadType.MapSelector:
			if (!GlobalGameParam.singleton.adventureLevelSelector) {
				// This changes the component's own type field, so later activations of this
				// instance stay Normal even if the selector is turned back on.
				type = LoadType.Normal;
			} 
			break;
		case LoadType.PvPMapSelector:
			if (!GlobalGameParam.singleton.pvpLevelSelector) {
				type = LoadType.Normal;
			}
			break;
		}
		if (removePlayers) {
			PlayerNetSpawner.UnspawnAllPlayers ();
		}
		StatisticsManager.DebugLogAllDataPerMap ();
		if (preventStatsResetOnNewMap) {
			// The flag is set before loading so that the next load keeps the per-map player data.
			StatisticsManager.NoPerMapDataResetOnNextLoading = true;
		}
		if (triggerEndOfLevelStats && GlobalGameParam.singleton.endOfLevelScore) {
			// EffectiveLoad is passed to EndOfLevel here instead of being called directly.
			EndOfLevelStats.EndOfLevel (EffectiveLoad);
		} else {
			EffectiveLoad ();
		}
	}

	public void EffectiveLoad ()
	{
		try {
			switch (type) {
			case LoadType.Normal:
			case LoadType.MapSelector:
				// An empty scene name falls through to the checkpoint; if the checkpoint
				// descriptor is also empty, nothing is loaded.
				if (toLoad != string.Empty) {
					CustomSceneManager.CompleteLoadScene (toLoad, forceAdventureMode);
				} else if (checkPointToLoad.descriptor != string.Empty) {
					PlayerNetSpawner.LoadCheckPoint (checkPointToLoad);
				}
				break;
			case LoadType.GoBackMenu:
				ScenesLoader.ReturnToMainMenu ();
				break;
			case LoadType.PlayAgain:
				// Adventure mode reloads the last checkpoint; other modes reload the active scene,
				// and PvP modes also hide the current menu.
				if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode () == GlobalGameplayManager.GameMode.Adventure) {
					PlayerNetSpawner.LoadLastCheckPoint ();
				} else {
					if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp ()) {
						CustomSceneManager.CompleteLoadScene (SceneManagerHelper.ActiveSceneName, forceAdventureMode);
						PlayerUI.GetPlayerUI ().menuManager.HideCurrentMenu ();
					} else {
						CustomSceneManager.CompleteLoadScene (SceneManagerHelper.ActiveSceneName, forceAdventureMode);
					}
				}
				break;
			case LoadType.PvPMapSelector:
				ScenesLoader.LoadPvPLevelSelectorScene (false);
				break;
			case LoadType.MapFromMainMenu:
				// The loading screen is set to the default and the next loading is overridden
				// before loading from the main menu.
				PlayerUI.GetPlayerUI ().ChangeLoadingScreen (SingletonNoEdit<ScenesLoader>.singleton.defaultLoading);
				PlayerUI.GetPlayerUI ().OverrideNextLoading ();
				if (toLoad != string.Empty) {
					CustomSceneManager.CompleteLoadScene (toLoad, forceAdventureMode);
				} else if (checkPointToLoad.descriptor != string.Empty) {
					PlayerNetSpawner.LoadCheckPoint (checkPointToLoad);
				}
					break;
			default:
				break;
			}
		} catch (System.Exception e) {
			MagicDebug.DebugLogError ("Failed to load scene from activable with type :" + type);
			MagicDebug.DebugLogError (e.Message + "----" + e.StackTrace);
		}
	}

	/// <summary>
	/// Deactivating has no effect on this activable.
	/// </summary>
	public override void Deactivate ()
	{
	}

	public override void Stop ()
	{
	}
}
