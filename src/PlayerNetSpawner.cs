/*
 * Owns the player roster for local, online and PvP play: four hardware slots, one per input
 * player, a character table whose entries are free, reserved or taken, and static lists of alive,
 * dead, waiting and AI controllers. Update runs each frame and, by game mode, drives either the
 * PvP respawn handshake through Photon player properties or the adventure flow of joining, picking
 * a character after death, dead souls and the first spawn at the checkpoint. SpawnPlayer
 * instantiates a prefab, binds it to a slot and marks its character taken; UnspawnPlayer reverses
 * that and stores life and power ratios for the next spawn. UpdatePlayerList rebuilds the lists
 * from scene objects tagged Player whenever PlayerSpawned, PlayerUnspawned, PlayerTransform or
 * RefreshPlayerList is sent, and every 2 s. Code that indexes hardwareController expects
 * InitHardwareController to have filled all four slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using I2.Loc;
using Magic;
using Magic.Helpers;
using Magic.Visual;
using VelveTec;
using Rewired;
using UnityEngine;
using Player = Rewired.Player;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;


public partial class PlayerNetSpawner : MonoBehaviour
{
    /// <summary>
    /// Gates Update: while false, neither the PvP nor the adventure spawning logic nor the idle
    /// timer runs.
    /// </summary>
    public static bool normalSpawningBehaviorRunning = true;

    /// <summary>
    /// While false, adventure respawning and joining are not allowed and PvP respawns and the first
    /// PvP spawn are held back; LoadPlayerEvent sets it back to true on each load.
    /// </summary>
    public static bool canSpawnPlayer = true;

    #region Player References

    /// <summary>
    /// Contain all spawned Players including PvP player helpers
    /// </summary>
    static List<Custom2DController> spawnedPlayers = new List<Custom2DController>();

    /// <summary>
    /// Set once the first players of a map exist; the first-spawn paths check it so the first spawn
    /// happens only once, and the respawn, idle and duplicate checks wait for it.
    /// </summary>
    public bool firstPlayersAlreadySpawned { get; set; }

    /// <summary>
    /// Contain all spawned Players + PvP players helpers + dead Players
    /// </summary>
    static List<Custom2DController> spawnedPlayersAndDeadPlayers = new List<Custom2DController>();

    /// <summary>
    /// Adventure_PlayerSpawning gives each dead controller listed here a DeadSoul when none points
    /// at it yet; ResurectEveryOne empties the list.
    /// </summary>
    static List<PlayerControllerCustom> deadPlayers = new List<PlayerControllerCustom>();

    /// <summary>
    /// Set by LoadPlayerEvent when a load ends; the first-spawn paths wait for it, and
    /// LoadPlayerPVP stops if it turns false between two spawns.
    /// </summary>
    public bool loadingFinished { get; set; }

    /// <summary>
    /// Per-character block flags read by RemoveLockedPlayers; Start and ResetOnNewMapLoaded replace
    /// them with all flags cleared.
    /// </summary>
    public RuntimePlayerBlocked runtimePlayerBlocked { get; set; }

    /// <summary>
    /// Working set of character definitions after blocking; GetPlayerTypePrefab, GetMaxSkinCount
    /// and ChangeCurrentPlayerPrefabs index it by character index.
    /// </summary>
    public PlayerAndPrefabs[] currentPlayersPrefabs { get; set; }

    /// <summary>
    /// Controlled bodies waiting for control with no input id; UpdatePlayerList clears and refills
    /// it on every refresh.
    /// </summary>
    static List<Custom2DController> emptyControlledControllers = new List<Custom2DController>();

    /// <summary>
    /// Same kind of bodies, but kept across refreshes: an entry leaves only when null, when it
    /// becomes controllable and is not dead, or when CleanEmptyControlled prunes it.
    /// </summary>
    static List<Custom2DController> emptyControlledAndWaitingControllableControllers = new List<Custom2DController>();

    /// <summary>
    /// Listed players whose playerAI is active; rebuilt by UpdatePlayerList.
    /// </summary>
    static List<Custom2DController> aiPlayersControllers = new List<Custom2DController>();

    static List<DeadSoul> deadSouls = new List<DeadSoul>();

    /// <summary>
    /// One slot per input player, indexed by Rewired player id 0 to 3. Each holds activation, the
    /// spawned controller, the character index, the sub-type and the respawn state.
    /// InitHardwareController fills every entry, and much code indexes the array without null
    /// checks.
    /// </summary>
    public static HardwareControllerAndInfo[] hardwareController = new HardwareControllerAndInfo[4];

    /// <summary>
    /// Cache kept in step with the activated slots by the ActiveHardwareController getter; read it
    /// through that getter so it is current.
    /// </summary>
    public static List<HardwareControllerAndInfo> activeHardwareController = new List<HardwareControllerAndInfo>();

    /// <summary>
    /// Character table built in Start. An entry is free (Available, not choosed, controllerIndex
    /// -1), reserved by a slot during selection (not Available, not choosed, controllerIndex =
    /// slot) or taken (not Available, choosed, controllerIndex = slot). Life and power ratios
    /// stored in spawningInfo survive unspawning.
    /// </summary>
    public static AvailablePlayer[] availablePlayers;

    /// <summary>
    /// Backing field of MyInstance; Start assigns it.
    /// </summary>
    static PlayerNetSpawner myInstance;

    /// <summary>
    /// Camera handler cached by CameraGo after the first tag search.
    /// </summary>
    static GameObject cameraGo;
    #endregion

    #region JSP a quoi servent ces variables

    /// <summary>
    /// Valid slot ids; UnspawnPlayer ignores other ids and the spawn methods treat them as "pick a
    /// free slot".
    /// </summary>
    public static List<int> possibleId = new List<int>() { 0, 1, 2, 3 };

    public static Dictionary<GameObject, Animator> disabledAnimators = new Dictionary<GameObject, Animator>();

    /// <summary>
    /// One 0.05 s wait shared by every DelayedApplyOverrideAnimation call.
    /// </summary>
    static WaitForSeconds waitAnimOverride = new WaitForSeconds(0.05f);

    /// <summary>
    /// Countdown before the adventure scan that frees taken characters with no matching controller.
    /// SpawnPlayer sets it to 0.5 s and ResurectDeadSoulAndPlayer to 2 s; the scan does not re-arm
    /// it, so it repeats every frame once it reaches zero.
    /// </summary>
    public float nextBugCheck { get; set; }

    /// <summary>
    /// Closed while LoadLastCheckPointDelayed is waiting, so a second delayed reload cannot start.
    /// </summary>
    public static bool mutexLoadLastCheckPointDelayed = true;

    /// <summary>
    /// Closed while LoadLastCheckPoint runs; it blocks nested reloads and also keeps
    /// LoadLastCheckPointDelayed from starting.
    /// </summary>
    public static bool mutexLoadLastCheckPoint = true;

    /// <summary>
    /// Current ReleaseAtKeyBoardInput coroutine; it is stopped before a new one starts, so only one
    /// waits for input.
    /// </summary>
    Coroutine waitKeyboardInput;

    /// <summary>
    /// First PvP spawn coroutine; while non-null a second one cannot start, until LoadPlayerEvent
    /// stops it and clears the handle.
    /// </summary>
    Coroutine pvpFirstSpawnPlayer;

    /// <summary>
    /// Seconds since LoadPlayerEvent, compared with firstLoadingSpawnDelay before the first spawn.
    /// </summary>
    float timeSinceMapLoaded;

    /// <summary>
    /// Countdown before the additive locked swap in Adventure_PlayerSpawning may run;
    /// ResetLockedAndAvailablePlayers sets it to 1 s.
    /// </summary>
    float timeWithoutAdditiveLockedPlayersRespawn;

    /// <summary>
    /// Countdown to the next periodic UpdatePlayerList, re-armed to 2 s each time.
    /// </summary>
    float nextRefreshPlayerList;

    /// <summary>
    /// Countdown before SecurityChecks runs; SpawnPlayer sets it to 0.25 s after each spawn.
    /// </summary>
    float timeWhithoutSameIdCheck;

    /// <summary>
    /// Set by MoveCameraToGoodPlace and cleared by ChangeNextOutIsInstant one second after the
    /// requested camera delay.
    /// </summary>
    public static bool nextOutIsInstant = false;

    public static bool onlineChoiceDone;

    /// <summary>
    /// Until this is true, PVP_PlayerSpawning starts no first PvP spawn.
    /// </summary>
    public static bool PvP_PlayerChoiceDone;

    /// <summary>
    /// Holder created in Start with a DontDestroyOnLoad component; ClearPlayerGraphics destroys its
    /// children.
    /// </summary>
    public static GameObject disabledAnimatorsHandler;

    /// <summary>
    /// Current physics camera move, stopped before MoveCameraToGoodPlace starts another.
    /// </summary>
    public static Coroutine moveCameraCoroutine;

    /// <summary>
    /// Seconds a dead player waits before a respawn choice or PvP respawn; ChooseNewPlayer also
    /// uses it as the delay before the game-over reload.
    /// </summary>
    const float DELAY_AFTER_DEATH = 2f;

    #endregion

    #region GetOnly

    /// <summary>
    /// Searches by tag only when the cache is unset; Unity's null check on destroyed objects also
    /// triggers a new search after the handler is destroyed.
    /// </summary>
    public static GameObject CameraGo
    {
        get
        {
            if(!cameraGo)
                cameraGo = GameObject.FindWithTag("CameraHandler");
            return cameraGo;
        }
        set { cameraGo = value; }
    }

    /// <summary>
    /// Contain all alive spawned players
    /// </summary>
    public static List<Custom2DController> SpawnedPlayers
    {
        // Falls back to a new empty list when the field is null, so a list added to through that
        // fallback is not kept.
        get { return spawnedPlayers ?? new List<Custom2DController>(); }
        // Stores the given list itself and then removes null and dead entries from it in place, so
        // the caller's list changes too; i-- after each RemoveAt keeps the next entry from being
        // skipped.
        set
        {
            spawnedPlayers = value;

            for (int i = 0; i < spawnedPlayers.Count; i++)
                if (spawnedPlayers[i] == null || spawnedPlayers[i].IsDead)
                {
                    spawnedPlayers.RemoveAt(i);
                    i--;
                }
        }
    }

    /// <summary>
    /// Contain all spawned players including PvP player Helpers and dead players
    /// </summary>
    public static List<Custom2DController> SpawnedPlayersAndDeadPlayers
    {
        get
        {
            // Only when the combined list is shorter than the alive list are the missing alive
            // players appended; with 3 alive and 2 combined, the one not found is added before
            // returning. Entries are never removed here.
            if(spawnedPlayersAndDeadPlayers != null && spawnedPlayers != null 
               && spawnedPlayersAndDeadPlayers.Count < spawnedPlayers.Count)
                for (int i = 0; i < SpawnedPlayers.Count; i++)
                {
                    if (!spawnedPlayersAndDeadPlayers.ContainsCustom(SpawnedPlayers[i]))
                    {
                        spawnedPlayersAndDeadPlayers.Add(SpawnedPlayers[i]);
                    }
                }
            return spawnedPlayersAndDeadPlayers ?? new List<Custom2DController>();
        }
        set
        {
            // Stores the list and strips null entries in place; dead players stay.
            spawnedPlayersAndDeadPlayers = value;

            for (int i = 0; i < spawnedPlayersAndDeadPlayers.Count; i++)
                if (spawnedPlayersAndDeadPlayers[i] == null)
                {
                    spawnedPlayersAndDeadPlayers.RemoveAt(i);
                    i--;
                }
        }
    }

    /// <summary>
    /// Contain all dead player controllers
    /// </summary>
    public static List<PlayerControllerCustom> DeadPlayers
    {
        get { return deadPlayers ?? new List<PlayerControllerCustom>(); }
        set
        {
            // Stores the list and strips destroyed entries in place, stepping back after each
            // removal.
            deadPlayers = value;

            for (int i = 0; i < deadPlayers.Count; i++)
                if (deadPlayers[i] == null)
                {
                    deadPlayers.RemoveAt(i);
                    i--;
                }
        }
    }

    public static List<Custom2DController> EmptyControlledControllers
    {
        get { return emptyControlledControllers ?? new List<Custom2DController>(); }
        set { emptyControlledControllers = value; }
    }

    public static List<Custom2DController> EmptyControlledAndWaitingControllableControllers
    {
        get { return emptyControlledAndWaitingControllableControllers ?? new List<Custom2DController>(); }
        set { emptyControlledAndWaitingControllableControllers = value; }
    }

    /// <summary>
    /// Prunes both waiting lists. The kept-across-refresh list keeps entries that are active and in
    /// WaitForControl or Dead; the per-refresh list keeps only active ones in WaitForControl. i--
    /// after each removal keeps the scan from skipping entries.
    /// </summary>
    public static void CleanEmptyControlled()
    {
        int i;
        for(i = 0; i < EmptyControlledAndWaitingControllableControllers.Count; i++)
            if (EmptyControlledAndWaitingControllableControllers[i] == null 
            || !EmptyControlledAndWaitingControllableControllers[i].gameObject.activeInHierarchy 
            || (!EmptyControlledAndWaitingControllableControllers[i].stateMachine.IsStateActive("WaitForControl") 
            && !EmptyControlledAndWaitingControllableControllers[i].stateMachine.IsStateActive("Dead")))
            {
                EmptyControlledAndWaitingControllableControllers.RemoveAt(i);
                i--;
            }

        for(i = 0; i < EmptyControlledControllers.Count; i++)
            if (EmptyControlledControllers[i] == null || !EmptyControlledControllers[i].gameObject.activeInHierarchy
            || (!EmptyControlledControllers[i].stateMachine.IsStateActive("WaitForControl")))
            {
                EmptyControlledControllers.RemoveAt(i);
                i--;
            }
    }

    /// <summary>
    /// Contain all player AI controllers
    /// </summary>
    public static List<Custom2DController> AiPlayersControllers
    {
        get { return aiPlayersControllers ?? new List<Custom2DController>(); }
        set { aiPlayersControllers = value; }
    }

    public static List<DeadSoul> DeadSouls
    {
        get { return deadSouls ?? new List<DeadSoul>(); }
        set { deadSouls = value; }
    }

    public static List<HardwareControllerAndInfo> ActiveHardwareController
    {
        get
        {
            // Synchronises the cached list with the four slots: activated slots are appended when
            // missing and the others removed. Entries already present keep their place, so if slot
            // 2 was listed before slot 1 became active, the list reads slot 2 then slot 1; list
            // position and slot index can differ.
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (hardwareController[i] != null && hardwareController[i].activated)
                {
                    if (!activeHardwareController.ContainsCustom(hardwareController[i]))
                        activeHardwareController.Add(hardwareController[i]);
                }
                else
                {
                    if (activeHardwareController.ContainsCustom(hardwareController[i]))
                        activeHardwareController.Remove(hardwareController[i]);
                }
            }

            return activeHardwareController;
        }
    }

    public static int ActiveHardwareCount
    {
        get
        {
            // Counts activated slots straight from the array; every slot must be non-null here.
            int count = 0;
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (hardwareController[i].activated)
                {
                    count++;
                }
            }

            return count;
        }
    }

    /// <summary>
    /// GetOnly: Get MyInstance or if MyInstance == null then, get from scene
    /// </summary>
    public static PlayerNetSpawner MyInstance
    {
        get
        {
            // Searches the scene when the instance is unset or destroyed and caches what it finds.
            if (!myInstance)
                myInstance = FindObjectOfType<PlayerNetSpawner>();
            return myInstance;
        }
        set { myInstance = value; }
    }

    /// <summary>
    /// GetOnly: Get MyInstance only from MyInstance
    /// </summary>
    public static PlayerNetSpawner MyInstanceOnlyGet
    {
        // Returns the cached instance without searching, so it is null before Start runs.
        get { return myInstance; }
    }
    #endregion

    /// <summary>
    /// Character definitions with their sub-type prefabs; Start takes the adventure ones for
    /// availablePlayers, and RemoveLockedPlayers points currentPlayersPrefabs at this array.
    /// </summary>
    [Header("General")]
    public PlayerAndPrefabs[] defaultPlayers;

    /// <summary>
    /// Fx name spawned by InstanciateSpawnFX on spawns and departures.
    /// </summary>
    [FxName]
    public string fxOnSpawnPlayer;

    #region Spawning

    /// <summary>
    /// Seconds after LoadPlayerEvent before the first spawn of a map is tried.
    /// </summary>
    [Header("Spawning")]
    [Tooltip("The time before spawning players when a new map is loaded")]
    public float firstLoadingSpawnDelay = 1.5f;

    /// <summary>
    /// Pending DisconnectAfterAWhile or WaitForTimeScaleThen coroutines keyed by Rewired controller
    /// id, so ReactivateHardware can cancel the countdown when the controller returns.
    /// </summary>
    private Dictionary<int, Coroutine> disconnectedControllers = new Dictionary<int, Coroutine>();

    public static string toLoad;

    /// <summary>
    /// Contain all controller whith a PlayerController or Ai controller(AI player)
    /// </summary>
    private List<Custom2DController> playerControllers = new List<Custom2DController>();

    #endregion

    #region Events delegate

    /// <summary>
    /// Invoked by ChangePlayerTo when a change happens with no alive player left outside PvP.
    /// </summary>
    public static Action OnPlayerRespawnToRespawnPath;

    public static Action OnActivatedHardwareChanged;
    #endregion


    public void Start()
    {
        // Registers this object before anything reads MyInstance.
        MyInstance = this;

        firstPlayersAlreadySpawned = false;

        disabledAnimatorsHandler = new GameObject("playerAnimatorsHandler");
        disabledAnimatorsHandler.AddComponent<DontDestroyOnLoad>();


        runtimePlayerBlocked = new RuntimePlayerBlocked() { kihong = false, sandmonk = false, shifu = false };
        // availablePlayers is indexed by position in this filtered list, so with definitions A
        // (adventure), B (not) and C (adventure), C sits at index 1.
        List<PlayerAndPrefabs> temp = defaultPlayers.Where(def => def.adventureAvailable).ToList();
        availablePlayers = new AvailablePlayer[temp.Count];
        for (int i = 0; i < temp.Count; i++)
            if (temp[i].adventureAvailable)
            {
                availablePlayers[i] = new AvailablePlayer();
                availablePlayers[i].playerPrefabs = temp[i];
            }

        // Must follow the table build, since it unlocks and then locks availablePlayers entries.
        RemoveLockedPlayers();

        // Controller loss and return are handled by OnControllerDisconnected and
        // OnControllerConnected.
        ReInput.ControllerPreDisconnectEvent += OnControllerDisconnected;
        ReInput.ControllerConnectedEvent += OnControllerConnected;

        // Creates the four slots and activates slot 0.
        InitHardwareController();

        // Loads the Normal sub-type prefabs of every character up front.
        LoadAllNormalPlayersAnimators();
        
        SingletonMagic<GlobalGameplayManager>.singleton.InitComboInfos();
        PlayerUI.GetPlayerUI().PlayerUIUpdate(false, true);
    }

    #region Messages
    public void OnEnable()
    {
        EventManager.AddListener(CustomMessage.PlayerSpawned, UpdatePlayerList);
        EventManager.AddListener(CustomMessage.PlayerUnspawned, UpdatePlayerList);
        EventManager.AddListener(CustomMessage.PlayerTransform, UpdatePlayerList);
        EventManager.AddListener(CustomMessage.RefreshPlayerList, UpdatePlayerList);
        EventManager.AddListener(CustomMessage.AllScenesLoaded, ResetOnNewMapLoaded);
        // The EndOfLoading listener is added only if the game is offline when this runs; OnDisable
        // removes it either way.
        if (!isOnline)
            EventManager.AddListener(CustomMessage.EndOfLoading, LoadPlayerEvent);
    }

    public void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.PlayerSpawned, UpdatePlayerList);
        EventManager.RemoveListener(CustomMessage.PlayerUnspawned, UpdatePlayerList);
        EventManager.RemoveListener(CustomMessage.PlayerTransform, UpdatePlayerList);
        EventManager.RemoveListener(CustomMessage.EndOfLoading, LoadPlayerEvent);
        EventManager.RemoveListener(CustomMessage.RefreshPlayerList, UpdatePlayerList);
        EventManager.RemoveListener(CustomMessage.AllScenesLoaded, ResetOnNewMapLoaded);
    }
    #endregion


    public void Update()
    {
        // Nothing runs until Rewired is ready and its player list exists, or while normal spawning
        // is switched off.
        if (!ReInput.isReady || ReInput.players == null || ReInput.players.AllPlayers == null || !normalSpawningBehaviorRunning)
            return;

        // The game mode picks the PvP or adventure path each frame; the idle timer runs after
        // either.
        if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvpSpawning())
            PVP_PlayerSpawning();
        else
            Adventure_PlayerSpawning();
        
        GoBackToMainMenuUpdate();
    }

    float timeSinceNoInputs;
    public void GoBackToMainMenuUpdate()
    {
        // Counts seconds without any button press only on a running game map after the first
        // spawn, when not paused and not in an additional menu; in any other situation the counter
        // goes back to zero.
        if (CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap
            && firstPlayersAlreadySpawned
            && !PauseManager.IsPaused
            && !PlayerUI.GetPlayerUI().IsInAdditionalMenu)
        {
            if (ReInput.controllers.GetAnyButtonDown())
            {
                timeSinceNoInputs = 0f;
            }
            else
            {
                timeSinceNoInputs += Time.deltaTime;
            }

            // After 300 s idle the counter restarts, so this fires at most once per 300 s: demo
            // builds resume and return to the main menu, other non-debug builds call
            // EffectivePausePlayerUI(false), and debug builds do nothing.
            if (timeSinceNoInputs > 300f)
            {
                timeSinceNoInputs = 0;

                if (GlobalSettingsInfo.singleton.demoMode)
                {
                    PauseManager.ResumeGame(true);
                    ScenesLoader.ReturnToMainMenu();
                }
                else if (!Debug.isDebugBuild)
                {
                    PlayerUI.GetPlayerUI().EffectivePausePlayerUI(false);
                }
            }
        }
        else
        {
            timeSinceNoInputs = 0;
        }
    }

    /// <summary>
    /// Force to LoadAll "Normal" players as a Child Safety Measure, just in case
    /// </summary>
    public void LoadAllNormalPlayersAnimators()
    {
        LoadAllPlayersType(PlayerSubType.Normal);
    }

    /// <summary>
    /// Loads the prefabs of one sub-type for every character, skipping null definitions and null
    /// prefab entries; the two unload methods below follow the same walk.
    /// </summary>
    public void LoadAllPlayersType(PlayerSubType type)
    {
        foreach (PlayerAndPrefabs defaultPlayer in defaultPlayers)
        {
            if (defaultPlayer == null)
                continue;
            foreach (PlayerAndPrefabs.PlayerPrefab playerPrefab in defaultPlayer.prefabs)
            {
                if (playerPrefab == null)
                    continue;

                if (playerPrefab.subType == type)
                    playerPrefab.Load();
            }
        }
    }

    public void UnloadAllPlayersType(PlayerSubType type)
    {
        foreach (PlayerAndPrefabs defaultPlayer in defaultPlayers)
        {
            if (defaultPlayer == null)
                continue;
            foreach (PlayerAndPrefabs.PlayerPrefab playerPrefab in defaultPlayer.prefabs)
            {
                if (playerPrefab == null)
                    continue;
                if (playerPrefab.subType == type)
                    playerPrefab.Unload();
            }
        }
    }
    public void UnloadAllPlayersOtherThanType(PlayerSubType type)
    {
        foreach (PlayerAndPrefabs defaultPlayer in defaultPlayers)
        {
            if (defaultPlayer == null)
                continue;
            foreach (PlayerAndPrefabs.PlayerPrefab playerPrefab in defaultPlayer.prefabs)
            {
                if (playerPrefab == null)
                    continue;

                if (playerPrefab.subType != type)
                    playerPrefab.Unload();
            }
        }
    }
    public void PVP_LoadPlayersFirstTimeOnThisMapIfNeeded()
    {
        // The timer only advances while loading is finished, the first spawn has not happened and
        // spawning is allowed.
        if (loadingFinished && !firstPlayersAlreadySpawned && canSpawnPlayer)
        {
            // Once the delay has passed the LoadPlayerPVP coroutine starts, and the stored handle
            // stops it from starting again on later frames.
            if (firstLoadingSpawnDelay <= timeSinceMapLoaded && pvpFirstSpawnPlayer == null)
                pvpFirstSpawnPlayer = StartCoroutine(LoadPlayerPVP());

            timeSinceMapLoaded += Time.deltaTime;
        }
    }

    public void LoadPlayersFirstTimeOnThisMapIfNeeded()
    {
        // Offline only, on a game map, after the delay; if LoadPlayer spawns nothing it is tried
        // again on the next frame.
        if (isOnline == false
        && loadingFinished && !firstPlayersAlreadySpawned
            && CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap
            && firstLoadingSpawnDelay <= timeSinceMapLoaded)
        {
            GameObject playSpawn = LoadPlayer();
            if (playSpawn)
                firstPlayersAlreadySpawned = true;
        }
        // The timer advances on every call whatever the conditions, so with firstLoadingSpawnDelay
        // 1.5 the first attempt is on the first frame at least 1.5 s after LoadPlayerEvent reset
        // it.
        timeSinceMapLoaded += Time.deltaTime;
    }

    private void PVP_PlayerSpawning()
    {
        // Online, each slot goes through a two-step handshake on Photon player properties keyed by
        // canUnspawnPlayer or canRespawnPlayer plus the slot index: once every client allows
        // unspawning, each client removes its copy and sets its own respawn flag; once every
        // client allows respawning, the owning client spawns the new player and clears both flags.
        // Every player's properties must hold bools under these keys, since they are unboxed
        // directly.
        if (firstPlayersAlreadySpawned && canSpawnPlayer)
        {
            foreach (HardwareControllerAndInfo hW in hardwareController)
            {
                if (hW.activated)
                {
                    #region PVP NETWORKHANDLING
                    if (isOnline)
                    {
                        if (hW.spawnedPlayer != null)
                        {
                            // A dead player whose unspawn flag is not yet set goes through
                            // RespawnPlayerFromPVP; after the death delay that calls
                            // ChangePlayerTo, which online only raises this client's unspawn flag
                            // and so starts the handshake below.
                            if (!(bool)PhotonNetwork.player.CustomProperties[GlobalNetworkParam.instance.canUnspawnPlayer + hW.index] && hW.spawnedPlayer.IsDead)
                            {
                                RespawnPlayerFromPVP(hW);
                            }
                        }

                        if (hW.pvpAvailable)
                        {
                            bool allCanUnspawn = true;
                            bool allCanRespawn = true;
                            bool shouldRespawn = true;
                            foreach (PhotonPlayer player in PhotonNetwork.playerList)
                            {
                                if (!(bool)player.CustomProperties[GlobalNetworkParam.instance.canUnspawnPlayer + hW.index])
                                    allCanUnspawn = false;

                                if (!(bool)player.CustomProperties[GlobalNetworkParam.instance.canRespawnPlayer + hW.index])
                                {
                                    // shouldRespawn drops only for the owning client, and only
                                    // while some other client has not yet set its respawn flag.
                                    if (!player.IsLocal && hW.isLocalClient)
                                        shouldRespawn = false;
                                    allCanRespawn = false;
                                }
                            }

                            // Runs once per cycle, since this client's respawn flag is set right
                            // after: a remote-owned slot is removed at once, the owner's own slot
                            // only when every other client is ready to respawn.
                            if (allCanUnspawn && !(bool)PhotonNetwork.player.CustomProperties[GlobalNetworkParam.instance.canRespawnPlayer + hW.index])
                            {
                                if (!hW.isLocalClient)
                                {
                                    UnspawnPlayer(hW.spawnedPlayer.PlayerController.playerIdInputs);
                                    PhotonNetwork.player.SetCustomProperties(new Hashtable() { { GlobalNetworkParam.instance.canRespawnPlayer + hW.index, true } });
                                }
                                else if (shouldRespawn)
                                {
                                    UnspawnPlayer(hW.spawnedPlayer.PlayerController.playerIdInputs);
                                    PhotonNetwork.player.SetCustomProperties(new Hashtable() { { GlobalNetworkParam.instance.canRespawnPlayer + hW.index, true } });
                                }
                            }

                            if (allCanRespawn && hW.isLocalClient)
                            {
                                // Random.Range with ints excludes the upper bound, so each spawn
                                // point can be picked.
                                GameObject playerSpawned = SpawnPlayer(
                                    GetPlayerTypePrefab(hW.playerprefabIndex, hW.index),
                                    SingletonNoEdit<PvpSystem>.singleton.spawnPoints[
                                            Random.Range(
                                                0, SingletonNoEdit<PvpSystem>.singleton.spawnPoints.Length)]
                                        .position, hW.index);

                                // Broadcasts event 10 with the new player's view id and the slot
                                // index; both flags then go back to false, ending the cycle.
                                PhotonNetwork.RaiseEvent(10,
                                    new int[] { playerSpawned.GetComponentInChildren<PlayerControllerCustom>().MyPhotonView.viewID, hW.index }, true, null);
                                ResetHardwareRespawn(hW);
                                PhotonNetwork.player.SetCustomProperties(new Hashtable() { { GlobalNetworkParam.instance.canRespawnPlayer + hW.index, false } });
                                PhotonNetwork.player.SetCustomProperties(new Hashtable() { { GlobalNetworkParam.instance.canUnspawnPlayer + hW.index, false } });

                                MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);
                            }
                        }
                    }
                    #endregion
                    #region ADVENTURE NETWORKHANDLING
                    else
                    {
                        if (hW.spawnedPlayer != null && hW.spawnedPlayer.IsDead)
                        {
                            // Offline PvP respawns dead players directly unless the slot has
                            // nothing left to do or a first-spawn routine owns it.
                            if (!hW.respawnInfo.nothingToDoNext && hW.respawnInfo.firstSpawnRoutine == null)
                                RespawnPlayerFromPVP(hW);
                        }
                    }
                    #endregion
                }
            }

            // Offline the duplicate checks run without the same-character pass.
            if (!isOnline)
                SecurityChecks(false);
        }

        // The first PvP spawn waits for the choice screen and, online, for every client's
        // canFirstSpawnPlayer property.
        if (isOnline)
        {
            if (PvP_PlayerChoiceDone)
            {
                bool allPlayersFirstSpawn = true;
                foreach (PhotonPlayer player in PhotonNetwork.playerList)
                {
                    if (!(bool) player.CustomProperties[GlobalNetworkParam.instance.canFirstSpawnPlayer])
                        allPlayersFirstSpawn = false;
                }

                if (allPlayersFirstSpawn)
                    PVP_LoadPlayersFirstTimeOnThisMapIfNeeded();
            }
        }
        else if (PvP_PlayerChoiceDone)
        {
            PVP_LoadPlayersFirstTimeOnThisMapIfNeeded();
        }
    }

    void Adventure_PlayerSpawning()
    {
        // Per-frame adventure logic, in order: joining, long-press leaving, respawn choice for
        // dead or missing players, freeing stale reservations, duplicate checks, the additive
        // locked swap, the taken-character scan, a list refresh every 2 s, dead souls for dead
        // players and finally the first spawn of the map.
        bool isRespawnAllowed = !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.NoRespawnSpecialRule) && canSpawnPlayer;

        // Joining needs someone already spawned, so a slot cannot join before the first spawn.
        if (isRespawnAllowed && SpawnedPlayers.Count > 0)
        {
            for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
            {
                Player player = ReInput.players.AllPlayers[i];

                if (PauseManager.IsPaused)
                    continue;

                // The Rewired player id is used directly as slot index, so only ids 0 to 3 are
                // handled.
                if (player.id >= 0 && player.id < hardwareController.Length)
                {
                    if (!hardwareController[player.id].activated)
                    {
                        // Either of these two actions activates the slot and starts the character
                        // choice coroutine; its handle in firstSpawnRoutine keeps the respawn code
                        // below away from the slot until it ends.
                        if (player.GetButtonDown(12)
                            || player.GetButtonDown(32))
                        {
                            // Double check
                            if (SpawnedPlayersAndDeadPlayers.Count == 0)
                                break;

                            hardwareController[player.id].SetActive(true);
                            hardwareController[player.id].respawnInfo.firstSpawnRoutine =
                                StartCoroutine(NewPlayerChooseCharacter(player));
                        }
                    }

                    if (hardwareController[player.id].activated)
                    {
                        // Holding this action for 2 s asks to leave; DesactivateHardware refuses
                        // unless another slot is active and at least two slots have a spawned
                        // character.
                        if (player.GetButtonTimedPress(15, 2) /*when pressed for 2 seconds*/)
                        {
                            DesactivateHardware(player.id, false, true);
                        }
                    }
                }
            }
        }

        if (firstPlayersAlreadySpawned && isRespawnAllowed)
        {
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (!hardwareController[i].activated)
                {
                    continue;
                }

                // A slot without a live player runs a respawn choice every frame until it sets
                // nothingToDoNext; additive locked slots use ChooseLockedPlayer instead.
                if (hardwareController[i].spawnedPlayer == null || hardwareController[i].spawnedPlayer.IsDead)
                {
                    if (!hardwareController[i].additiveLockedPlayer)
                    {
                        if (!hardwareController[i].respawnInfo.nothingToDoNext
                            && hardwareController[i].respawnInfo.firstSpawnRoutine == null)
                            ChooseNewPlayer(hardwareController[i]);
                    }
                    else
                    {
                        if (!hardwareController[i].respawnInfo.nothingToDoNext
                            && hardwareController[i].respawnInfo.firstSpawnRoutine == null)
                            ChooseLockedPlayer(hardwareController[i]);
                    }
                }
                else if (hardwareController[i].spawnedPlayer != null &&
                         !hardwareController[i].spawnedPlayer.stateMachine.IsStateActive("ChangePlayer"))
                {
                    // Frees characters this slot reserved during selection but is not playing: if
                    // slot 1 reserved index 2 and then spawned as index 0, entry 2 (not Available,
                    // not choosed, controllerIndex 1) is freed. The ChangePlayer state is skipped
                    // so a change in progress keeps its reservation.
                    for (int j = 0; j < availablePlayers.Length; j++)
                    {
                        if (!availablePlayers[j].Available
                            && !availablePlayers[j].choosed
                            && availablePlayers[j].controllerIndex == hardwareController[i].index
                            && j != hardwareController[i].playerprefabIndex)
                        {
                            ReleaseThisPlayer(j);
                        }
                    }
                }
            }

            SecurityChecks(true);

            // Additive locked slots play a locked character as an extra player. Once some
            // character is free, unlocked and unreserved and the slot's player is alive, the slot
            // is respawned as a normal player at the same position; only one slot is switched per
            // frame.
            if (timeWithoutAdditiveLockedPlayersRespawn <= 0)
            {
                for (int i = 0; i < hardwareController.Length; i++)
                {
                    if (!hardwareController[i].additiveLockedPlayer)
                        continue;

                    bool alreadyExist = false;
                    for (int j = 0; j < availablePlayers.Length; j++)
                    {
                        if (!availablePlayers[j].choosed && !availablePlayers[j].locked && availablePlayers[j].controllerIndex < 0)
                        {
                            alreadyExist = true;
                            break;
                        }
                    }

                    if (alreadyExist && hardwareController[i].spawnedPlayer && !hardwareController[i].spawnedPlayer.IsDead)
                    {
                        Vector3 pos = hardwareController[i].spawnedPlayer.GetPosition();
                        hardwareController[i].additiveLockedPlayer = false;
                        PlayerUI.GetPlayerUI().SetPlayerNotSelectable(hardwareController[i].playerprefabIndex);
                        if (availablePlayers.Length > 0)
                        {
                            // SpawnPlayer(int, Vector3) below picks its own character with
                            // ChooseAvailablePlayerId, and SpawnPlayer then rewrites
                            // playerprefabIndex from the spawned controller.
                            hardwareController[i].playerprefabIndex = availablePlayers[0].playerPrefabs.index;
                        }


                        UnspawnPlayer(hardwareController[i].index);
                        SpawnPlayer(hardwareController[i].index, pos);
                        ResetHardwareRespawn(hardwareController[i]);
                        PlayerUI.GetPlayerUI().PlayerUIUpdate(true, true);
                        break;
                    }
                }
            }
            else
            {
                timeWithoutAdditiveLockedPlayersRespawn -= Time.deltaTime;
            }

            if (!CinematicManager.isInCinematic && !PauseManager.IsPaused)
            {
                // Runs outside cinematics and pause. A taken character is freed when it has no
                // controller, is still marked Available, or no spawned or dead controller carries
                // its index.
                if (PlayerNetSpawner.MyInstance.nextBugCheck <= 0)
                {
                    for (int i = 0; i < availablePlayers.Length; i++)
                    {
                        if (availablePlayers[i].choosed)
                        {
                            if (availablePlayers[i].controllerIndex == -1 || availablePlayers[i].Available)
                            {
                                ReleaseThisPlayer(i);
                            }
                            else
                            {
                                bool find = false;
                                for (int j = 0; j < SpawnedPlayersAndDeadPlayers.Count; j++)
                                {
                                    if (SpawnedPlayersAndDeadPlayers[j].UniquePlayerPrefabID == i)
                                    {
                                        find = true;
                                        break;
                                    }
                                }

                                if (!find)
                                    ReleaseThisPlayer(i);
                            }
                        }
                    }
                }
                else
                {
                    PlayerNetSpawner.MyInstance.nextBugCheck -= Time.deltaTime;
                }
            }
        }

        if (nextRefreshPlayerList <= 0)
        {
            // Rebuilds the lists every 2 s in addition to the rebuilds triggered by messages.
            nextRefreshPlayerList = 2f;
            UpdatePlayerList(null);
            PlayerUI.GetPlayerUI().PlayerUIUpdate(false, false);

        }
        else
        {
            nextRefreshPlayerList -= Time.deltaTime;
        }

        // Each dead player with no DeadSoul pointing at it gets one, at its position when on
        // screen, otherwise at the camera position; the soul starts as not controllable.
        MagicUtility.RemoveNull(DeadPlayers);
        for (int i = 0; i < deadPlayers.Count; i++)
        {
            if (!deadPlayers[i])
                continue;
            bool foundSoul = false;
            for (int j = 0; j < DeadSouls.Count; j++)
            {
                if (!DeadSouls[j])
                    continue;

                if (DeadSouls[j].deadController == deadPlayers[i])
                {
                    foundSoul = true;
                    break;
                }
            }

            if (!foundSoul)
            {
                Vector2 pos;
                if (SingletonNoEdit<PlayerCamera>.singleton.IsInCamera(deadPlayers[i].GetPosition()))
                    pos = deadPlayers[i].GetPosition();
                else
                    pos = SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition();

                GameObject temp = PrefabPool.Instantiate(DeadSoulParam.LoadedSoulPrefab,pos, Quaternion.identity);
                if (temp)
                {
                    DeadSoul deadSoul = temp.GetComponent<DeadSoul>();
                    if (deadSoul)
                    {
                        deadSoul.InitNotControllable(deadPlayers[i]);
                    }
                }
            }
        }

        // The first spawn of a map is attempted last, after the checks above.
        LoadPlayersFirstTimeOnThisMapIfNeeded();
    }

    void SecurityChecks(bool checkPlayerprefabIndex)
    {
        // Throttled by timeWhithoutSameIdCheck, which only SpawnPlayer re-arms, so once the 0.25 s
        // after a spawn has passed these checks run on every call.
        if (timeWhithoutSameIdCheck > 0)
        {
            timeWhithoutSameIdCheck -= Time.deltaTime;
        }
        else
        {
            if (checkPlayerprefabIndex)
            {
                // With the flag set, when two active, uncontrolled, non-locked slots play the same
                // character, one player is destroyed.
                for (int i = 0; i < hardwareController.Length; i++)
                {
                    if (!hardwareController[i].activated
                        || !hardwareController[i].spawnedPlayer
                        || hardwareController[i].spawnedPlayer.GetIsControlled()
                        || hardwareController[i].additiveLockedPlayer)
                        continue;
                    for (int j = 0; j < hardwareController.Length; j++)
                    {
                        if (!hardwareController[j].activated
                            || hardwareController[i] == hardwareController[j]
                            || hardwareController[j].spawnedPlayer == null
                            || hardwareController[j].spawnedPlayer.GetIsControlled()
                            || hardwareController[j].additiveLockedPlayer)
                            continue;
                        // For slots 0 and 2 both on index 1, the pass with i = 0 destroys slot 2's
                        // player; slot 2's spawnedPlayer is then null, so the pass with i = 2 is
                        // skipped.
                        if (hardwareController[i].playerprefabIndex == hardwareController[j].playerprefabIndex)
                        {
                            EffectiveDestroyPlayer(hardwareController[j].spawnedPlayer);
                        }
                    }
                }
            }

            for (int i = 0; i < SpawnedPlayers.Count; i++)
            {
                if (!SpawnedPlayers[i])
                    continue;
                for (int j = 0; j < SpawnedPlayers.Count; j++)
                {
                    if (!SpawnedPlayers[j] || SpawnedPlayers[j] == SpawnedPlayers[i])
                        continue;
                    // Two player controllers sharing an input id also lose one of them, and the
                    // lists are rebuilt at once.
                    if (SpawnedPlayers[i].GetIsPlayer() && SpawnedPlayers[j].GetIsPlayer() && SpawnedPlayers[i].playerIdInputs == SpawnedPlayers[j].playerIdInputs)
                    {
                        MagicDebug.DebugLogError("Two players same ID : Destroying one of them...");
                        EffectiveDestroyPlayer(SpawnedPlayers[j]);
                        UpdatePlayerList(null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Update the list of players when a new one is spawned or the player's controller changed
    /// </summary>
    public void UpdatePlayerList(object param = null)
    {
        // Every slot's spawnedPlayer is cleared first and reassigned below, so a slot whose
        // controller is no longer found ends up empty.
        for (int i = 0; i < hardwareController.Length; i++)
        {
            hardwareController[i].spawnedPlayer = null;
        }

        playerControllers.Clear();
        aiPlayersControllers.Clear();
        EmptyControlledControllers.Clear();

        // Only active objects tagged Player are considered.
        GameObject[] allGo = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < allGo.Length; i++)
        {
            if (allGo[i].activeSelf)
            {
                Custom2DController temp = allGo[i].GetComponent<Custom2DController>();
                if (temp)
                {
                    if (temp.enabled || temp.isPlayer)
                    {
                        // Invisible controllers count only during a cinematic and only when alive
                        // and not waiting for control, dead or waiting for a trigger; the
                        // controller must also have active graphics or be about to control an NPC.
                        if ((CinematicManager.isInCinematic &&
                            !temp.IsDead && !temp.stateMachine.IsStateActive("WaitForControl") && !temp.stateMachine.IsStateActive("Dead") && !temp.stateMachine.IsStateActive("WaitForTrigger")) || !temp.Invisible)
                        {
                            if (temp.graphics.activeSelf || temp.WillControlNpc())
                                playerControllers.Add(temp);
                        }
                    }
                }

                // Controlled bodies waiting for control with no input id (-1) can be taken over;
                // the kept-across-refresh list gains them without duplicates.
                if (temp && temp.isControlled && temp.stateMachine.IsStateActive("WaitForControl") &&
                    temp.playerIdInputs == -1)
                {
                    EmptyControlledControllers.Add(temp);
                    if (!EmptyControlledAndWaitingControllableControllers.Contains(temp))
                        EmptyControlledAndWaitingControllableControllers.Add(temp);
                }
            }
        }

        // Drops waiting entries that were destroyed, or that can now be controlled and are not
        // dead, stepping back after each removal.
        for (int i = 0; i < EmptyControlledAndWaitingControllableControllers.Count; i++)
        {
            if (EmptyControlledAndWaitingControllableControllers[i] == null ||
                (EmptyControlledAndWaitingControllableControllers[i].GetIsControllable() &&
                !EmptyControlledAndWaitingControllableControllers[i].stateMachine.IsStateActive("Dead")))
            {
                EmptyControlledAndWaitingControllableControllers.RemoveAt(i);
                i--;
            }
        }

        for (int i = 0; i < playerControllers.Count; i++)
        {
            // Transformed players take the input id of the first object of their transformation
            // manager.
            if (playerControllers[i].isTransformation && playerControllers[i].isPlayer)
            {
                PlayerControllerCustom playerController = (PlayerControllerCustom)playerControllers[i];
                playerControllers[i].UpdatePlayerInput(playerController.transformationManager.gameObjects[0].GetComponent<Custom2DController>().playerIdInputs);
            }
        }


        // For each slot, the first listed controller with that input id, visible or in a
        // cinematic, becomes the slot's player; this also activates the slot. Additive locked
        // slots keep the playerprefabIndex already set.
        for (int i = 0; i < hardwareController.Length; i++)
        {
            for (int j = 0; j < playerControllers.Count; j++)
            {
                if (playerControllers[j].playerIdInputs == i)
                {
                    if (CinematicManager.isInCinematic || !playerControllers[j].Invisible)
                    {
                        hardwareController[i].SetActive();
                        hardwareController[i].spawnedPlayer = playerControllers[j];

                        if (!hardwareController[i].additiveLockedPlayer)
                            hardwareController[i].playerprefabIndex = playerControllers[j].UniquePlayerPrefabID;
                        break;
                    }
                }
            }
        }

        // AI players are taken from the filtered list, so invisible ones outside cinematics are
        // left out.
        for (int i = 0; i < playerControllers.Count; i++)
        {
            if (playerControllers[i] && playerControllers[i].playerAI && playerControllers[i].playerAI.active)
                aiPlayersControllers.Add(playerControllers[i]);
        }

        // The alive and combined lists are rebuilt from the slots in slot order, so a dead player
        // stays in the combined list only while a slot still points at it.
        SpawnedPlayers.Clear();
        SpawnedPlayersAndDeadPlayers.Clear();
        for (int i = 0; i < hardwareController.Length; i++)
        {
            if (hardwareController[i] != null && hardwareController[i].spawnedPlayer)
            {
                if (!hardwareController[i].spawnedPlayer.IsDead)
                    SpawnedPlayers.Add(hardwareController[i].spawnedPlayer);
                SpawnedPlayersAndDeadPlayers.Add(hardwareController[i].spawnedPlayer);
            }
        }

        // EnemiesManager refreshes its player list and fight zones when it exists.
        if (SingletonMagic<EnemiesManager>.singleton)
            SingletonMagic<EnemiesManager>.singleton.UpdatePlayerListAndFightZones(null);
    }

    /// <summary>
    /// Online flag read throughout; it switches between Photon spawning and local instantiation and
    /// changes the handshake paths.
    /// </summary>
    public static bool isOnline;

    /// <summary>
    /// Load the activated players at the spawn position of the last checkpoint
    /// </summary>
    public GameObject LoadPlayer()
    {
        // Full spawn from the checkpoint: every slot is unspawned, every character freed and the
        // stored life and power ratios reset before anyone spawns.
        PlayerUI.GetPlayerUI().InitSprites();

        UnspawnAllPlayers();
        for (int i = 0; i < availablePlayers.Length; i++)
        {
            ReleaseThisPlayer(i);
        }

        ResetSpawningInfo();

        Vector3 offsetPerPlayer;
        Vector3 spawnPosition = GetSpawnPosition(out offsetPerPlayer);

        // A zero position means no usable checkpoint: nothing is spawned and null is returned, and
        // LoadPlayersFirstTimeOnThisMapIfNeeded then tries again next frame.
        if (spawnPosition == Vector3.zero)
            return null;

        GameObject toReturn = null;

        List<HardwareControllerAndInfo> activatedhardW = hardwareController.Where(hardW => hardW.activated).ToList();

        if (isOnline)
        {
            // Online, only this client's slots spawn.
            activatedhardW = activatedhardW.Where(hardW => hardW.isLocalClient).ToList();
        }
        
        for (int i = 0; i < activatedhardW.Count; i++)
        {
            int index = hardwareController[activatedhardW[i].index].playerprefabIndex;
            // If the slot's character is not free and the mode allows changing, the next free
            // character with life left is used; a slot with none left is skipped.
            if (SingletonMagic<GlobalGameplayManager>.singleton.CanChangePlayerInCurrentGameMode() 
                && !availablePlayers[index].Available)
            {
                index = GetNextAvailable(index);
                if (index == -1)
                {
                    continue;
                }
            }

            hardwareController[activatedhardW[i].index].respawnInfo.nothingToDoNext = false;
            hardwareController[activatedhardW[i].index].playerprefabIndex = index;
            hardwareController[activatedhardW[i].index].pvpAvailable = true;
            if (isOnline)
            {
                // Online spawning goes through PhotonNetwork.Instantiate by prefab name at the
                // checkpoint position, without the per-player offset.
                toReturn =
                    SpawnPlayerNetworkPhoton(
                        GetPlayerTypePrefab(index, activatedhardW[i].index)
                            .name
                        , activatedhardW[i].index);
            }
            else
            {

                // Offline players are spread by the checkpoint's offset per list position: with
                // offset (1,0,0) and three active slots they land at +0, +1 and +2 on x. The spawn
                // fx follows the checkpoint's setting, and the UI is updated by the calls below.
                toReturn = SpawnPlayer(GetPlayerTypePrefab(index, activatedhardW[i].index),
                spawnPosition + i * offsetPerPlayer, activatedhardW[i].index, -1, ShouldSpawnFx(), false);
            }
        }

        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(false);

        // Player graphics handlers are activated for all four ids, not just the spawned ones.
        foreach (int PlayerID in possibleId)
        {
            PlayerUI.GetPlayerUI().ActivatePlayerGraphicHandler(PlayerID);
        }
        PlayerUI.GetPlayerUI().nextTimePlayerUIUpdate = 1f;
        PlayerUI.GetPlayerUI().ActivateAllPlayer();
        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility();
        // Info positions are set two fixed time steps later.
        MagicUtility.RunAfter(this, () => { PlayerUI.GetPlayerUI().InitPlayerInfoPosition(); }, Time.fixedDeltaTime * 2f);
        // Holds the result of the last spawn call; null when every slot was skipped.
        return toReturn;
    }

    public static GameObject GetPlayerTypePrefab(int playerTypeIndex, int hardwareIndex, ForceModeGetPlayerPrefab forceModeGetPlayerPrefab = ForceModeGetPlayerPrefab.None)
    {
        GameObject returned = null;

        // currentPlayersPrefabs must be set, which RemoveLockedPlayers does in Start.
        PlayerAndPrefabs.PlayerPrefab[] playerSubPrefabs = MyInstance.currentPlayersPrefabs[playerTypeIndex].prefabs;
        // When the UI is driven by prefab or Prefab is forced, the character's own override
        // sub-type is used unless Hardware is forced; otherwise the slot's sub-type is used. With
        // UI by prefab and overridePlayerSubTypeIndex Child, the character's Child prefab is
        // returned. Null when no sub-prefab matches.
        if (SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab()
            || forceModeGetPlayerPrefab == ForceModeGetPlayerPrefab.Prefab)
        {
            if (forceModeGetPlayerPrefab != ForceModeGetPlayerPrefab.Hardware)
            {
                for (int j = 0; j < playerSubPrefabs.Length; j++)
                {
                    if (playerSubPrefabs[j].subType == MyInstance.currentPlayersPrefabs[playerTypeIndex].overridePlayerSubTypeIndex)
                    {
                        returned = playerSubPrefabs[j].prefab;
                        break;
                    }
                }
            }
            else
            {
                for (int j = 0; j < playerSubPrefabs.Length; j++)
                {
                    if (playerSubPrefabs[j].subType == hardwareController[hardwareIndex].playerSubTypeIndex)
                    {
                        returned = playerSubPrefabs[j].prefab;
                        break;
                    }
                }
            }
        }
        else
        {
            for (int j = 0; j < playerSubPrefabs.Length; j++)
            {
                if (playerSubPrefabs[j].subType == hardwareController[hardwareIndex].playerSubTypeIndex)
                {
                    returned = playerSubPrefabs[j].prefab;
                    break;
                }
            }
        }
        return returned;
    }

    public static GameObject GetPlayerPrefabOfType(int playerTypeIndex, int hardwareIndex, PlayerSubType playerType,
        ForceModeGetPlayerPrefab forceModeGetPlayerPrefab = ForceModeGetPlayerPrefab.None)
    {
        GameObject returned = null;

        PlayerAndPrefabs.PlayerPrefab[] playerSubPrefabs = MyInstance.currentPlayersPrefabs[playerTypeIndex].prefabs;
        // Every branch compares with playerType, so the result is the first prefab of that
        // sub-type whatever the mode flags or hardwareIndex.
        if (SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab()
            || forceModeGetPlayerPrefab == ForceModeGetPlayerPrefab.Prefab)
        {


            if (forceModeGetPlayerPrefab != ForceModeGetPlayerPrefab.Hardware)
            {
                for (int j = 0; j < playerSubPrefabs.Length; j++)
                {
                    if (playerSubPrefabs[j].subType == playerType)
                    {
                        returned = playerSubPrefabs[j].prefab;
                        break;
                    }
                }
            }
            else
            {
                for (int j = 0; j < playerSubPrefabs.Length; j++)
                {
                    if (playerSubPrefabs[j].subType == playerType)
                    {
                        returned = playerSubPrefabs[j].prefab;
                        break;
                    }
                }
            }
        }
        else
        {
            for (int j = 0; j < playerSubPrefabs.Length; j++)
            {
                if (playerSubPrefabs[j].subType == playerType)
                {
                    returned = playerSubPrefabs[j].prefab;
                    break;
                }
            }
        }

        return returned;
    }

    public void ResetOnNewMapLoaded(object param = null)
    {
        // Runs on AllScenesLoaded: sub-types go back to Normal and runtime blocks are cleared.
        foreach (PlayerAndPrefabs perPlayer in MyInstance.currentPlayersPrefabs)
        {
            perPlayer.overridePlayerSubTypeIndex = PlayerSubType.Normal;
        }

        MyInstance.runtimePlayerBlocked = new RuntimePlayerBlocked() { kihong = false, sandmonk = false, shifu = false };

        // NoPerMapDataResetOnNextLoading works as a one-shot skip: when set, per-map stats are
        // kept for this load and the flag is cleared.
        if (!StatisticsManager.NoPerMapDataResetOnNextLoading)
        {
            // The argument is true when the saved checkpoint id is 0; afterwards stats from the
            // last checkpoint are loaded when needed.
            StatisticsManager.ResetAllHardwarePerMapData(SaveManager.GetSavedData().savedGameValues.checkPointID == 0);
            StatisticsManager.LoadStatsFromLastCheckpointIfNeeded();

            // In adventure mode the game mode is re-initialised and its last checkpoint statistics
            // loaded.
            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure)
            {
                SingletonMagic<GlobalGameplayManager>.singleton.InitGameMode();
                SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.LoadLastCheckpointStatistic();
            }
        }
        else
        {
            StatisticsManager.NoPerMapDataResetOnNextLoading = false;
        }

        // Make sure no additive locked player is in the game
        foreach (HardwareControllerAndInfo hW in hardwareController)
        {
            if (hW.additiveLockedPlayer)
                hW.SetActive(false);
        }
    }

    IEnumerator LoadPlayerPVP()
    {
        // Spawns the first PvP players one at a time, waiting timeBetweenSpawnPlayer between them.
        // Each active slot takes a spawn point by its position in the active list, and the whole
        // routine stops if a point is zero or loading is no longer finished. Online only local
        // slots are instantiated and announced; for remote slots it waits for their player before
        // updating the UI.
        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(false);
        PlayerUI.GetPlayerUI().InitSprites();

        List<Custom2DController> allControllers = new List<Custom2DController>();

        foreach (HardwareControllerAndInfo hW in hardwareController)
        {
            hW.spawnedPlayer = null;
        }

        // Releases every reserved or taken character before spawning; free entries are left alone.
        for (int i = 0; i < availablePlayers.Length; i++)
        {
            if (availablePlayers[i].controllerIndex != -1)
                ReleaseThisPlayer(i);
        }

        bool firstOne = true;
        bool atLeastOneSpawned = false;
        GameObject returnValue = null;
        List<HardwareControllerAndInfo> activatedhardW = hardwareController.Where(hardW => hardW.activated).ToList();
        // UI for every active slot is switched on before anyone spawns.
        foreach (HardwareControllerAndInfo hardW in activatedhardW)
        {
            PlayerUI.GetPlayerUI().ActivatePlayerGraphicHandler(hardW.index, false);
            PlayerUI.GetPlayerUI().ActivatePlayer(hardW.index);
        }
        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility();

        for (int i = 0; i < activatedhardW.Count; i++)
        {
            returnValue = null;
            if (i >= hardwareController.Length || hardwareController[activatedhardW[i].index] == null)
                continue;

            // The wait comes before every spawn except the first.
            if (!firstOne)
                yield return new WaitForSeconds(SingletonMagic<GlobalGameplayManager>.singleton.timeBetweenSpawnPlayer);

            int index = hardwareController[activatedhardW[i].index].playerprefabIndex;

            Vector3 spawnPosition = GetPVPSpawnPosition(i);
            if (spawnPosition == Vector3.zero || loadingFinished == false)
                yield break;
            hardwareController[activatedhardW[i].index].respawnInfo.nothingToDoNext = false;
            hardwareController[activatedhardW[i].index].playerprefabIndex = index;
            hardwareController[activatedhardW[i].index].pvpAvailable = true;
            if (isOnline)
            {
                if (activatedhardW[i].isLocalClient)
                {
                    returnValue = SpawnPlayer(
                        GetPlayerTypePrefab(index, activatedhardW[i].index),
                        spawnPosition, activatedhardW[i].index, -1, true, false);

                    if (returnValue)
                    {
                        atLeastOneSpawned = true;
                        // Event 8 carries the new player's view id and slot index to the other
                        // clients.
                        PhotonNetwork.RaiseEvent(8,
                            new int[]
                            {returnValue.GetComponentInChildren<PlayerControllerCustom>().MyPhotonView.viewID, activatedhardW[i].index}, true,
                            null);
                    }
                }
            }
            else
            {
                returnValue = SpawnPlayer(
                    GetPlayerTypePrefab(index, activatedhardW[i].index),
                    spawnPosition, activatedhardW[i].index, -1, true, false);

                if (returnValue)
                    atLeastOneSpawned = true;
            }

            if (returnValue)
            {
                Custom2DController returnedController = returnValue.GetComponent<Custom2DController>();
                if (returnedController)
                {
                    allControllers.Add(returnedController);
                    // New players start with inputs disabled.
                    returnedController.EnableInputs = false;
                    PlayerUI.GetPlayerUI().UpdatePortraitSprite(returnedController.UIspritePortrait, activatedhardW[i].index);

                    PlayerUI.GetPlayerUI().ActivatePlayerGraphicHandler(activatedhardW[i].index);
                }
            }

            if (isOnline && !activatedhardW[i].isLocalClient)
            {
                float time = 0;

                // Waits up to 5 s of scaled time for the remote slot's spawnedPlayer to be set,
                // for example by UpdatePlayerList, then marks it in the UI either way.
                while (activatedhardW[i].spawnedPlayer == null && time < 5)
                {
                    yield return null;
                    time += Time.deltaTime;
                }
                PlayerUI.GetPlayerUI().ActivatePlayerGraphicHandler(activatedhardW[i].index);
                PlayerUI.GetPlayerUI().SetPlayerChoosed(activatedhardW[i].playerprefabIndex, true, activatedhardW[i].index);
            }

            firstOne = false;
        }

        // firstPlayersAlreadySpawned is set only when this client spawned someone itself.
        if (atLeastOneSpawned)
        {
            firstPlayersAlreadySpawned = true;
        }

        PlayerUI.GetPlayerUI().InitPlayerInfoPosition();
    }

    public void LoadPlayerEvent(object obj)
    {
        // Called on EndOfLoading offline and directly by LoadLastCheckPoint when no ScenesLoader
        // exists: the first-spawn timer restarts and spawning is allowed again.
        timeSinceMapLoaded = 0;
        loadingFinished = true;
        canSpawnPlayer = true;

        // A first PvP spawn still referenced from an earlier load is stopped and its handle
        // cleared, so a new one can start.
        if (pvpFirstSpawnPlayer != null)
        {
            StopCoroutine(pvpFirstSpawnPlayer);
            pvpFirstSpawnPlayer = null;
            if (isOnline)
                PhotonNetwork.AddClassicTypesMonoMessageTargets();
        }
        // The camera is placed before the first spawn delay runs out.
        InitCamera();
        
    }
    void InitCamera()
    {
        // Moves the camera at once to the checkpoint's camera position, with no fade and even if
        // the point is already on screen; the position call also applies the checkpoint's blend
        // settings.
        MoveCameraToGoodPlace(GetCameraSpawnPositionAndAddBlend(), true, 0f, false, false);
    }
    public static void UnspawnPlayer(int id)
    {
        // Removes the player of one slot and frees its character, keeping its life and power
        // ratios for the next spawn. Ids outside 0 to 3 and empty slots are ignored.
        if (possibleId.Contains(id))
        {
            if (hardwareController[id] == null)
                return;
            Custom2DController controller = hardwareController[id].spawnedPlayer;

            if (controller)
            {
                // If the slot's controller is an enemy body under control, the body is let go
                // first: the control bonus ends, the body is released to the pool online, or it
                // returns to WaitForControl offline. The player's own controller is the one
                // removed below.
                if (controller.GetIsControlled())
                {
                    Custom2DController ctrlOverride = controller;

                    if(ctrlOverride.stateMachine is EnemyGroundControlledStateMachine)
                    {
                        EnemyGroundControlledStateMachine control = (EnemyGroundControlledStateMachine)ctrlOverride.stateMachine;
                        controller = control.playerController;

                        if (controller.isInControlledBonus)
                            controller.StartCoroutine(controller.EffectiveEndOfControlBonus(ctrlOverride, true)); 
                        else if (isOnline)
                        {
                            PrefabPool.Release(ctrlOverride.gameObject);
                        }
                        else
                        {
                            ctrlOverride.stateMachine.TransitionTo("WaitForControl");
                        }
                    }
                }

                // For the Child sub-type the controlling player is switched back to its normal
                // controller and removed instead.
                if (hardwareController[id].playerSubTypeIndex == PlayerSubType.Child)
                {
                    controller = controller.ControllingPlayer;
                    controller.SwitchToNormalController(false);
                }

                if (controller.isPlayer)
                {
                    int index = controller.GetIdPlayerUI_ID();

                    PlayerUI.GetPlayerUI().SetPlayerChoosed(index, false, id);
                    PlayerControllerCustom playerController = (PlayerControllerCustom)controller;
                    playerController.FightP.wasFullMana = false;
                    PlayerUI.GetPlayerUI().NotFullManaFx(index);

                    // The character entry becomes free again.
                    availablePlayers[playerController.UniquePlayerPrefabID].Available = true;
                    availablePlayers[playerController.UniquePlayerPrefabID].choosed = false;
                    availablePlayers[playerController.UniquePlayerPrefabID].controllerIndex = -1;
                    if (playerController.HealthManager)
                    {
                        // Stored as fractions: a player with 30 of 100 life keeps 0.3, which the
                        // respawn selection and GetNextAvailable read back.
                        availablePlayers[playerController.UniquePlayerPrefabID].spawningInfo.lastLifeRatio =
                            playerController.HealthManager.CurrentLife / playerController.HealthManager.maxLife;
                        availablePlayers[playerController.UniquePlayerPrefabID].spawningInfo.lastPowerUpRatio =
                            playerController.FightP.CurrentPowerUpRessource / playerController.FightP.maxPowerUpRessource;
                    }
                }

                // Override animations for the slot are reset before the object goes away.
                SingletonNoEdit<PlayerOverrideAnimationManager>.singleton.ReinitOverrideAnimForPlayerIndex(id);

                EffectiveDestroyPlayer(controller);
            }
        }
    }

    static void EffectiveDestroyPlayer(Custom2DController toDestroy)
    {
        if (toDestroy == null)
            return;
        // The input id is read before the object is destroyed or pooled and is then used to clear
        // that slot, so playerIdInputs must be a valid slot index.
        int id = toDestroy.playerIdInputs;

        toDestroy.Invisible = true;

        SpawnedPlayers.Remove(toDestroy);
        SpawnedPlayersAndDeadPlayers.Remove(toDestroy);
        // Without player pooling the object and its related objects are destroyed; with pooling it
        // goes back to PrefabPool.
        if (GlobalGameParam.singleton.poolPlayers == false)
        {
            if (toDestroy is PlayerControllerCustom)
                CompleteDestroy(toDestroy as PlayerControllerCustom);
            toDestroy.UnspawnRelated();
        }
        else
        {
            PrefabPool.Release(toDestroy.gameObject);
        }

        hardwareController[id].spawnedPlayer = null;
    }
    public static void CompleteDestroy(Custom2DController controller)
    {
        // Destroys the player and objects tied to it: the root of its cape, its transformation
        // manager, its shadow casters and its fluid effector. Online, networked objects are
        // destroyed only by the client that owns the PhotonView.
        PlayerControllerCustom playerController = controller.PlayerController;
        if (playerController && playerController.capeGameObject != null)
        {
            MagicGameObject.Destroy(playerController.capeGameObject.transform.root.gameObject, false);
        }
        if (playerController && playerController.transformationManager != null)
        {
            if (isOnline)
            {

                if (controller.MyPhotonView.isMine)
                {
                    PhotonNetwork.Destroy(playerController.transformationManager.transform.gameObject);
                }
            }
            else
            {
                MagicGameObject.Destroy(playerController.transformationManager.transform.gameObject, false);
            }
        }

        if (controller.shadows != null)
        {
            foreach (CastShadowModifier castShadow in controller.shadows)
            {
                MagicGameObject.Destroy(castShadow.gameObject, false);
            }
        }

        if (controller.fluidEffectorGameObject != null)
        {
            MagicGameObject.Destroy(controller.fluidEffectorGameObject, false);
        }

        if (isOnline)
        {
            if (controller.MyPhotonView.isMine)
                PhotonNetwork.Destroy(controller.gameObject);
        }
        else
            MagicGameObject.Destroy(controller.gameObject, false);
    }
    public static GameObject SpawnPlayer(int id, Vector3 overridePos = new Vector3())
    {
        // Spawns the first free character for an empty slot, at overridePos or, when that is zero,
        // at the first player in the combined list. With no players and no position it runs a full
        // LoadPlayer and, if that spawns nothing, reloads the last checkpoint; those fallback
        // paths return null. A zero vector always means "no position" here.
        if (hardwareController[id].spawnedPlayer == null)
        {
            int index = ChooseAvailablePlayerId();
            if (index == -1)
                return null;

            if (SpawnedPlayersAndDeadPlayers.Count > 0 || overridePos != Vector3.zero)
            {
                Vector3 pos = overridePos != Vector3.zero ? overridePos : SpawnedPlayersAndDeadPlayers.FirstOrDefault().transform.position;
                return SpawnPlayer(GetPlayerTypePrefab(index, hardwareController[id].index), pos, id);
            }
            else if (MyInstance.LoadPlayer() == null)
                LoadLastCheckPoint();
        }
        return null;
    }

    public static void ResetHardwareRespawn(HardwareControllerAndInfo hard)
    {
        // Clears the slot's respawn state after a spawn or change; pvpAvailable turns false, and a
        // dead soul the slot was controlling becomes uncontrolled and detached.
        hard.respawnInfo.nothingToDoNext = false;
        hard.respawnInfo.choosePlayerIndex = -1;
        hard.respawnInfo.willRespawnSoon = false;
        hard.respawnInfo.timeSinceLastStickMoveChooseNextPlayer = 0;
        hard.respawnInfo.timeSinceDead = 0;
        hard.respawnInfo.soundEventDone = false;
        hard.pvpAvailable = false;
        if (hard.respawnInfo.deadSoul)
        {
            hard.respawnInfo.deadSoul.SetIsNotControlled();
            hard.respawnInfo.deadSoul = null;
        }
    }

    public static void PlayerSpawnedOnline(Custom2DController controller)
    {
    }

    public static void UnspawnAllPlayers()
    {
        try
        {
            // Each slot is unspawned in its own try block, so one failure is logged and the
            // remaining slots are still processed.
            for (int i = 0; i < hardwareController.Length; i++)
            {
                try
                {
                    UnspawnPlayer(i);
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogError(e.Message);
                }


            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError(e.Message);
        }
    }

    public static void PlayerSpawned(Custom2DController controller, short id, int overridePrefabId = -1)
    {
        // Binds the controller to the input id, marks its character taken in the UI
        // (overridePrefabId when given) and sends PlayerSpawned, which UpdatePlayerList and
        // MultiplayerOnly listen to.
        if (id >= 0 && controller != null)
        {
            controller.UpdatePlayerInput(id);

            PlayerUI.GetPlayerUI().SetPlayerChoosed(overridePrefabId != -1 ? overridePrefabId : controller.GetIdPlayerUI_ID()
                , true, controller.playerIdInputs);
            EventManager.SendMessage(CustomMessage.PlayerSpawned);
        }
    }

    public static bool IsPlayerSpawned(int id)
    {
        return hardwareController[id].spawnedPlayer != null;
    }

    public static GameObject SpawnPlayerNetworkPhoton(string prefab, int id = -1)
    {
        GameObject toReturn = null;
        // An id outside 0 to 3 is replaced by the first slot with no player; null when all four
        // are taken.
        if (possibleId.Contains(id) == false)
        {
            HardwareControllerAndInfo[] possiblesHardWare = hardwareController.Where(hardW => hardW.spawnedPlayer == null).ToArray();

            if (possiblesHardWare.AnyCustom() == false)
                return null;

            id = possiblesHardWare[0].index;
        }

        if (id >= 0)
        {
            Vector3 offsetPerPlayer;
            // Instantiates through Photon at the checkpoint position; PlayerSpawned follows 0.1 s
            // later.
            toReturn = PhotonNetwork.Instantiate(prefab, MyInstance.GetSpawnPosition(out offsetPerPlayer), Quaternion.identity,
                0);
        }
        EventManager.SendDelayedMessage(CustomMessage.PlayerSpawned, 0.1f);
        return toReturn;
    }

    public static GameObject SpawnPlayer(GameObject prefab, Vector3 position, int id = -1,
        int overridePrefabId = -1, bool spawnFx = true, bool updateUI = true, GameObject preferedToSpawn = null)
    {
        GameObject toReturn = null;
        PlayerControllerCustom playerController = null;

        // Core spawn: picks a slot when id is outside 0 to 3 and a prefab when none is given,
        // instantiates it, applies the skin, binds the input, updates the UI and marks the
        // character taken. The prefab must contain a PlayerControllerCustom, which the rest of the
        // method uses without a null check.
        if (possibleId.Contains(id) == false)
        {
            HardwareControllerAndInfo[] possiblesHardWare = hardwareController.Where(hardW => hardW.spawnedPlayer == null).ToArray();

            if (possiblesHardWare.AnyCustom() == false)
                return null;

            id = possiblesHardWare[0].index;
        }

        if (id >= 0)
        {
            // Without a prefab the first free character of the table is spawned; none free returns
            // null.
            if (!prefab)
            {
                int prefabIndex = ChooseAvailablePlayerId();
                if (prefabIndex == -1)
                    return null;
                prefab = GetPlayerTypePrefab(prefabIndex, hardwareController[id].index);
            }

            bool rotated = SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule);
            // Under ReverseGravitySpecialRule players spawn rotated 180 degrees around z.
            Quaternion spawnRot = rotated == true ? Quaternion.Euler(new Vector3(0, 0, 180)) : Quaternion.identity;
            // Spawns always land on the z = 0 plane.
            position = new Vector3(position.x, position.y, 0);
            if (isOnline)
            {
                // Online, event 12 broadcasts the position and the player is then created locally
                // from the pool.
                PhotonNetwork.RaiseEvent(12, position, true, null);
                toReturn = PrefabPool.Instantiate(prefab, position, spawnRot);
                MagicDebug.DebugLog("NETWORK: SPAWNING PLAYER" + prefab.name);
            }
            else
            {
                if (GlobalGameParam.singleton.poolPlayers == false)
                    toReturn = Instantiate(prefab, position, spawnRot);
                else
                {
                    if ((SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp()) == false)
                    {
                        // Outside PvP with pooling, a dead controller of the slot's character is
                        // returned to PrefabPool before the new one is taken.
                        for (int i = 0; i < SpawnedPlayersAndDeadPlayers.Count; i++)
                        {
                            if (SpawnedPlayersAndDeadPlayers[i])
                                if (SpawnedPlayersAndDeadPlayers[i].IsDead)
                                    if (SpawnedPlayersAndDeadPlayers[i]
                                            .UniquePlayerPrefabID == hardwareController[id].playerprefabIndex)
                                    {
                                        PrefabPool.Release(SpawnedPlayersAndDeadPlayers[i].gameObject);
                                        break;
                                    }
                        }
                    }

                    // The last flag is true only when preferedToSpawn is set; the object itself is
                    // not passed on.
                    toReturn = PrefabPool.Instantiate(prefab, position, spawnRot, false, false, false, preferedToSpawn != null);
                }
            }

            playerController = toReturn.GetComponentInChildren<PlayerControllerCustom>();

            if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() == false)
            {
                // Outside PvP the saved skin of the slot's character is applied when it differs.
                int skinId = SaveManager.GetSavedData().savedGameValues.GetSkinForCharacter(hardwareController[id].playerprefabIndex);
                if (skinId != playerController.CurrentSkinID)
                    playerController.ChangeSkin(skinId);
            }

            PlayerSpawned(playerController, (short)id, overridePrefabId);

            // The character index used for the portrait and the table is overridePrefabId when
            // given, else the prefab's own index.
            int fx_UIPortrait = overridePrefabId != -1 ? overridePrefabId : playerController.UniquePlayerPrefabID;
            if (SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab())
                PlayerUI.GetPlayerUI().UpdatePortraitSprite(playerController.UIspritePortrait, fx_UIPortrait);

            playerController.FightP.wasFullMana = false;
            PlayerUI.GetPlayerUI().NotFullManaFx(playerController.GetIdPlayerUI_ID());
            if (spawnFx)
                InstanciateSpawnFX(position, playerController);

            // Offline that character is marked taken by this input id, and the taken-character
            // scan is held back 0.5 s.
            if (isOnline == false && availablePlayers.Length > fx_UIPortrait)
            {
                availablePlayers[fx_UIPortrait].Available = false;
                availablePlayers[fx_UIPortrait].choosed = true;
                availablePlayers[fx_UIPortrait].controllerIndex = playerController.playerIdInputs;
                PlayerNetSpawner.MyInstance.nextBugCheck = 0.5f;
            }

            int index = playerController.playerIdInputs;

            // The slot is bound through the controller's input id rather than the id argument.
            if (hardwareController.Length > index)
            {
                hardwareController[index].SetActive();
                hardwareController[index].spawnedPlayer = playerController;
                hardwareController[index].playerprefabIndex = overridePrefabId != -1 ? overridePrefabId : playerController.UniquePlayerPrefabID;
            }

            if (isOnline == false)
                EventManager.SendDelayedMessage(CustomMessage.PlayerSpawned, 0.1f);

            if (updateUI)
                PlayerUI.GetPlayerUI().PlayerUIUpdate();
            // SecurityChecks is held back 0.25 s after each spawn.
            MyInstance.timeWhithoutSameIdCheck = 0.25f;

            StatisticsManager.StartCharacterTimer(playerController);
        }
        else
        {
            MagicDebug.DebugLogError("Cannot Find Player prefab in PlayerNetSpawner");
        }

        return toReturn;
    }

	public static void InitHardwareController(bool force = false)
	{
		// Prepares the four slots: on force, running first-spawn coroutines are stopped and the
		// array recreated; on every call each slot gets a fresh RespawnInfo and its index.
		activeHardwareController.Clear();
		if (force && hardwareController != null)
		{
			foreach (HardwareControllerAndInfo hW in hardwareController)
			{
				if (hW != null && hW.respawnInfo != null && hW.respawnInfo.firstSpawnRoutine != null)
					myInstance.StopCoroutine(hW.respawnInfo.firstSpawnRoutine);
			}
		}

		if (force || hardwareController == null)
			hardwareController = new HardwareControllerAndInfo[4];

		for (int i = 0; i < hardwareController.Length; i++)
		{
			if (hardwareController[i] == null)
				hardwareController[i] = new HardwareControllerAndInfo();
			hardwareController[i].respawnInfo = new RespawnInfo();
			hardwareController[i].index = i;
			hardwareController[i].pvpData.hardwareIndex = i;
		}

		// Slot 0 is always activated.
		hardwareController[0].SetActive();

		if (Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.WindowsPlayer)
		{
			// The cached list was just cleared and the getter refills it in slot order, so element
			// 0 is slot 0. On Windows, if that player has neither a joystick nor a keyboard,
			// keyboard and mouse are moved to it.
			Player mainPlayer = ReInput.players.AllPlayers.Where(player => player.id == ActiveHardwareController[0].index).FirstOrDefault();
			if (mainPlayer != null && mainPlayer.controllers.Joysticks.Count == 0 && !mainPlayer.controllers.hasKeyboard)
				SteallKeyboard(mainPlayer.id);
		}
	}

	private static void SteallKeyboard(int playerId)
	{
		// Takes keyboard and mouse from every Rewired player holding a keyboard and gives both to
		// playerId, so only one player holds them afterwards.
		foreach (Player player in ReInput.players.Players)
		{
			if (player.controllers.hasKeyboard)
			{
				player.controllers.hasKeyboard = false;
				player.controllers.hasMouse = false;
			}
		}

		ReInput.players.GetPlayer(playerId).controllers.hasKeyboard = true;
		ReInput.players.GetPlayer(playerId).controllers.hasMouse = true;
	}

    /// <summary>
    /// Can be used for skin/costume verification
    /// </summary>
    public static int GetMaxSkinCount(HardwareControllerAndInfo hardware)
    {
        int skins = 0;
        // Counts the skins of the slot's character in its sub-type from the first matching prefab;
        // 0 when that prefab is missing. A matching sub-type entry must exist, since
        // FirstOrDefault's result is dereferenced directly.
        GameObject temp = (MyInstance.currentPlayersPrefabs[hardware.playerprefabIndex].prefabs.Where(playerPref => playerPref.subType == hardware.playerSubTypeIndex)).FirstOrDefault().prefab;
        if (temp)
        {
            Custom2DController vars = temp.GetComponent<Custom2DController>();
            if (vars)
                skins = vars.allSkinData.Length;
        }

        return skins;
    }

    public static bool CheckAvailableSkin(int playerprefabIndex, int playerSubTypeIndex, int skinID, int myPlayerIndex)
    {
        // The getter refreshes the shared list; the loop runs over a copy.
        List<HardwareControllerAndInfo> ahc = new List<HardwareControllerAndInfo>(ActiveHardwareController);

        foreach (HardwareControllerAndInfo aHardW in ahc)
        {
            // A skin is taken when another active slot has the same character, sub-type and skin
            // id.
            if(aHardW.playerprefabIndex
                == playerprefabIndex
                && (int)aHardW.playerSubTypeIndex
                == playerSubTypeIndex
                && aHardW.pvpData.skinId
                == skinID
                && myPlayerIndex
                != aHardW.index)
            {

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the slot's skin against every other active slot; when it is taken, the slot (only
    /// this one, as exception says) moves on to the next free skin of its character, wrapping round.
    /// </summary>
    public static void CheckSkinIdAllPlayers(HardwareControllerAndInfo hardware, SkinChangeException exception)
    {
        if (hardware.playerprefabIndex < 0)
        {
            return;
        }

        int skinCount = GetMaxSkinCount(hardware);
        // At most skinCount steps: with 3 skins and skins 2 and 0 taken by others, skin 2 moves to
        // 0, then to 1. With skinCount 0 the loop does not run, so there is no modulo by zero.
        for (int i = 0; i < skinCount && !CheckAvailableSkin(hardware.playerprefabIndex, (int)hardware.playerSubTypeIndex, hardware.pvpData.skinId, hardware.index); i++)
        {
            hardware.pvpData.skinId = (hardware.pvpData.skinId + 1) % skinCount;
        }
    }

    public static void UpdateHardwareWithSavedSkin()
    {
        // Applies each alive player's saved skin for its character.
        for (int i = 0; i < SpawnedPlayers.Count; i++)
        {
            if (SpawnedPlayers[i].PlayerController != null && SpawnedPlayers[i].isPlayer)
            {
                SpawnedPlayers[i].PlayerController.ChangeSkin(SaveManager.GetSavedData().savedGameValues.GetSkinForCharacter(SpawnedPlayers[i].UniquePlayerPrefabID));
            }
        }
    }

    public static int GetHardWarePlayerCount()
    {
        return ActiveHardwareCount;
    }

    public static HardwareControllerAndInfo GetHardWareFromPlayer(Custom2DController controller)
    {
        // Finds the slot whose index equals the controller's input id; null for a null controller
        // or no match.
        if (controller)
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (hardwareController[i] != null && hardwareController[i].index == controller.playerIdInputs)
                {
                    return hardwareController[i];
                }
            }

        return null;
    }

    public static HardwareControllerAndInfo GetHardWareFromPlayerV2(Custom2DController controller)
    {
        // Matches the slot's spawnedPlayer reference first, then falls back to matching the input
        // id.
        if (controller)
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (hardwareController[i] != null && hardwareController[i].spawnedPlayer == controller)
                {
                    return hardwareController[i];
                }
            }

        return GetHardWareFromPlayer(controller);
    }


    IEnumerator DisconnectAfterAWhile(int controllerID, int playerId, int messageIndex)
    {
        // The wait is in real time, so pause or time scale do not stretch it.
        float waitingTime = GlobalGameParam.singleton.timeBeforeUnspawnAfterControllerDisconnect;
        yield return new WaitForSecondsRealtime(waitingTime);

        //Killing players if in adventure mode
        if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            DesactivateHardware(playerId, false, true);

        // The pending entry and message are cleared whether or not DesactivateHardware agreed to
        // remove the slot.
        disconnectedControllers.Remove(controllerID);
        UIMessagesManager.HideMessage(messageIndex);
        MagicDebug.DebugLog("A controller is now fully disconnected! id :" + controllerID);
    }

    int GetAttachedPlayerID(int controllerID)
    {
        // Returns the slot whose Rewired player owns the joystick, or -1. In PvP all four non-AI
        // slots are checked; otherwise only the active non-AI slots through
        // ActiveHardwareController.
        if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            for (int i = 0;
                i < hardwareController.Length;
                i++)
            {
                // FirstOrDefault runs the query at once, so the captured loop variable still holds
                // the current slot.
                Player attachedPlayer = ReInput.players.AllPlayers.Where(player => player.id == hardwareController[i].index
                && !hardwareController[i].isAI).FirstOrDefault();

                if (attachedPlayer != null && attachedPlayer.controllers.ContainsController(ControllerType.Joystick, controllerID))
                    return hardwareController[i].index;
            }
        }
        else
        {
            for (int i = 0;
                i < ActiveHardwareCount;
                i++)
            {
                Player attachedPlayer = ReInput.players.AllPlayers.Where(player => player.id == ActiveHardwareController[i].index
                && ActiveHardwareController[i].isAI == false).FirstOrDefault();

                if (attachedPlayer != null && attachedPlayer.controllers.ContainsController(ControllerType.Joystick, controllerID))
                    return ActiveHardwareController[i].index;
            }
        }
        

        return -1;
    }


    void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {

        // Any disconnect first cancels every active slot's character choice in progress: its
        // pre-picked character is freed, the coroutine stopped and the slot deactivated.
        for (int i = 0; i < hardwareController.Length; i++)
        {
            if(hardwareController[i].activated)
            if (hardwareController[i].respawnInfo.firstSpawnRoutine != null)
            {
                if (hardwareController[i].firstChooseIndex != -1)
                {
                    ReleaseThisPlayer(hardwareController[i].firstChooseIndex);
                }

                hardwareController[i].firstChooseIndex = -1;
                StopCoroutine(hardwareController[i].respawnInfo.firstSpawnRoutine);
                hardwareController[i].respawnInfo.firstSpawnRoutine = null;
                hardwareController[i].SetActive(false);
            }
        }

        int playerId = GetAttachedPlayerID(args.controllerId);

        if (playerId == -1)
            return;

        string message = "No message found";
        string outText = message;
        // Falls back to a fixed text when the ControllerDisconnected term has no translation.
        string i2Name = LocalizationManager.TryGetTermTranslation(
            SingletonNoEdit<UIMessagesManager>.singleton.i2CatName + "/ControllerDisconnected", out outText)
            ? outText
            : message;

        // The player number shown is the slot index plus one: slot 0 reads Player 1.
        i2Name = i2Name + " \n (Player " + (playerId + 1) + ")";

        // Online, only a 5 s message is shown and the slots stay as they are.
        if (isOnline)
        {
            MagicDebug.DebugLog(" Controller disconnect during online : " + ReInput.controllers.Controllers.Count());
            UIMessagesManager.StartShowingMessage(i2Name, 5f, false, UIMessagesManager.InfoIconType.PadError);
        }
        else
        {
            MagicDebug.DebugLog(" Controller count at disconnect : " + ReInput.controllers.joystickCount);
            // With one active slot or one joystick left, the game waits for keyboard or any input
            // instead of removing the player.
            if (ActiveHardwareCount == 1 || ReInput.controllers.joystickCount == 1)
            {
                if (ReInput.controllers.joystickCount == 1)
                {
                    // With exactly one joystick left, outside PvP every other active slot is
                    // deactivated, and pending countdowns under keys 0 to 3 are stopped; after a
                    // removal the same key is checked again, is then absent, and the loop moves
                    // on.
                    for (int i = 0; i < 4; i++)
                    {
                        if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && (hardwareController[i]).activated)
                        {
                            if ((hardwareController[i]).index != playerId)
                            {
                                DesactivateHardware(hardwareController[i].index);
                            }
                        }

                        if (disconnectedControllers.ContainsKey(i))
                        {
                            StopCoroutine(disconnectedControllers[i]);
                            disconnectedControllers.Remove(i);
                            i--;
                        }
                    }
                }

                // While scenes are still loading, WaitForTimeScaleThen postpones the check until
                // gameplay runs; its handle is stored under the controller id.
                if (!ScenesLoader.GetIsLoaded())
                {
                    int index = UIMessagesManager.StartShowingMessage(i2Name, false, UIMessagesManager.InfoIconType.PadError);
                    disconnectedControllers.Add(args.controllerId,
                            StartCoroutine(WaitForTimeScaleThen(i2Name, args.controllerId, playerId, index, UIMessagesManager.InfoIconType.None)));
                }

                // Outside running gameplay the message is shown directly; during gameplay
                // EffectivePausePlayerUI(false) is called first. Both paths replace any earlier
                // ReleaseAtKeyBoardInput with a fresh one.
                if (TimeManager.CurrentTimeScale <= 0 || !firstPlayersAlreadySpawned
                                                      || CustomSceneManager.currentMapType !=
                                                      CustomSceneManager.MapType.GameMap
                                                      || PlayerUI.GetPlayerUI().IsInAdditionalMenu)
                {
                    int index = UIMessagesManager.StartShowingMessage(i2Name, false, UIMessagesManager.InfoIconType.PadError);


                    if (waitKeyboardInput != null)
                        StopCoroutine(waitKeyboardInput);

                    waitKeyboardInput = StartCoroutine(ReleaseAtKeyBoardInput(args.controllerId, playerId, index));
                }
                else
                {
                    PlayerUI.GetPlayerUI().EffectivePausePlayerUI(false);
                    int index = UIMessagesManager.StartShowingMessage(i2Name, false,
                        UIMessagesManager.InfoIconType.PadError);


                    if (waitKeyboardInput != null)
                        StopCoroutine(waitKeyboardInput);

                    waitKeyboardInput = StartCoroutine(ReleaseAtKeyBoardInput(args.controllerId, playerId, index));
                }
            }
            else
            {
                // With several slots and joysticks, PvP gameplay calls
                // EffectivePausePlayerUI(false), and a countdown, started once per controller id,
                // may later remove the slot through DesactivateHardware.
                if (ScenesLoader.GetIsLoaded() && firstPlayersAlreadySpawned &&
                    !PlayerUI.GetPlayerUI().IsInAdditionalMenu &&
                    SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
                {
                    PlayerUI.GetPlayerUI().EffectivePausePlayerUI(false);
                }

                int index = UIMessagesManager.StartShowingMessage(i2Name, false, UIMessagesManager.InfoIconType.PadError);

                if (disconnectedControllers.ContainsKey(args.controllerId) == false && playerId != -1)
                    disconnectedControllers.Add(args.controllerId,
                        StartCoroutine(DisconnectAfterAWhile(args.controllerId, playerId, index)));
            }
        }
    }

    public IEnumerator ReleaseAtKeyBoardInput(int id, int playerId, int messageIndex)
    {
        // A zero-second real-time wait yields one frame regardless of time scale.
        WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0f);
        yield return wait;
        bool anyInput = false;

        // Waits frame by frame for any button on any player; meanwhile, with at most one active
        // slot, the player whose id matches id receives the keyboard.
        while (!anyInput)
        {
            yield return wait;

            for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
            {
                if (ReInput.players.AllPlayers[i].GetAnyButtonDown())
                {
                    anyInput = true;
                }
            }

            Player player = ReInput.players.GetPlayer(id);

            if (player != null && !player.controllers.hasKeyboard && ActiveHardwareCount <= 1)
            {
                SteallKeyboard(id);
            }
        }

        UIMessagesManager.HideMessage(messageIndex);

        bool shouldExit = false;

        // Afterwards, while several slots are active, it ends when each has a joystick or
        // keyboard, or when a slot without input is found while more than one player is alive and
        // a joystick exists, removing playerId outside PvP. With one slot or none active it keeps
        // waiting.
        while (!shouldExit)
        {
            if (ActiveHardwareCount > 1)
            {
                bool exitLossPowerNoController = true;
                for (int i = 0; i < ActiveHardwareCount; i++)
                {
                    Player player = ReInput.players.GetPlayer(ActiveHardwareController[i].index);
                    if (player.controllers.Joysticks.Count <= 0 && !player.controllers.hasKeyboard)
                    {
                        exitLossPowerNoController = false;
                        if (SpawnedPlayers.Count > 1 && ReInput.controllers.joystickCount > 0)
                        {
                            if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
                            {
                                DesactivateHardware(playerId); //Kill the player
                            }

                            UIMessagesManager.HideMessage(messageIndex);
                            yield break;
                        }
                    }
                }

                if (exitLossPowerNoController)
                {
                    shouldExit = true;
                }
            }

            yield return wait;
        }
    }

    public IEnumerator WaitForTimeScaleThen(string message, int id, int playerId, int messageIndex,
        UIMessagesManager.InfoIconType iconType = UIMessagesManager.InfoIconType.None)
    {
        WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0);

        // Waits until scenes are loaded, time runs, the first players exist and a game map is
        // active.
        while (!ScenesLoader.GetIsLoaded()
               || (TimeManager.CurrentTimeScale <= 0
                   || !firstPlayersAlreadySpawned ||
                   CustomSceneManager.currentMapType != CustomSceneManager.MapType.GameMap))
            yield return wait;

        yield return new WaitForSecondsRealtime(3);

        // Three real seconds later, with no joystick connected, EffectivePausePlayerUI(false) is
        // called and a fresh ReleaseAtKeyBoardInput replaces any earlier one.
        if (ReInput.controllers.joystickCount <= 0)
        {
            PlayerUI.GetPlayerUI().EffectivePausePlayerUI(false);


            if (waitKeyboardInput != null)
                StopCoroutine(waitKeyboardInput);

            waitKeyboardInput = StartCoroutine(ReleaseAtKeyBoardInput(id, playerId, messageIndex));
        }
    }

    void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        // Shows a 3 s reconnect message for the owning slot; other controllers are ignored.
        int playerIndex = GetAttachedPlayerID(args.controllerId);

        if (playerIndex == -1)
            return;

        string message = "No message found";
        string outText = message;
        string i2Name = LocalizationManager.TryGetTermTranslation(
            SingletonNoEdit<UIMessagesManager>.singleton.i2CatName + "/ControllerReconnected", out outText)
            ? outText
            : message;

        i2Name = i2Name + " \n (Player " + (playerIndex + 1) + ")";
        UIMessagesManager.StartShowingMessage(i2Name, 3, false, UIMessagesManager.InfoIconType.PadGood);

        // Offline, the pending disconnect countdown of this controller is cancelled.
        if (!isOnline)
            ReactivateHardware(args.controllerId);

        Player player = null;
        // Vibration stops on the Rewired player holding the returning joystick.
        for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
        {
            if (ReInput.players.AllPlayers[i].controllers.ContainsController(ControllerType.Joystick, args.controllerId))
            {
                player = ReInput.players.AllPlayers[i];
                break;
            }
        }

        if (player != null)
            Vibration.StopVibration(player);
    }


    public static bool IsHardwareControllerActive(int id)
    {
        return hardwareController[id].activated;
    }

    public static void DesactivateHardware(int id, bool force = false, bool checkAtLeastOneSpawn = false)
    {
        // Logs and sends ControllerDisconnected with the id even when the removal is refused.
        MagicDebug.DebugLogError("Disable :" + id);
        EventManager.SendMessage(id, CustomMessage.ControllerDisconnected);
        // Proceeds when forced, or when more than one slot is active and, if checkAtLeastOneSpawn
        // is set, at least two slots have a spawned character.
        if (force || ActiveHardwareCount > 1 &&
            (!checkAtLeastOneSpawn || (checkAtLeastOneSpawn && IsAtLeastTwoCharacterSpawn())))
        {
            if (hardwareController[id].additiveLockedPlayer)
                PlayerUI.GetPlayerUI().SetPlayerNotSelectable(hardwareController[id].playerprefabIndex);
            hardwareController[id].additiveLockedPlayer = false;

            // The character to free is the one picked for respawn, else the one picked during
            // first selection; -1 makes ReleaseThisPlayer do nothing.
            int index = hardwareController[id].respawnInfo.choosePlayerIndex;
            if (index == -1)
                index = hardwareController[id].firstChooseIndex;

            if (hardwareController[id].respawnInfo.firstSpawnRoutine != null)
            {
                MyInstance.StopCoroutine(hardwareController[id].respawnInfo.firstSpawnRoutine);
                hardwareController[id].respawnInfo.firstSpawnRoutine = null;
            }

            ReleaseThisPlayer(index);
            if (hardwareController[id].spawnedPlayer)
            {
                // The spawn fx plays at the leaving player's position and its stats timer stops
                // before the player is unspawned.
                InstanciateSpawnFX(hardwareController[id].spawnedPlayer.GetPosition(), hardwareController[id].spawnedPlayer);
                StatisticsManager.StopCharacterTimer(hardwareController[id].spawnedPlayer);
            }

            UnspawnPlayer(id);
            if (hardwareController[id].respawnInfo.deadSoul)
            {
                hardwareController[id].respawnInfo.deadSoul.SetIsNotControlled();
            }

            ReleaseThisPlayer(hardwareController[id].respawnInfo.choosePlayerIndex);
            hardwareController[id].respawnInfo.firstSpawnRoutine = null;
            hardwareController[id].SetActive(false);


            // RefreshPlayerList makes UpdatePlayerList rebuild the lists without this slot.
            EventManager.SendMessage(CustomMessage.RefreshPlayerList);
            PlayerUI.GetPlayerUI().PlayerUIUpdate();
        }
    }

    static bool IsAtLeastTwoCharacterSpawn()
    {
        // Refreshes the active list through the getter, then counts active slots with a spawned
        // character; true from two upward.
        if (ActiveHardwareController.Count <= 1)
            return false;
        int numberOfPlayersSpawned = 0;
        foreach (HardwareControllerAndInfo activeHchinfo in activeHardwareController)
        {
            if (activeHchinfo.spawnedPlayer)
                numberOfPlayersSpawned++;
        }
        if (numberOfPlayersSpawned >= 2)
            return true;
        
        return false;
    }

    public static void ReactivateHardware(int id)
    {
        // id is a Rewired controller id: a pending countdown under it is stopped and removed
        // before ControllerConnected is sent.
        if (MyInstance.disconnectedControllers.ContainsKey(id))
        {
            if (MyInstance.disconnectedControllers[id] != null)
                MyInstance.StopCoroutine(MyInstance.disconnectedControllers[id]);
            MyInstance.disconnectedControllers.Remove(id);
        }

        EventManager.SendMessage(id, CustomMessage.ControllerConnected);
    }

    public static void ResetLockedAndAvailablePlayers(bool shouldRespawnUnlockedAdditivePlayers = true)
    {
        // Re-applies locks, then either turns additive locked players whose character is now
        // unlocked into normal players at once, or delays that switch by 1 s through
        // timeWithoutAdditiveLockedPlayersRespawn.
        MyInstance.RemoveLockedPlayers();

        if (shouldRespawnUnlockedAdditivePlayers)
        {
            for (int i = 0; i < availablePlayers.Length; i++)
            {
                if (!availablePlayers[i].locked && availablePlayers[i].controllerIndex >= 0)
                {
                    HardwareControllerAndInfo hardW = hardwareController[availablePlayers[i].controllerIndex];
                    if (hardW.additiveLockedPlayer)
                    {
                        if (hardW.activated && hardW.spawnedPlayer)
                        {
                            hardW.additiveLockedPlayer = false;
                            PlayerUI.GetPlayerUI().SetPlayerSelectable(hardW.playerprefabIndex);
                            hardW.playerprefabIndex = availablePlayers[i].playerPrefabs.index;

                            UnspawnPlayer(hardW.index);
                            // Without a position, the new player appears at the first player in
                            // the combined list as the first free character.
                            SpawnPlayer(hardW.index);
                            ResetHardwareRespawn(hardW);
                        }
                    }
                }
            }
        }
        else
        {
            MyInstance.timeWithoutAdditiveLockedPlayersRespawn = 1;
        }

        PlayerUI.GetPlayerUI().PlayerUIUpdate();
    }

    void RemoveLockedPlayers()
    {
        // Resets blocking from scratch; currentPlayersPrefabs points at defaultPlayers, so
        // clearing blocked here clears it on those shared definitions.
        currentPlayersPrefabs = defaultPlayers;
        foreach (PlayerAndPrefabs player in currentPlayersPrefabs)
        {
            player.blocked = false;
        }

        if (availablePlayers != null)
        {
            foreach (AvailablePlayer availablePlayer in availablePlayers)
            {
                availablePlayer.locked = false;
            }
        }


        PlayerUI.GetPlayerUI().SetAllPlayerSelectable();

        // Characters 0 to 3 are blocked from runtimePlayerBlocked and the global block settings;
        // BlockThisPlayer indexes availablePlayers by these numbers.
        if (runtimePlayerBlocked.monkey)
            BlockThisPlayer(0);
        if (GlobalGameParam.singleton.blockChifu || runtimePlayerBlocked.shifu)
            BlockThisPlayer(1);
        if (runtimePlayerBlocked.kihong)
            BlockThisPlayer(2);
        if (GlobalGameParam.singleton.blockSandMonk || runtimePlayerBlocked.sandmonk)
            BlockThisPlayer(3);
    }
    void BlockThisPlayer(int playerIndex)
    {
        // Marks every definition that has a prefab whose controller carries this
        // UniquePlayerPrefabID as blocked, locks the table entry and greys it out in the UI unless
        // an additive locked slot is playing it. currentPlayersPrefabs becomes a new array holding
        // the same definitions.
        List<PlayerAndPrefabs> copy = currentPlayersPrefabs.ToList();

        foreach (PlayerAndPrefabs pN in copy.ToList())
        {
            if (pN == null)
                continue;
            foreach (PlayerAndPrefabs.PlayerPrefab playerPrefab in pN.prefabs)
            {
                if (playerPrefab == null || !playerPrefab.prefab)
                    continue;
                PlayerControllerCustom controller = playerPrefab.prefab.GetComponent<PlayerControllerCustom>();
                if (controller && controller.UniquePlayerPrefabID == playerIndex)
                {
                    pN.blocked = true;
                    break;
                }
            }
        }

        if (availablePlayers != null)
            availablePlayers[playerIndex].locked = true;

        HardwareControllerAndInfo hardWareLocked = hardwareController.Where(hard => hard != null
        && hard.playerprefabIndex == playerIndex
        && hard.additiveLockedPlayer).FirstOrDefault();

        if (hardWareLocked == null)
            PlayerUI.GetPlayerUI().SetPlayerNotSelectable(playerIndex);
        currentPlayersPrefabs = copy.ToArray();
    }

    public int PlayerTypeToIndex(PlayerPrefabType playerType)
    {
        // Maps character types to table indices; values not listed fall back to 0 like Monkey.
        switch (playerType)
        {
            case PlayerPrefabType.Monkey:
            default:
                return 0;
            case PlayerPrefabType.Chifu:
                return 1;
            case PlayerPrefabType.Kihong:
                return 2;
            case PlayerPrefabType.SandMonk:
                return 3;
            case PlayerPrefabType.DragonGirl:
                return 4;
        }
    }

    public void ChangeCurrentPlayerPrefabs(PlayerPrefabType playerType, PlayerSubType playerSubtype, GameObject newPrefab)
    {
        // Replaces the prefab of one sub-type of a character; that sub-type must exist, since
        // FirstOrDefault's result is dereferenced.
        int index = PlayerTypeToIndex(playerType);

        if ((int)playerType >= 0 && index < currentPlayersPrefabs.Length)
        {
            currentPlayersPrefabs[index].prefabs.Where(pref => pref.subType == playerSubtype)
                .FirstOrDefault().prefab = newPrefab;
        }

        // When the UI is driven by prefab, the portrait is refreshed from the new prefab.
        if (SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab()
            && newPrefab)
        {
            Custom2DController controller = newPrefab.GetComponent<Custom2DController>();
            if (controller)
            {
                PlayerUI.GetPlayerUI().UpdatePortraitSprite(controller.UIspritePortrait, index, true);
            }
        }
    }

    public static void UpdateAllPlayerPortraits()
    {
        // Refreshes every portrait from each character's current prefab; i serves both as
        // character index and as slot index.
        for (int i = 0; i < MyInstance.currentPlayersPrefabs.Length; i++)
        {
            GameObject temp = GetPlayerTypePrefab(i, i);
            if (temp != null)
            {
                Custom2DController final = temp.GetComponent<Custom2DController>();
                if (final)
                {
                    PlayerUI.GetPlayerUI().UpdatePortraitSprite(final.UIspritePortrait, i);
                }
            }
        }
    }

    public static void PreChooseThisPlayer(int index, int playerIndex, bool updateUI = true)
    {
        // Reserves a free character for a slot during selection: not Available, not choosed,
        // controllerIndex set. Reserved or taken entries are left as they are.
        if (availablePlayers[index].Available && !availablePlayers[index].choosed)
        {
            availablePlayers[index].Available = false;
            availablePlayers[index].choosed = false;
            availablePlayers[index].controllerIndex = playerIndex;
            if (updateUI)
            {
                PlayerUI.GetPlayerUI().PlayerUIUpdate();
                PlayerUI.GetPlayerUI().SetPlayerPreChoosed(index, playerIndex);
            }
        }

    }

    public static void ReleaseThisPlayer(int index)
    {
        // Frees a table entry; negative indices are ignored. The UI calls read controllerIndex
        // before it is reset to -1, so the right slot's marker is cleared.
        if (index >= 0)
        {
            PlayerUI.GetPlayerUI().SetPlayerNotPreChoosed(index, availablePlayers[index].controllerIndex);
            availablePlayers[index].Available = true;
            availablePlayers[index].choosed = false;
            PlayerUI.GetPlayerUI().SetPlayerChoosed(index, false, availablePlayers[index].controllerIndex);
            availablePlayers[index].controllerIndex = -1;
        }

    }

    /// <summary>
    /// Respawn the dead player of this hardware at a random PvP spawn point
    /// </summary>
    /// <param name="hardContrInfo">The hardware of the dead player</param>
    public void RespawnPlayerFromPVP(HardwareControllerAndInfo hardContrInfo)
    {
        // Called every frame while dead: timeSinceDead grows by frame time, so nothing happens
        // until 2 s have passed, and the enter sound plays once.
        hardContrInfo.respawnInfo.timeSinceDead += Time.deltaTime;
        if (hardContrInfo.respawnInfo.timeSinceDead < DELAY_AFTER_DEATH)
            return;
        if (!hardContrInfo.respawnInfo.soundEventDone)
        {
            MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Enter);
            hardContrInfo.respawnInfo.soundEventDone = true;
        }

        if (hardContrInfo.spawnedPlayer)
        {
            // A random spawn point is picked; the respawn keeps the same character and grants
            // invincibilityDurationAfterRespawn. Online, ChangePlayerTo only raises this client's
            // unspawn flag and the handshake in PVP_PlayerSpawning does the rest.
            Vector3 respawnPos = SingletonNoEdit<PvpSystem>.singleton.spawnPoints[
               Random.Range(0, SingletonNoEdit<PvpSystem>.singleton.spawnPoints.Length)].position;
            if (hardContrInfo.pvpAvailable
            && ChangePlayerTo(hardContrInfo.spawnedPlayer.PlayerController, hardContrInfo.spawnedPlayer.PlayerController.UniquePlayerPrefabID, 
            respawnPos, GlobalGameParam.singleton.invincibilityDurationAfterRespawn, 0))
            {
                if (!isOnline)
                {
                    MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);
                    // Offline, the respawn fx travels from the slot's portrait to the respawn
                    // point in the slot's colour.
                    GameObject temp = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx,
                    PlayerUI.GetPlayerUI().GetPlayerPortraitWorldPos(hardContrInfo.playerprefabIndex).position, default(Quaternion), true);
                    
                    if (temp)
                    {
                        MoveToGame move = temp.GetComponent<MoveToGame>();
                        move.SetTarget(respawnPos);
                        move.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(hardContrInfo.index));
                    }
                }

                hardContrInfo.spawnedPlayer.PlayerController.IsDead = false;
            }
        }
    }

    bool AtLeastOnePlayerTryingToControlNpc()
    {
        // True while any waiting body has an AI that cannot currently be taken over; respawn
        // choices and character selection wait for it.
        for (int j = 0; j < EmptyControlledAndWaitingControllableControllers.Count; j++)
        {
            if (EmptyControlledAndWaitingControllableControllers[j] && 
                EmptyControlledAndWaitingControllableControllers[j].Ai2DController && 
                EmptyControlledAndWaitingControllableControllers[j].Ai2DController.CanBeCurrentlyControlledByPlayer == false)
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Update function for choosing Player when current controller is a dead player
    /// </summary>
    /// <param name="hardContrInfo"></param>
    public void ChooseNewPlayer(HardwareControllerAndInfo hardContrInfo)
    {
        // Skips while paused or while a body is being taken over, then waits out the death delay
        // as in RespawnPlayerFromPVP.
        if (PauseManager.IsPaused)
            return;
        if (AtLeastOnePlayerTryingToControlNpc())
            return;

        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility();

        hardContrInfo.respawnInfo.timeSinceDead += Time.deltaTime;
        if (hardContrInfo.respawnInfo.timeSinceDead < DELAY_AFTER_DEATH)
            return;
        if (!hardContrInfo.respawnInfo.soundEventDone)
        {
            MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Enter);
            hardContrInfo.respawnInfo.soundEventDone = true;
        }

        // No alive player left: the slot picks a character and respawns on the respawn path, or
        // the game is over.
        if (SpawnedPlayers.All(controller => controller.IsDead)
            || !SpawnedPlayers.AnyCustom())
        {
            //Check if after a spawning at specific position
            if (hardContrInfo.respawnInfo.willRespawnSoon)
            {
                // A pick made earlier to respawn beside a teammate is undone when that character
                // still has life, because no teammate is left to spawn beside.
                if (availablePlayers[hardContrInfo.respawnInfo.choosePlayerIndex].spawningInfo.lastLifeRatio
                    > 0f)
                {
                    ReleaseThisPlayer(hardContrInfo.respawnInfo.choosePlayerIndex);
                    availablePlayers[hardContrInfo.respawnInfo.choosePlayerIndex].choosed = false;
                    PlayerUI.GetPlayerUI()
                        .SetPlayerChoosed(hardContrInfo.respawnInfo.choosePlayerIndex, false, 0);

                    MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Exit_Solo);
                }

                hardContrInfo.respawnInfo.willRespawnSoon = false;
                hardContrInfo.respawnInfo.choosePlayerIndex = -1;
            }


            bool GetPreChoose = false;
            for (int i = 0; i < availablePlayers.Length; i++)
            {
                if (PlayerUI.GetPlayerUI().GetPlayerPreChoosed(i))
                {
                    GetPreChoose = true;
                    break;
                }
            }

            int mehVar = 0;
            for (int i = 0; i < availablePlayers.Length; i++)
            {
                if (availablePlayers[i].spawningInfo.lastLifeRatio > 0f && !availablePlayers[i].locked)
                {
                    mehVar++;
                }
            }

            // Picking is possible while some unlocked character has life left or something is
            // pre-picked; otherwise, once scenes are loaded, the checkpoint reloads after the
            // death delay.
            if (mehVar > 0 || GetPreChoose)
            {
                if (!CinematicManager.isInCinematic
                    && PlayerState_ChoosePlayer.ChoosePlayerUpdate(hardContrInfo,
                        ref hardContrInfo.respawnInfo.choosePlayerIndex,
                        ref hardContrInfo.respawnInfo.timeSinceLastStickMoveChooseNextPlayer))
                {
                    Vector3 respawnPos = Vector3.zero;
                    if (hardContrInfo.spawnedPlayer)
                    {
                        // The respawn point comes from the current respawn path relative to the
                        // camera. The spawning delay is 0 when that point is on screen and
                        // AlwaysFadeToBlackOnRevive is off, otherwise 1 s.
                        respawnPos = GetRespawnPosition(SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition());
                        if (ChangePlayerTo(hardContrInfo.spawnedPlayer.PlayerController,
                            hardContrInfo.respawnInfo.choosePlayerIndex,
                            (Vector2)(respawnPos),
                            GlobalGameParam.singleton.invincibilityDurationAfterRespawn,
                            SingletonNoEdit<PlayerCamera>.singleton.IsInCamera(respawnPos) && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFadeToBlackOnRevive) ? 0 : 1,
                            -1, -1, false, true))
                        {
                            hardContrInfo.respawnInfo.nothingToDoNext = true;
                            MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);
                        }
                    }
                    else
                    {
                        // Without a dead body to replace, a new player is spawned at that point.
                        respawnPos = GetRespawnPosition(SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition());
                        if (SpawnPlayer(GetPlayerTypePrefab(hardContrInfo.respawnInfo.choosePlayerIndex, hardContrInfo.index),
                            (Vector2)respawnPos, hardContrInfo.index))
                        {
                            if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.NoControlledOnRespawn)
                                && hardContrInfo.spawnedPlayer.PlayerController)
                            {
                                hardContrInfo.spawnedPlayer.PlayerController.EmptyControlledHandling();
                            }

                            hardContrInfo.respawnInfo.nothingToDoNext = true;
                            MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);
                        }
                    }


                    // The respawn fx travels from the slot's portrait to the respawn point in the
                    // slot's colour.
                    GameObject temp = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx,
                        PlayerUI.GetPlayerUI().GetPlayerPortraitWorldPos(hardContrInfo.playerprefabIndex).position, default(Quaternion), true);
                    if (temp)
                    {
                        MoveToGame move = temp.GetComponent<MoveToGame>();
                        move.SetTarget(respawnPos);
                        move.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(hardContrInfo.index));
                    }
                }
            }
            else if (SingletonNoEdit<ScenesLoader>.singleton.loaded)
            {
                // nothingToDoNext stops further picks for this slot; LoadLastCheckPointDelayed's
                // guards keep a second reload from starting.
                hardContrInfo.respawnInfo.nothingToDoNext = true;

                MasterAudio.FireCustomEventOnMasterAudio(ScenesLoader.gameover_Map);
                StatisticsManager.NoPerMapDataResetOnNextLoading = false;
                StartCoroutine(LoadLastCheckPointDelayed(DELAY_AFTER_DEATH));
            }
        }
        else
        {

            if (SpawnedPlayers.Count > 0)
            {

                if (hardContrInfo.respawnInfo.willRespawnSoon) //Allow|Check if is someone going to respawn soon
                {
                    // With a pick already confirmed, the player respawns 5 units above the first
                    // other alive player on a safe place (5 below under reversed gravity), sharing
                    // its corner grab, position and glide soul; with no safe place it retries next
                    // frame.
                    foreach (Custom2DController item in SpawnedPlayers)
                    {
                        if (item.IsDead || item == hardContrInfo.spawnedPlayer)
                            continue;
                        Custom2DController othercontroller = item;
                        if (othercontroller.IsOnSafePlace())
                        {
                            if (hardContrInfo.spawnedPlayer)

                            {
                                if (ChangePlayerTo(hardContrInfo.spawnedPlayer.PlayerController, hardContrInfo.respawnInfo.choosePlayerIndex,
                                (Vector2)(item.transform.position + Vector3.up * (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? -1 : 1) * 5), GlobalGameParam.singleton.invincibilityDurationAfterRespawn,
                                0, -1, -1, false, true))
                                {
                                    ApplyFromOtherState(hardContrInfo.spawnedPlayer, othercontroller);

                                    GameObject temp = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx,
                                    PlayerUI.GetPlayerUI().GetPlayerPortraitWorldPos(hardContrInfo.playerprefabIndex).position, default(Quaternion), true
                                    );
                                    if (temp)
                                    {
                                        MoveToGame move = temp.GetComponent<MoveToGame>();
                                        move.SetTarget(othercontroller.GetPosition());
                                        move.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(hardContrInfo.index));
                                    }

                                    break;
                                }
                            }
                            else if (SpawnPlayer(
                                GetPlayerTypePrefab(hardContrInfo.respawnInfo.choosePlayerIndex, hardContrInfo.index),
                                  (item.transform.position + Vector3.up * (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? -1 : 1) * 5)
                                , hardContrInfo.index))
                            {
                                ApplyFromOtherState(hardContrInfo.spawnedPlayer, othercontroller);

                                GameObject temp = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx,
                                PlayerUI.GetPlayerUI().GetPlayerPortraitWorldPos(hardContrInfo.playerprefabIndex).position,
                                default(Quaternion), true);
                                if (temp)
                                {
                                    MoveToGame move = temp.GetComponent<MoveToGame>();
                                    move.SetTarget(othercontroller.GetPosition());
                                    move.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(hardContrInfo.index));
                                }

                                if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.NoControlledOnRespawn)
                                    && hardContrInfo.spawnedPlayer.PlayerController)
                                {
                                    hardContrInfo.spawnedPlayer.PlayerController.EmptyControlledHandling();
                                }

                                break;
                            }
                        }
                    }
                }
                else
                {
                    // When no unpicked character with life is left, the slot takes control of a
                    // dead soul: first one belonging to its own dead player, otherwise the last
                    // uncontrolled one in the list.
                    if (!hardContrInfo.respawnInfo.deadSoul && DeadSouls.Count > 0)
                    {
                        int dd = 0;
                        for (int i = 0; i < availablePlayers.Length; i++)
                        {
                            if (!availablePlayers[i].choosed && availablePlayers[i].spawningInfo.lastLifeRatio > 0f)
                            {
                                dd++;
                            }
                        }

                        bool tryToRevive = dd <= 0;

                        if (tryToRevive)
                        {
                            DeadSoul deadSoul = null;
                            for (int i = 0; i < DeadSouls.Count; i++)
                            {
                                if (DeadSouls[i] && !DeadSouls[i].userControllable &&
                                    DeadSouls[i].deadController == hardContrInfo.spawnedPlayer)
                                {
                                    deadSoul = DeadSouls[i];
                                    break;
                                }
                            }

                            if (!deadSoul)
                                for (int i = DeadSouls.Count - 1; i >= 0; i--)
                                {
                                    if (DeadSouls[i] && !DeadSouls[i].userControllable)
                                    {
                                        deadSoul = DeadSouls[i];
                                        break;
                                    }
                                }

                            if (deadSoul)
                            {
                                deadSoul.SetIsControlled(hardContrInfo.index);
                                hardContrInfo.respawnInfo.deadSoul = deadSoul;
                            }
                        }
                    }

                    // A confirmed pick only marks the character taken in the UI and sets
                    // willRespawnSoon; the respawn itself happens on a later frame in the branch
                    // above.
                    if (PlayerState_ChoosePlayer.ChoosePlayerUpdate(hardContrInfo,
                        ref hardContrInfo.respawnInfo.choosePlayerIndex,
                        ref hardContrInfo.respawnInfo.timeSinceLastStickMoveChooseNextPlayer))
                    {
                        int susa = SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab()
                            ? hardContrInfo.respawnInfo.choosePlayerIndex
                            : hardContrInfo.index;

                        PlayerUI.GetPlayerUI().SetPlayerChoosed(susa, true, hardContrInfo.index);
                        MasterAudio.FireCustomEventOnMasterAudio(
                            PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);
                        hardContrInfo.respawnInfo.willRespawnSoon = true;
                    }
                }
            }
        }
    }

    public void ChooseLockedPlayer(HardwareControllerAndInfo hardContrInfo)
    {
        // Respawn for additive locked slots: after the death delay, and only while the slot's
        // player has life above zero, it respawns next to an alive player on a safe place as the
        // same character, or spawns character 0's prefab when no body is left.
        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility();

        hardContrInfo.respawnInfo.timeSinceDead += Time.deltaTime;
        if (hardContrInfo.respawnInfo.timeSinceDead < DELAY_AFTER_DEATH
        || (hardContrInfo.spawnedPlayer && hardContrInfo.spawnedPlayer.HealthManager.CurrentLifeRatio <= 0))
            return;

        if (!hardContrInfo.respawnInfo.soundEventDone)
        {
            MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Enter);
            hardContrInfo.respawnInfo.soundEventDone = true;
        }
        bool sus = false;
        if (SpawnedPlayers.AnyCustom())
        {
            if (!SpawnedPlayers.All(controller => controller.IsDead))
            {
                sus = true;
            }
        }

        if (sus)
        {
            PlayerUI.GetPlayerUI().SetPlayerChoosed(hardContrInfo.playerprefabIndex, true, hardContrInfo.index);
            MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);

            hardContrInfo.respawnInfo.willRespawnSoon = true;

            if (hardContrInfo.respawnInfo.willRespawnSoon) //Allow|Check if is someone going to respawn soon
                foreach (Custom2DController item in SpawnedPlayers)
                {
                    if (item.IsOnSafePlace())
                    {

                        if (hardContrInfo.spawnedPlayer)
                            ChangePlayerTo(hardContrInfo.spawnedPlayer.PlayerController,
                                hardContrInfo.spawnedPlayer.UniquePlayerPrefabID,
                                (Vector2)(item.transform.position + Vector3.up * 5 * (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? -1 : 1)), GlobalGameParam.singleton.invincibilityDurationAfterRespawn, 0, 0,
                                hardContrInfo.spawnedPlayer.UniquePlayerPrefabID);
                        else
                            SpawnPlayer(
                                GetPlayerTypePrefab(0, hardContrInfo.index),
                                item.transform.position + Vector3.up * 5 * (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? -1 : 1)
                                , hardContrInfo.index);
                    }
                }
        }
    }

    #region pvp new PlayerChoose
    public IEnumerator NewPlayerChooseCharacter(Player player)
    {
        // Skips the frame of the joining press. Runs one step per frame: reserves the first free
        // character, lets the player cycle with actions 15 and 21 or axis 0, cancel with action 33
        // and confirm with action 32, then spawns at the first alive player on a safe place,
        // waiting until one exists. With no free character but locked ones left, the slot joins as
        // an additive locked player instead.
        yield return null;
        float timeSinceLastMove = 0;
        hardwareController[player.id].firstChooseIndex = -1;
        bool shouldExit = false;
        bool willSpawnSoon = false;
        while (!shouldExit)
        {
            if (PauseManager.IsPaused || AtLeastOnePlayerTryingToControlNpc())
            {
                yield return null;
            }
            else
            {
                PlayerUI.GetPlayerUI().SetPlayerInfoVisibility();
                if (hardwareController[player.id].firstChooseIndex == -1)
                {
                    // Without a reservation the first free character is reserved; if another slot
                    // took it in the meantime, it retries next frame.
                    hardwareController[player.id].firstChooseIndex = ChooseAvailablePlayerId();
                    if (hardwareController[player.id].firstChooseIndex != -1)
                    {
                        if (availablePlayers[hardwareController[player.id].firstChooseIndex].Available &&
                            !availablePlayers[hardwareController[player.id].firstChooseIndex].choosed)
                        {
                            PreChooseThisPlayer(hardwareController[player.id].firstChooseIndex, player.id);
                        }
                        else
                        {
                            yield return null;
                            continue;
                        }
                    }
                    else
                    {
                        //Try to find a locked player remaining
                        if (availablePlayers.Where(avail => !avail.locked).Count() <= ActiveHardwareController.Where(hard => hard.spawnedPlayer != null).Count())
                        {

                            // When the unlocked characters are all used by spawned slots, the
                            // first untaken locked character is offered: the slot is flagged
                            // additive locked, spawns character 0's prefab under the locked index
                            // and takes that index as its own.
                            int index = -1;
                            for (int j = 0; j < availablePlayers.Length; j++)
	                        {
                                if (!availablePlayers[j].choosed && availablePlayers[j].locked)
		                        {
                                    index = j;
		                            break;
		                        }
	                        }

                            if (index != -1)
                            {
                                Custom2DController playerBegin = SpawnedPlayers.Where(play => play.IsOnSafePlace()).FirstOrDefault();
                                if (playerBegin)
                                {
                                    hardwareController[player.id].additiveLockedPlayer = true;
                                    Vector3 pos = new Vector3(playerBegin.transform.position.x, playerBegin.transform.position.y, 0);

                                    PlayerUI.GetPlayerUI().SetPlayerSelectable(index);

                                    CheckSkinIdAllPlayers(hardwareController[player.id], SkinChangeException.OnlyThisOne);
                                    GameObject playerGameObject = SpawnPlayer(GetPlayerTypePrefab(0, hardwareController[player.id].index), pos, player.id, index);
                                    PlayerControllerCustom fCtr = playerGameObject.GetComponent<PlayerControllerCustom>();
                                    hardwareController[player.id].playerprefabIndex = index;
                                    fCtr.UniquePlayerPrefabID = index;
                                    PlayerUI.GetPlayerUI().PlayerUIUpdate();

                                    // Setting shouldExit and continuing ends the loop without
                                    // another frame wait.
                                    shouldExit = true;

                                    if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.NoControlledOnRespawn))
                                    {
                                        fCtr.EmptyControlledHandling();
                                    }

                                    continue;
                                }
                            }
                        }

                        yield return null;
                        continue;
                    }
                }

                if (hardwareController[player.id].firstChooseIndex != -1)
                    PlayerUI.GetPlayerUI().SetPlayerPreChoosed(hardwareController[player.id].firstChooseIndex,
                        player.id);

                timeSinceLastMove += Time.deltaTime;
                // If another slot took the reserved character, the reservation is dropped and
                // picked again next frame.
                if (availablePlayers[hardwareController[player.id].firstChooseIndex].choosed)
                {
                    hardwareController[player.id].firstChooseIndex = -1;
                }
                else
                {
                    if (player.GetButtonShortPressUp(15) || player.GetAxis(0) > 0.9f)
                    {
                        // Moves are at least 0.2 s apart, so holding axis 0 steps once every 0.2
                        // s. The old reservation is released first, and if no other character
                        // qualifies the same one is reserved again.
                        if (timeSinceLastMove > 0.2f)
                        {
                            timeSinceLastMove = 0;
                            if (!availablePlayers[hardwareController[player.id].firstChooseIndex].choosed)
                                ReleaseThisPlayer(hardwareController[player.id].firstChooseIndex);
                            int nextIndex = GetNextAvailable(hardwareController[player.id].firstChooseIndex);
                            if (nextIndex != -1)
                                hardwareController[player.id].firstChooseIndex = nextIndex;
                            PreChooseThisPlayer(hardwareController[player.id].firstChooseIndex, player.id);
                        }
                    }

                    if (player.GetButtonShortPressUp(21) || player.GetAxis(0) < -0.9f)
                    {
                        if (timeSinceLastMove > 0.2f)
                        {
                            timeSinceLastMove = 0;
                            if (!availablePlayers[hardwareController[player.id].firstChooseIndex].choosed)
                                ReleaseThisPlayer(hardwareController[player.id].firstChooseIndex);
                            int previousIndex = GetPreviousAvailable(hardwareController[player.id].firstChooseIndex);
                            if (previousIndex != -1)
                                hardwareController[player.id].firstChooseIndex = previousIndex;
                            PreChooseThisPlayer(hardwareController[player.id].firstChooseIndex, player.id);
                        }
                    }

                    if (player.GetButtonDown(33) /*Cancel*/)
                    {
                        // Cancel frees the reservation and deactivates the slot, ending the
                        // routine.
                        if (hardwareController[player.id].firstChooseIndex != -1)
                            ReleaseThisPlayer(hardwareController[player.id].firstChooseIndex);

                        hardwareController[player.id].respawnInfo.firstSpawnRoutine = null;
                        hardwareController[player.id].SetActive(false);
                        yield break;
                    }

                    // The do-while runs once per frame and repeats while willSpawnSoon stays set,
                    // that is while a confirmed spawn waits for a safe place.
                    bool spawnDone = false;

                    //Retry every frame while waiting for a safe place to spawn
                    do
                    {
                        if (availablePlayers[hardwareController[player.id].firstChooseIndex].choosed)
                        {
                            willSpawnSoon = false;
                        }

                        if (willSpawnSoon || player.GetButtonDown(32))
                        {
                            if (!availablePlayers[hardwareController[player.id].firstChooseIndex].choosed)
                            {
                                Custom2DController playerBegin = null;
                                for (int i = 0; i < SpawnedPlayers.Count; i++)
                                {
                                    if (SpawnedPlayers[i] && SpawnedPlayers[i].IsOnSafePlace())
                                    {
                                        playerBegin = SpawnedPlayers[i];
                                        break;
                                    }
                                }

                                if (playerBegin || SpawnedPlayers.Count == 0)
                                {
                                    Vector3 respawnPos;
                                    // With no alive player the new player spawns on the respawn
                                    // path instead.
                                    if (SpawnedPlayers.Count == 0)
                                    {
                                        respawnPos = GetRespawnPosition(SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition());
                                    }
                                    else
                                    {
                                        respawnPos = new Vector3(playerBegin.transform.position.x, playerBegin.transform.position.y, 0);
                                    }

                                    if (SpawnPlayer(
                                        GetPlayerTypePrefab(hardwareController[player.id].firstChooseIndex, hardwareController[player.id].index),
                                         respawnPos, player.id))
                                    {

                                        if (hardwareController[player.id].spawnedPlayer)
                                        {
                                            GameObject temp =
                                                FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiRespawnPlayerFx,
                                                    PlayerUI.GetPlayerUI().GetPlayerPortraitWorldPos(hardwareController[player.id].playerprefabIndex).position, default(Quaternion), true);
                                            if (temp)
                                            {
                                                MoveToGame move = temp.GetComponent<MoveToGame>();
                                                move.SetTarget(respawnPos);
                                                move.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(hardwareController[player.id].index));
                                            }

                                            // Beside a teammate, the new player shares its corner
                                            // grab, position and glide soul.
                                            if (playerBegin)
                                                ApplyFromOtherState(hardwareController[player.id].spawnedPlayer, playerBegin);

                                            if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.NoControlledOnRespawn) &&
                                                hardwareController[player.id].spawnedPlayer.PlayerController)
                                            {
                                                hardwareController[player.id].spawnedPlayer.PlayerController.EmptyControlledHandling();
                                            }

                                        }
                                    }

                                    shouldExit = true;
                                    spawnDone = true;
                                    break;
                                }
                                else
                                    willSpawnSoon = true;
                            }
                        }

                        if (!canSpawnPlayer)
                        {
                            shouldExit = true;
                        }

                        yield return null;
                    } while (willSpawnSoon);

                    if (spawnDone)
                        break;

                    // If another path has already spawned a player for this input id, the
                    // reservation is released and the routine ends.
                    foreach (HardwareControllerAndInfo hardW in hardwareController)
                    {
                        if (hardW.activated && hardW.spawnedPlayer != null && hardW.spawnedPlayer.playerIdInputs == player.id)
                        {
                            if (hardwareController[player.id].firstChooseIndex != -1)
                                ReleaseThisPlayer(hardwareController[player.id].firstChooseIndex);

                            hardwareController[player.id].respawnInfo.firstSpawnRoutine = null;
                            yield break;
                        }
                    }
                }
            }
        }

        // Clearing the handle lets Adventure_PlayerSpawning run respawn picks for this slot again.
        hardwareController[player.id].respawnInfo.firstSpawnRoutine = null;
    }
    #endregion
    private static void ApplyFromOtherState(Custom2DController player, Custom2DController firstInSafePlace)
    {
        // Makes the new player join the other's state: sharing a corner grab, teleporting to it
        // and taking over its glide soul.
        if (firstInSafePlace.stateMachine.IsStateActive("GrabCorner"))
        {
            PlayerState_GrabCorner grab = (PlayerState_GrabCorner)firstInSafePlace.stateMachine.GetState("GrabCorner");
            if (grab != null)
                grab.SetOtherPlayerAttachedToSameCorner(player.PlayerController);
        }

        if (firstInSafePlace.PlayerController)
            player.PlayerController.TeleportPlayerTo(firstInSafePlace.PlayerController);
        ChangePlayerData.TransferGlideSoulTo(firstInSafePlace.PlayerController, player.PlayerController);
    }

    public static void ChangePlayerAny(PlayerControllerCustom controller)
    {
        ChangePlayerAny(controller, Vector2.zero);
    }

    public static void ChangePlayerAny(PlayerControllerCustom controller, Vector2 newPos)
    {
        // Keeps the slot's character if it is still free, else takes the first free one; returns
        // when none is free.
        int availableId = -1;

        if (availablePlayers[hardwareController[controller.playerIdInputs].playerprefabIndex].Available)
        {
            availableId = hardwareController[controller.playerIdInputs].playerprefabIndex;
        }
        else
            availableId = ChooseAvailablePlayerId();


        if (availableId == -1)
            return;

        // The default position is 5 units above the current player.
        if (newPos == Vector2.zero)
        {
            newPos = controller.transform.position + Vector3.up * 5;
        }

        hardwareController[controller.playerIdInputs].playerprefabIndex = availableId;
        UnspawnPlayer(controller.playerIdInputs);

        // The player is removed now and its replacement spawned 0.5 s later; with no alive player
        // left, the camera moves to the old position.
        MagicUtility.RunAfter(MyInstance, () =>
        {
            SpawnPlayer(GetPlayerTypePrefab(availableId, hardwareController[controller.playerIdInputs].index), newPos,
                controller.playerIdInputs);
        }, 0.5f);

        if (spawnedPlayers.Count <= 0)
            MoveCameraToGoodPlace(controller.transform.position, true, 1f);

        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(true, true);
    }

    public static void RespawnAllAlivePlayers()
    {
        // Refreshes the lists, or makes players visible again during a cinematic.
        if (CinematicManager.isInCinematic)
            CinematicManager.MakeAllPlayerVisibleAgain();
        else
            MyInstance.UpdatePlayerList(null);

        // When scenes are loaded or no loader exists, each alive player is respawned as the same
        // character, forcing past the same-character check.
        if (!SingletonNoEdit<ScenesLoader>.singleton || SingletonNoEdit<ScenesLoader>.singleton.loaded)
            for (int i = 0; i < SpawnedPlayers.Count; i++)
            {
                if (SpawnedPlayers[i] && (SpawnedPlayers[i].PlayerController))
                    ChangePlayerTo(SpawnedPlayers[i].PlayerController,
                        GetHardWareFromPlayer(SpawnedPlayers[i]).playerprefabIndex, true, true);
            }
    }

    public static bool ChangePlayerTo(PlayerControllerCustom controller, int newIndex, bool forceEvenSameIndex
        = false, bool checkControlledControl = false)
    {
        return ChangePlayerTo(controller, newIndex, Vector2.zero, 0f, 0, -1, -1, forceEvenSameIndex, checkControlledControl);
    }

    /// <summary>
    /// Change the controller for another one
    /// </summary>
    /// <param name="controller">The Code determine the first informations to keep for the next propertie respawned at a certain newPos</param>
    /// <param name="newIndex">Gives to the Controller of the CURRENT IDInputs (List controller) a new controller and PlayerPrefab (respawn)</param>
    /// <param name="newPos">If Vector2.zero is empty then it will use the position as previous controller.</param>
    public static bool ChangePlayerTo(PlayerControllerCustom controller, int newIndex, Vector2 newPos,
        float invincibleTime = 0.0f, float spawningDelay = 0.0f, int overridePrefabPlayerType = -1, int overrideSpawnPrefabId = -1, bool forceEvenSameIndex = false
        , bool checkControlledControl = false)
    {
        // Rejects indices outside 0 to 4.
        if (newIndex > 4 || newIndex < 0)
            return false;
        // When the UI is driven by prefab, a character another spawned, non-locked player is
        // playing is rejected unless forced; the changing player counts too, so changing to its
        // own character needs forceEvenSameIndex.
        if (SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab()
            && SpawnedPlayers.AnyCustom(contr => contr != null && GetHardWareFromPlayer(contr).additiveLockedPlayer == false && contr.UniquePlayerPrefabID == newIndex)
            && !forceEvenSameIndex)
            return false;

        Vector2 pos = Vector2.zero;
        Vector2 soulPos = Vector2.zero;

        if (newPos == Vector2.zero)
            pos = controller.transform.position;
        else
            pos = newPos;

        // The underworld soul position is captured before the old player goes away.
        if (controller.underworldSoul)
            soulPos = controller.underworldSoul.transform.position;

        int numberOfControlsActive = 0;

        for (int i = 0; i < spawnedPlayers.Count; i++)
        {
            if (spawnedPlayers[i] && spawnedPlayers[i].gameObject.activeInHierarchy && !spawnedPlayers[i].IsDead)
                numberOfControlsActive++;
        }

        // When no alive, active player remains outside PvP, the camera moves to the new position,
        // the change waits at least 0.5 s and OnPlayerRespawnToRespawnPath fires.
        if (numberOfControlsActive <= 0 && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ==
            false)
        {
            MoveCameraToGoodPlace(pos, true, 1f);
            spawningDelay = Mathf.Max(spawningDelay, 0.5f);
            if (OnPlayerRespawnToRespawnPath != null)
                OnPlayerRespawnToRespawnPath();
        }

        StatisticsManager.StopCharacterTimer(controller);
        // With a delay the change runs in a coroutine on the old controller.
        if (spawningDelay <= 0)
            EffectiveChangePlayerTo(controller, newIndex, pos, invincibleTime, overridePrefabPlayerType, overrideSpawnPrefabId, checkControlledControl, soulPos);
        else
            controller.StartCoroutine(DelayedChangePlayerTo(spawningDelay, controller, newIndex, pos, invincibleTime, overridePrefabPlayerType, overrideSpawnPrefabId, checkControlledControl));

        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(true, true);

        // Returns true once the change is started or scheduled, not when it has finished.
        return true;
    }

    static IEnumerator DelayedChangePlayerTo(float delay, PlayerControllerCustom controller, int newIndex, Vector2 pos,
        float invincibleTime, int overridePrefabPlayerType = -1, int overrideSpawnPrefabId = -1, bool checkControlledControl = false)
    {
        yield return new WaitForSeconds(delay);
        EffectiveChangePlayerTo(controller, newIndex, pos, invincibleTime, overridePrefabPlayerType, overrideSpawnPrefabId, checkControlledControl);
    }

    private static void EffectiveChangePlayerTo(PlayerControllerCustom controller, int newIndex, Vector2 pos,
        float invincibleTime, int overridePrefabPlayerType = -1, int overrideSpawnPrefabId = -1, bool checkControlledControl = false, Vector2 soulPos = new Vector2())
    {

        // Online, only this client's canUnspawnPlayer flag for the slot is set, and the PvP
        // handshake performs the swap.
        if (isOnline)
        {
            PhotonPlayer masterClientVanillaSpawn = PhotonNetwork.player;
            masterClientVanillaSpawn.SetCustomProperties(new Hashtable() { { GlobalNetworkParam.instance.canUnspawnPlayer + controller.playerIdInputs, true } });
        }
        else
        {
            // Offline, data from a living player is captured for transfer; a dead one has its
            // override animations reset instead.
            bool isDead = controller.IsDead;
            ChangePlayerData transferableData = null;

            if (!isDead)
            {
                transferableData = ChangePlayerData.GetTransferData(controller);
                SingletonNoEdit<PlayerOverrideAnimationManager>.singleton.UnAppplyOverrideAnimForIndex(controller.playerIdInputs);
            }
            else
            {
                SingletonNoEdit<PlayerOverrideAnimationManager>.singleton.ReinitOverrideAnimForPlayerIndex(controller.playerIdInputs);
            }

            //Disable colliders before unspawning the player
            controller.GetPhysCol().enabled = false;
            controller.colliders.SetActive(false);

            // playerprefabIndex is set before UnspawnPlayer and SpawnPlayer, which read the slot.
            hardwareController[controller.playerIdInputs].playerprefabIndex = newIndex;
            UnspawnPlayer(controller.playerIdInputs);

            GameObject returned = SpawnPlayer(
               GetPlayerTypePrefab((overridePrefabPlayerType != -1 ? overridePrefabPlayerType : newIndex), hardwareController[controller.playerIdInputs].index),
                pos, controller.playerIdInputs, overrideSpawnPrefabId,
                spawnFx: true, updateUI: true
                , preferedToSpawn: SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ?
                  controller.gameObject : null);

            ResetHardwareRespawn(hardwareController[controller.playerIdInputs]);

            // The spawned root must carry PlayerControllerCustom, as the code below uses it
            // directly.
            PlayerControllerCustom fCtr = returned.GetComponent<PlayerControllerCustom>();

            if (!isDead)
            {
                if (transferableData != null)
                    ChangePlayerData.SetTransferData(fCtr, transferableData);

                // Override animations are re-applied after 0.05 s.
                MyInstance.StartCoroutine(DelayedApplyOverrideAnimation(controller.playerIdInputs));

                if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode) && fCtr.onSpawnPlayer)
                    fCtr.onSpawnPlayer.nextSoulPos = soulPos;
            }

            // Outside SoulMode damage is off for invincibleTime: the unblock is scheduled first
            // and the reactivation one fixed step later. The blink runs for invincibleTime in
            // every mode.
            if (invincibleTime > 0)
            {
                if (!SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode))
                {
                    fCtr.DesactivateDamageReceiver();

                    fCtr.BlockDamageReceiverChanges();
                    fCtr.Invoke("UnBlockDamageReceiverChanges", invincibleTime);
                    fCtr.Invoke("ActivateDamageReceiver", invincibleTime + Time.fixedDeltaTime);
                }

                fCtr.StartCoroutine(TordeLinAnimation.IntermitentColors(fCtr.pixelShaderPresetsComponent, fCtr.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Invisible),
                    0.05f, 0.05f, invincibleTime));
            }
            else
            {
                fCtr.pixelShaderPresetsComponent.RemoveChanges(fCtr.pixelShaderPresetsComponent.SpecialPresetToName(PixelShaderPresets.SpecialPreset.Invisible));
            }

            if (checkControlledControl && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.NoControlledOnRespawn) && fCtr.PlayerController)
            {
                fCtr.PlayerController.EmptyControlledHandling();
            }
        }
    }

    static IEnumerator DelayedApplyOverrideAnimation(int playerIndex)
    {
        yield return waitAnimOverride;
        SingletonNoEdit<PlayerOverrideAnimationManager>.singleton.AppplyOverrideAnimForIndex(playerIndex);
    }

    public static int ChooseAvailablePlayerId()
    {
        // First entry still marked Available, or -1; life and lock state are not checked.
        for (int i = 0; i < availablePlayers.Length; i++)
        {
            if (availablePlayers[i].Available)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Get the next available living player after this one, or -1
    /// </summary>
    /// <param name="uniquePlayerPrefabID"></param>
    /// <returns></returns>
    public static int GetNextAvailable(int uniquePlayerPrefabID)
    {
        // Circular scan starting after the given index and ending on it: with 4 entries and index
        // 3 it checks 0, 1, 2, 3. An entry qualifies when Available, with life above zero and not
        // choosed; -1 starts the scan at 0.
        int index = (uniquePlayerPrefabID + 1) % availablePlayers.Length;
        for (int i = 1; i <= availablePlayers.Length; i++)
        {
            if (availablePlayers[index].Available && availablePlayers[index].spawningInfo.lastLifeRatio > 0f && !availablePlayers[index].choosed)
            {
                return index;
            }

            index = (index + 1) % availablePlayers.Length;
        }

        return -1;
    }

    /// <summary>
    /// Get the previous available living player before this one, or -1
    /// </summary>
    /// <param name="uniquePlayerPrefabID"></param>
    /// <returns></returns>
    public static int GetPreviousAvailable(int uniquePlayerPrefabID)
    {
        // Backwards circular scan: from 0 with 4 entries it checks 3, 2, 1, 0. An entry qualifies
        // when Available with life above zero.
        int index = uniquePlayerPrefabID - 1;
        if (index < 0)
        {
            index = availablePlayers.Length - 1;
        }

        for (int i = 1; i <= availablePlayers.Length; i++)
        {
            if (availablePlayers[index].Available && availablePlayers[index].spawningInfo.lastLifeRatio > 0f)
            {
                return index;
            }

            index = index - 1;
            if (index < 0)
            {
                index = availablePlayers.Length - 1;
            }
        }

        return -1;
    }

    #region Others

    public static void ClearPlayerGraphics()
    {
        // Destroys every child of the animator holder.
        if (disabledAnimatorsHandler)
        {
            foreach (Transform item in disabledAnimatorsHandler.transform)
            {
                MagicGameObject.Destroy(item.gameObject, false);
            }
        }
    }

    public static void LoadCheckPoint(Destination dest)
    {
        // Saves the destination as checkpoint, then reloads from it.
        SaveManager.SaveCheckPoint(dest, true);
        LoadLastCheckPoint();
    }
    public static IEnumerator LoadLastCheckPointDelayed(float delay)
    {
        // Both guards must be open; the delayed guard stays closed during the wait, so repeated
        // game-over calls start no second reload.
        if (mutexLoadLastCheckPointDelayed && mutexLoadLastCheckPoint)
        {
            mutexLoadLastCheckPointDelayed = false;
            yield return new WaitForSeconds(delay);
            LoadLastCheckPoint();
            mutexLoadLastCheckPointDelayed = true;
        }
    }

    public static void LoadLastCheckPoint()
    {
        // The guard stops nested calls while it runs. Everyone is revived before the saved scene
        // loads; with no ScenesLoader, LoadPlayerEvent is called directly.
        if (mutexLoadLastCheckPoint)
        {
            mutexLoadLastCheckPoint = false;

            ResurectEveryOne(Vector2.zero);
            CustomSceneManager.CompleteLoadScene(SaveManager.GetSavedData().savedGameValues.scene);
            if (SingletonNoEdit<ScenesLoader>.singleton == null)
            {
                MyInstance.LoadPlayerEvent(null);
            }

            mutexLoadLastCheckPoint = true;
        }
    }

    public static void InstanciateSpawnFX(Vector2 fxPos, Custom2DController controller)
    {
        // Tints the fx's ColorChange child with the team colour in PvP, or the slot colour
        // otherwise.
        GameObject fx = FxSpawner.SpawnFx(MyInstance.fxOnSpawnPlayer, fxPos, Quaternion.identity);
        if (controller && fx)
        {
            Transform colorTransform = fx.transform.FindChildWithTagRecursive("ColorChange");
            if (colorTransform)
            {
                IColorHelper.ApplyColorToGameObject(SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ?
                    SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetTeamColourOfPlayer(controller) : PlayerUI.GetPlayerUI().GetColorOfPlayer(controller.playerIdInputs),
                    colorTransform.gameObject);
            }
        }

    }
    #endregion
    public static void ResetSpawningInfo()
    {
        // Resets every character's stored spawning info, then gives spawned players full life and
        // zero power.
        for (int i = 0; i < availablePlayers.Length; i++)
        {
            if (availablePlayers[i] != null && availablePlayers[i].spawningInfo != null)
                availablePlayers[i].spawningInfo.Reset();
        }

        foreach (HardwareControllerAndInfo hW in hardwareController)
        {
            if (hW != null && hW.spawnedPlayer != null)
            {
                if (hW.spawnedPlayer.HealthManager)
                {
                    hW.spawnedPlayer.HealthManager.SetFullLife();

                }
                if (hW.spawnedPlayer.Fight)
                {
                    hW.spawnedPlayer.Fight.CurrentPowerUpRessource = 0;
                }
            }
        }
    }

    public static void ResurectEveryOne(Vector2 position)
    {
        // Slots whose dead player controls a dead soul are revived first and respawn through
        // ResurectDeadSoulAndPlayer.
        for (int i = 0; i < hardwareController.Length; i++)
        {
            if (hardwareController[i].spawnedPlayer && hardwareController[i].respawnInfo.deadSoul && hardwareController[i].respawnInfo.deadSoul.userControllable)
            {
                ResurectThis(hardwareController[i].spawnedPlayer.UniquePlayerPrefabID, hardwareController[i].spawnedPlayer.HealthManager);
                ResurectDeadSoulAndPlayer(hardwareController[i].index);
            }
        }

        for (int j = 0; j < availablePlayers.Length; j++)
        {
            // Every dead or untaken character entry is freed.
            if (availablePlayers[j].spawningInfo.lastLifeRatio <= 0f || !availablePlayers[j].choosed)
            {
                availablePlayers[j].Available = true;
                availablePlayers[j].choosed = false;
                availablePlayers[j].controllerIndex = -1;
            }

            // Entries with no life left are reset with false and shown with full life and empty
            // power; the others with true and full life.
            if (availablePlayers[j].spawningInfo.lastLifeRatio <= 0f)
            {
                availablePlayers[j].spawningInfo.Reset(false);

                PlayerUI.GetPlayerUI().UpdateLifeBar(1, j, null);
                PlayerUI.GetPlayerUI().UpdatePowerUpBar(0, j);
            }
            else
            {
                availablePlayers[j].spawningInfo.Reset(true);
                PlayerUI.GetPlayerUI().UpdateLifeBar(1, j, null);
            }

            PlayerUI.GetPlayerUI().SetPlayerDead(j, false);
        }

        foreach (HardwareControllerAndInfo hW in hardwareController)
        {
            if (hW.activated && hW.spawnedPlayer)
                hW.pvpAvailable = true;
        }

        // Every known player gets full life, uncontrolled souls are released and the dead list is
        // emptied.
        if (spawnedPlayersAndDeadPlayers != null)
        {
            foreach (Custom2DController item in spawnedPlayersAndDeadPlayers)
            {
                if (item && item.HealthManager)
                    item.HealthManager.SetFullLife();
            }
        }

        for (int i = 0; i < DeadSouls.Count; i++)
        {
            if (!DeadSouls[i].userControllable)
                ResurectEmptyDeadSoul(DeadSouls[i]);
        }

        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(true);
        DeadPlayers.Clear();
    }

    public static void ResurectThis(int uniquePrefabId, HealthManager health)
    {
        // Frees the character when dead or untaken, resets its stored state with
        // lifeRatioOnResurection and, given a HealthManager, sets life from the stored ratio:
        // maxLife 100 and ratio 0.5 give 50.
        if (availablePlayers[uniquePrefabId].spawningInfo.lastLifeRatio <= 0f || !availablePlayers[uniquePrefabId].choosed)
        {
            availablePlayers[uniquePrefabId].Available = true;
            availablePlayers[uniquePrefabId].choosed = false;
            availablePlayers[uniquePrefabId].controllerIndex = -1;
        }

        if (availablePlayers[uniquePrefabId].spawningInfo.lastLifeRatio <= 0f)
        {
            availablePlayers[uniquePrefabId].spawningInfo.Reset(false, GlobalGameParam.singleton.lifeRatioOnResurection);

            PlayerUI.GetPlayerUI().UpdateLifeBarInstant(GlobalGameParam.singleton.lifeRatioOnResurection, uniquePrefabId, null);
            PlayerUI.GetPlayerUI().UpdatePowerUpBar(0, uniquePrefabId);
        }
        else
        {
            availablePlayers[uniquePrefabId].spawningInfo.Reset(true, GlobalGameParam.singleton.lifeRatioOnResurection);
            PlayerUI.GetPlayerUI().UpdateLifeBarInstant(GlobalGameParam.singleton.lifeRatioOnResurection, uniquePrefabId, null);
        }

        PlayerUI.GetPlayerUI().SetPlayerDead(uniquePrefabId, false);
        if (health)
        {
            health.currentLife = health.maxLife * availablePlayers[uniquePrefabId].spawningInfo.lastLifeRatio;
        }
    }

    public static void ResurectDeadSoulAndPlayer(int hardwareID)
    {
        HardwareControllerAndInfo hardW = hardwareController[hardwareID];
        // Needs a dead soul on the slot, a spawned player and at least one alive player.
        if (!hardW.respawnInfo.deadSoul || !hardwareController[hardwareID].spawnedPlayer || SpawnedPlayers.Count <= 0)
        {
            return;
        }

        int index = hardwareController[hardwareID].spawnedPlayer.UniquePlayerPrefabID;
        // The character is marked taken by the slot, and the taken-character scan is held back 2
        // s.
        hardW.respawnInfo.choosePlayerIndex = index;

        ReleaseThisPlayer(index);
        availablePlayers[index].choosed = true;
        availablePlayers[index].controllerIndex = hardwareID;
        int fx_UI_UniquePlayerID = SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab()
            ? hardW.respawnInfo.choosePlayerIndex
            : hardW.index;

        PlayerUI.GetPlayerUI().SetPlayerChoosed(fx_UI_UniquePlayerID, true, hardW.index);
        MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);

        hardW.respawnInfo.willRespawnSoon = true;
        MyInstance.nextBugCheck = 2f;

        // The fx flies from the soul to the UI in the slot's colour before the soul is released.
        GameObject temp = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiResurectPlayerFx,
            hardW.respawnInfo.deadSoul.transform.position);

        if (temp)
        {
            MoveToUI move = temp.GetComponent<MoveToUI>();
            move.playerId = index;
            move.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(hardwareID));
        }

        if (hardW.respawnInfo.deadSoul)
        {
            hardW.respawnInfo.deadSoul.Release();
            hardW.respawnInfo.deadSoul = null;
        }

        bool spawned = false;

        // The player respawns 5 units above the first alive player on a safe place (below under
        // reversed gravity), or above the first alive player when none is safe.
        foreach (Custom2DController item in SpawnedPlayers)
        {
            if (item.IsOnSafePlace())
            {
                if (ChangePlayerTo(hardW.spawnedPlayer.PlayerController, hardW.respawnInfo.choosePlayerIndex,
                    (Vector2)(item.transform.position + Vector3.up * 5 * (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? -1 : 1)),
                    GlobalGameParam.singleton.invincibilityDurationAfterRespawn, 0, -1, -1, false, true))
                {
                    ApplyFromOtherState(hardW.spawnedPlayer, item);
                    spawned = true;

                    break;
                }
            }
        }

        if (!spawned)
        {
            Custom2DController item = SpawnedPlayers[0];
            if (ChangePlayerTo(hardW.spawnedPlayer.PlayerController, hardW.respawnInfo.choosePlayerIndex,
                   (Vector2)(item.transform.position + Vector3.up * 5 * (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? -1 : 1)),
                   GlobalGameParam.singleton.invincibilityDurationAfterRespawn, 0, -1, -1, false, true))
            {
                ApplyFromOtherState(hardW.spawnedPlayer, item);
                spawned = true;
            }
        }
    }

    public static void ResurectEmptyDeadSoul(DeadSoul soul)
    {
        // Frees the character of a soul no player controls and releases the soul with a
        // neutral-coloured fx.
        int id = soul.UI_ID;
        ReleaseThisPlayer(id);
        PlayerUI.GetPlayerUI().SetPlayerChoosed(id, false, -1);
        MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_Select);

        GameObject temp = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.uiResurectPlayerFx, soul.transform.position);
        if (temp)
        {
            MoveToUI move = temp.GetComponent<MoveToUI>();
            move.playerId = id;
            move.ChangeColor(GlobalGameParam.singleton.neutralColor);
        }

        soul.Release();
    }

    public static void ResurectOnePlayer(PlayerControllerCustom contr)
    {
        // Frees the entry when dead or not shown as taken, resets its state and fills life, power
        // bars and health.
        if (availablePlayers[contr.UniquePlayerPrefabID].spawningInfo.lastLifeRatio <= 0f
        || !PlayerUI.GetPlayerUI().GetPlayerChoosed(contr.UniquePlayerPrefabID))
        {
            availablePlayers[contr.UniquePlayerPrefabID].Available = true;
            availablePlayers[contr.UniquePlayerPrefabID].choosed = false;
            availablePlayers[contr.UniquePlayerPrefabID].controllerIndex = -1;
        }

        hardwareController[contr.playerIdInputs].pvpAvailable = true;

        availablePlayers[contr.UniquePlayerPrefabID].spawningInfo.Reset(false);
        int index = contr.GetIdPlayerUI_ID();
        PlayerUI.GetPlayerUI().UpdateLifeBar(1, index, contr);
        PlayerUI.GetPlayerUI().UpdatePowerUpBar(1, index);
        PlayerUI.GetPlayerUI().SetPlayerDead(index, false);
        contr.HealthManager.SetFullLife();
    }
    #region camera

    static void ChangeNextOutIsInstant()
    {
        // Scheduled by MoveCameraToGoodPlace to clear nextOutIsInstant.
        nextOutIsInstant = false;
    }
    public static void MoveCameraToGoodPlace(Vector3 spawnPosition, bool instant = true, float delay = 0, bool fade = true, bool moveOnlyIfNotAlreadyInCam = true)
    {
        PlayerCamera dp = SingletonNoEdit<PlayerCamera>.singleton;
        // Does nothing in PvP after the first spawn, for a zero position, without an enabled
        // PlayerCamera, or when moveOnlyIfNotAlreadyInCam is set, AlwaysFadeToBlackOnRevive is off
        // and the point is already on screen.
        if ((SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp()
            && MyInstance.firstPlayersAlreadySpawned)
            || spawnPosition == Vector3.zero || !dp || !dp.enabled
            || (moveOnlyIfNotAlreadyInCam && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFadeToBlackOnRevive)
            && dp.IsInCamera(spawnPosition)))
            return;

        if (fade)
            dp.FadeOutThenInCamera(MyInstance.firstPlayersAlreadySpawned);

        PlayerCamera.ChangeAllMovementMultiplier(0, 1, 10, PlayerCamera.AllMov.both, false);

        // The position is offset by the camera centre offset before use.
        spawnPosition += (Vector3)dp.centerOffset;
        nextOutIsInstant = true;
        // nextOutIsInstant stays true for delay + 1 s.
        MagicUtility.RunAfter(MyInstance, ChangeNextOutIsInstant, delay + 1f, false);
        if (CameraGo)
        {
            // An instant move snaps after the delay; otherwise a physics move starts, replacing
            // any previous one.
            if (instant)
            {
                dp.StartCoroutine(MoveCamDelay(spawnPosition, delay));
            }
            else
            {
                if (moveCameraCoroutine != null)
                    dp.StopCoroutine(moveCameraCoroutine);
                moveCameraCoroutine = dp.StartCoroutine(PlayerCamera.MoveCameraToTargetPhysic(new Vector3(spawnPosition.x, spawnPosition.y, cameraGo.transform.position.z), Vector2.Distance(dp.transform.position, spawnPosition), false, true, 2f));
            }



        }
    }

    static IEnumerator MoveCamDelay(Vector3 spawnPosition, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        // Holds the camera at the position until at least one alive player exists, except when a
        // PvP chooser is set in a build-scene game; MoveCameraToGoodPlaceDone is sent in both
        // cases.
        if (PlayerUI.GetPlayerUI().pvpData.pvp_PlayerChooser == null || !ScenesLoader.GameFromBuildScene)
        {
            SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(new Vector3(spawnPosition.x, spawnPosition.y, SingletonNoEdit<PlayerCamera>.singleton.GetPosition(true).z));
            while (SpawnedPlayers.Count <= 0) yield return null;
            SingletonNoEdit<PlayerCamera>.singleton.StopBlockPosition();
        }
        EventManager.SendMessage(CustomMessage.MoveCameraToGoodPlaceDone);
    }
    #endregion


    Vector3 GetPVPSpawnPosition(int playerIndex)
    {
        Vector3 position = Vector3.zero;
        string tag = string.Empty;

        // The player index 0 to 3 selects the tag; a random tagged object is used, or the
        // checkpoint position when none exists.
        switch (playerIndex)
        {
            case 0:
                tag = "PVPRespawnPlayer1";
                break;
            case 1:
                tag = "PVPRespawnPlayer2";
                break;
            case 2:
                tag = "PVPRespawnPlayer3";
                break;
            case 3:
                tag = "PVPRespawnPlayer4";
                break;
        }

        GameObject[] gosInTheMap = GameObject.FindGameObjectsWithTag(tag);

        if (gosInTheMap.Length > 0)
        {
            position = gosInTheMap[Random.Range(0, gosInTheMap.Length)].transform.position;
        }
        else
        {
            Vector3 offset;
            position = GetSpawnPosition(out offset);
        }

        position.z = 0;
        return position;
    }

    Vector3 GetSpawnPosition(out Vector3 offsetPerPlayer)
    {
        // Checkpoint spawn position and per-player offset; both stay zero when there is no
        // checkpoint or its position cannot be read, which callers treat as "no spawn".
        CheckPoint lastCheckPoint = CheckPoint.GetLastCheckPoint();
        Vector3 cameraSpawnPosition = Vector3.zero;
        offsetPerPlayer = Vector3.zero;
        if (lastCheckPoint)
        {
            if (!CheckPoint.GetCheckPointPosition(lastCheckPoint, false, out cameraSpawnPosition))
            {
                cameraSpawnPosition = Vector3.zero;
            }

            offsetPerPlayer = lastCheckPoint.offsetPerPlayer;
        }

        cameraSpawnPosition.z = 0;
        return cameraSpawnPosition;
    }

    bool ShouldSpawnFx()
    {
        // Spawn fx follows the last checkpoint's setting; false without one.
        CheckPoint lastCheckPoint = CheckPoint.GetLastCheckPoint();
        return lastCheckPoint ? lastCheckPoint.spawnFxShown : false;
    }

    public Vector3 GetCameraSpawnPositionAndAddBlend()
    {
        // Like GetSpawnPosition but asks for the camera position, and applies the checkpoint's
        // no-move duration and blend time to the camera when either is positive.
        CheckPoint lastCheckPoint = CheckPoint.GetLastCheckPoint();
        Vector3 cameraSpawnPosition = Vector3.zero;
        if (lastCheckPoint)
        {
            if (!CheckPoint.GetCheckPointPosition(lastCheckPoint, true, out cameraSpawnPosition))
            {
                cameraSpawnPosition = Vector3.zero;
            }

            if (lastCheckPoint.cameraParams.noMoveDuration > 0 || lastCheckPoint.cameraParams.blendTime > 0)
            {
                PlayerCamera.EnabledMovementBehaviorTimed(false, true, lastCheckPoint.cameraParams.noMoveDuration,
                    lastCheckPoint.cameraParams.blendTime);
                PlayerCamera.ChangeTeleportOffCamPlayers(false, SingletonNoEdit<PlayerCamera>.singleton.TeleportOffCamPlayers, lastCheckPoint.cameraParams.noMoveDuration);
            }
        }

        cameraSpawnPosition.z = 0;
        return cameraSpawnPosition;
    }

    public static Vector3 GetRespawnPosition(Vector3 currentPos)
    {
        Vector3 vec2New = Vector3.zero;
        // PreviousOne gives the closest path point behind currentPos, Triggers and Target give the
        // path's target position, and other modes zero.
        switch (RespawnPath.CurrentRespawnPath.respawnMode)
        {
            case RespawnMode.PreviousOne:
                vec2New = RespawnPath.CurrentRespawnPath.ClosestPointBehind(currentPos);
                break;
            case RespawnMode.Triggers:
            case RespawnMode.Target:
                vec2New = RespawnPath.CurrentRespawnPath.GetTargetPosition();
                break;
        }

        return vec2New;
    }
}
