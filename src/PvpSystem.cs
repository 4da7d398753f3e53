/*
 * Runs the PvP "3-2-1-Go" countdown and marks the match as started. Start spawns the countdown
 * prefab and either switches the map's game mode when the scene was not entered from the build
 * scene, or starts CountdownCoroutine. Offline, the coroutine plays the countdown once players
 * exist. Online, the master waits until every active slot reports spawned, then sends all clients
 * a start time one second ahead; each client waits for it or, if it has already passed, jumps into
 * the animation or skips it. Finally inputs are enabled, pvpStarted is set and eventPvpStart is
 * raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using I2.Loc;
using Magic.Helpers;
using UnityEngine;

public class PvpSystem : SingletonNoEdit<PvpSystem>, IGpeReferences
{
    #region Events
    public delegate void OnPvpStart();

    /// <summary>
    /// Raised once per countdown run, when the fight starts.
    /// </summary>
    public static event OnPvpStart eventPvpStart;
    #endregion
    #region Public Variables
    public bool pvpStarted;
    public GlobalGameplayManager.GameMode mapGameMode;

    #region COUNTDOWN RELATED

    private Animator countdownAnimator;

    private CanvasGroup countdownCanvasGroup;

    public BundleReference countdownBundle;

    #endregion

    [Header("Respawn Positions")]
    public Transform[] spawnPoints;

    #region Networking

    [Header("Networking")]
    public PhotonView myView;

    /// <summary>
    /// Set only by the StartCountdownAtTime RPC; the online coroutine waits on it.
    /// </summary>
    private bool canStartCountdown;
    private double countdownStartTime;

    #endregion
    #endregion
    #region Settings

    #region Counted Timer

    [Header("Countdown Related")]
    public string startPvpMusicEvent = "_Evt_PVP_Match_Start";

    public string startCountdownSoundEvent = "UI_321Go";

    #endregion
    #region Pvp Time

    #endregion
    #endregion
    #region Private and Hidden Variables
    /// <summary>
    /// Assigned only when the countdown is started from Start.
    /// </summary>
    public Coroutine countdowCoroutine;

    /// <summary>
    /// Online, every client seeds it with the same server time from the RPC, so all draw the same
    /// sequence; offline it is seeded by default.
    /// </summary>
    public System.Random onlineRandom;
    #region IGpeReferences

    public List<string> gpeReferences
    {
        // Always returns null, and assignments are discarded.
        get { return null; }
        set { }
    }

    #endregion

    #region MonoBehaviour

    private void Start()
    {
        // The Animator is taken from the pooled prefab's children, and the CanvasGroup from the
        // Animator's object, which the countdown loop fades.
        countdownAnimator =
            PrefabPool
            .Instantiate(countdownBundle.Prefab, transform.position, transform.rotation, false)
            .GetComponentInChildren<Animator>();
        countdownCanvasGroup = countdownAnimator.GetComponent<CanvasGroup>();
        SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.PlayerVersusPlayer);
        // Outside the build scene no countdown runs; the map's mode is applied and the map change
        // UI opens instead.
        if (!ScenesLoader.GameFromBuildScene)
        {
            SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode(mapGameMode, true);
            PlayerUI.GetPlayerUI().PVPChangeMapButtonDown(true);
        }
        else
        {
            SingletonMagic<GlobalGameplayManager>.singleton.InitGameMode();
            countdowCoroutine = StartCoroutine(CountdownCoroutine());
        }
        CameraPath.UseCameraPath = false;
        if (PlayerNetSpawner.isOnline)
        {
            canStartCountdown = false;
        }
    }

    /// <summary>
    /// Returns false if any activated hardware slot lacks a true spawned flag in the room
    /// properties; inactive slots are skipped, and no active slot gives true.
    /// </summary>
    bool CheckAllSpawnedOnline()
    {
        for (int i = 0; i < PlayerNetSpawner.hardwareController.Length; i++)
        {
            if (PlayerNetSpawner.hardwareController[i].activated)
            {
                object spawned = PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.playerSpawned + i];
                if (spawned == null || !(bool)spawned)
                {
                    return false;
                }
            }
        }
        return true;
    }
    #region RPC

    [PunRPC]
    void StartCountdownAtTime(double serverTime)
    {
        // The remainder keeps the seed within int range; Convert.ToInt32 rounds, so a time of
        // 5000.7 gives seed 5001.
        var safeTime = Convert.ToInt32(serverTime % Int32.MaxValue);
        onlineRandom = new System.Random(safeTime);
        countdownStartTime = serverTime;
        canStartCountdown = true;
    }

    #endregion
    #region Coroutine

    public IEnumerator CountdownCoroutine()
    {
        int countdownStartDelay = 1; //seconds before calling music ect.
        int timerDuration = 3;
        var wait0_1 = new WaitForSeconds(0.1f);
        var alreadyStarted = false;
        var waitTime = 0.0f;
        DarkTonic.MasterAudio.ICustomEventReceiver receiver = GetComponentInChildren<DarkTonic.MasterAudio.ICustomEventReceiver>();
        while (!PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
        {
            //not yet spawned
            yield return wait0_1;
        }
        if (PlayerNetSpawner.isOnline)
        {
            //ONLINE ADDON:
            //first word call to synchronise serverTime
            if (PhotonNetwork.isMasterClient)
            {
                while (!(this.CheckAllSpawnedOnline()))
                {
                    yield return wait0_1;
                }
                // One frame is yielded, then the countdown is abandoned if the match is already
                // fading out.
                yield return null;
                if (GlobalGameplayManager.FadingEndOfPVP)
                    yield break;
                // PhotonTargets.All includes the master, so it also receives the start time and
                // seeds its generator.
                myView.RPC("StartCountdownAtTime", PhotonTargets.All, PhotonNetwork.time + countdownStartDelay);
                if (PlayerNetSpawner.isOnline && PhotonNetwork.isMasterClient)
                {
                    // The stored game start time is the countdown start plus its 3 s duration.
                    PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { GlobalNetworkParam.instance.gameStartTime, PhotonNetwork.time + countdownStartDelay + timerDuration } });
                }
            }

            // Waits for the RPC and for any online window to close before timing the start.
            while (!canStartCountdown || OnlineWindowUI.IsWindowActive())
            {
                yield return null;
            }
            // A start time more than the delay ahead of now is taken as the server clock having
            // wrapped, and is shifted back by MAX_SERVER_TIME.
            if (PhotonNetwork.time < countdownStartTime - countdownStartDelay)
            {
                countdownStartTime -= GlobalNetworkParam.instance.MAX_SERVER_TIME;
            }
            // A client past the start time, for example after the online window delayed it, does
            // not wait and joins mid-countdown.
            if (PhotonNetwork.time > countdownStartTime)
            {
                alreadyStarted = true;
            }
            else
            {
                waitTime = (float)(countdownStartTime - PhotonNetwork.time);
                yield return new WaitForSeconds(waitTime);
            }
        }
        else
        {
            onlineRandom = new System.Random();
        }

        
        while (OnlineWindowUI.IsWindowActive())
        {
            yield return null;
        }
        if (alreadyStarted)
        {
            // The wrap check is repeated because time has passed while the window was open.
            if (PhotonNetwork.time < countdownStartTime)
            {
                countdownStartTime -= GlobalNetworkParam.instance.MAX_SERVER_TIME;
            }
            var timeDiff = PhotonNetwork.time - countdownStartTime;
            if (timeDiff < timerDuration)
            {
                // Joins the animation at the elapsed fraction: 1.5 s after the start with a 3 s
                // timer plays from 0.5.
                countdownAnimator.Play("321Go", -1, (float)(timeDiff / timerDuration));
            }
            else
            {
                // The countdown is already over. Inputs, music and pause are enabled, pvpStarted
                // is set and eventPvpStart is raised before the coroutine returns here.
                MagicGameObject.DestroySelf(countdownAnimator.gameObject);
                foreach (var player in PlayerNetSpawner.SpawnedPlayers)
                {
                    player.EnableInputs = true;
                }
                if (receiver != null)
                {
                    MasterAudio.FireCustomEvent(startPvpMusicEvent, receiver, "Fired by FireCustomSoundEvent", gameObject);
                }
                PlayerUI.GetPlayerUI().canPause = true;
                pvpStarted = true;
                OnPvpStart lateHandler = eventPvpStart;
                if (lateHandler != null)
                {
                    lateHandler();
                }
                yield break;
            }
        }
        else
        {
            // Only a countdown started on time plays the countdown sound and each player's
            // StartPvpIn animation.
            countdownAnimator.Play("321Go");
            MasterAudio.FireCustomEvent(startCountdownSoundEvent, gameObject, "Fired by FireCustomSoundEvent ");
            foreach (var player in PlayerNetSpawner.SpawnedPlayers)
            {
                player.AnimatorPlay("StartPvpIn");
            }
        }

        // The match music fires for both an on-time and a joined countdown.
        if (receiver != null)
        {
            MasterAudio.FireCustomEvent(startPvpMusicEvent, receiver, "Fired by FireCustomSoundEvent", gameObject);
        }

        yield return null;

        // Waits for the first loop of the countdown animation; while the game is paused the
        // countdown is hidden by zero alpha.
        while (countdownAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            if (PauseManager.IsPaused)
            {
                countdownCanvasGroup.alpha = 0f;
            }
            else
            {
                countdownCanvasGroup.alpha = 1f;
            }
            yield return null;
        }
        MagicGameObject.DestroySelf(countdownAnimator.gameObject);
        // Pausing stays blocked until the countdown animation ends.
        PlayerUI.GetPlayerUI().canPause = true;
        MagicDebug.DebugLog("START THE FIGHT!");
        PlayAnimationRandom.onlineCpt = 0;
        foreach (var player in PlayerNetSpawner.SpawnedPlayers)
        {
            player.EnableInputs = true;
        }
        pvpStarted = true;
        // The event is copied to a local before the null check, so the delegate checked is the one
        // invoked.
        OnPvpStart temp = eventPvpStart;
        if (temp != null)
        {
            temp();
        }
    }

    #endregion

    #endregion

    #endregion
}
