/*
 * Asset holding preload data for each map. SetNewSceneData takes the entry whose Name matches the
 * scene, along with the level descriptor of the same name, and gives ScenesLoader everything to
 * load for that map: enemy, GPE, skin and FX lists, the player and level types, and the sound
 * banks. Unless the loading screen is set to override the next load, it also sets the loading
 * screen parameters. It then reconciles the sound banks already loaded, unloading the ones the new
 * map doesn't need and keeping the rest through the scene change.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;



[ExecuteInEditMode]
public class PreLoadingDataPerMap : ScriptableObject
{
	public List<PerMapData> allMapping;

	[FxName]
	[SerializeField]
	public string[] alwaysLoadedPvPFX;


	
	[HideInInspector]
	public bool duringMerge;

	public void Init()
	{
		Debug.unityLogger.logEnabled = true;

	}

	public void SetNewSceneData(string sceneName)
	{
		// A scene with no matching entry leaves ScenesLoader and the loading screen untouched.
		var currentNameMapping = allMapping.Where((map) => map.Name == sceneName);

		if(currentNameMapping.Count() > 0)
		{
			var selectedMapping = currentNameMapping.FirstOrDefault();
			// First throws if no level descriptor has the scene's name, so every mapped scene
			// needs a descriptor.
			var levelDesc = GlobalParam.LevelDescriptorList.levels.First((desc)=>desc.name == sceneName);
			LevelDescriptor levelDescriptor = levelDesc.descriptor;
			// When overrideNextLoading is set, these parameters are not applied to the loading
			// screen.
			if (PlayerUI.GetPlayerUI().loadingScreen && !PlayerUI.GetPlayerUI().loadingScreen.overrideNextLoading)
			{
				LoadingScreen.LoadingScreenParamExterior loadingParam = null;
				if (levelDescriptor.loadingData != null)
				{
					loadingParam = levelDescriptor.loadingData.newParams;
					
					// loadingParam is the descriptor's own params object, so the default object
					// filled in here is written into that object.
					if(loadingParam.objectToInstantiate == null)
					{
						loadingParam.objectToInstantiate = ScenesLoader.singleton.defaultLoading.newObjectToInstantiate;
					}
				}
				else
				{

					var defaultParam = ScenesLoader.singleton.defaultLoading;
					loadingParam = new LoadingScreen.LoadingScreenParamExterior(defaultParam.newBackgroundUISprite, defaultParam.newPopulateUIObject, defaultParam.newObjectToInstantiate);
				}
				

				PlayerUI.GetPlayerUI().loadingScreen.SetNewLoadingScreenParam(loadingParam);
			}
			
			ScenesLoader.singleton.CurrentEnemiesPerMapToLoad = selectedMapping.enemiesPerMap;
			ScenesLoader.singleton.CurrentGpePerMapToLoad = selectedMapping.gpePerMap;
			ScenesLoader.singleton.CurrentPvpGpePerMapToLoad = selectedMapping.pvpGpePerMap;

			
			ScenesLoader.singleton.PlayerPrefabSubTypeToLoad = levelDescriptor.playerType;
			ScenesLoader.singleton.LevelTypeToLoad = levelDescriptor.levelType;
			
			// Starts from the map's FX. Character FX are added below, and the combined list goes to
			// the loader in a list of its own, so the map's stored list stays as it is.
			var prewarmedObject = new List<PooledObjectInfo>(selectedMapping.fxPerMap.objects);
			// Starts from the map's own banks; the level's needed banks are added through
			// AddUniqueList.
			var soundBanks = selectedMapping.GetAllSoundBanks();
			foreach (var needSoundBank in levelDescriptor.neededSoundBanks)
			{
				soundBanks.AddUniqueList(needSoundBank.soundBankBundlename.BundleNameShort);
			}
			
			
			
			
			// When pvpLevelSelector is off, every selectable character with an asset bundle name
			// is loaded from Resources to collect its FX and sound banks.
			if(!GlobalGameParam.singleton.pvpLevelSelector)
			{
				foreach (var controlled in PlayerUI.GetPlayerUI().pvpData.pvp_PlayerChooser.allPossibleControlled)
				{
					if(controlled == null || controlled.controlledAssetBundleName == string.Empty)
						continue;
					var testLoad = (GameObject)Resources.Load(controlled.controlledAssetBundleName);
					if (testLoad)
					{
						var emitter = testLoad.GetComponent<FXEmitter>();
						// Adds each event FX name of the character's type, lower-cased, with its
						// prewarm count from FxList.
						foreach (var n in GlobalParam.CharacterFXManager.characterTypes[emitter.characterType].eventPrefabNames.Values)
						{
							var countObj = GlobalParam.FxList.GetPrewarmNumber(n);
							prewarmedObject.Add(new PooledObjectInfo(n.ToLower(), AssetBundleCustomManager.AssetBundleType.Fx, countObj));
						}
						
						var spawner = testLoad.GetComponent<OnSpawnEnemy>();
						foreach (var addSoundBank in spawner.audioSourcePaths)
						{
							MagicDebug.DebugLog("### Add soundbank no pvpselector : "+addSoundBank+" for spawner :\u00A0"+spawner.name, spawner);
							soundBanks.AddUniqueList(addSoundBank);
						}
					}
				}
			}
			
			
			ScenesLoader.singleton.CurrentFXToLoad = new ObjectsPerMap { objects = prewarmedObject.ToArray() };
			ScenesLoader.singleton.CurrentSkinsToLoad = selectedMapping.skinsPerMap;
			// Keys are copied to a list first because banks are removed from the dictionary inside
			// the loop. Example: with A and B loaded and B and C needed, A is unloaded, B is kept,
			// and only C is passed on to load.
			var oldSoundBanks = ScenesLoader.CurrentlyLoadedSoundBanks.Keys.ToList();
			foreach(var name in oldSoundBanks)
			{
				MagicDebug.DebugLog("Checking soundbank : "+name);
				if(!soundBanks.Contains(name))
				{
					var soundBundle = ScenesLoader.CurrentlyLoadedSoundBundles[name];
					if(soundBundle)
					{
						// Unload(true) also destroys assets already loaded from the bundle.
						soundBundle.Unload(true);
						ScenesLoader.CurrentlyLoadedSoundBundles.Remove(name);
					}
					
					ScenesLoader.CurrentlyLoadedSoundBanks.Remove(name);
				}
				else
				{
					// A bank that is already loaded is dropped from the to-load list, moved to the
					// scene root so that DontDestroyOnLoad accepts it, and kept through the scene
					// change.
					soundBanks.Remove(name);
					MagicDebug.DebugLogError("Tagging " + name + " soundbank as dontdestroy " + ScenesLoader.CurrentlyLoadedSoundBanks[name].name);
					ScenesLoader.CurrentlyLoadedSoundBanks[name].transform.parent = null;
					DontDestroyOnLoad(ScenesLoader.CurrentlyLoadedSoundBanks[name]);
					
					
					// Queues the undo of DontDestroyOnLoad for after all scenes have loaded; the
					// bank is looked up by name when the action runs.
					ScenesLoader.singleton.toDoAtNextAllScenesLoaded.Add(()=>ScenesLoader.RemoveDontDestroyOnLoad(ScenesLoader.CurrentlyLoadedSoundBanks[name]));
				}
			}
			
			
			
			
			ScenesLoader.singleton.CurrentSoundBanksToLoad = soundBanks;

		}
		
		
		
	}
}
