/*
 * Drives game boot and every later level load for a single persistent loader object. At startup a
 * static hook loads the main asset bundles and creates the FX roots. Start then waits for the
 * platform launch event and applies settings. SequenceLoad loads skins, multiplayer prefabs and
 * always-loaded FX, instantiates managers and begins the first StartLoadingAll. For each load,
 * sound, skin, enemy, FX, GPE and PvP bundles are fetched either all at once or in sequence, and
 * each loader raises its own finished flag. Update polls those flags and the scene counter, then
 * hands off to PostLoading, which pre-pools objects and synchronises with other Photon players.
 * The define turns on the StepPrint and StaticPrint calls.
 */
#define CYVATRA_Logs

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using UnityEngine;
using Magic.Helpers;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UObject = UnityEngine.Object;
using static LevelDescriptor;

/// <summary>
/// Most loading state lives in instance fields. The object registries, sound dictionaries, main
/// bundles and FX roots are static, so they are shared by every caller and survive scene changes.
/// Static helpers reach the instance through SingletonNoEdit&lt;ScenesLoader&gt;.singleton.
/// </summary>
public class ScenesLoader : SingletonNoEdit<ScenesLoader>
{
    #region Game objects

    public static string gameover_Map = "Mus_Elt_Map_GameOver";
    /// <summary>
    /// These strings are MasterAudio custom event names. Start fires stopSoundDuringLoad,
    /// StartLoadingAll fires game_Map_Loading, StopAllMusic fires game_Map_Loading_AfterFade only
    /// while not loaded, and PostLoading fires game_Map_Init.
    /// </summary>
    [Header("Sounds")]
    public string game_Map_Loading = "Game_Map_Loading";
    public string game_Map_Loading_AfterFade = "Game_Map_Loading_AfterFade";
    public string game_Map_Init = "Game_Map_Init";
    public string stopSoundDuringLoad = "Menu_Start_EnterGame";

    /// <summary>
    /// Keys into CharacterFXManager.characterTypes. LoadAlwaysLoadedFxs adds every event prefab of
    /// each listed type to the always-loaded FX set.
    /// </summary>
    public string[] alwaysLoadedCharacterFXType;
    /// <summary>
    /// LoadAlwaysLoadedFxs replaces whatever the inspector held with a fresh list built through
    /// AddToAlwaysLoadedFx. Its bundle names are spared when per-map FX are unloaded, and
    /// PostLoading treats them separately when pooling.
    /// </summary>
    public List<PooledObjectInfo> alwaysLoadedFxBundles;
    /// <summary>
    /// Each name is loaded once at boot from the platform bundle directory. Because it is also
    /// recorded in alwaysLoadedSkins, LoadMapSkins never unloads it.
    /// </summary>
    public List<AssetBundleName> alwaysLoadedSkinBundles;
    /// <summary>
    /// Scenes requested by the next load. Start replaces the list with the -skipScene argument when
    /// that argument is given, and ReloadScenes swaps in the caller's list. Update waits until
    /// loadedscenes reaches this count.
    /// </summary>
    [HideInInspector] public List<string> scenesNameToLoad;
    /// <summary>
    /// Scene names passed to CustomSceneManager.CompleteLoadScene by ReturnToMainMenu,
    /// LoadLevelSelectorScene and LoadPvPLevelSelectorScene.
    /// </summary>
    public string mainMenuSceneName = "MonkeyKing_KeyArt_Merged";
    public string levelSelectorSceneName = "AdventureMapSelection";
    public string pvpLevelSelectorSceneName = "PvPMapSelection_merged";
    public string creditsSceneName = "Credits";

    /// <summary>
    /// Each prefab is instantiated once, in array order, by InstantiateManagers during
    /// SequenceLoad.
    /// </summary>
    public GameObject[] netManagersToInstantiate;
    /// <summary>
    /// StartStudioLogoVideo activates this object. IsStudioLogoDone is read by both completion
    /// checks, so a load cannot finish until something sets it true.
    /// </summary>
    public GameObject studioLogoGameObject;

    /// <summary>
    /// Set true only as the last step of PostLoading and reset by ReloadScenes. GetPrefab reads it
    /// through GetIsLoaded to refuse backup FX loads in builds.
    /// </summary>
    [NonSerialized] [HideInInspector] public bool loaded;
    /// <summary>
    /// Raised by Update once every loader except the scene switch has finished. It gates the start
    /// of PostLoading, and GetIsPreLoaded reports the window between this flag and loaded.
    /// </summary>
    [NonSerialized] [HideInInspector] public bool loadedAlmostDone;
    /// <summary>
    /// Loading-screen parameters applied before switching to the main menu or a level selector.
    /// </summary>
    public LoadingScreen.ChangeLoadingScreenParam defaultLoading;

    WaitForSeconds waitForS = new WaitForSeconds(0.1f);

    #endregion

    #region varibales
    [Serializable]
    public class FXtoLoad
    {
        [FxName]
        public string name;
        [NonSerialized]
        [HideInInspector]
        public GameObject loadedObject;
    }

    #endregion

    #region Loading Management Variables

    /// <summary>
    /// Frame budget of 40 ms, measured from this object's last Update. CheckUpdateTimer compares
    /// against it so that long loops yield before they stall the frame.
    /// </summary>
    private float loadTimerLimit = 0.04f;

    /// <summary>
    /// sceneCount is a snapshot of scenesNameToLoad.Count taken in EffectiveStartLoadingAll and
    /// used by LoadSceneWhenOtherIsFinished. loadedscenes counts SceneLoaded events and is zeroed
    /// by ReloadScenes.
    /// </summary>
    private int sceneCount;
    private int loadedscenes;

    /// <summary>
    /// One completion flag per loader. AllLoadingDone and AllLoadingDoneExceptScene AND them
    /// together, so any flag left false holds the load open.
    /// </summary>
    public bool enemiesLoadingFinished;
    private bool gpesLoadingFinished;
    private bool pvpGpesLoadingFinished;
    private bool pvpControlledLoadingFinished;
    private bool soundsLoadingFinished;
    public bool fxsLoadingFinished;

    /// <summary>
    /// Copied from GlobalSettingsInfo in Start. Coroutine, CoroutineInParallel and
    /// ParallelSceneDontWait start every loader at once from EffectiveStartLoadingAll, and
    /// Coroutine also makes those loaders load synchronously. Every other value runs LoadAllMaps in
    /// sequence.
    /// </summary>
    private LoadingType parallelLoading;
    private LevelType levelTypeToLoad;
    /// <summary>
    /// True from LoadMandatoryBundles until the end of SequenceLoad.
    /// </summary>
    private static bool inGlobalInit;

    public List<Action> toDoAtNextAllScenesLoaded = new List<Action>();
    public bool forceCleanOnLoad = true;

    /// <summary>
    /// In the editor this reports false unless GameFromBuildScene has been set by Start, so play
    /// sessions that never ran this loader's Start see false. In builds it returns the field as is.
    /// </summary>
    public static bool InGlobalInit
    {
        get
        {
            if (Application.isEditor)
            {
                if (!GameFromBuildScene)
                {
                    return false;
                }
                return inGlobalInit;
            }
            return inGlobalInit;
        }
        set
        {
            inGlobalInit = value;
        }
    }

    public LevelType LevelTypeToLoad
    {
        get
        {
            return levelTypeToLoad;
        }
        set
        {
            levelTypeToLoad = value;
        }
    }

    public LoadingType ParallelLoading
    {
        get
        {
            return parallelLoading;
        }
    }

    #endregion

    #region Asset Bundle Management

    //Load list
    List<string> alwaysLoadedFxFromCharacterFxType;

    /// <summary>
    /// Main bundles opened once in LoadMandatoryBundles from the Main bundle path plus /anims,
    /// /shaders and /fxrefs. They are held here for the rest of the session.
    /// </summary>
    public static AssetBundle MainAssetBundleAnims { get; set; }

    public static AssetBundle MainAssetBundleShaders { get; set; }

    public static AssetBundle MainAssetBundleFxs { get; set; }

    /// <summary>
    /// Opened from the Sounds bundle set only when useSceneBundles is on. Every GameObject in it is
    /// instantiated as a persistent object.
    /// </summary>
    public static AssetBundle allSoundsAssetBundle { get; set; }

    /// <summary>
    /// Set true in Start and read by InGlobalInit in the editor.
    /// </summary>
    public static bool GameFromBuildScene { get; set; }

    public bool IsStudioLogoDone { get; set; }

    /// <summary>
    /// Handles filled by LoadMap through its ref parameter, plus enemiesLoad, which LoadMapSkins
    /// assigns and waits on.
    /// </summary>
    private Coroutine enemiesLoad;
    private Coroutine gpesLoad;
    private Coroutine fxLoad;
    private Coroutine pvpGpesLoad;
    private Coroutine pvpControlledLoad;

    #endregion

    #region List

    private const float MAX_LOADING_TIME = 60f;
    /// <summary>
    /// Update stops this coroutine, when it is set, as soon as loading reaches the almost-done
    /// state.
    /// </summary>
    private Coroutine infiniteLoadingCheck;
    /// <summary>
    /// Persistent roots created in LoadMandatoryBundles. EffectiveStartLoadingAll releases their
    /// children to PrefabPool at the start of each load. The always-loaded root sits at -10000 on
    /// every axis, and pooling under it keeps that position.
    /// </summary>
    public static GameObject fxParent;
    public static GameObject alwaysLoadedFxParent;

    #region ...ToLoad Lists

    /// <summary>
    /// Registries of loaded prefabs keyed by bundle short name, one per bundle type. The getters
    /// create an empty list on first access. LoadMapBundles and GetPrefab add entries, and
    /// GetPrefab searches them by exact name.
    /// </summary>
    public static List<ObjectToLoad> CurrentlyLoadedEnemies
    {
        get
        {
            if (currentlyLoadedEnemies == null)
            {
                MagicDebug.DebugLog(">>>currentlyLoadedEnemies null, creating");
                currentlyLoadedEnemies = new List<ObjectToLoad>();
            }
            return currentlyLoadedEnemies;
        }
        set
        {
            MagicDebug.DebugLog(">>>Setting currentlyLoadedEnemies");
            currentlyLoadedEnemies = value;
        }
    }

    public static List<ObjectToLoad> CurrentlyLoadedFxes
    {
        get
        {
            if (currentlyLoadedFxes == null)
            {
                currentlyLoadedFxes = new List<ObjectToLoad>();
            }
            return currentlyLoadedFxes;
        }
        set
        {
            currentlyLoadedFxes = value;
        }
    }

    public static List<ObjectToLoad> CurrentlyLoadedGpes
    {
        get
        {
            if (currentlyLoadedGpes == null)
            {
                currentlyLoadedGpes = new List<ObjectToLoad>();
            }
            return currentlyLoadedGpes;
        }
        set
        {
            currentlyLoadedGpes = value;
        }
    }

    public static List<ObjectToLoad> CurrentlyLoadedPvpGpes
    {
        get
        {
            if (currentlyLoadedPvpGpes == null)
            {
                currentlyLoadedPvpGpes = new List<ObjectToLoad>();
            }
            return currentlyLoadedPvpGpes;
        }
        set
        {
            currentlyLoadedPvpGpes = value;
        }
    }

    private static List<ObjectToLoad> currentlyLoadedEnemies;
    private static List<ObjectToLoad> currentlyLoadedFxes;
    private static List<ObjectToLoad> currentlyLoadedGpes;
    private static List<ObjectToLoad> currentlyLoadedPvpGpes;
    /// <summary>
    /// alwaysLoadedSkins holds the boot-time skin bundles, and every one of them is also in
    /// currentLoadedSkins. LoadMapSkins diffs currentLoadedSkins against each map but never drops
    /// an entry whose name is in alwaysLoadedSkins.
    /// </summary>
    private List<AssetBundleData> alwaysLoadedSkins;
    private List<AssetBundleData> currentLoadedSkins;

    public List<AssetBundleData> CurrentLoadedSkins
    {
        get
        {
            if (currentLoadedSkins == null)
            {
                currentLoadedSkins = new List<AssetBundleData>();
            }
            return currentLoadedSkins;
        }
        set
        {
            currentLoadedSkins = value;
        }
    }

    /// <summary>
    /// Per-map requests of bundle names with prewarm counts. Other code fills them before
    /// StartLoadingAll, and the loaders and PostLoading read them. LoadAlwaysLoadedFxs also writes
    /// CurrentFXToLoad.
    /// </summary>
    public ObjectsPerMap CurrentEnemiesPerMapToLoad { get; set; }
    public ObjectsPerMap CurrentGpePerMapToLoad { get; set; }
    public ObjectsPerMap CurrentPvpGpePerMapToLoad { get; set; }
    public ObjectsPerMap ControlledEnemiesToLoad { get; set; }
    public PlayerSubType PlayerPrefabSubTypeToLoad { get; set; }
    public ObjectsPerMap CurrentFXToLoad { get; set; }
    public ObjectsPerMap CurrentSkinsToLoad { get; set; }

    #endregion

    #region Sounds

    /// <summary>
    /// Names of sound bundles for the next load. LoadCurrentlyNeededSoundBanks starts a load only
    /// when the list is non-null.
    /// </summary>
    public List<string> CurrentSoundBanksToLoad
    {
        get
        {
            return currentSoundBankToLoad;
        }
        set
        {
            currentSoundBankToLoad = value;
        }
    }
    
    private List<string> currentSoundBankToLoad = new List<string>();

    /// <summary>
    /// Keyed by each name exactly as it appears in CurrentSoundBanksToLoad, not lowercased. The
    /// stored AssetBundle handle has already had Unload(false) called by the time the load loop
    /// moves on.
    /// </summary>
    private static Dictionary<string, AssetBundle> currentlyLoadedSoundBundles = new Dictionary<string, AssetBundle>();

    public static Dictionary<string, AssetBundle> CurrentlyLoadedSoundBundles
    {
        get
        {
            if (currentlyLoadedSoundBundles == null)
            {
                currentlyLoadedSoundBundles = new Dictionary<string, AssetBundle>();
            }
            return currentlyLoadedSoundBundles;
        }
        set
        {
            currentlyLoadedSoundBundles = value;
        }
    }

    /// <summary>
    /// Keyed like the bundle dictionary. Each value is the instantiated bank under the
    /// SoundBanks_CurrentMap holder. Once that holder is destroyed the value compares equal to
    /// null, and the next sound load purges the entry.
    /// </summary>
    private static Dictionary<string, GameObject> currentlyLoadedSoundBanks = new Dictionary<string, GameObject>();

    public static Dictionary<string, GameObject> CurrentlyLoadedSoundBanks
    {
        get
        {
            if (currentlyLoadedSoundBanks == null)
            {
                currentlyLoadedSoundBanks = new Dictionary<string, GameObject>();
            }
            return currentlyLoadedSoundBanks;
        }
        set
        {
            currentlyLoadedSoundBanks = value;
        }
    }

    #endregion

    #endregion

    #region updatedVariables

    /// <summary>
    /// Written at the top of every Update. CheckUpdateTimer measures elapsed frame time from it.
    /// </summary>
    private float lastUpdateTime;

    #endregion

    /// <summary>
    /// Cleared by StartLoadingAll and set by LoadEmpty. LoadAllMaps waits on it and AllLoadingDone
    /// requires it, while AllLoadingDoneExceptScene ignores it.
    /// </summary>
    public bool isOnEmptyScene;

    #region Load Events

    /// <summary>
    /// In offline builds the game stops running when unfocused. EffectiveStartLoadingAll turns
    /// background running on for the duration of a load, and SceneLoaded turns it back off offline.
    /// The listener is paired with the removal in OnDisable.
    /// </summary>
    public void OnEnable()
    {
        if (!Application.isEditor && !PlayerNetSpawner.isOnline)
        {
            Application.runInBackground = false;
        }
        EventManager.AddListener(CustomMessage.SceneLoaded, SceneLoaded);
    }

    public void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.SceneLoaded, SceneLoaded);
    }

    /// <summary>
    /// Counts every SceneLoaded event toward the scenesNameToLoad.Count check in Update.
    /// ReloadScenes resets the count.
    /// </summary>
    public void SceneLoaded(object param)
    {
        loadedscenes++;
        if (!Application.isEditor && !PlayerNetSpawner.isOnline)
        {
            Application.runInBackground = false;
        }
    }

    /// <summary>
    /// Runs as a coroutine. Bundle loading is first set to low thread priority, then the method
    /// waits frame by frame until the platform reports its launch event.
    /// </summary>
    public IEnumerator Start()
    {
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        while (!PlatformManager.Current.LaunchEventReceived())
        {
            yield return null;
        }

        string skipSceneName = MagicUtility.GetCmdArgument("-skipScene");

        if (MagicUtility.IsCmdArgumentSet("+connect_lobby"))
        {
            // The +connect_lobby value must be a decimal unsigned number. Convert.ToUInt64 throws
            // on anything else, which ends this coroutine before SequenceLoad starts.
            string lobbyArgument = MagicUtility.GetCmdArgument("+connect_lobby");
            MagicDebug.DebugLogError("string arg :" + lobbyArgument);

            ulong lobbyId = System.Convert.ToUInt64(lobbyArgument);
            MagicDebug.DebugLogError(" convert: " + lobbyId);

            PlatformManager.Current.SetLobbyToJoinId(lobbyId);
        }

        // $########## initialization..... ###### 
        if (!string.IsNullOrEmpty(skipSceneName))
        {
            // The -skipScene argument replaces the whole scene list with that single scene.
            scenesNameToLoad.Clear();
            scenesNameToLoad.Add(skipSceneName);
        }


        MagicDebug.DebugLog("## Start scene loader");

        
        GlobalParam.PreLoadingDataPerMap.Init();


        // Setting this makes InGlobalInit report the real flag even in the editor.
        GameFromBuildScene = true;




        // vSyncCount 0 lets frames run uncapped, 1 waits for every vertical blank and 2 for every
        // second one. On a 60 Hz display, Cap60 gives 60 fps and Cap30 gives 30 fps.
        switch (GlobalParam.GlobalSettingsInfo.fpsCap)
        {
            case FpsCap.None:
                QualitySettings.vSyncCount = 0;
                break;
            case FpsCap.Cap60:
                QualitySettings.vSyncCount = 1;
                break;
            case FpsCap.Cap30:
                QualitySettings.vSyncCount = 2;
                break;
        }

        parallelLoading = GlobalSettingsInfo.singleton.parallelLoading;

        // The start language is applied only if the localization manager has it, so an unknown
        // value leaves the current language in place.
        if (I2.Loc.LocalizationManager.HasLanguage(GlobalSettingsInfo.singleton.startLanguage))
            I2.Loc.LocalizationManager.CurrentLanguage = GlobalSettingsInfo.singleton.startLanguage;

        // The stop event fires before the sequence begins. Options are loaded 0.1 s later through
        // RunAfter, while SequenceLoad is already running.
        MasterAudio.FireCustomEventOnMasterAudio(stopSoundDuringLoad);
        StartCoroutine(SequenceLoad());
        MagicUtility.RunAfter(this, GameOption.LoadAllOptions, .1f);
    }

    /// <summary>
    /// To load everytime, prefabs, skeletons etc that we prefer to not load by map
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void LoadMandatoryBundles()
    {
        if (!Application.isPlaying)
        {
            // Prevent this function from running itself as an editor hook
            return;
        }

        // Stays true until SequenceLoad finishes. GlobalParam.LoadAll comes first because every
        // setting read below comes from those static parameters.
        inGlobalInit = true;
        MagicDebug.DebugLog("load mandatory bundles");
        GlobalParam.LoadAll(); //load all game param static
        PlatformManager.Init();

        if (GlobalGameParam.singleton.useSceneBundles)
        {
            // there shoudn't be anything in sounds assetbundles except soundbanks (Bnk + Wav)
            if (!Application.isEditor || SceneManager.GetActiveScene().name == "SceneLoader" || SceneManager.GetActiveScene().name == "Splash")
            {
                string pathSo = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.MasterAudio);
                AssetBundle mainBundleSo = AssetBundleCustomManager.LoadAssetBundle(pathSo);

                foreach (var asset in mainBundleSo.LoadAllAssets<GameObject>())
                {
                    if (asset == null)
                    {
                        continue;
                    }
                    if (asset != null)
                    {
                        var instantiated = Instantiate(asset);
                        DontDestroyOnLoad(instantiated);
                    }
                }
            }
        }

        // All three main bundles share the Main path. The shader bundle has all of its assets
        // loaded at boot, while the anim and FX-reference bundles are only opened.
        string pathM = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Main);

        string shadersPathString = pathM + "/shaders";
        MainAssetBundleShaders = AssetBundleCustomManager.LoadAssetBundle(shadersPathString);
        var assets = MainAssetBundleShaders.LoadAllAssets();
        string animspathString = pathM + "/anims";
        MainAssetBundleAnims = AssetBundleCustomManager.LoadAssetBundle(animspathString);

        string fxrefspathString = pathM + "/fxrefs";
        MainAssetBundleFxs = AssetBundleCustomManager.LoadAssetBundle(fxrefspathString);

        if (GlobalGameParam.singleton.useSceneBundles)
        {
            // The bank bundle name is fixed here. Every GameObject in it becomes a persistent
            // instance, separate from the per-map banks loaded by EffectiveLoadSoundBanks.
            allSoundsAssetBundle = AssetBundleCustomManager.LoadAssetBundle(AssetBundleCustomManager.AssetBundleType.Sounds, "snd_bnk_pc_4heroes");
            foreach (var asset in allSoundsAssetBundle.LoadAllAssets<GameObject>())
            {
                var instantiated = Instantiate(asset);
                DontDestroyOnLoad(instantiated);
            }
        }

        DeadSoulParam.singleton.LoadDeadSoul();

        // Instantiate FX roots
        fxParent = new GameObject("Fx");
        DontDestroyOnLoad(fxParent);
        alwaysLoadedFxParent = new GameObject("AlwaysLoadedFx");
        // Placed far off-screen. LoadAlwaysLoadedFxs pools into this root without resetting its
        // position.
        alwaysLoadedFxParent.transform.position = new Vector3(-10000f, -10000f, -10000f);
        DontDestroyOnLoad(alwaysLoadedFxParent);
    }

    /// <summary>
    /// Each step waits for the previous one. Skins and multiplayer prefabs come first, then
    /// always-loaded FX pooling, managers, the first StartLoadingAll, sound settings and the logo.
    /// StartLoadingAll only schedules its work through RunAfter, so inGlobalInit goes false before
    /// the map loads actually run.
    /// </summary>
    IEnumerator SequenceLoad()
    {
        yield return null;

        StepPrint(">>> Start load skeletons ");
        yield return StartCoroutine(LoadMultiplayerPrefabAndSkeletons());
        StepPrint(">>> Load skeletons done ");

        yield return null;

        StepPrint(">>> Start load always loaded fxs ");
        yield return StartCoroutine(LoadAlwaysLoadedFxs());
        StepPrint(">>> Load always loaded fxs done");

        StepPrint(">>> Start instantiate managers ");
        InstantiateManagers();
        StepPrint(">>> Instantiate managers done");

        StepPrint(">>> Start load all static ");
        StartLoadingAllStatic();
        StepPrint(">>> Load all static done");

        StepPrint(">>> Start init sound ");
        SettingsLoader.InitSoundSettings();
        StepPrint(">>> Init sound done");

        StepPrint(">>> Laucnh Studio Logo Video ");
        StartStudioLogoVideo();
        inGlobalInit = false;
    }

    public IEnumerator LoadMultiplayerPrefabAndSkeletons()
    {
        // Each bundle is loaded asynchronously from the platform directory plus its name. The same
        // AssetBundleData object goes into both skin lists, and none of these bundles is unloaded
        // here.
        alwaysLoadedSkins = new List<AssetBundleData>();

        foreach (var bundlePath in alwaysLoadedSkinBundles)
        {
            AssetBundleCreateRequest request = null;
            try
            {
                string myLoadedAssetBundlePath = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + bundlePath.Name;
                request = AssetBundle.LoadFromFileAsync(myLoadedAssetBundlePath);
            }
            catch (FileNotFoundException e)
            {
                MagicDebug.DebugLogError("Cannot load Skin bundle : " + e.Message + e.StackTrace);
            }
            yield return request;
            AssetBundleData abd = new AssetBundleData()
            {
                bundle = request.assetBundle,
                Name = bundlePath.Name
            };
            alwaysLoadedSkins.Add(abd);
            CurrentLoadedSkins.Add(abd);
        }
        // After the skins, the multiplayer prefab bundle is loaded and every GameObject in it is
        // instantiated.
        string pathM = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.MultiPlayerPrefab);
        yield return StartCoroutine(LoadAsyncThenInstantiateOrLoad(pathM));

    }

    /// <summary>
    /// Loads the bundle and then all of its assets asynchronously, and instantiates each GameObject
    /// found. The bundle itself is left loaded.
    /// </summary>
    IEnumerator LoadAsyncThenInstantiateOrLoad(string assetBundlePath)
    {
        var bundleLoadRequest = AssetBundle.LoadFromFileAsync(assetBundlePath);
        yield return bundleLoadRequest;
        var myLoadedAssetBundle = bundleLoadRequest.assetBundle;
        var asset = myLoadedAssetBundle.LoadAllAssetsAsync();
        yield return asset;
        foreach (var loadedAsset in asset.allAssets)
        {
            if (loadedAsset is GameObject)
            {
                MagicDebug.DebugLog("instantiate : " + loadedAsset.name);
                Instantiate(loadedAsset);
            }
        }
    }

    /// <summary>
    /// Synchronous variant of the same idea. The bundle is opened at once, its assets are loaded
    /// asynchronously, and null entries are skipped. A bundle that fails to open is only logged.
    /// </summary>
    IEnumerator LoadThenInstantiateOrLoad(string assetBundlePath)
    {
        var myLoadedAssetBundle = AssetBundle.LoadFromFile(assetBundlePath);
        if (myLoadedAssetBundle != null)
        {
            var asset = myLoadedAssetBundle.LoadAllAssetsAsync();
            yield return asset;
            if (asset.allAssets != null)
            {
                foreach (var loadedAsset in asset.allAssets)
                {
                    if (loadedAsset == null)
                    {
                        continue;
                    }
                    if (loadedAsset is GameObject)
                    {
                        Instantiate(loadedAsset);
                    }
                }
            }
        }
        else
        {
            MagicDebug.DebugLogError("assetbundle load from memory failed");
        }
    }

    /// <summary>
    /// Builds the always-loaded FX set from two sources: the FxList always-loaded entries and the
    /// event prefabs of the character types listed in alwaysLoadedCharacterFXType. GetPrefab
    /// registers each prefab in CurrentlyLoadedFxes through its backup disk load, since loaded is
    /// still false, and AddToAlwaysLoadedFx records each bundle once with its prewarm count.
    /// Everything is then pooled persistently under alwaysLoadedFxParent.
    /// </summary>
    IEnumerator LoadAlwaysLoadedFxs()
    {
        StepPrint(">>> Start load basic fxs");
        alwaysLoadedFxFromCharacterFxType = new List<string>();

        alwaysLoadedFxBundles = new List<PooledObjectInfo>();

        if (CurrentlyLoadedFxes == null)
        {
            CurrentlyLoadedFxes = new List<ObjectToLoad>();
        }

        // principal fx already set in always loaded list
        foreach (var alissAlwaysLoadedFx in GlobalParam.FxList.AlwaysLoadedFx)
        {
            // An entry is skipped when it is null, has an empty name, or is named "None". Bundle
            // names are lowercased before lookup because GetPrefab matches names exactly.
            if (alissAlwaysLoadedFx != null && alissAlwaysLoadedFx.Name != string.Empty && alissAlwaysLoadedFx.Name != "None")
            {
                string bundleNameShort = alissAlwaysLoadedFx.bundle.BundleNameShort;
                bundleNameShort = bundleNameShort.ToLower();

                if (string.IsNullOrEmpty(bundleNameShort))
                {
                    MagicDebug.DebugLogError("!#F!Missing bundle for " + alissAlwaysLoadedFx.Name + " in alwaysLoadedfxlist");
                }
                else
                {
                    GetPrefab(AssetBundleCustomManager.AssetBundleType.Fx, bundleNameShort);
                    AddToAlwaysLoadedFx(bundleNameShort, alissAlwaysLoadedFx.prewarmNumber);
                    StepPrint("## Loaded " + alissAlwaysLoadedFx.Name + " ; " + bundleNameShort);
                }
            }
            else
            {
                MagicDebug.DebugLogError("!#F!## try load null or noname fx ");
            }

            // Yields once the 40 ms frame budget is spent, so a long list spreads across frames.
            if (CheckUpdateTimer())
            {
                yield return null;
            }
        }

        // characters fx already set in always loaded list
        foreach (var key in GlobalParam.CharacterFXManager.characterTypes.Keys)
        {
            if (!GlobalParam.CharacterFXManager.characterTypes.ContainsKey(key))
            {
                continue;
            }
            if (alwaysLoadedCharacterFXType.ContainsCustom(key))
            {
                foreach (var fxName in GlobalParam.CharacterFXManager.characterTypes[key].eventPrefabNames.Values)
                {
                    // A name already taken from another character type is skipped, as is a name
                    // missing from fxDictionary, so each FX is registered once.
                    if (alwaysLoadedFxFromCharacterFxType.Contains(fxName) || !GlobalParam.FxList.fxDictionary.ContainsKey(fxName))
                    {
                        continue;
                    }

                    alwaysLoadedFxFromCharacterFxType.Add(fxName);

                    string bundleNameShort = GlobalParam.FxList.fxDictionary[fxName].bundle.BundleNameShort;
                    bundleNameShort = bundleNameShort.ToLower();

                    int prewarm = GlobalParam.FxList.GetPrewarmNumber(fxName);

                    GetPrefab(AssetBundleCustomManager.AssetBundleType.Fx, bundleNameShort);
                    AddToAlwaysLoadedFx(bundleNameShort, prewarm);
                }
            }
        }

        StepPrint(">>> Pool fxs " + CurrentlyLoadedFxes.Count);
        // already loaded in getprefab always loaded
        ObjectsPerMap toPool = new ObjectsPerMap();
        List<PooledObjectInfo> fxes = new List<PooledObjectInfo>();

        if (CurrentFXToLoad == null)
        {
            CurrentFXToLoad = new ObjectsPerMap();
        }
        foreach (PooledObjectInfo fx in alwaysLoadedFxBundles)
        {
            fxes.Add(fx);
        }
        toPool.objects = fxes.ToArray();
        CurrentFXToLoad.objects = fxes.ToArray();


        // Uses the root overload with the persistent root and dontDestroy true. resetRootPos false
        // keeps the root at its far-away position, and each instance is created at an offset of
        // 1000 on every axis.
        yield return StartCoroutine(PoolObjects(CurrentlyLoadedFxes, toPool, alwaysLoadedFxParent, null, new Vector3(1000f, 1000f, 1000f), true, false, false));
    }


    /// <summary>
    /// Matches on bundle name, so the first prewarm count seen for a bundle wins. For example,
    /// adding "a" with 3 and then "a" with 8 keeps 3. The count defaults to 5.
    /// </summary>
    private void AddToAlwaysLoadedFx(string bundleName, int prewarmNumber = 5)
    {
        if (!alwaysLoadedFxBundles.Exists(o => o.bundleName == bundleName))
        {
            MagicDebug.DebugLog("adding : " + bundleName);
            alwaysLoadedFxBundles.Add(new PooledObjectInfo(bundleName, prewarmNumber));
        }
    }

    #endregion

    #region Maps & Object Loading

    /// <summary>
    /// Sequential path. It first waits until LoadEmpty has switched to the empty scene, then clears
    /// the flags and loads sounds, skins plus enemies, FX and GPEs in that order, with PvP last. A
    /// category skipped by settings still gets its flag set true.
    /// </summary>
    public IEnumerator LoadAllMaps()
    {
        StepPrint(">>> Start load all maps");

        while (!isOnEmptyScene)
        {
            yield return null;
        }
        // $########## Sounds ###### 
        soundsLoadingFinished = false;

        enemiesLoadingFinished = false;
        fxsLoadingFinished = false;
        gpesLoadingFinished = false;
        pvpGpesLoadingFinished = false;
        pvpControlledLoadingFinished = false;

        StepPrint(">>> Start load sfx");
        yield return StartCoroutine(EffectiveLoadSoundBanks());
        StepPrint(">>> End load sfx");


        soundsLoadingFinished = true;
        // GC is enabled and unused assets are released after the sound load, followed by a forced
        // full collection, before the heavy bundle loads start.
        GcCustomBehavior.EnableGC();
        AsyncOperation unload = Resources.UnloadUnusedAssets();

        while (!unload.isDone)
        {
            yield return null;
        }

        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        MagicDebug.DebugLogError(">>> End load sfx unload " + PerfTracker.RAM);


        // $########## Enemies ###### 
        if (!GlobalSettingsInfo.singleton.skipLoadEnnemies)
        {
            StepPrint(">>> Start load enemies");
            // LoadMapSkins also loads the enemy bundles when it finishes.
            yield return StartCoroutine(LoadMapSkins(CurrentLoadedSkins, CurrentSkinsToLoad));
            StepPrint(">>> End load enemies");
        }
        enemiesLoadingFinished = true;

        if (!GlobalSettingsInfo.singleton.skipLoadFxes)
        {
            // $########## FX ###### 
            StepPrint(">>> Start load fx");
            yield return StartCoroutine(LoadMapBundles(CurrentlyLoadedFxes, CurrentFXToLoad, AssetBundleCustomManager.AssetBundleType.Fx));
            StepPrint(">>> End load fxs");
        }
        fxsLoadingFinished = true;

        if (!GlobalSettingsInfo.singleton.skipLoadGpes)
        {
            //  $########## GPE ###### 
            StepPrint(">>> Start load gpes");
            yield return StartCoroutine(LoadMapBundles(CurrentlyLoadedGpes, CurrentGpePerMapToLoad, AssetBundleCustomManager.AssetBundleType.Gpe));
            StepPrint(">>> End load gpes");
        }
        gpesLoadingFinished = true;

        // $########## PVP ###### 
        if (LevelTypeToLoad == LevelType.PvP)
        {
            if (!GlobalSettingsInfo.singleton.skipLoadPvp)
            {
                StepPrint(">>> Start load pvp");
                yield return StartCoroutine(LoadMapBundles(CurrentlyLoadedPvpGpes, CurrentPvpGpePerMapToLoad, AssetBundleCustomManager.AssetBundleType.Pvp));
                StepPrint(">>> End load pvp");
            }

        }
        pvpControlledLoadingFinished = true;
        pvpGpesLoadingFinished = true;
    }

    /// <summary>
    /// Clears the caller's flag only when the map has objects, then starts LoadMapBundles and
    /// stores its handle. LoadMapEnded raises the flag again on both the success and the empty-map
    /// path. The bundle load is synchronous only when parallelLoading is Coroutine.
    /// </summary>
    public void LoadMap(ObjectsPerMap map, List<ObjectToLoad> list, AssetBundleCustomManager.AssetBundleType type, ref bool endFlag, ref Coroutine routine)
    {
        if (map != null && map.objects != null)
            endFlag = false;

        routine = StartCoroutine(LoadMapBundles(list, map, type, parallelLoading != LoadingType.Coroutine));
    }


    /// <summary>
    /// Translates a bundle type into its completion flag. Types without a flag, such as Skin, throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void LoadMapEnded(AssetBundleCustomManager.AssetBundleType type)
    {
        switch (type)
        {
            case AssetBundleCustomManager.AssetBundleType.Fx:
                fxsLoadingFinished = true;
                break;

            case AssetBundleCustomManager.AssetBundleType.Enemy:
                enemiesLoadingFinished = true;
                break;

            case AssetBundleCustomManager.AssetBundleType.Gpe:
                gpesLoadingFinished = true;
                break;

            case AssetBundleCustomManager.AssetBundleType.Pvp:
                pvpGpesLoadingFinished = true;
                break;

            case AssetBundleCustomManager.AssetBundleType.PvpControllable:
                pvpControlledLoadingFinished = true;
                break;

            default:
                throw new ArgumentOutOfRangeException("type", type, null);
        }
        StepPrint("Load map ended " + type);
    }

    /// <summary>
    /// Calls to this method are stripped unless CYVATRA_Logs is defined, so arguments must have no
    /// side effects that matter.
    /// </summary>
    [System.Diagnostics.Conditional("CYVATRA_Logs")]
    public static void StepPrint(string log, bool isPooling = false)
    {
        // isPooling chooses which editor switch governs the line: logPoolInfo for pooling
        // messages, logLoadInfo for the rest. Each line carries the real time since startup plus
        // RAM and Mono figures.
        if (isPooling)
        {
            if (!GlobalEditorParam.instance.logPoolInfo)
                return;
        }
        else if (!GlobalEditorParam.instance.logLoadInfo)
            return;

        MagicDebug.DebugLog(log + " ; " + Time.realtimeSinceStartup + " ; Ram : " + PerfTracker.RAM + " ; Mono : " + PerfTracker.Mono);
    }
	
    /// <summary>
    /// Dumps every loader registry into one log entry. Like StepPrint, it is compiled away without
    /// CYVATRA_Logs.
    /// </summary>
    [System.Diagnostics.Conditional("CYVATRA_Logs")]
    public static void StaticPrint(string log)
    {
        if (!GlobalEditorParam.instance.logLoadInfo)
            return;

        // Each section is appended to the string built before it, so the final mapStats string
        // holds every section. It is printed through StepPrint, which checks logLoadInfo again.
        string loadedSkins = log + "»»» Loaded skins (" + LoadedSkins.allData.Count + ") :";
        foreach (var item in LoadedSkins.allData)
        {
            loadedSkins += Environment.NewLine + item.Key;
        }
        loadedSkins += Environment.NewLine + "__________________________" + Environment.NewLine;

        string allAnimators = loadedSkins;
        allAnimators += "»» Loaded animators (" + CustomAnimator.AllAnimators.allAnimators.Count + ") :";
        foreach (var item in CustomAnimator.AllAnimators.allAnimators)
        {
            allAnimators += Environment.NewLine + item.Key + " - ";
            if (item.Value != null && item.Value.initialMesh != null)
            {
                allAnimators += item.Value.initialMesh.name;
            }
        }
        allAnimators += Environment.NewLine + "__________________________" + Environment.NewLine;

        string allAnimatorsSkeleton = allAnimators;
        allAnimatorsSkeleton += "»» Loaded animator Skeletons (" + CustomAnimator.AllAnimators.allAnimators.Count + ") :";
        foreach (var item in CustomAnimator.AllAnimators.skeletonDataAssetLoading)
        {
            allAnimatorsSkeleton += Environment.NewLine + item;
        }
        allAnimatorsSkeleton += Environment.NewLine + "__________________________" + Environment.NewLine;

        string allClipNames = allAnimatorsSkeleton;
        allClipNames += "»» Loaded anim clip names (" + CustomAnimator.AllAnimators.allAnimClipNames.Count + ") :";
        foreach (var item in CustomAnimator.AllAnimators.allAnimClipNames)
        {
            allClipNames += Environment.NewLine + item;
        }
        allClipNames += Environment.NewLine + "__________________________" + Environment.NewLine;

        string loadedFx = allClipNames + "»» CurrentlyLoadedFxes (" + CurrentlyLoadedFxes.Count + ") :";
        foreach (var item in CurrentlyLoadedFxes)
        {
            loadedFx += Environment.NewLine + item.Name;
        }
        loadedFx += Environment.NewLine + "__________________________" + Environment.NewLine;

        string loadedEnemies = loadedFx + "»» CurrentlyLoadedEnemies (" + CurrentlyLoadedEnemies.Count + ") :";
        foreach (var item in CurrentlyLoadedEnemies)
        {
            loadedEnemies += Environment.NewLine + item.Name;
        }
        loadedEnemies += Environment.NewLine + "__________________________" + Environment.NewLine;

        string loadSounds = loadedEnemies + "»» CurrentlyLoadedSoundBundles (" + CurrentlyLoadedSoundBundles.Count + ") :";
        foreach (var item in CurrentlyLoadedSoundBundles)
        {
            if (item.Value != null)
                loadSounds += Environment.NewLine + item.Value.name;
        }
        loadSounds += Environment.NewLine + "__________________________" + Environment.NewLine;

        string loadSoundBanks = loadSounds + "»» CurrentlyLoadedSfx (" + CurrentlyLoadedSoundBanks.Count + ") :";
        foreach (var item in CurrentlyLoadedSoundBanks)
        {
            if (item.Value != null)
                loadSoundBanks += Environment.NewLine + item.Value.name;
        }
        loadSoundBanks += Environment.NewLine + "__________________________" + Environment.NewLine;

        string loadGpes = loadSoundBanks + "»» CurrentlyLoadedGpes (" + CurrentlyLoadedGpes.Count + ") :";
        foreach (var item in CurrentlyLoadedGpes)
        {
            loadGpes += Environment.NewLine + item.Name;
        }
        loadGpes += Environment.NewLine + "__________________________" + Environment.NewLine;

        string loadedPvPGpes = loadGpes + "»» CurrentlyLoadedPvpGpes (" + CurrentlyLoadedPvpGpes.Count + ") :";
        foreach (var item in CurrentlyLoadedPvpGpes)
        {
            loadedPvPGpes += Environment.NewLine + item.Name;
        }
        loadedPvPGpes += Environment.NewLine + "__________________________" + Environment.NewLine;

        string disabledAnimators = loadedPvPGpes;
        disabledAnimators += "»» Disabled animators (" + PlayerNetSpawner.disabledAnimators.Count + ") :";
        foreach (var item in PlayerNetSpawner.disabledAnimators)
        {
            if (item.Value != null)
            {
                disabledAnimators += Environment.NewLine + item.Value.name;
                var animator = item.Value;
                if (animator.transform != null && animator.transform.parent != null)
                {
                    disabledAnimators += "-" + animator.transform.parent.name;
                }

                if (animator.transform != null && animator.transform.parent != null && animator.transform.parent.parent != null)
                {
                    disabledAnimators += "-" + animator.transform.parent.parent.name;
                }
            }
        }
        disabledAnimators += Environment.NewLine + "__________________________" + Environment.NewLine;

        string networkPrefabs = disabledAnimators;
        networkPrefabs += "»» Network prefabs (" + CustomNetworkManager.allRuntimeInstantiablesPrefabs.Count + ") :";
        foreach (var item in CustomNetworkManager.allRuntimeInstantiablesPrefabs)
        {
            if (item.Value != null)
            {
                networkPrefabs += Environment.NewLine + item.Value.name;
            }
        }
        networkPrefabs += Environment.NewLine + "__________________________" + Environment.NewLine;

        string mapStats = networkPrefabs;
        mapStats += "»» Map stats (" + StatisticsManager.lastCheckpointStatsValues.Count + ") :";
        foreach (var item in StatisticsManager.lastCheckpointStatsValues)
        {
            if (item.Value != null)
            {
                mapStats += Environment.NewLine + item.Value;
            }
        }
        mapStats += Environment.NewLine + "__________________________" + Environment.NewLine;

        StepPrint(mapStats);
    }

    /// <summary>
    /// Diffs the current skin bundles against the map. It loads bundles the map names that are not
    /// yet present, and calls Unload(false) on present ones the map no longer names, unless they
    /// are always-loaded. Example: list {a, b, base}, map {b, c}, always-loaded {base}, so it loads
    /// c, unloads a and keeps b and base. Unlike LoadMapBundles, the skin bundles stay open after
    /// loading. The enemy load then runs with the same async setting.
    /// </summary>
    public IEnumerator LoadMapSkins(List<AssetBundleData> list, ObjectsPerMap map, bool loadAsync = true)
    {
        yield return null;
        StepPrint(">>> Start load skin map");
        yield return null;

        if (map != null && map.objects != null)
        {
            List<AssetBundleData> listLoaded = new List<AssetBundleData>();
            List<PooledObjectInfo> allNewToLoad = new List<PooledObjectInfo>();
            allNewToLoad = map.objects.ToList();

            List<PooledObjectInfo> onlyGoodToLoad = allNewToLoad.Where(name => { return !list.Select(loaded => loaded.Name).ContainsCustomWithAlloc(name.bundleName); }).ToList();

            List<AssetBundleData> toUnload = new List<AssetBundleData>();
            // An entry is dropped when no map entry has its name. The next line then spares
            // always-loaded skins.
            toUnload = list.Where(en => { return !allNewToLoad.Exists(obj => obj.bundleName == en.Name); }).ToList();
            toUnload = toUnload.Where(p => !alwaysLoadedSkins.Exists(o => o.Name == p.Name)).ToList();

            list.RemoveFrom(toUnload);
            foreach (var dropped in toUnload)
            {
                if (dropped != null && dropped.bundle != null)
                {
                    // Unload(false) releases the bundle container but leaves any assets already
                    // loaded from it alive.
                    dropped.bundle.Unload(false);
                }
            }

            foreach (var skin in onlyGoodToLoad)
            {
                if (string.IsNullOrEmpty(skin.bundleName))
                    continue;

                ObjectToLoad toLoad = new ObjectToLoad();
                toLoad.Name = skin.bundleName;

                string pathS = AssetBundleCustomManager.GetDirectoryDependingOnPlatform();
                pathS = pathS + "/" + skin.bundleName;
                // A skin whose bundle file is missing is logged with the "!#B!" prefix and
                // skipped.
                if (!File.Exists(pathS))
                {
                    string message = AssetBundleCustomManager.AssetBundleType.Skin + "  Asset Bundle does not exist : " + pathS;
                    message = PrefixErrorMessage(AssetBundleCustomManager.AssetBundleType.Skin, message);
                    MagicDebug.DebugLogError(message);
                    continue;
                }

                AssetBundle bundleLoaded = null;

                if (loadAsync)
                {
                    AssetBundleCreateRequest request = null;

                    try
                    {
                        request = AssetBundle.LoadFromFileAsync(pathS);
                    }
                    catch (Exception e)
                    {
                        string message = "Cannot read skin asset : " + pathS + " ------ Error : " + e.Message + e.StackTrace;
                        message = PrefixErrorMessage(AssetBundleCustomManager.AssetBundleType.Skin, message);
                        MagicDebug.DebugLogError(message);
                    }
                    yield return request;
                    bundleLoaded = request.assetBundle;
                }
                else
                {
                    bundleLoaded = AssetBundle.LoadFromFile(pathS);
                }


                listLoaded.Add(new AssetBundleData()
                {
                    bundle = bundleLoaded,
                    Name = skin.bundleName
                });
                StepPrint(">>> Loaded skin : " + skin.bundleName);
            }

            list.AddRange(listLoaded);
            list = list.Distinct().ToList();
        }
        else
        {
            MagicDebug.DebugLogError("### Skins map null");
        }
        // The enemy flag is cleared before the enemy bundle load starts and set again after it
        // completes. LoadMapEnded inside that load sets it as well.
        enemiesLoadingFinished = false;

        enemiesLoad = StartCoroutine(LoadMapBundles(CurrentlyLoadedEnemies, CurrentEnemiesPerMapToLoad, AssetBundleCustomManager.AssetBundleType.Enemy, loadAsync));
        yield return enemiesLoad;
        enemiesLoadingFinished = true;
    }

    /// <summary>
    /// Syncs one registry with a map. Registry entries the map no longer names lose their animation
    /// data, except always-loaded FX. Each newly named bundle is loaded, its first asset is taken
    /// as the prefab, and the bundle is then unloaded with Unload(false), so only the prefab stays.
    /// Afterwards animation data is filled for the whole registry and LoadMapEnded raises the
    /// type's flag, including when the map is null.
    /// </summary>
    public IEnumerator LoadMapBundles(List<ObjectToLoad> list, ObjectsPerMap map, AssetBundleCustomManager.AssetBundleType bundleType, bool loadAsync = true)
    {
        StepPrint("###Start load" + bundleType + " map");
        if (map != null && map.objects != null)
        {
            List<ObjectToLoad> listLoaded = new List<ObjectToLoad>();
            List<PooledObjectInfo> allNewToLoad = new List<PooledObjectInfo>();
            allNewToLoad = map.objects.ToList();

            // A bundle already in the registry under the same name is not loaded again. Example:
            // registry {x, y} and map {y, z} gives {z}.
            List<PooledObjectInfo> onlyGoodToLoad = allNewToLoad.Where(name => { return !list.Select(loaded => loaded.Name).ContainsCustomWithAlloc(name.bundleName); }).ToList();

            string listPrint = ">>>>>List : " + list.Count;

            foreach (var item in list)
            {
                listPrint += Environment.NewLine + item.Name;
            }
            StepPrint(listPrint);

            string NewToLoad = ">>>>>NewToLoad : " + allNewToLoad.Count;
            foreach (var item in allNewToLoad)
            {
                NewToLoad += Environment.NewLine + item.bundleName;
            }
            StepPrint(NewToLoad);

            StepPrint(">>>>>GoodToLoad : " + onlyGoodToLoad.Count);

            List<ObjectToLoad> toUnload = new List<ObjectToLoad>();
            toUnload = list.Where(en => { return !allNewToLoad.Exists(obj => obj.bundleName == en.Name); }).ToList();

            string unloadLog = ">>>>>To unload 1 : " + toUnload.Count;
            if (toUnload.Count > 0)
            {
                foreach (var item in toUnload)
                {
                    unloadLog += Environment.NewLine + item.Name;
                }
            }
            StepPrint(unloadLog);

            if (bundleType == AssetBundleCustomManager.AssetBundleType.Fx)
            {
                // For FX, always-loaded bundles are filtered out of the unload set. With registry
                // {x, y}, map {y, z} and x always-loaded, nothing is unloaded.
                toUnload = toUnload.Where(p => !alwaysLoadedFxBundles.Exists(o => o.bundleName == p.Name)).ToList();
            }
            StepPrint(">>>>>To unload 2 : " + toUnload.Count);
            list.RemoveFrom(toUnload);

            for (int i = 0; i < toUnload.Count; i++)
            {
                try
                {
                    // A Unity object used as a bool is false once it has been destroyed, so a
                    // destroyed prefab skips the animator cleanup. A failing cleanup is logged and
                    // the loop continues with the next entry.
                    if (toUnload[i] != null && toUnload[i].prefab)
                    {
                        StepPrint("Unload Animator for : " + toUnload[i].Name);
                        CustomAnimator.UnFillAnimationData(toUnload[i].prefab);
                        StepPrint(">Unloaded Animator for : " + toUnload[i].Name);
                    }
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogError("error unloading animdata of " + toUnload[i].Name + " error : " + e.Message + e.StackTrace);
                }

                if (CheckUpdateTimer())
                {
                    yield return null;
                }
            }

            foreach (var enemy in onlyGoodToLoad)
            {
                // For PvP controllables, the matching skin bundle is prepared first. This happens
                // before the empty-name check, and an empty name matches no skin prefix.
                if (bundleType == AssetBundleCustomManager.AssetBundleType.PvpControllable)
                {
                    yield return StartCoroutine(LoadControlledSkinBundle(enemy.bundleName, loadAsync));
                }
                if (string.IsNullOrEmpty(enemy.bundleName))
                    continue;
                ObjectToLoad toLoad = new ObjectToLoad();
                toLoad.Name = enemy.bundleName;
                string path = AssetBundleCustomManager.GetAssetBundlePath(bundleType);
                path = path + "/" + enemy.bundleName;
                // A missing bundle file is logged with a type prefix and skipped.
                if (!File.Exists(path))
                {
                    string message = bundleType + "  Asset Bundle does not exist : " + path;
                    message = PrefixErrorMessage(bundleType, message);
                    MagicDebug.DebugLogError(message);
                    continue;
                }

                AssetBundle bundle = null;
                StepPrint("#### Start load " + bundleType + " object. to load : " + enemy.bundleName + " ; Async : " + loadAsync);
                if (loadAsync)
                {
                    AssetBundleCreateRequest request = null;
                    try
                    {
                        request = AssetBundle.LoadFromFileAsync(path);
                    }
                    catch (Exception e)
                    {
                        string message = "Cannot read " + bundleType + " asset : " + path + " ------ Error : " + e.Message + e.StackTrace;
                        message = PrefixErrorMessage(bundleType, message);
                        MagicDebug.DebugLogError(message);
                    }
                    yield return request;
                    bundle = request.assetBundle;
                }
                else
                {
                    bundle = AssetBundle.LoadFromFile(path);
                    // The synchronous path yields only when the frame budget is spent. The
                    // asynchronous path always waits at least for the request.
                    if (CheckUpdateTimer())
                    {
                        yield return null;
                    }
                }
                StepPrint("## Loaded " + bundleType + " bundle. to load : " + enemy.bundleName);
                // A bundle with no assets is logged as a failure. Only the first asset name is
                // loaded, as a GameObject, so each bundle is treated as holding one root prefab.
                if (bundle != null && bundle.GetAllAssetNames().Count() > 0)
                {
                    MagicDebug.DebugLog("###########Loading asset" + bundleType + " : " + bundle.name + " ############## " + Time.time + " ; " + PerfTracker.RAM);
                    if (loadAsync)
                    {
                        AssetBundleRequest requestPrefab = bundle.LoadAssetAsync<GameObject>(bundle.GetAllAssetNames()[0]);
                        if (requestPrefab != null)
                        {
                            yield return requestPrefab;
                            toLoad.prefab = requestPrefab.asset as GameObject;
                        }
                        else
                        {
                            string message = "Cannot read " + bundleType + " asset : " + path;
                            message = PrefixErrorMessage(bundleType, message);
                            MagicDebug.DebugLogError(message);
                            continue;
                        }
                    }
                    else
                    {
                        toLoad.prefab = bundle.LoadAsset<GameObject>(bundle.GetAllAssetNames()[0]);
                        if (CheckUpdateTimer())
                        {
                            yield return null;
                        }
                    }



                    if (toLoad.prefab)
                    {
                        listLoaded.Add(toLoad);
                        // Online, the prefab is added to the network manager's instantiable list
                        // so it can be spawned over the network.
                        if (PlayerNetSpawner.isOnline)
                        {
                            CustomNetworkManager.CheckAndAddPrefabToInstantiablesList(toLoad.prefab);
                        }

                        // On PvP levels, each hardware controller whose controllable name equals
                        // this bundle name receives the loaded prefab.
                        if (LevelTypeToLoad == LevelType.PvP && bundleType == AssetBundleCustomManager.AssetBundleType.PvpControllable)
                        {
                            foreach (var item in PlayerNetSpawner.hardwareController)
                            {
                                if (item == null)
                                    continue;
                                if (item.pvpData.controllableName == enemy.bundleName)
                                {
                                    item.pvpData.controllablePrefab = toLoad.prefab;
                                }
                            }
                        }
                        var name = bundle.name;
                        StepPrint("###########Loaded asset" + bundleType + " : " + name + " ############## ");

                        // Three frames pass between loading the prefab and unloading the bundle
                        // below.
                        yield return null;

                        yield return null;

                        yield return null;

                        // we unload only the assetbundle shell, not its shaders / asset : that's the point !
                        bundle.Unload(false);
                        StepPrint("###########Unload bundle" + bundleType + " : " + name + " ############## ");
                    }
                    else
                    {
                        string message = "Null prefab " + "" + bundleType + " : " + path;
                        message = PrefixErrorMessage(bundleType, message);
                        MagicDebug.DebugLogError(message);
                    }
                }
                else
                {
                    string message = "Was not able to load " + "" + bundleType + " : " + path;
                    message = PrefixErrorMessage(bundleType, message);
                    MagicDebug.DebugLogError(message);
                }

                if (CheckUpdateTimer())
                {
                    yield return null;
                }
            }
            // AddRange updates the caller's registry. The de-duplicated copy assigned to the
            // parameter is what the log and the animator pass then use.
            list.AddRange(listLoaded);
            list = list.Distinct().ToList();

            yield return null;
            LogLoadedObjects(list, bundleType);
            yield return StartCoroutine(LoadAnimatorData(list, bundleType, loadAsync));
            LoadMapEnded(bundleType);
        }
        else
        {
            MagicDebug.DebugLogError("Can't load " + bundleType + " : map null or nothing to load");
            LoadMapEnded(bundleType);
        }
    }

    /// <summary>
    /// Only names starting with "wolf" or "hv" have a skin bundle, and it has that same name. Other
    /// names do nothing. An already loaded bundle is reused when its name equals the full path.
    /// Otherwise the bundle is opened, or skipped if opening throws. Its first asset is then loaded
    /// and not stored here, and the bundle is left open.
    /// </summary>
    private IEnumerator LoadControlledSkinBundle(string controlledBundleName, bool loadAsync = true)
    {
        string skinBundleName = string.Empty;
        if (controlledBundleName.StartsWith("wolf"))
        {
            skinBundleName = "wolf";
        }
        else if (controlledBundleName.StartsWith("hv"))
        {
            skinBundleName = "hv";
        }

        if (!string.IsNullOrEmpty(skinBundleName))
        {
            string pathSkin = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Skin);
            pathSkin = pathSkin + "/" + skinBundleName;

            AssetBundle skinBundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == pathSkin);

            if (skinBundle == null)
            {
                if (loadAsync)
                {
                    AssetBundleCreateRequest requestSkin = null;
                    bool catchException = false;
                    try
                    {
                        requestSkin = AssetBundle.LoadFromFileAsync(pathSkin);
                    }
                    catch (Exception)
                    {
                        catchException = true;
                    }
                    if (!catchException)
                    {
                        yield return requestSkin;
                        skinBundle = requestSkin.assetBundle;
                    }
                }
                else
                {
                    skinBundle = AssetBundle.LoadFromFile(pathSkin);
                    yield return null;
                }
            }

            if (skinBundle != null)
            {
                if (loadAsync)
                {
                    AssetBundleRequest assetRequest = skinBundle.LoadAssetAsync(skinBundle.GetAllAssetNames()[0]);
                    yield return assetRequest;
                }
                else
                {
                    var asset = skinBundle.LoadAsset(skinBundle.GetAllAssetNames()[0]);
                    yield return null;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Fills animation data for each live prefab in order. Whenever CustomAnimator returns a
    /// routine, the loop waits for it before moving on, so fills never overlap.
    /// </summary>
    private static IEnumerator LoadAnimatorData(List<ObjectToLoad> list, AssetBundleCustomManager.AssetBundleType bundleType, bool loadAsync = true)
    {
        StepPrint(">>> Start load anims " + bundleType + " for map. to load : " + list.Count());
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == null || !list[i].prefab)
            {
                continue;
            }

            Coroutine routine = CustomAnimator.FillAnimationDataRoutine(list[i].prefab, false, loadAsync);
            if (routine != null)
            {
                StepPrint("#### Start load fillAnimData " + list[i].Name);
                yield return routine;
                StepPrint("#### Load fillAnimData over " + list[i].Name);
            }
        }
        StepPrint(">>> End load anims " + bundleType + " for map. to load : " + list.Count());
    }

    public static void LogLoadedObjects(List<ObjectToLoad> list, AssetBundleCustomManager.AssetBundleType bundleType)
    {
        StepPrint("## Load " + bundleType + " over, loaded " + list.Count);
        string objectLoadLog = "#### Loaded :\n";

        foreach (ObjectToLoad objReady in list)
        {
            objectLoadLog += "\n\t" + objReady.Name;
        }

        StepPrint(objectLoadLog);
    }

    /// <summary>
    /// Prefixes an error with a tag for its category: "!#F!" for Fx, "!#S!" for Sounds, "!#A!" for
    /// animData and "!#B!" for everything else. Example: a Gpe message "m" becomes "!#B!m".
    /// </summary>
    public static string PrefixErrorMessage(AssetBundleCustomManager.AssetBundleType bundleType, string message)
    {
        switch (bundleType)
        {
            case AssetBundleCustomManager.AssetBundleType.Fx:
                message = "!#F!" + message;
                break;
            case AssetBundleCustomManager.AssetBundleType.Sounds:
                message = "!#S!" + message;
                break;
            case AssetBundleCustomManager.AssetBundleType.animData:
                message = "!#A!" + message;
                break;
            default:
                message = "!#B!" + message;
                break;
        }
        return message;
    }

    /// <summary>
    /// This function returns a gameobject prefab for Spawning
    /// </summary>
    /// <param name="bundleType"></param>
    /// <param name="bundleNameShort"></param>
    /// <returns></returns>
    public static GameObject GetPrefab(AssetBundleCustomManager.AssetBundleType bundleType, string bundleNameShort)
    {
        // Looks in the registry for the given type by exact name. On a miss it loads the bundle
        // synchronously from disk, registers the first asset as the prefab, and unloads the bundle
        // 0.1 s later, keeping the prefab. Types other than Fx, Enemy, Gpe and Pvp throw.
        GameObject toReturn = null;
        List<ObjectToLoad> toFind = null;
        switch (bundleType)
        {
            case AssetBundleCustomManager.AssetBundleType.Fx:
                toFind = CurrentlyLoadedFxes;
                break;

            case AssetBundleCustomManager.AssetBundleType.Enemy:
                toFind = CurrentlyLoadedEnemies;
                break;

            case AssetBundleCustomManager.AssetBundleType.Gpe:
                toFind = CurrentlyLoadedGpes;
                break;

            case AssetBundleCustomManager.AssetBundleType.Pvp:
                toFind = CurrentlyLoadedPvpGpes;
                break;

            default:
                throw new ArgumentOutOfRangeException("bundleType", bundleType, null);
        }
        if (toFind != null)
        {
            for (int i = 0; i < toFind.Count; i++)
            {
                if (toFind[i].Name == bundleNameShort)
                {
                    toReturn = toFind[i].prefab;
                    break;
                }
            }
        }

        if (toReturn == null)
        {
            // In a build, once loading is complete, a missing FX returns null instead of reading
            // from disk. In the editor, or before loaded is set, the backup load still runs.
            if (GetIsLoaded() && !Application.isEditor && Application.isPlaying && bundleType == AssetBundleCustomManager.AssetBundleType.Fx)
            {
                MagicDebug.DebugLogError("!#F! fx prefab not preloaded : " + bundleNameShort + " . Backup loading disabled in builds");
                return null;
            }
            string path = AssetBundleCustomManager.GetAssetBundlePath(bundleType) + "/" + bundleNameShort;
            AssetBundle bundle = null;
            try
            {
                bundle = AssetBundle.LoadFromFile(path);
            }
            catch (Exception e)
            {
                string message = "Cannot load " + bundleType + " at path :" + path + "---------\n" + e.Message + e.StackTrace;
                message = PrefixErrorMessage(bundleType, message);
                MagicDebug.DebugLogError(message);
            }
            if (bundle != null)
            {
                toReturn = bundle.LoadAsset<GameObject>(bundle.GetAllAssetNames()[0]);
                if (toReturn == null)
                {
                    string message = "Loading was done correctly but gameobject is null :" + path;
                    message = PrefixErrorMessage(bundleType, message);
                    MagicDebug.DebugLogError(message);
                }
                else
                {
                    // The position is changed on the prefab asset itself, so instances spawned
                    // from it start at that far-away point.
                    if (!GetIsLoaded())
                    {
                        //Solve loading Backup NullReferenceException
                        toReturn.transform.position = new Vector3(-10000f, -10000f, -10000f);
                    }

                    ObjectToLoad toAdd = new ObjectToLoad();
                    toAdd.Name = bundleNameShort;
                    toAdd.prefab = toReturn;
                    switch (bundleType)
                    {
                        case AssetBundleCustomManager.AssetBundleType.Fx:
                            MagicDebug.DebugLog("newly loaded fx : " + bundleNameShort);
                            CurrentlyLoadedFxes.Add(toAdd);
                            break;

                        case AssetBundleCustomManager.AssetBundleType.Enemy:
                            MagicDebug.DebugLog("newly loaded ennemy : " + bundleNameShort);
                            CurrentlyLoadedEnemies.Add(toAdd);
                            break;

                        case AssetBundleCustomManager.AssetBundleType.Gpe:
                            MagicDebug.DebugLog("newly loaded gpe : " + bundleNameShort);
                            CurrentlyLoadedGpes.Add(toAdd);
                            break;

                        case AssetBundleCustomManager.AssetBundleType.Pvp:
                            MagicDebug.DebugLog("newly loaded pvp gpe : " + bundleNameShort);
                            CurrentlyLoadedPvpGpes.Add(toAdd);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("bundleType", bundleType, null);
                    }
                }

                // The deferred unload runs on PlayerNetSpawner.MyInstance and uses Unload(false),
                // so the prefab taken from the bundle stays valid.
                MagicUtility.RunAfter(PlayerNetSpawner.MyInstance, () =>
                {
                    if (bundle != null)
                    {
                        bundle.Unload(false);
                    }
                }, 0.1f);
            }
        }
        else if(bundleType == AssetBundleCustomManager.AssetBundleType.Fx)
        {
            MagicDebug.DebugLog("Fx " + bundleNameShort + " already in the list ");
        }

        return toReturn;
    }

    #region Sounds Loading Management

    /// <summary>
    /// Sets the sound flag to false and starts EffectiveLoadSoundBanks, which sets it true when it
    /// ends.
    /// </summary>
    public void LoadCurrentlyNeededSoundBanks()
    {
        if (CurrentSoundBanksToLoad != null)
        {
            soundsLoadingFinished = false;
            StartCoroutine(EffectiveLoadSoundBanks());
        }
        else
        {
            MagicDebug.DebugLog("soundsFinishedLoading - no sounds");
            soundsLoadingFinished = false;
        }
    }

    /// <summary>
    /// Skipped entirely, with the flag still set true, when sound loading is turned off or scene
    /// bundles are not used. Otherwise every requested bundle is loaded, its first asset is
    /// instantiated under a fresh persistent holder, and the bundle is unloaded with Unload(false).
    /// </summary>
    public IEnumerator EffectiveLoadSoundBanks()
    {
        if (!GlobalSettingsInfo.singleton.skipLoadSounds && GlobalGameParam.singleton.useSceneBundles)
        {
            GameObject soundBanksHolders = new GameObject();
            DontDestroyOnLoad(soundBanksHolders);
            soundBanksHolders.name = "SoundBanks_CurrentMap";

            // The holder stays persistent until the next PostLoading runs this action. The action
            // moves the holder back into the active scene, so the following scene change destroys
            // it together with its banks.
            SingletonNoEdit<ScenesLoader>.singleton.toDoAtNextAllScenesLoaded.Add(() => { RemoveDontDestroyOnLoad(soundBanksHolders); });

            StepPrint(">>> load effective soundbank ");
            // Banks freed with the previous level leave the lists, so a map that needs them again
            // loads them again.
            foreach (string freed in CurrentlyLoadedSoundBanks.Where(kv => kv.Value == null).Select(kv => kv.Key).ToList())
            {
                CurrentlyLoadedSoundBanks.Remove(freed);
                CurrentlyLoadedSoundBundles.Remove(freed);
            }
            foreach (string soundBundleName in CurrentSoundBanksToLoad)
            {
                if (string.IsNullOrEmpty(soundBundleName))
                    continue;

                // The lowercased name is used only to build the file path. The dictionary keys
                // keep the original spelling.
                string bundleName = soundBundleName.ToLower();

                // A bank already loaded is logged and skipped rather than reloaded (the lists are
                // keyed by the name as given).
                if (CurrentlyLoadedSoundBundles.ContainsKey(soundBundleName))
                {
                    MagicDebug.DebugLogError("trying to load already loaded bundle " + bundleName);
                    continue;
                }

                string pathSa = AssetBundleCustomManager.GetAssetBundlePath(AssetBundleCustomManager.AssetBundleType.Sounds);
                pathSa = pathSa + "/" + bundleName;
                if (!File.Exists(pathSa))
                {
                    MagicDebug.DebugLogError("!#S!Soundbank Asset Bundle does not exist : " + pathSa);
                    continue;
                }

                StepPrint("###########Loading bundle : " + bundleName + " ############## ");

                AssetBundle soundBundle = null;
                AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(pathSa);
                yield return request;
                soundBundle = request.assetBundle;
                if (soundBundle != null)
                {
                    StepPrint("###########Loaded bundle : " + soundBundle.name + " ############## ");
                }

                if (soundBundle != null && soundBundle.GetAllAssetNames().Count() > 0)
                {

                    AssetBundleRequest requestPrefab = soundBundle.LoadAssetAsync<GameObject>(soundBundle.GetAllAssetNames()[0]);
                    if (requestPrefab != null)
                    {
                        yield return requestPrefab;
                        GameObject toInstantiate = null;
                        toInstantiate = requestPrefab.asset as GameObject;
                        if (toInstantiate != null)
                        {
                            var instance = Instantiate(toInstantiate, soundBanksHolders.transform);

                            // A bundle is recorded in both dictionaries only when its prefab
                            // instantiates. A failure leaves no entry, so a later load tries that
                            // bundle again.
                            CurrentlyLoadedSoundBanks.Add(soundBundleName, instance);
                            CurrentlyLoadedSoundBundles.Add(soundBundleName, soundBundle);
                        }
                        else
                        {
                            MagicDebug.DebugLogError("!#S!Null prefab soundbank at path : " + pathSa);
                        }
                    }
                    else
                    {
                        MagicDebug.DebugLogError("!#S!" + soundBundle.GetAllAssetNames()[0] + " couldn't be loaded at : " + pathSa);
                    }
                }
                else
                {
                    MagicDebug.DebugLogError("!#S!Was not able to load soundbank at : " + pathSa);
                }
                // One frame passes before the bundle container is unloaded. The instantiated bank
                // stays.
                yield return null;
                if (soundBundle != null)
                {
                    StepPrint("###########Loading bundle over : " + bundleName + " ############## ");
                }
                if (soundBundle != null)
                {
                    soundBundle.Unload(false);
                }
                StepPrint("###########Loading bundle over (unloaded) : " + bundleName + " ############## ");
            }
        }
        soundsLoadingFinished = true;
        StepPrint(">>> sounds FinishedLoading ");

    }

    /// <summary>
    /// Parenting the object under a new scene object moves it into that object's scene, and
    /// detaching it leaves it there. The temporary root is then destroyed, and the target now dies
    /// with the next scene unload instead of persisting.
    /// </summary>
    public static void RemoveDontDestroyOnLoad(GameObject target)
    {
        if (target != null)
        {

            var newRoot = new GameObject();
            target.transform.parent = newRoot.transform;
            target.transform.parent = null;
            newRoot.Destroy(false);
        }
    }

    /// <summary>
    /// Lets outside code mark the enemy and skeleton load as finished.
    /// </summary>
    public void SkeletonFinishedLoading()
    {
        enemiesLoadingFinished = true;
        StepPrint(">>> skeleton finished Loading");
    }

    #endregion

    #region Loading and Initialisation

    /// <summary>
    /// Reactivates every object carrying a DontDestroyOnLoad component, inactive ones included,
    /// then starts a load on the singleton if one exists.
    /// </summary>
    public static void StartLoadingAllStatic()
    {
        ActivateDontDestroyOnLoadObjects();
        if (SingletonNoEdit<ScenesLoader>.singleton)
        {
            SingletonNoEdit<ScenesLoader>.singleton.StartLoadingAll();
        }
    }
    public static void StartStudioLogoVideo()
    {
        // Runs whether or not a logo object is assigned. Without one, nothing here sets
        // IsStudioLogoDone.
        PlayerUI.GetPlayerUI().hideSave = false;
        if (SingletonNoEdit<ScenesLoader>.singleton && SingletonNoEdit<ScenesLoader>.singleton.studioLogoGameObject)
        {
            SingletonNoEdit<ScenesLoader>.singleton.studioLogoGameObject.SetActive(true);
        }
    }

    public static void ActivateDontDestroyOnLoadObjects()
    {
        foreach (UObject o in Resources.FindObjectsOfTypeAll(typeof(DontDestroyOnLoad)))
        {
            ((object)o as Component).gameObject.SetActive(true); //Assuming all o's are actually Components
        }
    }

    public static void InstantiateManagers()
    {
        if (SingletonNoEdit<ScenesLoader>.singleton)
        {
            foreach (var item in SingletonNoEdit<ScenesLoader>.singleton.netManagersToInstantiate)
            {
                Instantiate(item);
            }
        }
    }

    public void StartLoadingAll()
    {
        // Shows the loading screen, hides the game UI and fires the loading sound. The work itself
        // is delayed: EffectiveStartLoadingAll runs after 0.1 s, and the switch to the empty scene
        // after twice the fade time. Example: a 0.5 s fade gives the empty scene at 1.0 s.
        PlayerUI.GetPlayerUI().HideOrShowLoadingScreen(true);
        EventManager.SendMessage(CustomMessage.StartLoadingAll);
        PlayerUI.GetPlayerUI().EffectiveUnPausePlayerUI();
        PlayerUI.GetPlayerUI().HideUI(null);
        PlayerUI.GetPlayerUI().ForceNoBossLifeBar();


        MasterAudio.FireCustomEventOnMasterAudio(game_Map_Loading);


        isOnEmptyScene = false;
        MagicUtility.RunAfter(this, EffectiveStartLoadingAll, .1f);
        MagicUtility.RunAfter(this, LoadEmpty, GlobalGameParam.singleton.loadingFadeTime * 2f);
    }

    public void StopAllMusic()
    {
        if (!loaded)
            MasterAudio.FireCustomEventOnMasterAudio(game_Map_Loading_AfterFade);
    }

    private void EffectiveStartLoadingAll()
    {
        // An empty scene list is only logged, and loading continues.
        if (scenesNameToLoad.Count <= 0)
        {
            Debug.LogError("NoControlledOnRespawnSpecialRule scene to load???");
        }
        else
        {
            StepPrint(">>> Effective start loading " + scenesNameToLoad[0] + " loading :" + parallelLoading);
        }

        // Builds keep running in the background while loading. SceneLoaded turns this back off
        // when offline.
        if (!Application.isEditor)
        {
            Application.runInBackground = true;
        }

        GcCustomBehavior.EnableGC();
        sceneCount = scenesNameToLoad.Count;

        ScenesLoader.StaticPrint(string.Empty);

        // With forceCleanOnLoad set, the animation clip name list and the disabled-animator list
        // are cleared, and the registries are dumped again.
        if (forceCleanOnLoad)
        {
            CustomAnimator.AllAnimators.allAnimClipNames.Clear();
            PlayerNetSpawner.disabledAnimators.Clear();
            ScenesLoader.StaticPrint("force");
        }

        // Every pooled instance under both FX roots is handed back to PrefabPool before the new
        // level's objects are loaded.
        if (alwaysLoadedFxParent != null)
        {
            for (int i = 0; i < alwaysLoadedFxParent.transform.childCount; i++)
            {
                PrefabPool.Release(alwaysLoadedFxParent.transform.GetChild(i).gameObject);
            }
        }

        if (fxParent != null)
        {
            for (int i = 0; i < fxParent.transform.childCount; i++)
            {
                PrefabPool.Release(fxParent.transform.GetChild(i).gameObject);
            }
        }

        // In these modes every loader starts now and they run side by side. Any category skipped
        // by settings has its flag set true directly, so the completion checks do not wait for it.
        if (parallelLoading == LoadingType.CoroutineInParallel || parallelLoading == LoadingType.ParallelSceneDontWait || parallelLoading == LoadingType.Coroutine)
        {
            // $########## Sounds ###### 
            LoadCurrentlyNeededSoundBanks();
            if (!GlobalSettingsInfo.singleton.skipLoadEnnemies)
            {
                StartCoroutine(LoadMapSkins(CurrentLoadedSkins, CurrentSkinsToLoad, parallelLoading != LoadingType.Coroutine));
            } else
            {
                enemiesLoadingFinished = true;
            }
            // $########## FX ###### 
            if (!GlobalSettingsInfo.singleton.skipLoadFxes)
            {
                LoadMap(CurrentFXToLoad, CurrentlyLoadedFxes, AssetBundleCustomManager.AssetBundleType.Fx, ref fxsLoadingFinished, ref fxLoad);
            }
            else
            {
                fxsLoadingFinished = true;
            }
            // $########## GPE ###### 
            if (!GlobalSettingsInfo.singleton.skipLoadGpes)
            {
                LoadMap(CurrentGpePerMapToLoad, CurrentlyLoadedGpes, AssetBundleCustomManager.AssetBundleType.Gpe, ref gpesLoadingFinished, ref gpesLoad);
            }
            else
            {
                gpesLoadingFinished = true;
            }
            // $########## PVP ###### 
            if (LevelTypeToLoad == LevelType.PvP && !GlobalSettingsInfo.singleton.skipLoadPvp)
            {
                LoadMap(CurrentPvpGpePerMapToLoad, CurrentlyLoadedPvpGpes, AssetBundleCustomManager.AssetBundleType.Pvp, ref pvpGpesLoadingFinished, ref pvpGpesLoad);


                // Controllables are loaded into a fresh list on every load, so none are kept from
                // a previous level.
                LoadMap(ControlledEnemiesToLoad, new List<ObjectToLoad>(), AssetBundleCustomManager.AssetBundleType.PvpControllable, ref pvpControlledLoadingFinished,
                    ref pvpControlledLoad);
            }
            else
            {
                pvpGpesLoadingFinished = true;
                pvpControlledLoadingFinished = true;
            }
        }
        else
        {
            // Any other mode runs the sequential LoadAllMaps, which first waits for the empty
            // scene.
            StartCoroutine(LoadAllMaps());
        }


        // Player prefabs are requested at the same time as the bundle loaders, and then each scene
        // is queued.
        LoadPlayerPrefabs();

        StartCoroutine(LoadSceneWhenOtherIsFinished());
    }

    /// <summary>
    /// Marks the empty scene as reached, unloads the current scene bundle and loads the scene named
    /// "Empty" directly.
    /// </summary>
    private void LoadEmpty()
    {
        MagicDebug.DebugLog("Load scene empty");
        isOnEmptyScene = true;

        CustomSceneManager.UnloadSceneBundle();
        StartCoroutine(CustomSceneManager.DirectLoadScene("Empty", false));

    }

    // Have to be used here and not on Start or TimeMenuStart réaate bug because gameManager not yet started
    private IEnumerator LoadSceneWhenOtherIsFinished()
    {
        // Queues each scene with AllLoadingDone as its readiness check. That check requires the
        // empty-scene flag and the studio logo as well as every loader.
        for (int i = 0; i < sceneCount; i++)
        {
            CustomSceneManager.LoadScene(scenesNameToLoad[i], AllLoadingDone);
        }


        yield return null;
    }

    /// <summary>
    /// Differs from AllLoadingDoneExceptScene only by also requiring isOnEmptyScene.
    /// </summary>
    public bool AllLoadingDone()
    {
        return fxsLoadingFinished &&
            enemiesLoadingFinished &&
            soundsLoadingFinished &&
            gpesLoadingFinished &&
            pvpGpesLoadingFinished &&
            isOnEmptyScene &&
            pvpControlledLoadingFinished
            && IsStudioLogoDone
            ;
    }

    public bool AllLoadingDoneExceptScene()
    {

        return fxsLoadingFinished &&
          enemiesLoadingFinished &&
          soundsLoadingFinished &&
          gpesLoadingFinished &&
          pvpGpesLoadingFinished
          && pvpControlledLoadingFinished
            && IsStudioLogoDone
            ;
    }

    #endregion

    private void LoadPlayerPrefabs()
    {
        // None keeps only Normal players. Both loads Child and then Normal. Any other subtype
        // unloads all other types and loads that one.
        if (PlayerPrefabSubTypeToLoad == PlayerSubType.None)
        {
            PlayerNetSpawner.MyInstance.UnloadAllPlayersOtherThanType(PlayerSubType.Normal);
        }
        else if (PlayerPrefabSubTypeToLoad == PlayerSubType.Both)
        {
            PlayerNetSpawner.MyInstance.LoadAllPlayersType(PlayerSubType.Child);
            PlayerNetSpawner.MyInstance.LoadAllPlayersType(PlayerSubType.Normal);
        }
        else
        {
            PlayerNetSpawner.MyInstance.UnloadAllPlayersOtherThanType(PlayerPrefabSubTypeToLoad);
            PlayerNetSpawner.MyInstance.LoadAllPlayersType(PlayerPrefabSubTypeToLoad);
        }
    }

    //has to be her not to break spawns
    private static void DesactivateAllLockCam()
    {
        foreach (var item in FindObjectsOfType<LockCameraActivable>())
        {
            item.Deactivate();
        }
    }

    /// <summary>
    ///  Called to see if nessescary loading has been completed
    /// </summary>
    public void Update()
    {
        // The timestamp taken here is the start point for CheckUpdateTimer in this frame's
        // coroutines. The check below fires once per load, because it sets loadedAlmostDone, and
        // only after the scene count is reached and the studio logo is done.
        lastUpdateTime = Time.realtimeSinceStartup;
        if (!loaded && !loadedAlmostDone && loadedscenes >= scenesNameToLoad.Count)
        {
            if (AllLoadingDoneExceptScene())
            {
                StepPrint("## loadedAlmostDone ");
                loadedAlmostDone = true;

                if (infiniteLoadingCheck != null)
                {
                    StopCoroutine(infiniteLoadingCheck);
                }

                CustomSceneManager.FinishLoading();
            }
        }
    }

    /// <summary>
    /// Online, the Photon message queue is resumed, player prefabs are registered and the
    /// beforePostLoading property is published. PostLoading runs only if Update already reached the
    /// almost-done state and the load has not finished.
    /// </summary>
    public void EffectiveLoadingFinishedFromCustomSceneLoader()
    {
        MagicDebug.DebugLog("EFFECTIVE LOADING FINSHED FROM CUSTOM SCENE LOADER");
        if (PlayerNetSpawner.isOnline)
        {
            PhotonNetwork.isMessageQueueRunning = true;
            CustomNetworkManager.AddPlayersToNetworkInstatiablesList();


            PhotonPlayer local = PhotonNetwork.player;
            ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable() { { GlobalNetworkParam.instance.beforePostLoading, true } };
            local.SetCustomProperties(customProperties);
        }

        if (loadedAlmostDone && !loaded)
        {
            StartCoroutine(PostLoading());
        }
    }




    /// <summary>
    /// Waits for the check to pass. For players, each player prefab is spawned and released once.
    /// Otherwise the map's objects are pooled into persistent instances, and after every load
    /// finishes they are either parented under a new root named parentName or moved back into the
    /// active scene.
    /// </summary>
    private IEnumerator Prepool(Func<bool> check, List<ObjectToLoad> currentlyLoadedList, ObjectsPerMap currentPerMaps, string parentName, Vector3 offset, bool playerPool = false)
    {
        if (playerPool)
        {
            while (!check())
            {
                yield return null;
            }

            for (int i = 0; i < PlayerNetSpawner.MyInstance.currentPlayersPrefabs.Length; i++)
            {
                var spawned = PrefabPool.Instantiate(PlayerNetSpawner.GetPlayerTypePrefab(i, i, ForceModeGetPlayerPrefab.None), null, false);
                PrefabPool.Release(spawned);

                if (CheckUpdateTimer())
                {
                    yield return null;
                }
            }

            StepPrint(">>> players pool done ");
        }
        else
        {
            while (!check())
            {
                yield return null;
            }
            ScenesLoader.StepPrint(">>> Pool " + parentName);
            List<GameObject> objectList = new List<GameObject>(30);
            yield return StartCoroutine(PoolObjects(currentlyLoadedList, currentPerMaps, string.Empty, offset, objectList));

            while (!AllLoadingDone())
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(parentName))
            {
                var root = new GameObject(parentName);
                foreach (var item in objectList)
                {
                    item.transform.SetParent(root.transform);
                }
            }
            else
            {
                foreach (var item in objectList)
                {
                    RemoveDontDestroyOnLoad(item);
                }
            }
            ScenesLoader.StepPrint(">>> Pool done " + parentName);
        }
    }

    /// <summary>
    /// Example: if Update ran at 10.00 s and the time is now 10.05 s, 0.05 s exceeds 0.04 s and
    /// callers yield. The check says nothing about how long any single call takes.
    /// </summary>
    public bool CheckUpdateTimer()
    {
        bool toReturn = Time.realtimeSinceStartup - lastUpdateTime > loadTimerLimit;
        return toReturn;
    }

    /// <summary>
    /// Freezes time, clears player graphics and runs the deferred actions, then waits until every
    /// online player has passed beforePostLoading. Offline or on the master client it pools
    /// players, enemies and GPEs. Every client pools FX, publishes afterPostLoading and waits for
    /// everyone else. After the mesh builder has nothing left to load and a forced GC, loaded is
    /// set and AllScenesLoaded is sent.
    /// </summary>
    public IEnumerator PostLoading()
    {
        TimeManager.SetTimeScale(0f);
        StepPrint(">>> Loading over, Start post loading ");

        PlayerNetSpawner.disabledAnimators.Clear();
        PlayerNetSpawner.ClearPlayerGraphics();

        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(game_Map_Init);

        StepPrint("Unloading ressources done ");

        // Deferred actions run once and the list is cleared, so each action fires only on the next
        // completed load.
        foreach (var item in toDoAtNextAllScenesLoaded)
        {
            item.Invoke();
        }
        toDoAtNextAllScenesLoaded.Clear();

        while (!EveryOnePassedPostLoading())
        {
            yield return null;
        }

        if (!PlayerNetSpawner.isOnline || PhotonNetwork.isMasterClient)
        {
            ScenesLoader.StepPrint(">>> Pool players");
            if (CanPoolPlayers())
            {
                for (int i = 0; i < PlayerNetSpawner.MyInstance.currentPlayersPrefabs.Length; i++)
                {
                    if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
                    {
                        PrefabPool.Instantiate(PlayerNetSpawner.GetPlayerTypePrefab(i, i, ForceModeGetPlayerPrefab.None), null, true);
                        if (CheckUpdateTimer())
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        PrefabPool.Instantiate(PlayerNetSpawner.GetPlayerPrefabOfType(i, i, PlayerSubType.Normal, ForceModeGetPlayerPrefab.None), null, true);
                        if (CheckUpdateTimer())
                        {
                            yield return null;
                        }

                        PrefabPool.Instantiate(PlayerNetSpawner.GetPlayerPrefabOfType(i, i, PlayerSubType.Child, ForceModeGetPlayerPrefab.None), null, true);
                        if (CheckUpdateTimer())
                        {
                            yield return null;
                        }

                    }
                }
            }//else, done here to prevent spawning not prepooled players

            StepPrint(">>> players pool done ");

            if (CanPoolEnemies())
            {
                ScenesLoader.StepPrint(">>> Pool enemies");
                // Enemies pool with no root at an offset of 1000 on x. GPEs pool under a new
                // "gpes" root at 1000 on y, and that root stays in the current scene.
                yield return StartCoroutine(PoolObjects(CurrentlyLoadedEnemies, CurrentEnemiesPerMapToLoad, string.Empty, new Vector3(1000f, 0f, 0f), null));
            }
            ScenesLoader.StepPrint(">>> Pool enemies done");

            if (CanPoolGpes())
            {
                ScenesLoader.StepPrint(">>> Pool gpes ");
                yield return StartCoroutine(PoolObjects(CurrentlyLoadedGpes, CurrentGpePerMapToLoad, "gpes", new Vector3(0f, 1000f, 0f), null));
            }//else, done on level start to prevent spawning not prepooled gpe, will be effectively loaded on player spawn

            ScenesLoader.StepPrint(">>> Pool gpes done");
            if (CurrentFXToLoad == null)
            {
                MagicDebug.DebugLog("currentFxToLoad null");
                CurrentFXToLoad = new ObjectsPerMap();
            }

        }

        ScenesLoader.StepPrint(">>>Try Pool fxs");
        if (CanPoolFxes())
        {
            // The FX request takes the map's entries that are not always-loaded, plus
            // always-loaded entries whose prefab PrefabPool does not yet hold. The prefabs to pool
            // are the registry entries that are not always-loaded.
            ObjectsPerMap toPool = new ObjectsPerMap();
            List<PooledObjectInfo> fxes = new List<PooledObjectInfo>();

            if (CurrentFXToLoad != null && CurrentFXToLoad.objects != null)
            {
                foreach (PooledObjectInfo fx in CurrentFXToLoad.objects)
                {
                    string log = "FX added : " + Environment.NewLine;
                    if (!alwaysLoadedFxBundles.Exists(p => p.bundleName == fx.bundleName))
                    {
                        log += "    adding : " + fx.bundleName + Environment.NewLine;
                        fxes.Add(fx);
                        log += Environment.NewLine;
                    }
                    StepPrint(log);
                }
            }
            List<ObjectToLoad> loadedFxes = new List<ObjectToLoad>();
            if (CurrentlyLoadedFxes != null)
            {
                string log = "FX added : " + Environment.NewLine;
                foreach (ObjectToLoad fx in CurrentlyLoadedFxes)
                {
                    var alwaysLoaded = alwaysLoadedFxBundles.Find(p => p.bundleName == fx.Name);
                    if (alwaysLoaded == null)
                    {
                        log += "    adding : " + fx.Name + Environment.NewLine;
                        loadedFxes.Add(fx);
                    }
                    else
                    {
                        if (!PrefabPool.IsGameObjectPooled(fx.prefab))
                        {
                            fxes.Add(alwaysLoaded);
                        }

                    }
                    log += Environment.NewLine;

                }
                StepPrint(log);
            }


            toPool.objects = fxes.ToArray();
            yield return StartCoroutine(PoolObjects(loadedFxes, toPool, "fxes", new Vector3(0f, 0f, 1000f), null));

            ScenesLoader.StepPrint(">>> Pool fxs done");
        }

        // This property tells the other clients that this one has finished pooling. The wait below
        // then holds until every player has published it.
        PhotonPlayer local = PhotonNetwork.player;
        ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable() { { GlobalNetworkParam.instance.afterPostLoading, true } };
        local.SetCustomProperties(customProperties);


        while (!EveryOnePassedPrePool())
        {
            yield return null;
        }

        while (!MeshBuilderDelayer.NothingToLoad())
        {
            yield return null;
        }

        GcCustomBehavior.EnableGC();
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

        loaded = true;

        EventManager.SendMessage(CustomMessage.AllScenesLoaded);

        StepPrint(">>> AllScenesLoaded");

        // GC is turned off again only on game maps, after the forced collection above.
        if (CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap)
        {
            GcCustomBehavior.DisableGC();
        }
    }

    /// <summary>
    /// Offline this always passes. Online every player in the room must carry the beforePostLoading
    /// property set to true. A missing key or a false value keeps the caller waiting.
    /// </summary>
    static bool EveryOnePassedPostLoading()
    {
        if (!PlayerNetSpawner.isOnline)
        {
            return true;
        }
        bool toReturn = true;
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (!PhotonNetwork.playerList[i].CustomProperties.ContainsKey(GlobalNetworkParam.instance.beforePostLoading) || !(bool)PhotonNetwork.playerList[i].CustomProperties[GlobalNetworkParam.instance.beforePostLoading])
            {
                toReturn = false;
                break;
            }
        }

        return toReturn;
    }


    /// <summary>
    /// Same rule as EveryOnePassedPostLoading, applied to the afterPostLoading property.
    /// </summary>
    static bool EveryOnePassedPrePool()
    {
        if (!PlayerNetSpawner.isOnline)
        {
            return true;
        }
        bool toReturn = true;
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (!PhotonNetwork.playerList[i].CustomProperties.ContainsKey(GlobalNetworkParam.instance.afterPostLoading) || !(bool)PhotonNetwork.playerList[i].CustomProperties[GlobalNetworkParam.instance.afterPostLoading])
            {
                toReturn = false;
                break;
            }
        }

        return toReturn;
    }
    /// <summary>
    /// Pooling needs a game map and the category enabled. In Coroutine mode the relevant loaders
    /// must also have finished, and in the other modes that wait is not required.
    /// </summary>
    private bool CanPoolFxes()
    {
        return CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap && !GlobalSettingsInfo.singleton.skipLoadFxes && (ParallelLoading != LoadingType.Coroutine || fxsLoadingFinished);
    }

    private bool CanPoolGpes()
    {
        return CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap && !GlobalSettingsInfo.singleton.skipLoadGpes && (ParallelLoading != LoadingType.Coroutine || (gpesLoadingFinished && fxsLoadingFinished));
    }
    private bool CanLoadGpes()
    {
        return ParallelLoading != LoadingType.Coroutine || (fxsLoadingFinished);
    }
    private bool CanPoolEnemies()
    {
        return CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap && !GlobalSettingsInfo.singleton.skipLoadEnnemies && (ParallelLoading != LoadingType.Coroutine || (enemiesLoadingFinished && fxsLoadingFinished));
    }

    /// <summary>
    /// Players are pooled only on game maps whose current mode does not imply PvP.
    /// </summary>
    private bool CanPoolPlayers()
    {
        return CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap && !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp();
    }


    /// <summary>
    /// An empty rootName means no root. A named root is made persistent only when a save list is
    /// given, or later when dontDestroy is set.
    /// </summary>
    private IEnumerator PoolObjects(List<ObjectToLoad> loaded, ObjectsPerMap map, string rootName, Vector3 offset, List<GameObject> toSaveList = null, bool dontDestroy = false)
    {
        GameObject root = null;
        if (rootName != string.Empty)
        {
            root = new GameObject(rootName);
            if (toSaveList != null)
                DontDestroyOnLoad(root);
        }

        yield return StartCoroutine(PoolObjects(loaded, map, root, toSaveList, offset, dontDestroy));
    }

    /// <summary>
    /// For each registry entry the first map entry with the same bundle name supplies the prewarm
    /// count, and that many instances are created through PrefabPool. Example: map entry "bat" with
    /// prewarm 3 gives three instances at the offset. A null map stops the whole loop. Entries with
    /// no matching map entry, or with a null prefab, are logged and skipped.
    /// </summary>
    private IEnumerator PoolObjects(List<ObjectToLoad> loaded, ObjectsPerMap map, GameObject root, List<GameObject> toSaveList, Vector3 offset, bool dontDestroy = false, bool instantDisable = false, bool resetRootPos = true)
    {
        if (root != null)
        {
            if (resetRootPos)
            {
                // The root is normally reset to the origin with no rotation and unit scale.
                // resetRootPos false keeps the position but still resets rotation and scale.
                root.transform.position = Vector3.zero;
            }

            root.transform.eulerAngles = Vector3.zero;
            root.transform.localScale = Vector3.one;
        }

        // The count is read once. Entries added to the list while this coroutine yields are not
        // pooled.
        int count = loaded.Count;

        for (int index = 0; index < count; index++)
        {
            ObjectToLoad prefab = loaded[index];
            if (prefab == null)
            {
                MagicDebug.DebugLogError("prefab null in list " + loaded);
                continue;
            }
            if (map == null || map.objects == null)
            {
                MagicDebug.DebugLogError("Current map null ?");
                break;
            }

            PooledObjectInfo loadedInfo = null;

            foreach (PooledObjectInfo thisObject in map.objects)
            {
                if (thisObject != null && thisObject.bundleName == prefab.Name)
                {
                    loadedInfo = thisObject;
                    break;
                }
            }

            if (loadedInfo != null && prefab.prefab)
            {
                OnSpawnPlayer isAI = prefab.prefab.GetComponentInChildren<OnSpawnPlayer>();
                Transform transformRoot = null;
                if (root != null)
                {
                    transformRoot = root.transform;
                }
                // Prefabs whose OnSpawnPlayer forces adventure AI are not pre-pooled.
                if (isAI == null || !isAI.forceAI_Adventure)
                {
                    ScenesLoader.StepPrint("Pooling :" + prefab.Name + " times : " + loadedInfo.prewarmNumber, true);
                    GameObject[] prepooled = new GameObject[loadedInfo.prewarmNumber];
                    for (int i = 0; i < loadedInfo.prewarmNumber; i++)
                    {
                        prepooled[i] = PrefabPool.Instantiate(prefab.prefab, offset, transformRoot, true, dontDestroy, instantDisable);

                        if (CheckUpdateTimer())
                        {
                            yield return null;
                        }

                        // Without a root, each instance goes into the save list and persists on
                        // its own. With a root, only the root is added to the save list, after the
                        // loop.
                        if (toSaveList != null && root == null)
                        {
                            toSaveList.Add(prepooled[i]);
                            DontDestroyOnLoad(prepooled[i]);
                        }
                    }

                    ScenesLoader.StepPrint("Pooling over:" + prefab.Name + " times : " + loadedInfo.prewarmNumber, true);
                    if (CheckUpdateTimer())
                    {
                        yield return null;
                    }
                }

            }
            else if (prefab.prefab == null)
            {
                MagicDebug.DebugLogError("Error pooling : " + prefab.Name + " ! Null prefab!");
            }
            else
            {
                MagicDebug.DebugLogError("Error pooling : " + prefab.Name + " ! Couldn't find bundle named " + prefab.Name + " in list!");
            }
        }

        if (toSaveList != null)
        {
            if (root != null)
            {
                toSaveList.Add(root);
            }
        }

        if (dontDestroy)
        {
            if (root != null)
            {
                DontDestroyOnLoad(root);
            }
        }
    }

    #region Static or Ugly Stuffs

    /// <summary>
    /// Resets the completion state and the scene counter, adopts the caller's list object as the
    /// scene list, and starts a new load. Does nothing without a singleton or with a null list.
    /// </summary>
    public static void ReloadScenes(List<string> toLoad)
    {
        StepPrint("## Reload scenes called ");
        if (SingletonNoEdit<ScenesLoader>.singleton && toLoad != null)
        {
            SingletonNoEdit<ScenesLoader>.singleton.loaded = false;
            SingletonNoEdit<ScenesLoader>.singleton.loadedAlmostDone = false;
            SingletonNoEdit<ScenesLoader>.singleton.loadedscenes = 0;
            SingletonNoEdit<ScenesLoader>.singleton.scenesNameToLoad = toLoad;
            SingletonNoEdit<ScenesLoader>.singleton.StartLoadingAll();
        }
    }

    public static void ReturnToMainMenu()
    {
        // Changes the loading screen, resets spawning and loads the main menu, then unloads every
        // loaded skin. After the fade time it closes any open extra menu, resumes a paused game
        // and re-initialises the hardware controllers. Any running PvP countdown is stopped and
        // the normal save is written.
        PlayerUI.GetPlayerUI().ChangeLoadingScreen(SingletonNoEdit<ScenesLoader>.singleton.defaultLoading);
        PlayerUI.GetPlayerUI().OverrideNextLoading();
        PlayerNetSpawner.ResetSpawningInfo();
        CustomSceneManager.CompleteLoadScene(SingletonNoEdit<ScenesLoader>.singleton.mainMenuSceneName, true);
        LoadedSkins.UnloadAll();
        if (PlayerUI.GetPlayerUI() && PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu && GlobalGameParam.singleton)
        {

            MagicUtility.RunAfter(SingletonNoEdit<ScenesLoader>.singleton, () =>
            {
                if (PlayerUI.GetPlayerUI() && PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu)
                {
                    PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu.Exit();
                    if (PauseManager.IsPaused)
                        PauseManager.ResumeGame(true);
                }

            }, GlobalGameParam.singleton.loadingFadeTime, true);
        }
        MagicUtility.RunAfter(SingletonNoEdit<ScenesLoader>.singleton, () =>
        {

            PlayerNetSpawner.InitHardwareController(true);

        }, GlobalGameParam.singleton.loadingFadeTime, true);
        if (SingletonNoEdit<PvpSystem>.singleton && SingletonNoEdit<PvpSystem>.singleton.countdowCoroutine != null)
        {
            SingletonNoEdit<PvpSystem>.singleton.StopCoroutine(SingletonNoEdit<PvpSystem>.singleton.countdowCoroutine);
        }
        SaveManager.SaveNormalSave();
    }

    /// <summary>
    ///  Public function to return to level selection Scene
    /// </summary>
    public static void LoadLevelSelectorScene()
    {
        // Unlike the PvP selector, this path does not unload loaded skins.
        PlayerUI.GetPlayerUI().ChangeLoadingScreen(SingletonNoEdit<ScenesLoader>.singleton.defaultLoading);
        PlayerUI.GetPlayerUI().OverrideNextLoading();
        PlayerNetSpawner.ResetSpawningInfo();
        CustomSceneManager.CompleteLoadScene(SingletonNoEdit<ScenesLoader>.singleton.levelSelectorSceneName, true);
    }

    public static void LoadPvPLevelSelectorScene(bool forceAdventure = false)
    {
        PlayerUI.GetPlayerUI().ChangeLoadingScreen(SingletonNoEdit<ScenesLoader>.singleton.defaultLoading);
        PlayerUI.GetPlayerUI().OverrideNextLoading();
        PlayerNetSpawner.ResetSpawningInfo();
        LoadedSkins.UnloadAll();
        // forceAdventure is passed as CompleteLoadScene's second argument, which the other two
        // scene switches set to true.
        CustomSceneManager.CompleteLoadScene(SingletonNoEdit<ScenesLoader>.singleton.pvpLevelSelectorSceneName, forceAdventure);
    }

    #endregion

    public static bool GetIsLoaded()
    {
        // Existence is tested through singletonNoGet before singleton is read.
        return SingletonNoEdit<ScenesLoader>.singletonNoGet != null && SingletonNoEdit<ScenesLoader>.singleton.loaded;
    }

    public static bool GetIsPreLoaded()
    {
        // True only between the almost-done point and the end of PostLoading.
        return SingletonNoEdit<ScenesLoader>.singleton != null && SingletonNoEdit<ScenesLoader>.singleton.loadedAlmostDone && !SingletonNoEdit<ScenesLoader>.singleton.loaded;
    }


    /// <summary>
    /// Registry entry. Name is the bundle short name used for every lookup, and prefab is the root
    /// asset taken from that bundle.
    /// </summary>
    public class ObjectToLoad
    {
        public string Name;
        public GameObject prefab;
    }

    [Serializable]
    public class FxName
    {
        [FxName]
        public string Name;
    }
    [Serializable]
    public class AssetBundleName
    {
        [AssetBundle]
        public string Name;
    }

    /// <summary>
    /// Name is the bundle name used for diffing. bundle stays open until LoadMapSkins drops the
    /// entry.
    /// </summary>
    public class AssetBundleData
    {
        public string Name;
        public AssetBundle bundle;
    }
}
