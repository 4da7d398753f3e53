/*
 * Central per-scene manager for game modes, combo meters and the end of a PvP match. OnEnable
 * finds any mode behaviour not assigned in the Inspector, and GetCurrentModeData maps
 * currentGameMode to one of them, so every mode query and timer call goes to the active behaviour.
 * Combo state lives in comboInfos: PlayerHitEnemy events add to it, Update decays it each frame,
 * and ResetCombo clears it, giving mana after a timeout. EndOfPvp starts slow motion and the
 * DelayedEndOfPvp coroutine, which hides the UI and unspawns players. A load message stops that
 * coroutine.
 */
using DarkTonic.MasterAudio;
using Magic.Helpers;
using Magic.Visual;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using HutongGames.PlayMaker;
using TooltipAttribute = UnityEngine.TooltipAttribute;


public class GlobalGameplayManager : SingletonMagic<GlobalGameplayManager>
{
    /// <summary>
    /// comboStepsThreshold lists the combo counts that unlock each combo step.
    /// maxTimeWithoutHitComboMeter is the base number of seconds a combo lasts without a new hit,
    /// multiplied per character by the ratio fields below.
    /// </summary>
    [Header("Combo Meter")]
    public int[] comboStepsThreshold;
    public float maxTimeWithoutHitComboMeter = 2.5f;
    public float monkeyComboTimeRatio = 1;
    public float shifuComboTimeRatio = 1;
    public float kihongComboTimeRatio = 1;
    public float sandmonkComboTimeRatio = 1;
    public float timeBetweenSpawnPlayer = 1;

    [Header("Adventure mode")]
    public AdventureBehavior adventureBehavior;

    [Header("PVP mode")]
    public bool fadeCameraAtEndOfPvp = false;
    public string[] layerToAddToPlayerFightCollider;
    public PvPBehavior pvpBehavior;

    [Header("CaptureTheFlag mode")]
    public CaptureTheFlagBehavior captureTheFlagBehavior;

    [Header("Runner mode")]
    public RunnerBehavior runnerBehavior;

    [Header("Scoring Mode mode")]
    public ScoringModeBehavior scoringModeBehavior;

    [Header("Special Rules")]
    public SpecialRules specialRules;



    /// <summary>
    /// Delegates to the active mode, so the value changes whenever ChangeGameMode switches modes;
    /// the base MultiplayerGameMode returns 5 seconds.
    /// </summary>
    public float TimeBeforeRespawn
    {
        get
        {
            return GetCurrentModeData().GetTimeBeforeRespaw();
        }
    }



    /// <summary>
    /// Handle of the running DelayedEndOfPvp coroutine, kept so OnStartLoadingAll can stop it.
    /// </summary>
    Coroutine endOfPVPRun;

    /// <summary>
    /// Assigned by DelayedEndOfPvp only after its waits finish, so until then it still holds the
    /// previous match's winners.
    /// </summary>
    public List<PvPBehavior.PlayerPVPData> winners;

    /// <summary>
    /// Built from PlayMaker's global variables in Start; ResetPlaymakerGlobalVariables applies
    /// these values back.
    /// </summary>
    FsmVariables initialVars;

    Coroutine endOfAdventureLevelRun;

    void OnEnable()
    {
        // Each mode behaviour left empty in the Inspector is looked up among child objects.
        // GetCurrentModeData and CutAllTimers use these fields without null checks.
        if (pvpBehavior == null)
        {
            pvpBehavior = GetComponentInChildren<PvPBehavior>();
        }
        if (captureTheFlagBehavior == null)
        {
            captureTheFlagBehavior = GetComponentInChildren<CaptureTheFlagBehavior>();
        }
        if (runnerBehavior == null)
        {
            runnerBehavior = GetComponentInChildren<RunnerBehavior>();
        }
        if (scoringModeBehavior == null)
        {
            scoringModeBehavior = GetComponentInChildren<ScoringModeBehavior>();
        }
        if (adventureBehavior == null)
        {
            adventureBehavior = GetComponentInChildren<AdventureBehavior>();
        }
        if (specialRules == null)
        {
            specialRules = GetComponentInChildren<SpecialRules>();
        }

        // Both loading messages go to the same handler, so an end-of-match sequence is stopped
        // however a new scene starts loading; OnDisable removes the same three listeners.
        EventManager.AddListener(CustomMessage.PlayerHitEnemy, OnPlayerHitEnemy);
        EventManager.AddListener(CustomMessage.StartLoadingAll, OnStartLoadingAll);
        EventManager.AddListener(CustomMessage.StartLoadingNewSceneFromMenu, OnStartLoadingAll);
    }

    void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.PlayerHitEnemy, OnPlayerHitEnemy);
        EventManager.RemoveListener(CustomMessage.StartLoadingAll, OnStartLoadingAll);
        EventManager.RemoveListener(CustomMessage.StartLoadingNewSceneFromMenu, OnStartLoadingAll);
    }

    void Update()
    {
        if (Application.isPlaying)
        {
            // comboInfos stays null until the first hit calls InitComboInfos, so nothing decays
            // before then.
            if (comboInfos != null)
            {
                for (int i = 0; i < comboInfos.Length; i++)
                {
                    UpdateComboMeter(comboInfos[i], i);
                }
            }
        }
    }

    void Start()
    {
        initialVars = new FsmVariables(FsmVariables.GlobalVariables);
        AnimToHashCode.Init();
    }




    /// <summary>
    /// Stops the timer coroutine of every mode behaviour, not only the active one.
    /// </summary>
    public void CutAllTimers()
    {
        adventureBehavior.CutTimer();
        pvpBehavior.CutTimer();
        captureTheFlagBehavior.CutTimer();
        runnerBehavior.CutTimer();
        scoringModeBehavior.CutTimer();
    }




    /// <summary>
    /// Only changed through SetNewGameMode.
    /// </summary>
    GameMode currentGameMode = GameMode.Adventure;



    public void ChangeGameMode(GameMode newGameMode, bool force = false)
    {
        // Offline, a request for the mode already active does nothing. Online, or with force, the
        // mode's changes are reverted and applied again even when the mode stays the same.
        if (newGameMode != currentGameMode
            || force || PlayerNetSpawner.isOnline)
        {
            // Order matters because GetCurrentModeData reads currentGameMode: the revert has to
            // reach the outgoing behaviour before the switch. Example: going from Adventure to PvP
            // calls adventureBehavior.RevertChanges, then sets PvP, then calls
            // pvpBehavior.ApplyChanges.
            RevertChangesFromGameMode();

            SetNewGameMode(newGameMode);
        }
    }

    private void RevertChangesFromGameMode()
    {
        GetCurrentModeData().RevertChanges();
    }

    private void SetNewGameMode(GameMode newGameMode)
    {
        currentGameMode = newGameMode;
        GetCurrentModeData().ApplyChanges();
    }

    public void InitGameMode()
    {
        // Collects the TextMesh of each object tagged PvpTimerHolder as an extra timer display,
        // dropping objects without one, before the active mode's Init starts its timer.
        PlayerUI.GetPlayerUI().additionnalPvpTimerHolder =

            (from obj
                     in GameObject.FindGameObjectsWithTag("PvpTimerHolder")
             select obj.GetComponent<TextMesh>()).Where(obj => obj != null).ToList();
        
        GetCurrentModeData().Init();

    }
    public MultiplayerGameMode GetCurrentModeData()
    {
        switch (currentGameMode)
        {
            case GameMode.Adventure:
                return adventureBehavior;
            case GameMode.PvP:
                return pvpBehavior;
            case GameMode.CaptureTheFlag:
                return captureTheFlagBehavior;
            case GameMode.Runner:
                return runnerBehavior;
            case GameMode.ScoringGame:
                return scoringModeBehavior;
            // Any value not listed falls back to the adventure behaviour.
            default:
                return adventureBehavior;
        }
    }

    public GameMode GetCurrentGameMode()
    {
        return currentGameMode;
    }

    public bool CanChangePlayerInCurrentGameMode()
    {
        return currentGameMode == GameMode.Adventure;
    }

    public bool IsPlayerUIDeterminedByPrefab()
    {
        return currentGameMode == GameMode.Adventure;
    }

    public bool CurrentGameModeAllowRespawn()
    {
        return currentGameMode == GameMode.PvP
            || currentGameMode == GameMode.CaptureTheFlag
            || currentGameMode == GameMode.ScoringGame;

    }

    /// <summary>
    /// Same modes as CurrentGameModeAllowRespawn plus Runner, so Runner uses PvP spawning while
    /// CurrentGameModeAllowRespawn is false for it.
    /// </summary>
    public bool CurrentGameModeImplyPvpSpawning()
    {
        return currentGameMode == GameMode.PvP
            || currentGameMode == GameMode.CaptureTheFlag
            || currentGameMode == GameMode.Runner
            || currentGameMode == GameMode.ScoringGame;

    }

    public bool CurrentGameModeAllowLifeBars()
    {
        return GetCurrentModeData().usePlayerLifeBars;
    }

    public bool CurrentGameModeImplyPvp()
    {
        return currentGameMode == GameMode.PvP
            || currentGameMode == GameMode.ScoringGame;
    }

    public bool CurrentGameModeImplyLifes()
    {
        return currentGameMode == GameMode.PvP;
    }

    public bool CurrentGameModeImplyScore()
    {
        return currentGameMode == GameMode.ScoringGame;
    }

    public bool CameraFollowOutOfCam()
    {
        return currentGameMode == GameMode.PvP
            || currentGameMode == GameMode.CaptureTheFlag
            || currentGameMode == GameMode.ScoringGame;
    }


    /// <summary>
    /// Returns false in every mode.
    /// </summary>
    public bool EveryOneHasInfiniteLife()
    {
        return false;
    }
    /// <summary>
    /// Sets off the end of a match. It spawns the mode's end-of-game UI if one is set, fires the
    /// end sound on the PvpSystem object and starts slow motion. It then starts DelayedEndOfPvp
    /// with slowMotionDuration as its wait time, and afterwards stops the active mode's timer
    /// coroutine.
    /// </summary>
    public void EndOfPvp(float slowMotionRatio, float slowMotionDuration, List<PvPBehavior.PlayerPVPData> winners)
    {
        if (GetCurrentModeData().uiEndOfGamePrefab)
        {
            Instantiate(GetCurrentModeData().uiEndOfGamePrefab, Vector3.zero, Quaternion.identity);
        }

        //play sound
        MasterAudio.FireCustomEvent(
            endOfPvpEventSound,
            SingletonNoEdit<PvpSystem>.singleton.gameObject,
            "endOfPvpEventSound"
            );

        TimeManager.SlowMotion(
            slowMotionRatio,
            slowMotionDuration
            );

        endOfPVPRun = StartCoroutine(
            DelayedEndOfPvp(
                winners,
                slowMotionDuration
                )
            );

        GetCurrentModeData().CutTimer();
        UnrulyAnalytics.OnPvpMatchEnd();

        if (PlayerNetSpawner.isOnline)
        {
            PhotonNetwork.ClearCacheSendMonoMessageTargets();
        }
    }



    /// <summary>
    /// Set to true once DelayedEndOfPvp reaches its fade phase, and back to false when loading
    /// starts. It is static, so it can be read without the instance.
    /// </summary>
    public static bool FadingEndOfPVP = false;

    /// <summary>
    /// Without stopping endOfPVPRun here, the coroutine would keep running while a new scene loads
    /// and would later hide the UI and unspawn players. Slow motion is also cancelled so the load
    /// runs at normal speed.
    /// </summary>
    public void OnStartLoadingAll(object obj = null)
    {
        FadingEndOfPVP = false;
        TimeManager.StopSlowMotion();
        if (endOfPVPRun != null)
        {
            StopCoroutine(endOfPVPRun);
        }
    }

    public IEnumerator DelayedEndOfPvp(
        List<PvPBehavior.PlayerPVPData> winners,
        float waitTime)
    {
        // Online, an open pause menu is closed first; pausing is then disabled in every case so
        // the end sequence cannot be paused.
        if (PlayerNetSpawner.isOnline && PlayerUI.IsPauseMenuShown)
        {
            PlayerUI.GetPlayerUI().EffectiveUnPausePlayerUI();
        }
        PlayerUI.GetPlayerUI().canPause = false;

        // The fade does not begin until the first players have spawned.
        while (!PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
        {
            yield return null;
        }

        FadingEndOfPVP = true;

        // Counts the wait down until what is left equals half the loading fade time, divided by
        // the current time scale. Example: a fade time of 1 at time scale 0.5 gives a limit of 1 ×
        // 2 × 0.5 = 1, so a wait of 3 counts down until about 1 second is left.
        while (waitTime > GlobalGameParam.singleton.loadingFadeTime
            * (1 / TimeManager.CurrentTimeScale) * 0.5f)
        {

            waitTime -= Time.deltaTime;
            yield return null;
        }


        // The UI is hidden and the optional camera fade starts while the remaining part of
        // waitTime still has to run.
        PlayerUI.GetPlayerUI().ActivatePvpTimer(false);
        PlayerUI.GetPlayerUI().ActivateAllPlayer(false);
        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(false);
        PlayerUI.GetPlayerUI().HideUI();
        if (fadeCameraAtEndOfPvp)
        {
            SingletonNoEdit<PlayerCamera>.singleton.FadeInCamera();
        }

        yield return new WaitForSeconds(waitTime);

        // Builds one rich-text colour segment per distinct winning team, coloured by the PvP team
        // colour. Example: winners on teams 1, 1 and 2 give "<color=#…> Team 1 <color=#…> Team 2
        // ".
        string winnerName = String.Empty;
        if (winners != null && winners.Count() > 0)
        {
            foreach (int item in winners.Select(
                (win) => win.team
                ).Distinct())
            {
                winnerName += "<color=#"
                + IColorHelper.ColorToHex(SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetColorOfTeam(item))
                + "> Team " + item + " ";
            }
        }

        this.winners = winners;

        PlayerUI.GetPlayerUI().EndOfPVP(winnerName);
        PlayerNetSpawner.canSpawnPlayer = false;
        PlayerNetSpawner.UnspawnAllPlayers();
        SingletonNoEdit<PlayerCamera>.singleton.ClearPlayerOffCamList();
    }


    [UnityEngine.Header("Sounds")]
    public string endOfPvpEventSound = "_Evt_PVP_Match_End";





    #region combo meter
    /// <summary>
    /// Combo state for one player, stored by player UI slot index in comboInfos.
    /// </summary>
    public class ComboInfo
    {
        /// <summary>
        /// Number of leading thresholds reached, recomputed by GetComboTresholdCount after each
        /// counted hit.
        /// </summary>
        public int unlockedComboThresholdCount;
        public int comboValue = 0;
        public float timeSinceLastHit;
        /// <summary>
        /// Copied from the attacker on each counted hit; GetMaxTimeCombo uses it to choose the
        /// decay time.
        /// </summary>
        public PlayerPrefabType playerType;
    }

    private ComboInfo[] comboInfos;
    /// <summary>
    /// Ensures the array is built only once. Its size is the length of PlayerUI's playerUIData at
    /// the first hit and is not changed later.
    /// </summary>
    private bool comboInitDone = false;
    public void InitComboInfos()
    {
        if (!comboInitDone)
        {
            comboInitDone = true;
            comboInfos = new ComboInfo[PlayerUI.GetPlayerUI().playerUIData.Length];
            for (int i = 0; i < comboInfos.Length; i++)
            {
                comboInfos[i] = new ComboInfo();
            }
        }
    }

    /// <summary>
    /// Returns int.MaxValue when combo data has not been built yet or the index is out of range.
    /// </summary>
    public int GetUnlockedComboThresholdCount(int playerPrefabIndex)
    {
        if (comboInfos == null
            || playerPrefabIndex < 0
            || playerPrefabIndex >= comboInfos.Length
            )
        {
            return int.MaxValue;
        }
        return playerPrefabIndex < 0 ? 0 : comboInfos[playerPrefabIndex].unlockedComboThresholdCount;
    }

    /// <summary>
    /// Negative indices are ignored. This reset grants no mana, unlike the timeout reset in
    /// UpdateComboMeter.
    /// </summary>
    public void ResetCombo(int playerPrefabIndex)
    {
        if (playerPrefabIndex >= 0)
        {
            ResetCombo(comboInfos[playerPrefabIndex], playerPrefabIndex);
        }
    }

    public ComboInfo[] GetComboInfo()
    {
        return comboInfos;
    }

    /// <summary>
    /// Handles a hit event. The hit must be a FightComponent.HitInfo whose attacker has a
    /// Custom2DController, and that attacker's UI slot must lie inside comboInfos.
    /// </summary>
    void OnPlayerHitEnemy(object obj)
    {
        {
            InitComboInfos();

            var hitInfo = obj as FightComponent.HitInfo;
            if (hitInfo != null)
            {
                var attackerController = hitInfo.attacker.GetComponent<Custom2DController>();
                // Hits by transformed attackers, or hits while the PlayerSubtype rule is active,
                // do not affect the combo.
                if (attackerController
                    && !attackerController.isTransformation
                    && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.PlayerSubtype)
                    )
                {
                    // While HitSomethingThisAttack is still false, the hit adds one to the combo.
                    // Otherwise the hit only restarts the decay timer and refreshes the meter, and
                    // the count stays the same.
                    if (!attackerController.Fight.HitSomethingThisAttack)
                    {
                        int index = attackerController.GetIdPlayerUI_ID();
                        if (index >= 0 && index < comboInfos.Length)
                        {
                            comboInfos[index].playerType = attackerController.GetPlayerPrefabType();
                            comboInfos[index].timeSinceLastHit = 0;
                            comboInfos[index].comboValue++;

                            // From 20 hits on, the achievement check runs again on every counted
                            // hit.
                            if (comboInfos[index].comboValue >= 20)
                            {
                                SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.Combo, attackerController);
                            }

                            PlayerUI.GetPlayerUI().UpdateComboMeterValue(index, comboInfos[index].comboValue, false, true);
                            comboInfos[index].unlockedComboThresholdCount = GetComboTresholdCount(comboInfos[index]);
                        }
                    }
                    else
                    {
                        int index = attackerController.GetIdPlayerUI_ID();
                        if (index >= 0 && index < comboInfos.Length)
                        {
                            comboInfos[index].timeSinceLastHit = 0;
                            PlayerUI.GetPlayerUI().UpdateComboMeterValue(index, comboInfos[index].comboValue, false, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts thresholds from the start of the array and stops at the first one above the combo, so
    /// thresholds must be in ascending order. Example: thresholds [5, 10, 20] with a combo of 12
    /// give 2.
    /// </summary>
    private int GetComboTresholdCount(ComboInfo comboInfo)
    {
        int res = 0;
        for (int i = 0; i < comboStepsThreshold.Length; i++)
        {
            if (comboStepsThreshold[i] <= comboInfo.comboValue)
            {
                res++;
            }
            else
            {
                break;
            }
        }
        return res;
    }

    /// <summary>
    /// Time only builds up while a combo is running. Once it goes past the character's limit, the
    /// combo is reset and its value is turned into mana.
    /// </summary>
    private void UpdateComboMeter(ComboInfo comboInfo, int index)
    {
        if (comboInfo != null && comboInfo.comboValue > 0)
        {
            comboInfo.timeSinceLastHit += Time.deltaTime;

            if (comboInfo.timeSinceLastHit > GetMaxTimeCombo(comboInfo.playerType))
            {
                ResetCombo(comboInfo, index, true);
            }
        }
    }

    /// <summary>
    /// Monkey, DragonGirl and any type not listed use the monkey ratio. Example: a base of 2.5
    /// seconds and kihongComboTimeRatio 1.2 give Kihong 3 seconds.
    /// </summary>
    private float GetMaxTimeCombo(PlayerPrefabType type)
    {
        switch (type)
        {
            case PlayerPrefabType.Monkey:
            case PlayerPrefabType.DragonGirl:
            default:
                return monkeyComboTimeRatio * maxTimeWithoutHitComboMeter;
            case PlayerPrefabType.Chifu:
                return shifuComboTimeRatio * maxTimeWithoutHitComboMeter;
            case PlayerPrefabType.Kihong:
                return kihongComboTimeRatio * maxTimeWithoutHitComboMeter;
            case PlayerPrefabType.SandMonk:
                return sandmonkComboTimeRatio * maxTimeWithoutHitComboMeter;
        }
    }


    /// <summary>
    /// Static, so it takes the combo and slot index as arguments. It clears the count, the timer
    /// and the unlocked steps, and updates the meter UI, passing getMana so the UI knows whether
    /// mana was earned.
    /// </summary>
    private static void ResetCombo(ComboInfo comboInfo, int index, bool getMana = false)
    {
        if (getMana)
        {
            // Mana is worked out before the combo is cleared and is cut down to a whole number.
            // Example: a combo of 7 at 1.5 mana per combo gives 10.
            int valf = (int)(comboInfo.comboValue* GlobalGameParam.singleton.comboMeterManaPerCombo);
            // The mana is given 0.5 seconds later through the singleton, using the value and index
            // captured now.
            MagicUtility.RunAfter(singleton, delegate { AddMana(index, valf); },0.5f);
        }
        comboInfo.comboValue = 0;
        comboInfo.timeSinceLastHit = 0;
        PlayerUI.GetPlayerUI().UpdateComboMeterValue(index, comboInfo.comboValue, getMana, false);

        comboInfo.unlockedComboThresholdCount = 0;
    }

    /// <summary>
    /// Looks up the spawned player whose UI slot matches the index at the time the delayed call
    /// runs. If no player matches, or the match is not a player, nothing is added.
    /// </summary>
    private static void AddMana(int index, int comboValue)
    {
        Custom2DController controller = null;
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerNetSpawner.SpawnedPlayers[i].GetIdPlayerUI_ID() == index)
            {
                controller = PlayerNetSpawner.SpawnedPlayers[i];
                break;
            }
        }

        if (controller && controller.GetIsPlayer())
        {
            controller.FightP.AddPowerUpPoint(comboValue);
        }
    }

    #endregion



    /// <summary>
    /// Depends on Start having filled initialVars.
    /// </summary>
    public static void ResetPlaymakerGlobalVariables()
    {
        FsmVariables.GlobalVariables.ApplyVariableValues(SingletonMagic<GlobalGameplayManager>.singleton.initialVars);
    }






    /// <summary>
    /// Base class for each mode behaviour. Init starts the timer coroutines, UpdateTimer calls
    /// EndOfTimer when time runs out, and ApplyChanges, RevertChanges and EndOfTimer are empty
    /// hooks for subclasses.
    /// </summary>
    public class MultiplayerGameMode : MonoBehaviour
    {
        [Header("MultiplayerGameMode")]
        public float multiplayerDezoomSpeed = 1f;
        public GameObject uiEndOfGamePrefab;
        public bool usePlayerLifeBars;


        [Tooltip("if set to < 0, no time limit")]
        public float maxOnlineGameDuration = 300;
        /// <summary>
        /// Offline time limit. At zero or below, Init hides the PvP timer.
        /// </summary>
        public float maxGameDuration = -1;
        public int bonusAppearanceRatio = 2;
        public int bonusAppearanceRatioOnline = 2;
        public bool useControlled = true;
        public bool useControlledOnline = true;

        [Header("DefaultOnlineValue")]
        public float defaultMaxOnlineGameDuration = 300;
        public int defaultBonusAppearanceRatioOnline = 2;
        public bool defaultUseControlledOnline = true;


        /// <summary>
        /// These two properties return the online value while PlayerNetSpawner.isOnline is set, and
        /// the offline value otherwise.
        /// </summary>
        public int BonusAppearanceRatio
        {
            get
            {
                return PlayerNetSpawner.isOnline
                    ? bonusAppearanceRatioOnline
                    : bonusAppearanceRatio;
            }
        }

        public bool UseControlled
        {
            get
            {
                return PlayerNetSpawner.isOnline
                    ? useControlledOnline
                    : useControlled;
            }
        }



        /// <summary>
        /// Stops only the coroutine started by Init, so EndOfTimer at its end is not reached.
        /// </summary>
        public virtual void CutTimer()
        {
            if (timerRoutine != null)
            {
                StopCoroutine(timerRoutine);
            }
        }

        /// <summary>
        /// Seconds counted by the timer coroutines. Init keeps this value when resuming an
        /// adventure checkpoint in the same level.
        /// </summary>
        protected float timeSinceStarted = 0;
        protected Coroutine timerRoutine;
        public virtual void EndOfTimer()
        {
        }

        public virtual float GetElapsedTime()
        {
            return Mathf.Clamp(maxGameDuration - timeSinceStarted, 0,1);
        }
        protected Coroutine onlineTimerCoroutine;
        /// <summary>
        /// Measures elapsed time as PhotonNetwork.time minus the room's gameStartTime property, so
        /// all clients count from the same start. The loop ends once maxOnlineGameDuration is
        /// reached.
        /// </summary>
        public virtual IEnumerator UpdateOnlineTimer()
        {
            bool networkTimeWrap = false;//true if one of the client has changed the SERVER_TIME limit
            bool wrapDone = false;//used to make the wrap happen once on a client
            double lastTime = 0;//time used to determine if the client changed the server limit time in the middle of the game
            double gameStartTime = 0;
            bool midGameWrap = false;//true if a client changed the server limit time during the game
            float timeSpentBeforeWrap = 0;

            while (timeSinceStarted < maxOnlineGameDuration)
            {
                if (PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
                {
                    

                    // Once running, a drop in network time is treated as a wrap. The time counted
                    // so far is kept, and counting continues from zero. Example: 100 seconds
                    // counted at the wrap and a network time of 3 give 103.
                    if (timeSinceStarted > 0)
                    {
                        if (!midGameWrap && lastTime > PhotonNetwork.time)
                        {
                            midGameWrap = true;
                            timeSpentBeforeWrap = timeSinceStarted;
                            gameStartTime = 0;
                        }

                        timeSinceStarted = (float)(PhotonNetwork.time - gameStartTime) + timeSpentBeforeWrap;
                        PlayerUI.GetPlayerUI().SetPvpTimer(Mathf.Max(0, maxOnlineGameDuration - timeSinceStarted));
                        lastTime = PhotonNetwork.time;
                    }
                    else if (PhotonNetwork.room.CustomProperties.ContainsKey(GlobalNetworkParam.instance.gameStartTime))
                    {
                        // While the elapsed time is still zero, this branch waits for the room to
                        // publish its start time.
                        gameStartTime = (double)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameStartTime];

                        // A start value above MAX_SERVER_TIME means the start was recorded past
                        // the clock limit. If the local clock is already more than 4 below it, the
                        // clock has wrapped, so MAX_SERVER_TIME is subtracted. Example: a start of
                        // MAX_SERVER_TIME + 5 and a time of 20 give a start of 5 and 15 seconds
                        // elapsed.
                        if (!networkTimeWrap && !wrapDone && (double)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameStartTime] > GlobalNetworkParam.instance.MAX_SERVER_TIME)
                        {
                            if (PhotonNetwork.time < (double)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameStartTime] - 4)
                            {
                                gameStartTime = (double)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameStartTime] - GlobalNetworkParam.instance.MAX_SERVER_TIME;
                            }
                            else
                            {
                                networkTimeWrap = true;
                            }
                        }

                        // If the clock had not wrapped yet, elapsed time is not set until it does;
                        // the start time is then moved back once, and wrapDone stops it happening
                        // again.
                        if (networkTimeWrap && !wrapDone && PhotonNetwork.time < (double)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameStartTime] - 4)
                        {
                            gameStartTime = ((double)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameStartTime]) - GlobalNetworkParam.instance.MAX_SERVER_TIME;
                            wrapDone = true;
                        }

                        // If the result is still zero or negative, this branch runs again next
                        // frame.
                        if (timeSinceStarted <= 0)
                        {
                            if (!networkTimeWrap || wrapDone)
                            {
                                timeSinceStarted = (float)(PhotonNetwork.time - gameStartTime);
                            }
                        }
                    }
                }

                yield return null;
            }
        }
        /// <summary>
        /// Runs for the life of one match. Non-adventure online modes use the network timer.
        /// Offline PvP counts only while PvpSystem reports the match started. Adventure counts
        /// until the level is finished. EndOfTimer follows in every case.
        /// </summary>
        public virtual IEnumerator UpdateTimer()
        {
            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() != GameMode.Adventure)
            {
                if (PlayerNetSpawner.isOnline)
                {
                    onlineTimerCoroutine = StartCoroutine(UpdateOnlineTimer());
                    yield return onlineTimerCoroutine;
                }
                else
                {
                    // With maxGameDuration at zero or below, this loop is skipped and EndOfTimer
                    // runs at once.
                    while (timeSinceStarted < maxGameDuration)
                    {
                        if (SingletonNoEdit<PvpSystem>.singleton
                            && SingletonNoEdit<PvpSystem>.singleton.pvpStarted)
                        {
                            timeSinceStarted += Time.deltaTime;
                            PlayerUI.GetPlayerUI().SetPvpTimer(Mathf.Max(0, maxGameDuration - timeSinceStarted));
                        }
                        yield return null;
                    }
                }
            }
            else
            {
                while (!SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.LevelFinished)
                {
                    // Adventure time only counts once the first players have spawned.
                    if ( PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
                    {
                        timeSinceStarted += Time.deltaTime;
                    }
                    yield return null;
                }
            }

            EndOfTimer();
        }
        public virtual void Init()
        {
            // Elapsed time is kept only when adventure resumes from a checkpoint other than 0 in
            // the same level as last time; in any other case it starts again at zero.
            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() != GameMode.Adventure
                || StatisticsManager.LastCheckpointID == 0
                || !StatisticsManager.IsSameLevelAsLast())
            {
                timeSinceStarted = 0;
            }

            // The PvP timer is shown only outside Adventure and only with a positive offline
            // limit.
            var usingTimer = maxGameDuration > 0 && !(SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GameMode.Adventure);

            // Stopping the old coroutines first keeps two timers from both advancing
            // timeSinceStarted after a second Init.
            if (timerRoutine != null)
            {
                StopCoroutine(timerRoutine);
            }
            if (onlineTimerCoroutine != null)
            {
                StopCoroutine(onlineTimerCoroutine);
            }
            timerRoutine = StartCoroutine(
                UpdateTimer()
                );

            PlayerUI.GetPlayerUI().ActivatePvpTimer(usingTimer);

            PlayerNetSpawner.ResetSpawningInfo();
        }
        public virtual void ApplyChanges()
        {
        }
        public virtual void RevertChanges()
        {
        }
        public virtual float GetTimeBeforeRespaw()
        {
            return 5f;
        }
    }

    public enum GameMode
    {
        Adventure,
        PvP,
        CaptureTheFlag,
        Runner,
        ScoringGame,
    }


    /// <summary>
    /// Moves every spawned player except null entries and exeptThis to go's position plus offset.
    /// Teleport effects are played around each move, and each player's ground state is refreshed
    /// afterwards.
    /// </summary>
    public static void TeleportAllPlayerTo(
        GameObject go,
        bool resetBehavior = false,
        GameObject exeptThis = null,
        Vector3 offset = new Vector3(),
        GameObject underWorldSoulPos = null)
    {
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerNetSpawner.SpawnedPlayers[i] == null
                || PlayerNetSpawner.SpawnedPlayers[i].gameObject == exeptThis
                )
            {
                continue;
            }
            if (PlayerNetSpawner.SpawnedPlayers[i])
            {
                // A UI icon is spawned at the old position, sent to the target and tinted with the
                // player's colour.
                GameObject fx = FxSpawner.SpawnFx(
                    GlobalParam.FxList.fxReferences.uiRespawnPlayerFx,
                    PlayerNetSpawner.SpawnedPlayers[i].transform.position,
                    new Quaternion(),
                    true
                    );

                if (fx)
                {
                    MoveToGame moveForIcon = fx.GetComponent<MoveToGame>();
                    moveForIcon.SetTarget(go.transform.position + offset);
                    moveForIcon.ChangeColor(PlayerUI.GetPlayerUI().GetColorOfPlayer(PlayerNetSpawner.SpawnedPlayers[i].playerIdInputs));
                }


                PlayerNetSpawner.SpawnedPlayers[i].GroundCheckComp.SafeClear();

                // In SoulMode, a player with a PlayerController has its soul moved, with an effect
                // before and after. The soul collider list is cleared before the move and checked
                // again after it.
                if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode)
                    && PlayerNetSpawner.SpawnedPlayers[i].PlayerController)
                {

                    var fxs = FxSpawner.SpawnFx(
                        SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer,
                        PlayerNetSpawner.SpawnedPlayers[i],
                        true
                        );

                    if (fxs)
                    {
                        IColorHelper.ApplyColorToGameObject(
                            PlayerUI.GetPlayerUI().GetColorOfPlayer(PlayerNetSpawner.SpawnedPlayers[i].playerIdInputs),
                            fxs,
                            true, true, false);
                    }


                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.underworldSoul.underSoulColList.Clear();
                    // With underWorldSoulPos, the first position comes from it and the second from
                    // go, both offset. Without it, the second position lies anchorDistance below
                    // the target.
                    if (underWorldSoulPos)
                    {
                        PlayerNetSpawner.SpawnedPlayers[i].PlayerController.TeleportSoulPlayerTo(
                           underWorldSoulPos.transform.position + offset,
                        go.transform.position + offset
                            );
                    }
                    else
                    {
                        PlayerNetSpawner.SpawnedPlayers[i].PlayerController.TeleportSoulPlayerTo(
                        go.transform.position + offset,
                        go.transform.position + offset - Vector3.up * UnderworldSoulParam.singleton.anchorDistance
                        );
                    }
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.underworldSoul.underSoulColList.ForceCheckColliders();

                    fxs = FxSpawner.SpawnFx(
                        SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer,
                        PlayerNetSpawner.SpawnedPlayers[i],
                        true
                        );

                    if (fxs)
                    {
                        IColorHelper.ApplyColorToGameObject(
                            PlayerUI.GetPlayerUI().GetColorOfPlayer(PlayerNetSpawner.SpawnedPlayers[i].playerIdInputs),
                            fxs,
                            true, true, false);
                    }
                }
                else
                {
                    // Other players are placed directly, with an effect spawned before and after
                    // the move.
                    var fxs = FxSpawner.SpawnFx(
                        SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer,
                        PlayerNetSpawner.SpawnedPlayers[i],
                        true
                        );

                    if (fxs)
                    {
                        IColorHelper.ApplyColorToGameObject(
                            PlayerUI.GetPlayerUI().GetColorOfPlayer(PlayerNetSpawner.SpawnedPlayers[i].playerIdInputs),
                            fxs,
                            true, true, false);
                    }

                    PlayerNetSpawner.SpawnedPlayers[i].SetTransformPosition(go.transform.position + offset);
                    fxs = FxSpawner.SpawnFx(
                        SingletonNoEdit<PlayerCamera>.singleton.onTeleportPlayer,
                        PlayerNetSpawner.SpawnedPlayers[i],
                        true
                        );

                    if (fxs)
                    {
                        IColorHelper.ApplyColorToGameObject(
                            PlayerUI.GetPlayerUI().GetColorOfPlayer(PlayerNetSpawner.SpawnedPlayers[i].playerIdInputs),
                            fxs,
                            true, true, false);
                    }

                }

                // Behaviour is reset when asked for, or when the player was grabbing a corner.
                if (resetBehavior
                    || PlayerNetSpawner.SpawnedPlayers[i].stateMachine.IsStateActive("GrabCorner")
                    )
                {
                    PlayerNetSpawner.SpawnedPlayers[i].ResetBehavior(false, true);
                }

                // Ground contacts from the old position are cleared before grounding is checked
                // again at the new position.
                PlayerNetSpawner.SpawnedPlayers[i].GroundCheckComp.SafeClear();
                PlayerNetSpawner.SpawnedPlayers[i].GroundCheckComp.CheckOnceGrounded();

            }
        }
    }
}
