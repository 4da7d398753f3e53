/*
 * Drives the scene's interface from one component that other code reaches through GetPlayerUI,
 * which Awake fills and OnDestroy clears. Each frame Update runs the delayed visibility refresh,
 * eases the player-info alpha toward its target and polls the Rewired players for start and
 * cancel, which lead into PauseUnPause and CancelInMenu. Pausing and unpausing come in pairs:
 * EffectivePausePlayerUI sets the static pause flag and pauses the game, hints and dialogs, and
 * EffectiveUnPausePlayerUI undoes each step before resuming and sending UnPauseUI. An additional
 * menu is loaded by a coroutine that hides the interface, and DisableAdditionalMenu shows it
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using I2.Loc;
using Magic.Helpers;
using Magic.Visual;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The in-game HUD and menu root, one per scene: the players' portraits and gauges, the pause and
/// option menus, the additional menus loaded from bundles, the loading screen, dialogs, hints, the
/// boss life bar, the saving indicator, the checkpoint and collectible info and the versus data.
/// The widgets are set in the scene, the controllers' icons made at start; each method shows,
/// hides or fills one of them.
/// </summary>
public class PlayerUI : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake, so with two PlayerUI objects the newer one wins; OnDestroy clears
    /// it only while it still points at the object being destroyed, so destroying an older copy
    /// leaves the newer one reachable.
    /// </summary>
    private static PlayerUI instance;
    /// <summary>
    /// Static so IsPauseMenuShown can be read without an instance; only the two Effective pause
    /// methods and OnDestroy write it.
    /// </summary>
    private static bool isPauseMenuShown;

    /// <summary>
    /// True while the pause menu (or a menu opened from it) is up.
    /// </summary>
    public static bool IsPauseMenuShown { get { return isPauseMenuShown; } }

    #region Scene references
    [Header("Root")]
    public GameObject interfaceGO;
    public Camera uiCamera;
    /// <summary>
    /// Update writes infoAlpha into it every frame; with no group assigned, the fade is still
    /// tracked but shown on nothing.
    /// </summary>
    public CanvasGroup playerInfoGroup;

    [Header("Players")]
    public PlayerUIData[] playerUIData;
    /// <summary>
    /// Indexed by hardware controller index; each entry gets its own icon instance in Start.
    /// </summary>
    public ControllerUIData[] controllerUIData;
    /// <summary>
    /// Picked by hardware index modulo the length, so with these four colours controller 4 reuses
    /// red and controller 5 reuses blue.
    /// </summary>
    public Color[] playerColors = new Color[] { Color.red, Color.blue, Color.green, Color.yellow };
    public GameObject playerArrowIconPrefab;
    public GameObject lifeGainFx;
    public GameObject powerUpGainFx;

    [Header("Menus")]
    public MenuManager menuManager;
    public GameObject pauseMenu;
    public GameObject optionMenu;
    public GameObject pauseBackground;
    public GameObject pauseCollectibleInfo;
    public Text pauseCollectibleText;
    public DirectArtSetting pauseArtSetting;
    public GameObject inputInfoMenu;
    public GameObject playerHelp;
    public Rewired.UI.ControlMapper.ControlMapper controlMapper;
    public AdditionalMenuData[] additionalMenus;

    [Header("Loading and saving")]
    public LoadingScreen loadingScreen;
    public GameObject savingIndicator;

    [Header("Dialogs and hints")]
    public StoryTextUI storyTextUI;
    public HintTextUI hintTextUI;
    public ContinueArrowUI continueArrowUI;

    [Header("Boss")]
    public BossLifeBarInfo bossLifeBar;
    public Color bossLifeBarColor = Color.red;
    public Color allyLifeBarColor = Color.green;
    public GameObject bossNamePanelPrefab;
    public GameObject levelNamePanelPrefab;
    public float levelNameDuration = 3f;

    [Header("Checkpoint and collectibles")]
    public GameObject checkpointInfo;
    public Image checkpointGauge;
    public Transform checkPointGaugeWorldPos;
    public Transform checkPointGaugeUIPos;
    public GameObject collectibleInfo;
    public Text collectibleInfoText;
    public GameObject scrollUnlock;
    public Transform moveToUIFxHolder;

    [Header("Versus")]
    public PVPData pvpData;

    [Header("Prefabs used by other components")]
    public GameObject UIButtonControl;
    public GameObject inputText;
    public GameObject inputTextUI;

    [Header("Sounds")]
    public string UI_PlayerInfo_Enter;
    public string UI_PlayerInfo_Enter_Solo;
    public string UI_PlayerInfo_Exit_Solo;
    public string UI_PlayerInfo_NotUsable;
    public string UI_PlayerInfo_Select;
    public string UI_PlayerInfo_Switch;
    public string buttonChangeMusic;
    #endregion

    #region State
    public bool canPause = true;
    public bool alwaysHideUI;
    public bool hideSave;
    public bool forcePlayerInfoVisibility;
    public bool bossLifeBarActivated;
    /// <summary>
    /// Seconds until the next PlayerUIUpdate; Update counts it down.
    /// </summary>
    public float nextTimePlayerUIUpdate;
    public float playerInfoFadeSpeed = 4f;
    /// <summary>
    /// Name panel (boss or level) shown now, null when none.
    /// </summary>
    public GameObject panelNameInstance;
    /// <summary>
    /// Called instead of the default cancel handling while a menu is open.
    /// </summary>
    public Action OverrideOnCancelInMenu;
    public List<TextMesh> additionnalPvpTimerHolder = new List<TextMesh>();

    private float infoAlpha = 1f;
    private float infoTargetAlpha = 1f;
    private bool uiHidden;
    /// <summary>
    /// Starts empty and is grown to controllerUIData's length by the first SetControllerIconIA;
    /// IsControllerIA treats any index past its end as a human player.
    /// </summary>
    private bool[] controllerIsIA = new bool[0];
    private AdditionalMenuUI currentAdditionalMenu;
    private bool additionalMenuClosable = true;
    /// <summary>
    /// Effects registered by AddMoveToUIFX; entries may already have been destroyed elsewhere, so
    /// each one is tested before use.
    /// </summary>
    private readonly List<GameObject> moveToUIFx = new List<GameObject>();
    #endregion

    public float InfoAlpha { get { return infoAlpha; } }

    /// <summary>
    /// Relies on Unity's object-to-bool conversion, so a menu that has been destroyed but not yet
    /// set to null already reads as false.
    /// </summary>
    public bool IsInAdditionalMenu { get { return currentAdditionalMenu; } }

    public AdditionalMenuUI GetCurrentAdditionalMenu { get { return currentAdditionalMenu; } }

    public static PlayerUI GetPlayerUI()
    {
        // Null before the first Awake and after the current instance is destroyed, so callers need
        // to check the result.
        return instance;
    }

    #region Unity messages
    void Awake()
    {
        instance = this;
        // Unassigned inspector arrays become empty ones, which lets Start, CleanAllPlayerUI and
        // the other loops run without a null test.
        if (controllerUIData == null)
        {
            controllerUIData = new ControllerUIData[0];
        }
        if (playerUIData == null)
        {
            playerUIData = new PlayerUIData[0];
        }
    }

    /// <summary>
    /// Each controller's icon, made from its prefab, hidden until its player is chosen.
    /// </summary>
    void Start()
    {
        foreach (ControllerUIData data in controllerUIData)
        {
            // Each icon starts as a child of this object; SetPlayerChoosed later moves it under
            // the portrait of the player its controller chose.
            data.playerIconInstance = Instantiate(data.livesPrefab, transform);
            data.playerIconInstance.SetActive(false);
        }
    }

    void OnEnable()
    {
        // Cinematics hide the whole interface while they play and show it again when they end;
        // OnDisable removes both listeners so a disabled UI gets no calls.
        EventManager.AddListener(CustomMessage.CinematicStart, HideUI);
        EventManager.AddListener(CustomMessage.CinematicEnd, ShowUI);
    }

    void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.CinematicStart, HideUI);
        EventManager.RemoveListener(CustomMessage.CinematicEnd, ShowUI);
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            // The static pause flag is reset together with the instance that could have set it, so
            // it does not carry over to the next one.
            isPauseMenuShown = false;
        }
    }

    void Update()
    {
        // A positive value arms a one-shot refresh: once the countdown crosses zero,
        // PlayerUIUpdate runs and itself sets the timer back to 0, so nothing fires again until a
        // new delay is written. Unscaled time keeps the countdown going while the game is paused.
        if (nextTimePlayerUIUpdate > 0)
        {
            nextTimePlayerUIUpdate -= Time.unscaledDeltaTime;
            if (nextTimePlayerUIUpdate <= 0)
            {
                PlayerUIUpdate();
            }
        }

        // MoveTowards moves by at most speed times delta per frame; at 4 per second a fade from 1
        // to 0 takes 0.25 s, and unscaled time lets it finish during a pause.
        infoAlpha = Mathf.MoveTowards(infoAlpha, infoTargetAlpha, playerInfoFadeSpeed * Time.unscaledDeltaTime);
        if (playerInfoGroup)
        {
            playerInfoGroup.alpha = infoAlpha;
        }

        ReadMenuInputs();
    }

    /// <summary>
    /// Start pauses or unpauses; cancel goes back in the menus, or to whoever overrides it.
    /// </summary>
    private void ReadMenuInputs()
    {
        // Polling waits until Rewired is initialised and its player list exists, so early frames
        // and scenes without Rewired only skip input.
        if (!ReInput.isReady || ReInput.players == null || ReInput.players.AllPlayers == null)
        {
            return;
        }
        IList<Player> players = ReInput.players.AllPlayers;
        // Only the first matching press in the frame is handled, and the return keeps a second
        // player's start from undoing the first one's pause in the same frame. Start is tested
        // before cancel, so a player pressing both gets only the start.
        for (int i = 0; i < players.Count; i++)
        {
            // CanPauseHere gates unpausing as well, so outside a game map, or while a loading
            // screen shows, start does nothing either way.
            if (players[i].GetButtonDown(RewiredActions.start) && CanPauseHere())
            {
                PauseUnPause();
                return;
            }
            // Cancel counts only while the pause flag is set, so during play it is left to other
            // code.
            if (isPauseMenuShown && players[i].GetButtonDown(RewiredActions.menuCancel))
            {
                CancelInMenu();
                return;
            }
        }
    }

    /// <summary>
    /// The start button pauses only in a game map, once its loading screen is gone.
    /// </summary>
    private bool CanPauseHere()
    {
        return CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap
            && (!loadingScreen || loadingScreen.isHiden);
    }

    private void CancelInMenu()
    {
        // An override set by an open menu takes every cancel. Otherwise cancel on the pause menu
        // itself resumes the game, and on any other menu it steps back with ShowLastMenu.
        if (OverrideOnCancelInMenu != null)
        {
            OverrideOnCancelInMenu();
        }
        else if (menuManager && menuManager.currentMenu == pauseMenu)
        {
            EffectiveUnPausePlayerUI();
        }
        else if (menuManager)
        {
            menuManager.ShowLastMenu();
        }
    }
    #endregion

    #region Show and hide
    /// <summary>
    /// The object parameter matches the EventManager listener signature, so this method serves both
    /// the cinematic events and direct calls.
    /// </summary>
    public void ShowUI(object obj = null)
    {
        uiHidden = false;
        // Force writes the active state even when it already matches, and the player-info fade is
        // left to run.
        PlayerUIUpdate(true, false);
    }

    public void HideUI(object obj = null)
    {
        uiHidden = true;
        PlayerUIUpdate(true, false);
    }

    /// <summary>
    /// Applies the visibility of the interface: hidden while HideUI or alwaysHideUI holds.
    /// </summary>
    public void PlayerUIUpdate(bool force = false, bool instant = false)
    {
        // Clearing the timer here makes a direct call cancel any refresh still pending in Update.
        nextTimePlayerUIUpdate = 0;
        // Without force the object is touched only on a mismatch: activeSelf equal to the hidden
        // flag means it is active while it should be hidden, or inactive while it should show.
        if (interfaceGO && (force || interfaceGO.activeSelf == (uiHidden || alwaysHideUI)))
        {
            interfaceGO.SetActive(!uiHidden && !alwaysHideUI);
        }
        // Instant snaps the player-info alpha to its target instead of letting Update fade it.
        if (instant)
        {
            infoAlpha = infoTargetAlpha;
        }
    }

    /// <summary>
    /// Fades the players' portraits and gauges in or out; forcePlayerInfoVisibility keeps them in.
    /// </summary>
    public void SetPlayerInfoVisibility(bool visible = true, bool instant = false)
    {
        // forcePlayerInfoVisibility overrides a hide request, so with it set the target stays 1
        // whatever visible says.
        infoTargetAlpha = visible || forcePlayerInfoVisibility ? 1f : 0f;
        if (instant)
        {
            infoAlpha = infoTargetAlpha;
        }
    }

    public void InitPlayerInfoPosition()
    {
        foreach (PlayerUIData data in playerUIData)
        {
            data.SetInitialHandlerPosition();
        }
    }

    public void InitSprites()
    {
        foreach (PlayerUIData data in playerUIData)
        {
            data.Init();
            if (data.portrait && data.portraitPicture)
            {
                data.portrait.sprite = data.portraitPicture;
            }
            // The default picture is kept as the last portrait even when no portrait Image exists,
            // so UpdateLastPortraitSprite has something to return to.
            data.lastSpritePortrait = data.portraitPicture;
            if (data.powerUp && data.powerUpPicture)
            {
                data.powerUp.sprite = data.powerUpPicture;
            }
        }
    }

    /// <summary>
    /// Back to the state of a level start: nobody chosen, full life, empty power, no icon.
    /// </summary>
    public void CleanAllPlayerUI()
    {
        for (int i = 0; i < playerUIData.Length; i++)
        {
            playerUIData[i].DoAction(PlayerUIData.PlayerUIData_Acion.NotChoosed);
            playerUIData[i].DoAction(PlayerUIData.PlayerUIData_Acion.NotDead);
            // The instant variant sets the life gauge without comparing against the old ratio, so
            // no damage flash plays during the reset.
            UpdateLifeBarInstant(1f, i, null);
            UpdatePowerUpBar(0f, i);
            NotFullManaFx(i);
            UpdateComboMeterValue(i, 0, true, false);
        }
        for (int i = 0; i < controllerUIData.Length; i++)
        {
            // Controller icons are only hidden, not destroyed, so the next choice can show them
            // again.
            RemovePlayerIcon(i);
        }
        // Effects destroyed elsewhere leave dead entries, so each one is tested before Destroy and
        // the list is emptied afterwards.
        foreach (GameObject fx in moveToUIFx)
        {
            if (fx)
            {
                Destroy(fx);
            }
        }
        moveToUIFx.Clear();
    }
    #endregion

    #region Players
    private bool IsValidPlayer(int id)
    {
        // Shared guard of every per-player method: a negative or out-of-range id, or an empty
        // slot, is ignored instead of throwing.
        return playerUIData != null && id >= 0 && id < playerUIData.Length && playerUIData[id] != null;
    }

    private bool IsValidController(int index)
    {
        return controllerUIData != null && index >= 0 && index < controllerUIData.Length && controllerUIData[index] != null;
    }

    public Color GetColorOfPlayer(int hardwareIndex)
    {
        // A negative index would stay negative under C#'s %, for example -1 % 4 is -1, so negative
        // indexes and an empty palette give white instead.
        if (playerColors == null || playerColors.Length == 0 || hardwareIndex < 0)
        {
            return Color.white;
        }
        return playerColors[hardwareIndex % playerColors.Length];
    }

    /// <summary>
    /// Writes "P1".."P4" in the colour of the player's controller.
    /// </summary>
    public static void SetColorAndTextOfPlayer(Text text, Custom2DController player)
    {
        if (!text || !player)
        {
            return;
        }
        // playerIdInputs is zero-based, so input 0 reads P1 and input 3 reads P4; without a
        // PlayerUI instance the text stays white.
        text.text = "P" + (player.playerIdInputs + 1);
        text.color = instance ? instance.GetColorOfPlayer(player.playerIdInputs) : Color.white;
    }

    public void ActivatePlayer(int id)
    {
        if (IsValidPlayer(id))
        {
            if (playerUIData[id].gameObjectHandler)
            {
                playerUIData[id].gameObjectHandler.SetActive(true);
            }
            if (playerUIData[id].PortraitAndGaugesHandler)
            {
                playerUIData[id].PortraitAndGaugesHandler.SetActive(true);
            }
        }
    }

    public void ActivatePlayerGraphicHandler(int id, bool active = true)
    {
        if (IsValidPlayer(id) && playerUIData[id].graphicHandler)
        {
            playerUIData[id].graphicHandler.SetActive(active);
        }
    }

    public void ActivateAllPlayer(bool active = true)
    {
        for (int i = 0; i < playerUIData.Length; i++)
        {
            ActivatePlayerGraphicHandler(i, active);
        }
    }

    /// <summary>
    /// Marks the portrait chosen (or free again) and puts the controller's icon beside it.
    /// </summary>
    public void SetPlayerChoosed(int id, bool choosed, int hardwareIndex)
    {
        if (!IsValidPlayer(id))
        {
            return;
        }
        playerUIData[id].DoAction(choosed ? PlayerUIData.PlayerUIData_Acion.Choosed : PlayerUIData.PlayerUIData_Acion.NotChoosed);
        if (IsValidController(hardwareIndex))
        {
            GameObject icon = controllerUIData[hardwareIndex].playerIconInstance;
            if (icon)
            {
                // The icon shows only for a chosen human player; unchoosing hides it but leaves it
                // under the last portrait until another choice moves it.
                icon.SetActive(choosed && !IsControllerIA(hardwareIndex));
                if (choosed && playerUIData[id].playerIconPos)
                {
                    // worldPositionStays false keeps the icon's local layout, and the zero local
                    // position then puts it on the portrait's icon anchor.
                    icon.transform.SetParent(playerUIData[id].playerIconPos, false);
                    icon.transform.localPosition = Vector3.zero;
                }
            }
        }
    }

    public bool GetPlayerChoosed(int id)
    {
        return IsValidPlayer(id) && playerUIData[id].choosed;
    }

    public void SetPlayerPreChoosed(int id, int hardwareIndex)
    {
        // A slot marked not selectable can't be pre-chosen; SetPlayerSelectable lifts that mark.
        if (IsValidPlayer(id) && playerUIData[id].selectable)
        {
            playerUIData[id].DoAction(PlayerUIData.PlayerUIData_Acion.PreChoosed);
        }
    }

    public bool GetPlayerPreChoosed(int id)
    {
        return IsValidPlayer(id) && playerUIData[id].prechoosed;
    }

    public void SetPlayerNotPreChoosed(int id, int hardwareIndex, bool playSound = true)
    {
        // Only a pre-chosen slot goes back to not chosen, so on a chosen or free slot this changes
        // nothing and plays no sound.
        if (IsValidPlayer(id) && playerUIData[id].prechoosed)
        {
            playerUIData[id].DoAction(PlayerUIData.PlayerUIData_Acion.NotChoosed);
            // The exit sound plays only when it is asked for and a MasterAudio event name is set.
            if (playSound && !string.IsNullOrEmpty(UI_PlayerInfo_Exit_Solo))
            {
                MasterAudio.FireCustomEventOnMasterAudio(UI_PlayerInfo_Exit_Solo);
            }
        }
    }

    public void SetPlayerNotSelectable(int id)
    {
        if (IsValidPlayer(id))
        {
            playerUIData[id].selectable = false;
            playerUIData[id].DoAction(PlayerUIData.PlayerUIData_Acion.NotSelectable);
        }
    }

    public void SetPlayerSelectable(int id)
    {
        if (IsValidPlayer(id))
        {
            playerUIData[id].selectable = true;
            // Making a slot selectable again also clears any chosen or pre-chosen state, because
            // it applies NotChoosed.
            playerUIData[id].DoAction(PlayerUIData.PlayerUIData_Acion.NotChoosed);
        }
    }

    public void SetAllPlayerSelectable()
    {
        for (int i = 0; i < playerUIData.Length; i++)
        {
            SetPlayerSelectable(i);
        }
    }

    public void SetPlayerDead(int id, bool dead)
    {
        if (IsValidPlayer(id))
        {
            playerUIData[id].DoAction(dead ? PlayerUIData.PlayerUIData_Acion.Dead : PlayerUIData.PlayerUIData_Acion.NotDead);
        }
    }

    /// <summary>
    /// The controller's icon shows for human players only.
    /// </summary>
    public void SetControllerIconIA(int hardwareIndex, bool isIA)
    {
        if (!IsValidController(hardwareIndex))
        {
            return;
        }
        if (controllerIsIA.Length < controllerUIData.Length)
        {
            // Resize keeps the flags already stored and fills the new slots with false, that is,
            // human.
            Array.Resize(ref controllerIsIA, controllerUIData.Length);
        }
        controllerIsIA[hardwareIndex] = isIA;
        if (controllerUIData[hardwareIndex].playerIconInstance)
        {
            // The icon changes at once even if no player has been chosen yet; SetPlayerChoosed
            // reads the stored flag again when a choice is made.
            controllerUIData[hardwareIndex].playerIconInstance.SetActive(!isIA);
        }
    }

    private bool IsControllerIA(int hardwareIndex)
    {
        // Indexes past the stored flags count as human; the only caller has already checked the
        // index with IsValidController, so it is never negative here.
        return hardwareIndex < controllerIsIA.Length && controllerIsIA[hardwareIndex];
    }

    public void RemovePlayerIcon(int hardwareIndex)
    {
        if (IsValidController(hardwareIndex) && controllerUIData[hardwareIndex].playerIconInstance)
        {
            controllerUIData[hardwareIndex].playerIconInstance.SetActive(false);
        }
    }

    /// <summary>
    /// An arrow to follow a player, in the colour of its controller; null without a prefab.
    /// </summary>
    public GameObject InstantiatePlayerArrowIcon(int hardwareIndex)
    {
        if (!playerArrowIconPrefab)
        {
            return null;
        }
        // The arrow is created at the scene root, not under the UI, and is not kept here, so the
        // caller places and removes it.
        GameObject arrow = Instantiate(playerArrowIconPrefab);
        IColorHelper.ApplyColorToGameObject(GetColorOfPlayer(hardwareIndex), arrow, true);
        return arrow;
    }

    public void UpdatePortraitSprite(Sprite sprite, int id, bool keepAsLast = true)
    {
        if (!IsValidPlayer(id))
        {
            return;
        }
        if (playerUIData[id].portrait)
        {
            playerUIData[id].portrait.sprite = sprite;
        }
        // With keepAsLast false a portrait is shown for now while the saved one stays for
        // UpdateLastPortraitSprite.
        if (keepAsLast)
        {
            playerUIData[id].lastSpritePortrait = sprite;
        }
    }

    /// <summary>
    /// Puts back the portrait kept by UpdatePortraitSprite (e.g. after controlling an enemy).
    /// </summary>
    public void UpdateLastPortraitSprite(int id)
    {
        if (IsValidPlayer(id) && playerUIData[id].portrait)
        {
            playerUIData[id].portrait.sprite = playerUIData[id].lastSpritePortrait;
        }
    }

    /// <summary>
    /// Sets the life gauge; a loss flashes the damage overlay.
    /// </summary>
    public void UpdateLifeBar(float ratio, int id, Custom2DController controller)
    {
        if (!IsValidPlayer(id))
        {
            return;
        }
        ratio = Mathf.Clamp01(ratio);
        // The comparison is made before the instant update overwrites lastLifeRatio, after
        // clamping: going from 0.8 to 0.5 flashes the damage overlay, while 0.5 to 0.8, equal
        // values, or 1.3 when already at 1 do not.
        bool loss = ratio < playerUIData[id].lastLifeRatio;
        UpdateLifeBarInstant(ratio, id, controller);
        if (loss)
        {
            playerUIData[id].SetActiveThenInativeLifeBarDamage();
        }
    }

    public void UpdateLifeBarInstant(float ratio, int id, Custom2DController controller)
    {
        if (!IsValidPlayer(id))
        {
            return;
        }
        ratio = Mathf.Clamp01(ratio);
        // The ratio is stored even without a gauge Image, so later loss checks in UpdateLifeBar
        // still compare against it.
        playerUIData[id].lastLifeRatio = ratio;
        if (playerUIData[id].lifeBarImg)
        {
            playerUIData[id].lifeBarImg.fillAmount = ratio;
        }
    }

    public void UpdatePowerUpBar(float ratio, int id)
    {
        if (IsValidPlayer(id) && playerUIData[id].powerUp)
        {
            playerUIData[id].powerUp.fillAmount = Mathf.Clamp01(ratio);
        }
    }

    public void EnablePowerUpBar(bool enable, int id)
    {
        if (IsValidPlayer(id) && playerUIData[id].powerUpBarHandler)
        {
            playerUIData[id].powerUpBarHandler.SetActive(enable);
        }
    }

    public void FullManaFx(int id)
    {
        SetManaFx(id, true);
    }

    public void NotFullManaFx(int id)
    {
        SetManaFx(id, false);
    }

    private void SetManaFx(int id, bool full)
    {
        if (!IsValidPlayer(id))
        {
            return;
        }
        PlayerUIData data = playerUIData[id];
        // The two directions use separate lists: an object enabled at full mana is disabled again
        // only if it also appears in the not-full lists.
        if (full)
        {
            PlayAll(data.particlesToEnableOnFullMana, true);
            SetAllActive(data.toEnableOnFullMana, true);
        }
        else
        {
            PlayAll(data.particlesToDisableOnNotFullMana, false);
            SetAllActive(data.toDisableOnNotFullMana, false);
        }
        // The full-mana input prompt follows the state both ways.
        if (data.fullManaInput)
        {
            data.fullManaInput.SetActive(full);
        }
    }

    private static void PlayAll(ParticleSystem[] particles, bool play)
    {
        if (particles == null)
        {
            return;
        }
        foreach (ParticleSystem particle in particles)
        {
            if (!particle)
            {
                continue;
            }
            if (play)
            {
                particle.Play();
            }
            else
            {
                particle.Stop();
            }
        }
    }

    private static void SetAllActive(Transform[] transforms, bool active)
    {
        if (transforms == null)
        {
            return;
        }
        foreach (Transform t in transforms)
        {
            if (t)
            {
                t.gameObject.SetActive(active);
            }
        }
    }

    public void PlayNoMana(int id)
    {
        if (IsValidPlayer(id))
        {
            playerUIData[id].DoAction(PlayerUIData.PlayerUIData_Acion.ShakeNoMana);
        }
    }

    public void LifeGain(int id)
    {
        if (IsValidPlayer(id) && lifeGainFx && playerUIData[id].lifeBarHandler)
        {
            // The effect becomes a child of the gauge and is kept in no list here, so nothing in
            // this component destroys it.
            Instantiate(lifeGainFx, playerUIData[id].lifeBarHandler.transform);
        }
    }

    public void PowerUpRessourceGain(int id)
    {
        if (IsValidPlayer(id) && powerUpGainFx && playerUIData[id].powerUpBarHandler)
        {
            Instantiate(powerUpGainFx, playerUIData[id].powerUpBarHandler.transform);
        }
    }

    /// <summary>
    /// Shows "x value" beside the portrait, or hides the meter.
    /// </summary>
    public void UpdateComboMeterValue(int id, int value, bool hide, bool playAnimation)
    {
        if (!IsValidPlayer(id) || !playerUIData[id].comboMeter)
        {
            return;
        }
        PlayerUIData data = playerUIData[id];
        data.comboMeter.text = "x" + value;
        // Zero or a negative value hides the meter even when hide is false; the text is still
        // written, and the animation plays only on a visible meter.
        data.comboMeterHidden = hide || value <= 0;
        data.comboMeter.gameObject.SetActive(!data.comboMeterHidden);
        if (playAnimation && !data.comboMeterHidden && data.comboMeterAnimation)
        {
            data.comboMeterAnimation.Play();
        }
    }

    public Transform GetPlayerPortraitWorldPos(int id)
    {
        return IsValidPlayer(id) ? playerUIData[id].portraitWorldPos : null;
    }

    public Transform GetPlayerPortraitUIPos(int id)
    {
        // Null when the slot has no portrait Image.
        return IsValidPlayer(id) && playerUIData[id].portrait ? playerUIData[id].portrait.transform : null;
    }

    public Transform GetScoreIconWorldPos(int id)
    {
        return IsValidPlayer(id) ? playerUIData[id].scoreIconWorldPos : null;
    }

    /// <summary>
    /// Keeps a "move to UI" effect under the UI so CleanAllPlayerUI can clear it.
    /// </summary>
    public void AddMoveToUIFX(GameObject fx)
    {
        if (!fx)
        {
            return;
        }
        if (moveToUIFxHolder)
        {
            // worldPositionStays true keeps the effect where it is on screen while moving it under
            // the holder.
            fx.transform.SetParent(moveToUIFxHolder, true);
        }
        // Dead entries are pruned on each add so the list does not grow with destroyed effects.
        moveToUIFx.RemoveAll(o => !o);
        moveToUIFx.Add(fx);
    }
    #endregion

    #region Pause and menus
    /// <summary>
    /// Pause when the game may pause, unpause when the pause menu is up.
    /// </summary>
    public void PauseUnPause()
    {
        // Unpausing needs no check, while pausing is refused when canPause is off or an additional
        // menu is open.
        if (isPauseMenuShown)
        {
            EffectiveUnPausePlayerUI();
        }
        else if (canPause && !IsInAdditionalMenu)
        {
            EffectivePausePlayerUI(false);
        }
    }

    /// <summary>
    /// Pauses the game and shows the pause menu over its background and art setting.
    /// </summary>
    public void EffectivePausePlayerUI(bool showCollectibleInfo, bool applyPauseArtSetting = true)
    {
        PauseManager.PauseGame();
        isPauseMenuShown = true;
        if (pauseBackground)
        {
            pauseBackground.SetActive(true);
        }
        if (pauseCollectibleInfo)
        {
            // The coin count is refreshed even when showCollectibleInfo keeps the panel hidden.
            pauseCollectibleInfo.SetActive(showCollectibleInfo);
            UpdatePauseCollectibleInfo();
        }
        if (pauseArtSetting)
        {
            // The pause art setting runs only when asked for; EffectiveUnPausePlayerUI removes its
            // effects and disables it again.
            pauseArtSetting.enabled = applyPauseArtSetting;
        }
        if (hintTextUI)
        {
            hintTextUI.PauseHint();
        }
        if (storyTextUI)
        {
            storyTextUI.PauseDialog();
        }
        if (menuManager && pauseMenu)
        {
            menuManager.ShowMenu(pauseMenu);
        }
    }

    /// <summary>
    /// Closes the menus, resumes the game and tells the listeners of UnPauseUI.
    /// </summary>
    public void EffectiveUnPausePlayerUI()
    {
        isPauseMenuShown = false;
        if (menuManager)
        {
            menuManager.HideCurrentMenu();
        }
        if (pauseBackground)
        {
            pauseBackground.SetActive(false);
        }
        if (pauseCollectibleInfo)
        {
            pauseCollectibleInfo.SetActive(false);
        }
        if (pauseArtSetting)
        {
            // Disabling the component is not left to undo its work: each art setting it holds is
            // removed from the ArtSettingManager first.
            foreach (ArtSetting artSetting in pauseArtSetting.directArtSetting)
            {
                SingletonMagic<ArtSettingManager>.singleton.RemoveEffectOfArtSetting(artSetting);
            }
            pauseArtSetting.enabled = false;
        }
        if (hintTextUI)
        {
            hintTextUI.UnPauseHint();
        }
        if (storyTextUI)
        {
            storyTextUI.UnPauseDialog();
        }
        // The resume comes after hints and dialogs are unpaused, and UnPauseUI is sent only after
        // the resume call.
        PauseManager.ResumeGame(true);
        EventManager.SendMessage(CustomMessage.UnPauseUI);
    }

    public bool IsOptionsShown()
    {
        // The option menu must be both the manager's current menu and active in the hierarchy, so
        // a current but hidden option menu does not count.
        return menuManager && optionMenu && menuManager.currentMenu == optionMenu && optionMenu.activeInHierarchy;
    }

    public void OptionsButtonDone()
    {
        if (IsOptionsShown())
        {
            menuManager.HideCurrentMenu();
        }
    }

    /// <summary>
    /// A menu button did its work: the menu it belongs to closes.
    /// </summary>
    public void GenericButtonDone()
    {
        if (menuManager)
        {
            menuManager.HideCurrentMenu();
        }
    }

    public void SelectMenu(GameObject menu)
    {
        if (menu && EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(menu);
        }
    }

    /// <summary>
    /// Opens the versus map choice.
    /// </summary>
    public void PVPChangeMapButtonDown(bool down)
    {
        // Only the press, with down true, opens the map choice; the release call does nothing.
        if (down && menuManager && pvpData != null && pvpData.pvp_LevelChoose)
        {
            menuManager.ShowMenu(pvpData.pvp_LevelChoose.gameObject);
        }
    }

    /// <summary>
    /// Loads the menu of this type from its bundle, opens it over the interface and calls
    /// onLoaded once GetCurrentAdditionalMenu returns it.
    /// </summary>
    public void EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType menuType, bool enableMenuGameObject, bool unblockCloseMenu, bool fadeOnExit, Action onLoaded = null)
    {
        StartCoroutine(LoadAdditionalMenu(menuType, enableMenuGameObject, unblockCloseMenu, fadeOnExit, onLoaded));
    }

    private IEnumerator LoadAdditionalMenu(AdditionalMenuData.AdditionalMenuType menuType, bool enableMenuGameObject, bool unblockCloseMenu, bool fadeOnExit, Action onLoaded)
    {
        AdditionalMenuData data = null;
        if (additionalMenus != null)
        {
            // The first entry of the requested type is used, and later duplicates are ignored.
            data = Array.Find(additionalMenus, menu => menu != null && menu.menuType == menuType);
        }
        if (data == null)
        {
            MagicDebug.DebugLogError("No additional menu of type " + menuType);
            yield break;
        }
        // A menu already open is destroyed at once, so at most one additional menu exists at a
        // time.
        if (currentAdditionalMenu)
        {
            Destroy(currentAdditionalMenu.gameObject);
            currentAdditionalMenu = null;
        }

        // One frame so the caller's own frame ends before the menu takes over.
        yield return null;

        // Loaded synchronously; a missing bundle or asset logs an error and ends the coroutine
        // with the interface untouched and onLoaded never called.
        AssetBundle bundle = AssetBundleCustomManager.LoadAssetBundle(data.assetbundletype, data.bundleName);
        GameObject prefab = bundle ? bundle.LoadAsset<GameObject>(data.objectName) : null;
        if (!prefab)
        {
            MagicDebug.DebugLogError("Cannot load additional menu " + data.objectName + " from " + data.bundleName);
            if (bundle)
            {
                bundle.Unload(false);
            }
            yield break;
        }
        GameObject menuObject = Instantiate(prefab, transform);
        // The copy keeps what it uses; the bundle is let go so that the menu can open again.
        bundle.Unload(false);
        // A prefab without AdditionalMenuUI is destroyed again, and currentAdditionalMenu stays
        // null because GetComponent found nothing.
        currentAdditionalMenu = menuObject.GetComponent<AdditionalMenuUI>();
        if (!currentAdditionalMenu)
        {
            MagicDebug.DebugLogError(data.objectName + " has no AdditionalMenuUI");
            Destroy(menuObject);
            yield break;
        }
        // DisableAdditionalMenu sets this back to true when the menu goes.
        additionalMenuClosable = unblockCloseMenu;
        currentAdditionalMenu.FadeOnExit = fadeOnExit;
        if (currentAdditionalMenu.menuGameObject)
        {
            currentAdditionalMenu.menuGameObject.SetActive(enableMenuGameObject);
        }
        // The interface is hidden before onLoaded and Init run, and DisableAdditionalMenu shows it
        // again.
        HideUI();
        // The callers' callbacks set what Init reads (e.g. the map selector's OpenMenuFrom).
        if (onLoaded != null)
        {
            onLoaded();
        }
        currentAdditionalMenu.Init();
    }

    public void ExitCurrentAdditionalMenu()
    {
        if (currentAdditionalMenu)
        {
            currentAdditionalMenu.Exit();
        }
    }

    /// <summary>
    /// Called by the menu once it has exited: it goes, and the interface comes back.
    /// </summary>
    public void DisableAdditionalMenu(bool fade)
    {
        if (currentAdditionalMenu)
        {
            // With fade the object stays 0.5 s so its exit can play, but the field is cleared at
            // once, so IsInAdditionalMenu turns false and another menu can load while the old one
            // fades.
            Destroy(currentAdditionalMenu.gameObject, fade ? 0.5f : 0f);
            currentAdditionalMenu = null;
        }
        additionalMenuClosable = true;
        ShowUI();
    }
    #endregion

    #region Loading and saving
    public void ChangeLoadingScreen(LoadingScreen.ChangeLoadingScreenParam param)
    {
        if (loadingScreen)
        {
            loadingScreen.SetNewLoadingScreenParam(param);
        }
    }

    public void OverrideNextLoading()
    {
        if (loadingScreen)
        {
            loadingScreen.OverrideNextLoading();
        }
    }

    /// <summary>
    /// True shows the loading screen (StartLoadingAll calls it with true as a load begins).
    /// </summary>
    public void HideOrShowLoadingScreen(bool show)
    {
        if (!loadingScreen)
        {
            return;
        }
        if (show)
        {
            loadingScreen.Show();
        }
        else
        {
            loadingScreen.Hide();
        }
    }

    public void StartSavingUI()
    {
        // hideSave blocks only the showing, so EndSavingUI still turns the indicator off.
        if (savingIndicator && !hideSave)
        {
            savingIndicator.SetActive(true);
        }
    }

    public void EndSavingUI()
    {
        if (savingIndicator)
        {
            savingIndicator.SetActive(false);
        }
    }
    #endregion

    #region Dialogs, hints and names
    public void SetNewDialog(DialogData[] dialogs, bool needConfirmation, float duration, Transform target, bool unpause, GameObject cutscene)
    {
        if (!storyTextUI)
        {
            return;
        }
        storyTextUI.gameObject.SetActive(true);
        storyTextUI.Init(dialogs, needConfirmation, duration, target, unpause, cutscene);
    }

    public bool DialogActive()
    {
        return storyTextUI && storyTextUI.DialogInProgress;
    }

    public void EndOfDialog()
    {
        if (storyTextUI)
        {
            storyTextUI.StopDialog();
        }
    }

    /// <summary>
    /// Shows the hint of this name from the hint list; a duration of 0 keeps it until removed.
    /// </summary>
    public void ApplyHint(string hintID, float duration = 0f)
    {
        // An empty id, a missing hint list or an unknown id shows nothing, and only the unknown id
        // logs a warning.
        if (!hintTextUI || string.IsNullOrEmpty(hintID) || GlobalParam.HintList == null)
        {
            return;
        }
        Hint hint = GlobalParam.HintList.GetHint(hintID);
        if (hint == null)
        {
            MagicDebug.DebugLogWarning("Unknown hint " + hintID);
            return;
        }
        hintTextUI.gameObject.SetActive(true);
        hintTextUI.ApplyHint(hint, duration);
    }

    public bool HintActive()
    {
        return hintTextUI && hintTextUI.HintInProgress;
    }

    /// <summary>
    /// Removes the hint shown, or only the hint of this name.
    /// </summary>
    public void RemoveHint(string hintID = null)
    {
        if (!hintTextUI)
        {
            return;
        }
        // A null id removes whatever hint is showing; a named call removes it only if that name
        // was the last hint applied, so a call about an older hint leaves a newer one on screen.
        if (hintID == null || (hintTextUI.lastHint != null && hintTextUI.lastHint.Name == hintID))
        {
            hintTextUI.RemoveHint();
        }
    }

    public void DisplayContinueArrow(ContinueArrowUI.arrowDirection direction, float offset)
    {
        if (continueArrowUI)
        {
            continueArrowUI.DisplayContinueArrow(direction, offset);
        }
    }

    public void HideContinueArrow(bool forceHide = false)
    {
        if (continueArrowUI)
        {
            continueArrowUI.HideContinueArrow(forceHide);
        }
    }

    /// <summary>
    /// Shows the boss's name and description (localization terms) for remainTime seconds.
    /// </summary>
    public void SetBossName(string nameTerm, string descriptionTerm, float remainTime)
    {
        ShowNamePanel(bossNamePanelPrefab, remainTime, nameTerm, descriptionTerm);
    }

    /// <summary>
    /// Shows the in-game name (a localization term) of the level being played, from its descriptor.
    /// </summary>
    public void DisplayLevelName(bool display)
    {
        // Hiding destroys whichever name panel is up, boss or level, since both share
        // panelNameInstance.
        if (!display)
        {
            if (panelNameInstance)
            {
                Destroy(panelNameInstance);
            }
            return;
        }
        GlobalGameplayManager manager = SingletonMagic<GlobalGameplayManager>.singleton;
        // With no manager, no adventure behaviour or no current level descriptor, nothing is
        // shown.
        LevelDescriptor level = manager && manager.adventureBehavior ? manager.adventureBehavior.CurrentLevelDescriptor : null;
        if (level)
        {
            ShowNamePanel(levelNamePanelPrefab, levelNameDuration, level.inGameLevelName);
        }
    }

    private void ShowNamePanel(GameObject prefab, float duration, params string[] terms)
    {
        // A new panel replaces the one on screen.
        if (panelNameInstance)
        {
            Destroy(panelNameInstance);
        }
        if (!prefab)
        {
            return;
        }
        panelNameInstance = Instantiate(prefab, transform);
        Localize[] localizes = panelNameInstance.GetComponentsInChildren<Localize>(true);
        // Terms go to the Localize components in hierarchy order, inactive ones included; extra
        // components keep their own term and extra terms are dropped. The boss panel passes name
        // then description, the level panel only its name.
        for (int i = 0; i < localizes.Length && i < terms.Length; i++)
        {
            localizes[i].SetTerm(terms[i]);
        }
        // The delayed Destroy removes the panel after duration seconds, after which
        // panelNameInstance reads as null through Unity's object comparison.
        Destroy(panelNameInstance, duration);
    }
    #endregion

    #region Boss life bar
    public void ActivateBossLifeBar(bool activate, BossLifeBarInfo.BossLifeBarColorType colorType = BossLifeBarInfo.BossLifeBarColorType.Boss)
    {
        // The flag is stored even when no life bar is assigned.
        bossLifeBarActivated = activate;
        if (bossLifeBar == null)
        {
            return;
        }
        if (bossLifeBar.handler)
        {
            bossLifeBar.handler.SetActive(activate);
        }
        if (activate && bossLifeBar.colorChange)
        {
            // The colour is picked only on activation: Ally gives allyLifeBarColor, and any other
            // type the boss colour.
            bossLifeBar.colorChange.color = colorType == BossLifeBarInfo.BossLifeBarColorType.Ally ? allyLifeBarColor : bossLifeBarColor;
        }
        if (activate)
        {
            // Each activation starts the bar full.
            UpdateBossLifeBar(1f);
        }
    }

    public void UpdateBossLifeBar(float ratio)
    {
        if (bossLifeBar != null && bossLifeBar.lifeTransform)
        {
            Vector3 scale = bossLifeBar.lifeTransform.localScale;
            // Only the x scale carries the ratio, clamped so 1.4 shows full and -0.2 shows empty.
            bossLifeBar.lifeTransform.localScale = new Vector3(Mathf.Clamp01(ratio), scale.y, scale.z);
        }
    }

    public void ForceNoBossLifeBar()
    {
        ActivateBossLifeBar(false);
    }
    #endregion

    #region Checkpoint and collectibles
    public void SetCheckpointInfoVisibility(bool visible, bool instant = false)
    {
        if (checkpointInfo)
        {
            checkpointInfo.SetActive(visible);
        }
    }

    /// <summary>
    /// The checkpoint gauge shakes: the checkpoint can't be used now.
    /// </summary>
    public void SetCheckpointNotUsable()
    {
        SetCheckpointInfoVisibility(true);
        if (checkpointGauge)
        {
            ObjectCurveMover.MoveObject(checkpointGauge.transform, 0.5f, 10, false);
        }
    }

    public void UpdateCheckpointGauge(float ratio)
    {
        if (checkpointGauge)
        {
            checkpointGauge.fillAmount = Mathf.Clamp01(ratio);
        }
    }

    public Transform GetCheckPointGaugeWorldPos()
    {
        return checkPointGaugeWorldPos;
    }

    public Transform GetCheckPointGaugeUIPos()
    {
        // Without a dedicated UI anchor the gauge's own transform is used, and null when neither
        // is set.
        return checkPointGaugeUIPos ? checkPointGaugeUIPos : (checkpointGauge ? checkpointGauge.transform : null);
    }

    public void SetCollectibleInfoVisibility(bool visible, bool instant)
    {
        if (collectibleInfo)
        {
            collectibleInfo.SetActive(visible);
        }
        // The count is refreshed whether the panel is shown or hidden.
        UpdateCollectibleInfoText();
    }

    /// <summary>
    /// Coins collected in this map.
    /// </summary>
    public void UpdateCollectibleInfoText()
    {
        if (collectibleInfoText)
        {
            collectibleInfoText.text = CollectedCoins().ToString();
        }
    }

    public void UpdatePauseCollectibleInfo()
    {
        if (pauseCollectibleText)
        {
            pauseCollectibleText.text = CollectedCoins().ToString();
        }
    }

    private static int CollectedCoins()
    {
        GlobalGameplayManager manager = SingletonMagic<GlobalGameplayManager>.singleton;
        // Gives 0 when there is no manager or no adventure behaviour.
        return manager && manager.adventureBehavior ? manager.adventureBehavior.MapCollectedCoin : 0;
    }

    public void DisplayScrollUnlock()
    {
        if (scrollUnlock)
        {
            scrollUnlock.SetActive(true);
        }
    }

    public void RemoveScrollUnlock()
    {
        if (scrollUnlock)
        {
            scrollUnlock.SetActive(false);
        }
    }
    #endregion

    #region Versus
    public void ActivatePvpTimer(bool activate)
    {
        if (pvpData != null && pvpData.pvp_Timer)
        {
            // The main timer needs both activate and pvpTimerInUI, while the extra holders follow
            // activate alone.
            pvpData.pvp_Timer.gameObject.SetActive(activate && pvpData.pvpTimerInUI);
        }
        foreach (TextMesh holder in additionnalPvpTimerHolder)
        {
            if (holder)
            {
                holder.gameObject.SetActive(activate);
            }
        }
    }

    /// <summary>
    /// Writes the time left as m:ss.
    /// </summary>
    public void SetPvpTimer(float secondsLeft)
    {
        // Rounding up keeps 0:00 from showing before time runs out: 59.2 s becomes 60 and reads
        // 1:00, 0.4 s reads 0:01, and negative time reads 0:00. Minutes are not padded, so 605 s
        // reads 10:05.
        int seconds = Mathf.CeilToInt(Mathf.Max(0, secondsLeft));
        string text = (seconds / 60) + ":" + (seconds % 60).ToString("00");
        if (pvpData != null && pvpData.pvp_Timer)
        {
            pvpData.pvp_Timer.text = text;
        }
        foreach (TextMesh holder in additionnalPvpTimerHolder)
        {
            if (holder)
            {
                holder.text = text;
            }
        }
    }

    /// <summary>
    /// Names the winners and shows the end-of-match screen: the versus end menu (Pvp_EndMenu, which
    /// reads GlobalGameplayManager.winners) when one is listed, otherwise the results panel.
    /// </summary>
    public void EndOfPVP(string winnerName)
    {
        if (pvpData == null)
        {
            return;
        }
        if (pvpData.pvp_WinnerName)
        {
            pvpData.pvp_WinnerName.text = winnerName;
        }
        // A PVPEnd entry takes precedence: it opens with its menu object enabled, closing blocked
        // and no exit fade, and the end panels below are skipped.
        if (additionalMenus != null && Array.Exists(additionalMenus, menu => menu != null && menu.menuType == AdditionalMenuData.AdditionalMenuType.PVPEnd))
        {
            EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.PVPEnd, true, false, false);
            return;
        }
        // Online matches use the online panel when one is assigned, and otherwise the common one.
        GameObject endScreen = PlayerNetSpawner.isOnline && pvpData.pvp_EndOfGameOnline ? pvpData.pvp_EndOfGameOnline : pvpData.pvp_EndOfGame;
        if (endScreen && menuManager)
        {
            menuManager.ShowMenu(endScreen);
        }
    }
    #endregion
}
