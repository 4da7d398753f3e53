/*
 * Runs the game's asynchronous scene loads and resets per-map state before a new map comes in.
 * LoadScene waits on a readiness check, then starts an async load (from an asset bundle when
 * useSceneBundles is set) with activation held back, and queues the operation. Update watches each
 * queued operation, sends SceneLoaded when it is ready, and moves it to a finished list.
 * FinishLoading later waits for the player spawner, the audio manager and a 1.5 second minimum,
 * activates those finished operations, makes the map the active scene and hands control back to
 * ScenesLoader. The queues live on the component, while the bundle, the last scene name and the
 * map types are static.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Magic;
using Magic.Helpers;
using Magic.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;
using UnityEngine.Playables;

[ExecuteInEditMode]
public class CustomSceneManager : SingletonMagic<CustomSceneManager>
{
    /// <summary>
    /// Scene categories returned by GetMapType; every scene whose name is not one of the menu,
    /// selector or credits scene names counts as GameMap.
    /// </summary>
    public enum MapType 
    {
        MainMenu,
        MapChooser,
        PvPChooser,
        GameMap,
        Credits
    }

    /// <summary>
    /// Both values are updated only in CompleteLoadScene, which first copies the old current value
    /// into previousMapType.
    /// </summary>
    public static MapType currentMapType = MapType.MainMenu;
    public static MapType previousMapType = MapType.MainMenu;
    /// <summary>
    /// True only while the body of CompleteLoadScene runs.
    /// </summary>
    public static bool inPreSceneLoading;
    /// <summary>
    /// Set by LoadBundleThenScene and released by UnloadSceneBundle; only one bundle is held at a
    /// time.
    /// </summary>
    static AssetBundle currentSceneBundle;
    
    /// <summary>
    /// Set in Awake or looked up by CheckInstance. The static load methods queue their operations
    /// on this object, while FinishLoading reads the lists through singleton.
    /// </summary>
    static CustomSceneManager instance = null;

    /// <summary>
    /// Return the name of the last scene loaded through CompleteLoadScene.
    /// </summary>
	public static string LastLoadedSceneName => lastLoadedSceneName;
    static string lastLoadedSceneName;

    /// <summary>
    /// Operations started but not yet reported as ready by Update.
    /// </summary>
    List<AsyncOperation> asyncOperationList;
    /// <summary>
    /// Operations that are ready and wait for FinishLoading to allow their activation.
    /// </summary>
    List<AsyncOperation> asyncFinishedOperationList;
    
    public override void Awake()
    {
        base.Awake();
        instance = this;
        asyncOperationList = new List<AsyncOperation>();
        asyncFinishedOperationList = new List<AsyncOperation>();
        // The WaitForSeconds is built once and reused for every pause in LoadSkeletonCoroutine.
        wait = new WaitForSeconds(instance.TIME_BETWEEN_SKELETON_LOAD);
    }
    
	/// <summary>
	/// Unity lifecycle method to keep overall track of our async loads.
	/// </summary>
	private void Update()
    {
        if (asyncOperationList != null)
        {
            for (int i = 0; i < asyncOperationList.Count; i++)
            {
                // A null entry is dropped, and i is stepped back so the element that slid into
                // slot i is still checked this frame.
                if (asyncOperationList[i] == null)
                {
                    MagicDebug.DebugLog("async loading null  " + Time.time);
                    asyncOperationList.Remove(asyncOperationList[i]);
                    i--;
                    continue;
                }
                MagicDebug.DebugLog("async loading " + i + " in progress: " + asyncOperationList[i].progress + " " + Time.time);
               
                // With allowSceneActivation false, Unity stops an async scene load at 0.9
                // progress, so 0.9 means loaded and waiting for activation.
                if (asyncOperationList[i].progress >= 0.9f)
                {
                    // In the ParallelSceneDontWait and Coroutine modes, a ready operation also
                    // waits for every other load ScenesLoader tracks. Until then it stays in the
                    // list and is checked again next frame. In the other modes it is promoted at
                    // once.
                    if ((ScenesLoader.singleton.ParallelLoading != LoadingType.ParallelSceneDontWait &&
                        ScenesLoader.singleton.ParallelLoading != LoadingType.Coroutine) || 
                        ScenesLoader.singleton.AllLoadingDoneExceptScene())
                    {
                        // SceneLoaded is sent once per promoted operation, so two ready operations
                        // send it twice.
                        Magic.Helpers.EventManager.SendMessage(CustomMessage.SceneLoaded);
                        MagicDebug.DebugLog("finished loading scene " + Time.time);
                        asyncFinishedOperationList.Add(asyncOperationList[i]);
                        asyncOperationList.Remove(asyncOperationList[i]);
                        i--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Call this only after the loads have been promoted by Update, because only operations already
    /// in the finished list get activated.
    /// </summary>
    public static void FinishLoading()
    {
        singleton.StartCoroutine(FinishLoadingWaitEffectiveDone());
    }

    private static IEnumerator FinishLoadingWaitEffectiveDone()
    {
        var timeWaitFade = Time.realtimeSinceStartup;
        ScenesLoader.StepPrint(">>> finished loading effective wait ");
        // Activation waits until the spawner and MasterAudio instances exist.
        while (!PlayerNetSpawner.MyInstanceOnlyGet)
            yield return null;
        ScenesLoader.StepPrint(">>> finished loading effective PlayerNetSpawner.MyInstanceOnlyGet ");
        while (!MasterAudio.InstanceOnlyGet)
            yield return null;
        ScenesLoader.StepPrint(">>> finished loading effective MasterAudio.InstanceOnlyGet ");
        // The 1.5 seconds count from the start of the coroutine, so if the waits above already
        // took longer, no extra time passes here.
        while (Time.realtimeSinceStartup < timeWaitFade + 1.5f)
            yield return null;
        // A snapshot is taken so the loop and the later removal only touch operations present at
        // this moment.
        var activatedOperations = new List<AsyncOperation>(singleton.asyncFinishedOperationList);
        foreach (var asyncOperation in activatedOperations)
        {
            asyncOperation.allowSceneActivation = true;
        }

        ScenesLoader.StepPrint(">>> finished asyncFinishedOperationList scene activation ");
        // Keeps yielding while AnyCustom reports an activated operation that is not null and not
        // done.
        while (activatedOperations.AnyCustom(op => op != null && !op.isDone))
            yield return null;
        ScenesLoader.StepPrint(">>> finished asyncFinishedOperationList scene done ");
        // Only the activated operations are removed once done, so any that Update adds meanwhile
        // stay in the list for a later activation.
        singleton.asyncFinishedOperationList.RemoveAll(activatedOperations.Contains);
        // The map just loaded over "Empty" becomes the active scene: CheckPoint, AdventureBehavior
        // and the map selector read the active scene's name as the current map.
        if (ScenesLoader.singleton.scenesNameToLoad.Count > 0)
        {
            // Only the first name in scenesNameToLoad is made active, and only if that scene is
            // loaded.
            Scene loadedMap = SceneManager.GetSceneByName(ScenesLoader.singleton.scenesNameToLoad[0]);
            if (loadedMap.isLoaded)
                SceneManager.SetActiveScene(loadedMap);
        }
        
        // ScenesLoader is told loading has finished only after all of its other loads are also
        // done.
        while (!ScenesLoader.singleton.AllLoadingDoneExceptScene())
            yield return null;
        ScenesLoader.StepPrint(">>> Start SceneLoader effectiveLoadingFinished ");
        ScenesLoader.singleton.EffectiveLoadingFinishedFromCustomSceneLoader();
    }

    /// <summary>
    /// Picks the bundle path or the plain scene path from GlobalGameParam and runs it as a
    /// coroutine on singleton; the load is additive by default.
    /// </summary>
    public static void LoadScene(string name, Func<bool> loadCheck, bool additive = true)
    {
        if (GlobalGameParam.singleton.useSceneBundles)
            singleton.StartCoroutine(LoadBundleThenScene(name, additive, loadCheck));
        else
            singleton.StartCoroutine(LoadScene(name, additive, loadCheck));
    }

    /// <summary>
    /// Loads in Unity's default single mode and is not tracked by the queues. With sendEvent,
    /// SceneLoaded goes out after 0.5 real seconds once ScenesLoader.GetIsLoaded is true.
    /// </summary>
    public static IEnumerator DirectLoadScene(string name, bool sendEvent = true)
    {
        SceneManager.LoadSceneAsync(name);
        if (sendEvent)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            while (!ScenesLoader.GetIsLoaded()) 
                yield return null;
            Magic.Helpers.EventManager.SendMessage(CustomMessage.SceneLoaded);
        }
    }

    /// <summary>
    /// Unload(true) also unloads the objects loaded from the bundle. The field is cleared even when
    /// no bundle was held, and exceptions are only logged.
    /// </summary>
    public static void UnloadSceneBundle()
    {
        CheckInstance();
        
        try
        {
            if (currentSceneBundle != null)
            {
                currentSceneBundle.Unload(true);
            }

            currentSceneBundle = null;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLog("Error Unloading previous scene." + e.Message + e.StackTrace);
        }
    }

    /// <summary>
    /// In ParallelSceneDontWait mode the gate is ScenesLoader.isOnEmptyScene rather than loadCheck.
    /// If loadCheck is null, the load starts at once after a log line.
    /// </summary>
    public static IEnumerator LoadScene(string name, bool additive, Func<bool> loadCheck)
    {
        CheckInstance();

        if (loadCheck != null)
        {
            if (ScenesLoader.singleton.ParallelLoading != LoadingType.ParallelSceneDontWait)
            {
                while (!loadCheck.Invoke())
                {
                    yield return null;
                }
            }
            else
            {
                while (!ScenesLoader.singleton.isOnEmptyScene)
                {
                    yield return null;
                }
            }
        }
        else
        {
            MagicDebug.DebugLog("load check null for scene load?? " + Time.time);
        }

        ScenesLoader.StaticPrint("!»!");
        
        CheckInstance();

        try
        {
            if (!instance)
            {
                MagicDebug.DebugLog("Cannot find instance in CustomSceneManager");
                yield break;
            }

            ScenesLoader.StepPrint(">>> start load scene async " + name);
            ScenesLoader.StepPrint(">>> start load scene async " + name);
            ScenesLoader.StepPrint(">>> start load scene async " + name);
            ScenesLoader.StepPrint(">>> start load scene async " + name);
            ScenesLoader.StepPrint(">>> start load scene async " + name);
            var op = SceneManager.LoadSceneAsync(name, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            if (op != null)
            {
                // Activation stays off so Update can promote the operation and FinishLoading can
                // release it.
                op.allowSceneActivation = false;
                instance.asyncOperationList.Add(op);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// The bundle file is the scene bundle folder plus the lowercased scene name; for example,
    /// "Forest" is read from ".../forest". Unlike the plain path, loadCheck is honoured in every
    /// loading mode.
    /// </summary>
    public static IEnumerator LoadBundleThenScene(string name, bool additive, Func<bool> loadCheck)
    {
        CheckInstance();
        string assetPath = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Scene, false);
        assetPath += "/" + name.ToLower();
        
        if (loadCheck != null)
        {
            while (!loadCheck.Invoke())
            {
                yield return null;
            }
        }
        else
        {
            MagicDebug.DebugLog("load check null for scene load?? " + Time.time);
        }

        ScenesLoader.StepPrint(">>> start load scene bundle " + name);
        var request = AssetBundle.LoadFromFileAsync(assetPath);
        request.allowSceneActivation = false;
     
        yield return request;
     
        ScenesLoader.StepPrint(">>> scene bundle loaded " + name);
        currentSceneBundle = request.assetBundle;
        
        // Only the first scene path stored in the bundle is loaded.
        var toload = currentSceneBundle.GetAllScenePaths()[0];

        try
        {
            if (!instance)
            {
                MagicDebug.DebugLog("Cannot find instance in CustomSceneManager");               
                yield break;
            }
            
            ScenesLoader.StepPrint(">>> start load scene async (bundlè)" + toload);
            var op = SceneManager.LoadSceneAsync(toload, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            if (op != null)
            {
                op.allowSceneActivation = false;
                instance.asyncOperationList.Add(op);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Loads by build index with activation allowed immediately, but still queues the operation, so
    /// Update sends SceneLoaded for it as well.
    /// </summary>
    public static void LoadScene(int name, bool additive = true)
    {
        CheckInstance();
        if (!instance)
        {
            MagicDebug.DebugLog("Cannot find instance in CustomSceneManager");
            return;
        }
        var op = SceneManager.LoadSceneAsync(name, (additive) ? LoadSceneMode.Additive : LoadSceneMode.Single);
        if (op != null)
        {
            op.allowSceneActivation = true;
            instance.asyncOperationList.Add(op);
        } 
    }

    /// <summary>
    /// Falls back to searching the open scenes when Awake has not yet set instance.
    /// </summary>
    static void CheckInstance()
    {
        if (!instance)
            instance = FindObjectOfType<CustomSceneManager>();
    }

    /// <summary>
    /// SceneUnloaded is sent as soon as the unload starts, not when it completes.
    /// </summary>
    public static void UnLoadScene(string name)
    {
        SceneManager.UnloadSceneAsync(name);
        
        Magic.Helpers.EventManager.SendMessage(CustomMessage.SceneUnloaded);
    }

    public static void UnLoadScene(int name)
    {
        SceneManager.UnloadSceneAsync(name);
        
        Magic.Helpers.EventManager.SendMessage(CustomMessage.SceneUnloaded);
    }

    private readonly float TIME_BETWEEN_SKELETON_LOAD = 0.1f;
    WaitForSeconds wait;

    /// <summary>
    /// Uses instance directly without CheckInstance, so Awake must already have run.
    /// </summary>
    public static void LoadSkeletons(List<SkeletonDataAsset> skeletonToLoad, ScenesLoader sceneLoader)
    {
        instance.StartCoroutine(LoadSkeletonCoroutine(skeletonToLoad, sceneLoader));
    }

    /// <summary>
    /// Forces each skeleton's data to load one asset at a time, pausing TIME_BETWEEN_SKELETON_LOAD
    /// seconds after each one. Null entries are skipped with no pause, and sceneLoader is notified
    /// at the end if it is set.
    /// </summary>
    private static IEnumerator LoadSkeletonCoroutine(List<SkeletonDataAsset> skeletonToLoad, ScenesLoader sceneLoader)
    {
        foreach (var sdAsset in skeletonToLoad)
        {
            if (sdAsset)
            {
                sdAsset.GetSkeletonData(true); //You need to do this for anim
                if (instance.TIME_BETWEEN_SKELETON_LOAD > 0)
                    yield return instance.wait;
            }
        }
        
        if (sceneLoader)
        {
            sceneLoader.SkeletonFinishedLoading();
        }
    }

    /// <summary>
    /// Loading "Empty" in single mode replaces every loaded scene; outside play mode nothing
    /// happens.
    /// </summary>
    public static void UnloadAllScenes()
    {   
        if (Application.isPlaying)
            SceneManager.LoadSceneAsync("Empty");
    }
    
    //Get all the scenes currently loaded in the game
    public static Scene[] GetAllScenes()
    {
        // Entries follow SceneManager's index order, from 0 to sceneCount - 1.
        Scene[] sceneArray = new Scene[SceneManager.sceneCount];
        for(var i = 0;i < sceneArray.Length;i++)
        {
            sceneArray[i] = SceneManager.GetSceneAt(i);
        }
        return sceneArray;
    }

    /// <summary>
    /// Compares the name with the four scene names held by ScenesLoader. For example, a map name
    /// matching none of them stays GameMap.
    /// </summary>
    public static MapType GetMapType(string mapName)
    {
        MapType type = MapType.GameMap;
        if (mapName == ScenesLoader.singleton.mainMenuSceneName)
        {
            type = MapType.MainMenu;
        }
        else if(mapName == ScenesLoader.singleton.pvpLevelSelectorSceneName)
        {
            type = MapType.PvPChooser;
        }
        else if (mapName == ScenesLoader.singleton.levelSelectorSceneName)
        {
            type = MapType.MapChooser;
        }
        else if (mapName == ScenesLoader.singleton.creditsSceneName)
        {
            type = MapType.Credits;
        }
        return type;
    }

    /// <summary>
    /// Resets per-map state before ScenesLoader reloads the given scene. Photon's message queue is
    /// paused when online and is not resumed here. Analytics, the stored name and the demo-mode
    /// checkpoint reset run only when the scene differs from the last one, so reloading the same
    /// map keeps them.
    /// </summary>
    public static void CompleteLoadScene(string scene, bool forceModeAdventure = true)
    {
        inPreSceneLoading = true;
        if (PlayerNetSpawner.isOnline)
        {
            PhotonNetwork.isMessageQueueRunning = false;
        }
        
        if (lastLoadedSceneName != scene)
        {
            UnrulyAnalytics.OnChangeMap(lastLoadedSceneName, scene);
            
            lastLoadedSceneName = scene;
            
            if (GlobalSettingsInfo.singleton.demoMode)
            {
                var saveData = SaveManager.GetSavedData();
                saveData.savedGameValues.checkPointID = 0;
            }
        }

        // Listeners hear BeforeSceneLoading before any of the resets below.
        EventManager.SendMessage(CustomMessage.BeforeSceneLoading);
        
        previousMapType = currentMapType;
        currentMapType = GetMapType(scene);
        PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = false;
        PlayerNetSpawner.MyInstance.loadingFinished = false;
        PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Clear();
        PlayerNetSpawner.DeadSouls.Clear();

        PlayerNetSpawner.OnPlayerRespawnToRespawnPath = null;
        PlayerNetSpawner.DeadPlayers.Clear();
        MeshBuilderDelayer.ReInit();
        TargetObjectsManager.singleton.Clear();
        PlayerUI.GetPlayerUI().InitSprites();
        PlayerUI.GetPlayerUI().EndOfDialog();
        PlayerUI.GetPlayerUI().RemoveHint();
        PlayerUI.GetPlayerUI().HideContinueArrow(true);
        PlayerUI.GetPlayerUI().RemoveScrollUnlock();
        MagicDebug.DebugLog(">>> Set new scene data " + Time.time);
        // New per-map preload data is set before ScenesLoader.ReloadScenes starts the load.
        GlobalParam.PreLoadingDataPerMap.SetNewSceneData(scene);
        IAGraph.atLeastOneAiGraphInCurrentMap = false;
        if (forceModeAdventure)
        {
            GlobalGameplayManager.singleton.ChangeGameMode(GlobalGameplayManager.GameMode.Adventure, false);
        }
        CinematicManager.StopCurrentCine();
        CinematicManager.StopCurrentFastCine();
        CheckPoint.ReInit();
        ScenesLoader.ReloadScenes(new List<string> {scene});
        
        CharacterSpecificTrigger.inCameraCharacterGPE.Clear();
        CustomAnimator.AllAnimators.allAnimClipNames.Clear();
        PlayerUI.GetPlayerUI().CleanAllPlayerUI();
        // Children of fxParent are destroyed and PrefabPool is cleared only when fxParent exists.
        if (ScenesLoader.fxParent)
        {
            foreach (Transform t in ScenesLoader.fxParent.transform)
                Magic.Helpers.MagicGameObject.Destroy(t.gameObject);
            PrefabPool.Clear();
        }
        inPreSceneLoading = false;
    }

    public static void RestartScene(String scene)
    {
        
    }
}
