/*
 * Runs a title screen's game-mode menu: it builds and wires buttons, opens sub-menus and
 * full-screen additional menus, and returns from them. Start may create demo level buttons and
 * hides the character animators. OnEnable subscribes InitAfterLoad to the end-of-loading event;
 * that handler waits for the studio logo, then resets the camera, starts the menu sound and turns
 * the animators back on. Each Load* method pauses music, sets inAdditionalMenu and opens a
 * PlayerUI menu with a callback that tells that menu it came from here. Each Back* method fades a
 * menu back in and ends in BackFromAddiotionalMenu, which clears the flag, resets the camera and
 * resumes music.
 */
using Magic.Helpers;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using Rewired;
using Rewired.Integration.UnityUI; using Magic;

public class GameModeMenu : MonoBehaviour
{
    [Header("General")]
    public bool DemoMode = false;

    /// <summary>
    /// InitMenu overwrites this with Application.platform except in the Windows editor, where the
    /// inspector value stays and picks the map list and button layout.
    /// </summary>
    public RuntimePlatform platform;

    public enum DisplayType
    {
        OnFirstMenu,
        AdventureSubMenu
    }
    /// <summary>
    /// InitMenu uses this to choose between InitSubMenuType and InitFirstMenuType.
    /// </summary>
    public DisplayType displayType = DisplayType.AdventureSubMenu;
    public string titleStartAnimState = "TitleStart";

    public Button AdventureButton;
    public Button AdventureDemoButton;
    /// <summary>
    /// Button i is labelled from SwitchMaps[i] or XboxOneMaps[i], so those arrays need at least as
    /// many entries as there are buttons.
    /// </summary>
    public Button[] MapSelectionButtons;
    public PlayMakerFSM menuFSM;
    public EngagementPrompt prompt;
    
    public GameObject gameModeMenuObject;

    [Space]
    public GameObject extraMenu;
    public GameObject mapSelectionMenu;
    public GameObject loadLevelButtonPrefab;
    
    [Space]
    public CameraTargetEditor cameraTarget;

    [Space]
    LoadSceneActivable loadSceneAct;
    public GameObject loadSceneComp;

    public GameObject titleUI;
    public GameObject userInfoUI;

    public LoadVideoAndPlayIfNeeded videoLauncher;

    [Header("Character Art")]
    public Animator[] characterAnimator;

    [Header("Confirmation Windows")]
    public GameObject confirmationWindowPrefab;
    /// <summary>
    /// Holds the most recent exit confirmation window so CancelQuitGame can unsubscribe from it.
    /// </summary>
    InGameConfirmWindow confirmWndComp;
    /// <summary>
    /// Cached in Start and made non-interactable while the exit confirmation is open; the Back*
    /// methods use their own local of the same name.
    /// </summary>
    CanvasGroup buttonCanvasGroup;
	/// <summary>
	/// inSubMenu is true while the extra menu is shown and lets Update handle cancel;
	/// inAdditionalMenu is true from a Load* call until a Back* call and blocks Update and further
	/// Load* calls.
	/// </summary>
	bool inSubMenu = false, inAdditionalMenu = false;

    [I2Term]
    public string confirmExitGameDescTerm;
    [I2Term]
    public string confirmExitGameTitleTerm;
    [I2Term]
    public string confirmExitGameYesButtonTerm;
    [I2Term]
    public string confirmExitGameNoButtonTerm;

    [Header("Sound")]
    public string onStartSound;
    public string onStopMusicSound = "Menu_Main_Music_Stop";
    public string onPauseMusicSound = "Menu_Main_Music_Mix_Off";
    public string onResumeMusicSound = "Menu_Main_Music_Mix_On";

    [I2Term]
    public string profilNotSignIn = "UIMessages/NoProfilSignIn";
    /// <summary>
    /// When false, cancel in the extra menu is ignored and inSubMenu stays true.
    /// </summary>
    public bool canGoBackFromSubMenu = true;

    /// <summary>
    /// Selection from the previous frame; setting it to null makes the next selection change
    /// silent, which is why it is cleared whenever the shown menu changes.
    /// </summary>
    GameObject lastSelectedButton;

    [Space]
    public UnityEvent startPvpMenuEvent;
    public enum BuildPlateform
    {
        PC,
        XboxOne,
        Switch
    }

    public void Start()
    {
        // In demo mode one LoadLevelButton is built per demo level under mapSelectionMenu; with
        // three levels they get sibling indices 0, 1 and 2, so they appear in list order ahead of
        // the existing children.
        if (GlobalSettingsInfo.singleton.demoMode)
        {
            MagicDebug.DebugLogError("Start demo mode : ");
            if (GlobalSettingsInfo.singleton.demoFirstLevel != null)
            {
                MagicDebug.DebugLogError("demo levels : " + GlobalSettingsInfo.singleton.demoFirstLevel.Count);
                int i = 0;
                foreach (var level in GlobalSettingsInfo.singleton.demoFirstLevel)
                {
                    GameObject loadLevelButtonInstance = Instantiate(loadLevelButtonPrefab, mapSelectionMenu.transform);

                    LoadLevelButton currentButton = loadLevelButtonInstance.GetComponent<LoadLevelButton>();
                    currentButton.toLoad = level.levelToLoad;
                    // Each button loads its level and disables this menu's game object.
                    currentButton.menuToDisable = this.gameObject;
                    // With useTerm the display name is an I2 term key resolved by Localize;
                    // otherwise it is shown as literal text.
                    if (level.useTerm)
                    {
                      loadLevelButtonInstance.GetComponentInChildren<Localize>().Term = level.displayName;
                    }
                    else
                    {
                      loadLevelButtonInstance.GetComponentInChildren<Text>().text = level.displayName;
                    }
                    loadLevelButtonInstance.transform.SetSiblingIndex(i);
                    i++;
                }
                AdventureDemoButton.gameObject.SetActive(true);
                AdventureButton.gameObject.SetActive(false);

                // set up the selection slider with new buttons
                Navigation tmpNavigation;
                // Navigation is a struct, so each neighbour's value is copied, changed and
                // assigned back; the neighbours of the hidden adventure button then point to the
                // demo button instead.
                if (AdventureButton.navigation.selectOnUp)
                {
                    tmpNavigation = AdventureButton.navigation.selectOnUp.navigation;
                    tmpNavigation.selectOnDown = AdventureDemoButton;
                    AdventureButton.navigation.selectOnUp.navigation = tmpNavigation;
                }
                if (AdventureButton.navigation.selectOnDown)
                {
                    tmpNavigation = AdventureButton.navigation.selectOnDown.navigation;
                    tmpNavigation.selectOnUp = AdventureDemoButton;
                    AdventureButton.navigation.selectOnDown.navigation = tmpNavigation;
                }
            }
        }

        if (DemoMode)
        {

            InitMenu();
        }

        // Cached for ExitGame and CancelQuitGame.
        buttonCanvasGroup = gameModeMenuObject.GetComponent<CanvasGroup>();

        // first inactive all animator to save performances
        foreach (Animator animator in characterAnimator)
        {
            if (animator != null && animator.gameObject != null)
            {
                animator.gameObject.SetActive(false);
            }
        }
        // Demo mode clears the normal saves each time this menu starts.
        if (GlobalSettingsInfo.singleton.demoMode)
        {
            // reset save normal
            SaveManager.ResetNormalSaves();
        }
    }

    /// <summary>
    /// The event argument is ignored; the work is deferred to a coroutine so it can wait across
    /// frames.
    /// </summary>
    public void InitAfterLoad(object obj)
    {
        StartCoroutine(EffectiveInit());
    }

    IEnumerator EffectiveInit()
    {
        // Waits one frame first, then keeps waiting while a ScenesLoader exists and its logo is
        // not done; with no ScenesLoader it continues at once.
        yield return null;
        while (ScenesLoader.singleton && !ScenesLoader.singleton.IsStudioLogoDone)
        {
            yield return null;
        }
        // The camera reset is skipped while an additional menu is open.
        if (!PlayerUI.GetPlayerUI().IsInAdditionalMenu)
        {
            ReinitCamera();
        }
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(onStartSound, transform);

        // Re-enables the animators hidden in Start and plays their Homescreen state.
        foreach (Animator animator in characterAnimator)
        {
            if (animator != null && animator.gameObject != null)
            {
                animator.gameObject.SetActive(true);
                animator.Play("Homescreen");
            }
        }
    }

    /// <summary>
    /// Zeros the local position and rotation of both camera offset handlers and the camera itself,
    /// then locks the camera at the world position of cameraTarget.
    /// </summary>
    private void ReinitCamera()
    {
        SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localPosition = Vector3.zero;
        SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localRotation = Quaternion.identity;
        SingletonNoEdit<PlayerCamera>.singleton.toolAndCineOffsetHandler.localPosition = Vector3.zero;
        SingletonNoEdit<PlayerCamera>.singleton.toolAndCineOffsetHandler.localRotation = Quaternion.identity;

        SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localPosition = Vector3.zero;
        SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localRotation = Quaternion.identity;
        SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(cameraTarget.transform.position, true);
    }

    public void OnEnable()
    {
        EventManager.AddListener(CustomMessage.EndOfLoading, InitAfterLoad);
    }

    /// <summary>
    /// Fires the music stop event and drops the listener added in OnEnable, so a disabled menu does
    /// not react to loading.
    /// </summary>
    public void OnDisable()
    {
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(onStopMusicSound, this.transform);
        EventManager.RemoveListener(CustomMessage.EndOfLoading, InitAfterLoad);
    }

    /// <summary>
    /// Requires loadSceneComp to carry a LoadSceneActivable.
    /// </summary>
    public void InitMenu()
    {
        if (Application.platform != RuntimePlatform.WindowsEditor)
        {
            platform = Application.platform;
        }
        loadSceneAct = loadSceneComp.GetComponent<LoadSceneActivable>();

        if (displayType == DisplayType.AdventureSubMenu)
        {
            InitSubMenuType();
        }
        else
        {
            InitFirstMenuType();
        }
    }

    /// <summary>
    /// Switch and Xbox One, or alwaysDemo on any platform, get the demo layout; otherwise the demo
    /// button is hidden and the adventure button stays.
    /// </summary>
    private void InitSubMenuType()
    {
        // adventure display so we need to differenciate between the platform
        switch (platform)
        {
            case RuntimePlatform.Switch:
            case RuntimePlatform.XboxOne:
                ToggleDemoLiteMenu();
                break;
            default:
                if (alwaysDemo)
                {
                    ToggleDemoLiteMenu();
                }
                else
                {
                    AdventureDemoButton.gameObject.SetActive(false);
                }
                break;
        }
    }

    /// <summary>
    /// Expects the adventure button to have both an up and a down neighbour, since both are read
    /// without checks.
    /// </summary>
    private void ToggleDemoLiteMenu()
    {
        AdventureDemoButton.gameObject.SetActive(true);
        AdventureButton.gameObject.SetActive(false);

        // set up the selection slider with new buttons
        Navigation tmpNavigation;
        tmpNavigation = AdventureButton.navigation.selectOnUp.navigation;
        tmpNavigation.selectOnDown = AdventureDemoButton;
        AdventureButton.navigation.selectOnUp.navigation = tmpNavigation;

        tmpNavigation = AdventureButton.navigation.selectOnDown.navigation;
        tmpNavigation.selectOnUp = AdventureDemoButton;
        AdventureButton.navigation.selectOnDown.navigation = tmpNavigation;

        UpdateMapButtonText();
        loadSceneAct.type = LoadType.MapFromMainMenu;
    }

    /// <summary>
    /// In the console or alwaysDemo case the map buttons are moved under this transform at indices
    /// 0 to n-1 and take the adventure button's place in the navigation chain.
    /// </summary>
    private void InitFirstMenuType()
    {
        AdventureDemoButton.gameObject.SetActive(false);
        if (platform == RuntimePlatform.Switch || platform == RuntimePlatform.XboxOne || alwaysDemo)
        {
            AdventureButton.gameObject.SetActive(false);
            
            for (int i = 0; i < MapSelectionButtons.Length; i++)
            {
                MapSelectionButtons[i].transform.SetParent(transform);
                MapSelectionButtons[i].transform.SetSiblingIndex(i);
            }
            
            
            Navigation tmpNavigation;
            // With buttons A, B and C, the item above the adventure button now goes down to A and
            // the item below goes up to C.
            tmpNavigation = AdventureButton.navigation.selectOnUp.navigation;
            tmpNavigation.selectOnDown = MapSelectionButtons[0];
            AdventureButton.navigation.selectOnUp.navigation = tmpNavigation;

            tmpNavigation = AdventureButton.navigation.selectOnDown.navigation;
            tmpNavigation.selectOnUp = MapSelectionButtons[MapSelectionButtons.Length - 1];
            AdventureButton.navigation.selectOnDown.navigation = tmpNavigation;

            // A goes up and C goes down to the adventure button's old neighbours, which are still
            // readable because the adventure button's own navigation was never changed.
            tmpNavigation = MapSelectionButtons[0].navigation;
            tmpNavigation.selectOnUp = AdventureButton.navigation.selectOnUp;
            MapSelectionButtons[0].navigation = tmpNavigation;
            tmpNavigation = MapSelectionButtons[MapSelectionButtons.Length - 1].navigation;
            tmpNavigation.selectOnDown = AdventureButton.navigation.selectOnDown;
            MapSelectionButtons[MapSelectionButtons.Length - 1].navigation = tmpNavigation;

            loadSceneAct.type = LoadType.MapFromMainMenu;
            UpdateMapButtonText();
        }
    }

    [Header("Demo Maps List")]
    public bool alwaysDemo = false;

    [System.Serializable]
    public struct MapToLoad
    {
        public string ButtonText;
        public Destination destination;
    }
    /// <summary>
    /// XboxOneMaps also serves Windows: for button text only with alwaysDemo, and in SetUpMapToLoad
    /// for the Windows player.
    /// </summary>
    public MapToLoad[] XboxOneMaps;
    public MapToLoad[] SwitchMaps;

    private void Update()
    {
        // While any additional menu or the options are up, nothing below runs: no cancel handling,
        // no selection sound and no debug shortcut.
        if (inAdditionalMenu || PlayerUI.GetPlayerUI().IsInAdditionalMenu || PlayerUI.GetPlayerUI().IsOptionsShown())
        {
            return;
        }

        if (inSubMenu)
        {
			// Cancel is read through whichever input module is active: with the Rewired module any
			// player's cancel button counts, with the standard module Unity's named input button.
			if (EventSystem.current.currentInputModule is RewiredStandaloneInputModule && ReInput.players.AllPlayers.AnyCustom(player => player.GetButtonDown(((RewiredStandaloneInputModule)EventSystem.current.currentInputModule).cancelButton)) ||
                EventSystem.current.currentInputModule is StandaloneInputModule && Input.GetButtonDown(((StandaloneInputModule)EventSystem.current.currentInputModule).cancelButton))
			{
                if (canGoBackFromSubMenu)
                {
					BackToGameMenuSelection();
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
                    inSubMenu = false;
					lastSelectedButton = null;
				}
            }
        }

        // Runs every frame outside additional menus, whether or not a sub-menu is open.
        UpdateSelectedSound();

        // shortcuts to reset saves
        if (Application.isEditor || Debug.isDebugBuild)
        {
            // In the editor or a development build, holding Select and pressing RightStickClick on
            // any player resets the normal saves.
            for (int i = 0; i< ReInput.players.AllPlayers.Count; i++)
            {
                var player = ReInput.players.AllPlayers[i];
                if (player.GetButtonDown("RightStickClick") && player.GetButton("Select"))
                {
                    SaveManager.ResetNormalSaves();
                }
            }
        }
    }

    /// <summary>
    /// Acts only when the options are shown, closing them and then unpausing the player UI.
    /// </summary>
    private void CloseOptionMenu()
    {
        MagicDebug.DebugLogError("user sign out and promp engagement done");
        if (PlayerUI.GetPlayerUI().IsOptionsShown())
        {
            PlayerUI.GetPlayerUI().OptionsButtonDone();
            PlayerUI.GetPlayerUI().EffectiveUnPausePlayerUI();
        }
    }

    public void DisplayAccountPicker()
    {
        MagicDebug.DebugLogError("game mode menu display account picker ");
    }

    /// <summary>
    /// Plays a switch sound when the selection changes from a non-null object: A to B or A to null
    /// plays it, null to A does not.
    /// </summary>
    private void UpdateSelectedSound()
    {
        if (lastSelectedButton != EventSystem.current.currentSelectedGameObject)
        {
            if (lastSelectedButton != null)
            {
                DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchMediumSoundEvent);
            }
            lastSelectedButton = EventSystem.current.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// On platforms other than the four listed, and on Windows without alwaysDemo, the button text
    /// is left unchanged.
    /// </summary>
    private void UpdateMapButtonText()
    {
        for (int i = 0; i < MapSelectionButtons.Length; i++)
        {
            switch (platform)
            {
                case RuntimePlatform.Switch:
                    MapSelectionButtons[i].GetComponentInChildren<Text>().text = SwitchMaps[i].ButtonText;
                    break;
                case RuntimePlatform.XboxOne:
                    MapSelectionButtons[i].GetComponentInChildren<Text>().text = XboxOneMaps[i].ButtonText;
                    break;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    if (alwaysDemo)
                    {
                        MapSelectionButtons[i].GetComponentInChildren<Text>().text = XboxOneMaps[i].ButtonText;
                    }
                    break;
            }
        }
    }

    public void GoToConventionMapSelection()
    {
        // Shows the map selection menu without changing inSubMenu.
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(mapSelectionMenu);
    }

    /// <summary>
    /// Sets inSubMenu so Update's cancel handling can return to the game-mode menu.
    /// </summary>
    public void GoToExtraMenu()
    {
        if (PlayerUI.GetPlayerUI().IsInAdditionalMenu)
        {
            return;
        }
        lastSelectedButton = null;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(extraMenu);
        inSubMenu = true;
    }

    public void BackToGameMenuSelection()
    {
        if (PlayerUI.GetPlayerUI().IsInAdditionalMenu)
        {
            return;
        }
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(gameModeMenuObject);
    }

    /// <summary>
    /// index selects the map entry; on Switch index 2 picks SwitchMaps[2].destination, and on
    /// platforms not listed, the Windows editor included, checkPointToLoad is not changed.
    /// </summary>
    public void SetUpMapToLoad(int index)
    {
        switch (platform)
        {
            case RuntimePlatform.Switch:
                loadSceneAct.checkPointToLoad = SwitchMaps[index].destination;
                break;
            case RuntimePlatform.XboxOne:
            case RuntimePlatform.WindowsPlayer:
                loadSceneAct.checkPointToLoad = XboxOneMaps[index].destination;
                break;
        }
    }

    /// <summary>
    /// Unlike the other Load* methods it has no early return; the platform save warning is only
    /// displayed and loading continues either way.
    /// </summary>
    public void LoadMapSelector()
    {
        PauseMenuMusic();

        if (PlatformManager.Current != null)
        {
            if (!PlatformManager.Current.IsStartOK())
                PlatformManager.Current.DisplaySaveWarning();
        }

        if (GlobalSettingsInfo.singleton.demoMode)
        {

            MagicDebug.DebugLog("mode demo on, loading : " + GlobalSettingsInfo.singleton.demoFirstLevel.Count);
            // Demo mode skips the selector and loads the first demo level, so the demo list must
            // not be empty here.
            CustomSceneManager.CompleteLoadScene(GlobalSettingsInfo.singleton.demoFirstLevel[0].levelToLoad, true);
        }
        else
        {
            if (userInfoUI)
            {
                userInfoUI.SetActive(false);
            }
            // The callback runs once the selector is loaded; the flag and selection are reset
            // right after the request.
            PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.MapSelector, true, false, false, InitMapSelectorWhenLoaded);
            inAdditionalMenu = true;
            lastSelectedButton = null;
        }
    }

    /// <summary>
    /// The current menu may be either selector type, so each cast is checked and only a match is
    /// told it was opened from the main menu.
    /// </summary>
    private void InitMapSelectorWhenLoaded()
    {
        MapSelector mapSel = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as MapSelector;
        if (mapSel != null)
        {
            mapSel.OpenMenuFrom = MapSelector.MenuSource.MainMenu;
            mapSel.MainMenuReference = this.gameObject;
        }
        AdventureMapSelection advMapsel = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as AdventureMapSelection;
        if (advMapsel != null)
        {
            advMapsel.OpenMenuFrom = AdventureMapSelection.MenuSource.MainMenu;
            advMapsel.MainMenuReference = this.gameObject;
        }
    }

    public void BackFromMapSelection()
    {
        // The game-mode menu is shown at alpha 0 and faded back in; returning here, not to the
        // extra menu, leaves inSubMenu unchanged.
        CanvasGroup buttonCanvasGroup = gameModeMenuObject.GetComponent<CanvasGroup>();
        buttonCanvasGroup.alpha = 0f;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(gameModeMenuObject);
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, buttonCanvasGroup, 1f, 0.5f);

        BackFromAddiotionalMenu();
    }

    public void LoadSkinSelector()
    {
        // Checks both this menu's flag and PlayerUI's, so a second request while any additional
        // menu is open does nothing.
        if (inAdditionalMenu || PlayerUI.GetPlayerUI().IsInAdditionalMenu)
        {
            return;
        }
        PauseMenuMusic();
        if (userInfoUI)
        {
            userInfoUI.SetActive(false);
        }

        inAdditionalMenu = true;
        lastSelectedButton = null;
        PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.SkinSelector, true, false, false, InitSkinSelectorWhenLoaded);
    }

    private void InitSkinSelectorWhenLoaded()
    {
        SkinSelectorUI skinSelec = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as SkinSelectorUI;
        if (skinSelec != null)
        {
            skinSelec.OpenMenuFrom = SkinSelectorUI.MenuSource.MainMenu;
            skinSelec.MainMenuReference = this.gameObject;
        }
    }

    /// <summary>
    /// Returns to the extra menu and sets inSubMenu again, so a later cancel goes back one more
    /// level to the game-mode menu.
    /// </summary>
    public void BackFromSkinSelection()
    {
        CanvasGroup buttonCanvasGroup = extraMenu.GetComponent<CanvasGroup>();
        buttonCanvasGroup.alpha = 0f;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(extraMenu);
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, buttonCanvasGroup, 1f, 0.5f);
        inSubMenu = true;

        BackFromAddiotionalMenu();
    }


    /// <summary>
    /// Same guard and sequence as LoadSkinSelector, opening the scroll viewer instead.
    /// </summary>
    public void LoadScrollViewer()
    {
        if (inAdditionalMenu || PlayerUI.GetPlayerUI().IsInAdditionalMenu)
        {
            return;
        }
        PauseMenuMusic();
        if (userInfoUI)
        {
            userInfoUI.SetActive(false);
        }

        inAdditionalMenu = true;
        lastSelectedButton = null;
        PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.ScrollViewer, true, true, false, InitScrollViewerWhenLoaded);
    }

    private void InitScrollViewerWhenLoaded()
    {
        ScrollViewerUI advMapsel = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as ScrollViewerUI;
        if (advMapsel != null)
        {
            advMapsel.OpenMenuFrom = ScrollViewerUI.MenuSource.MainMenu;
            advMapsel.MainMenuReference = this.gameObject;
        }
    }

    public void BackFromScrollViewer()
    {
        CanvasGroup buttonCanvasGroup = extraMenu.GetComponent<CanvasGroup>();
        buttonCanvasGroup.alpha = 0f;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(extraMenu);
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, buttonCanvasGroup, 1f, 0.5f);
        inSubMenu = true;

        BackFromAddiotionalMenu();
    }

    /// <summary>
    /// Same guard and sequence as LoadSkinSelector, opening the credits.
    /// </summary>
    public void LoadCredits()
    {
        if (inAdditionalMenu || PlayerUI.GetPlayerUI().IsInAdditionalMenu)
        {
            return;
        }
        PauseMenuMusic();
        if (userInfoUI)
        {
            userInfoUI.SetActive(false);
        }

        inAdditionalMenu = true;
        lastSelectedButton = null;
        PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.Credits, true, true, false, InitCreditsWhenLoaded);
    }

    private void InitCreditsWhenLoaded()
    {
        CreditsMenuUI credits = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as CreditsMenuUI;
        if (credits != null)
        {
            credits.OpenMenuFrom = CreditsMenuUI.MenuSource.MainMenu;
            credits.MainMenuReference = this.gameObject;
        }
    }

    public void BackFromCredits()
    {
        CanvasGroup buttonCanvasGroup = extraMenu.GetComponent<CanvasGroup>();
        buttonCanvasGroup.alpha = 0f;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(extraMenu);
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, buttonCanvasGroup, 1f, 0.5f);
        inSubMenu = true;

        BackFromAddiotionalMenu();
    }

    /// <summary>
    /// Has no early return; if the options are shown it returns to the last menu and resumes the
    /// game that OpenOptionMenu paused.
    /// </summary>
    public void OnStartPvpMenu()
    {
        startPvpMenuEvent?.Invoke();
        PauseMenuMusic();
        if (userInfoUI)
        {
            userInfoUI.SetActive(false);
        }
        // in case the options are showing we hide them
        if (PlayerUI.GetPlayerUI().IsOptionsShown())
        {
            PlayerUI.GetPlayerUI().menuManager.ShowLastMenu();
            PauseManager.ResumeGame(true);
        }
        // The current menu is hidden only when no additional menu was already open, so it is not
        // hidden twice.
        if (!inAdditionalMenu)
        {
            PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
        }
        inAdditionalMenu = true;
        lastSelectedButton = null;
    }

    public void LoadPVP()
    {
        OnStartPvpMenu();

        PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.PVP, true, false, false, InitPVPWhenLoaded);
    }

    /// <summary>
    /// In demo mode the PVP menu starts directly on map choice.
    /// </summary>
    private void InitPVPWhenLoaded()
    {
        Pvp_Menu pvpMenu = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as Pvp_Menu;
        if (pvpMenu != null)
        {
            pvpMenu.MainMenuReference = this.gameObject;
            pvpMenu.OpenMenuFrom = Pvp_Menu.MenuSource.MainMenu;
            if (GlobalSettingsInfo.singleton.demoMode)
            {
                pvpMenu.firstMenuToDisplay = Pvp_Menu.PVPmenuType.MapChoose;
            }
        }
    }

    public void BackFromPVP()
    {
        CanvasGroup buttonCanvasGroup = gameModeMenuObject.GetComponent<CanvasGroup>();
        buttonCanvasGroup.alpha = 0f;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(gameModeMenuObject);
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, buttonCanvasGroup, 1f, 0.5f);

        BackFromAddiotionalMenu();
    }

    /// <summary>
    /// Common tail of every Back* method, undoing what the Load* methods set: the flag, the music
    /// pause and the hidden user info.
    /// </summary>
    private void BackFromAddiotionalMenu()
    {
        inAdditionalMenu = false;
        lastSelectedButton = null;
        ReinitCamera();
        ResumeMenuMusic();
        // The title replays its start state and fades in from alpha 0 when it has an Animator or
        // CanvasGroup.
        if (titleUI != null)
        {
            Animator animTitle = titleUI.GetComponent<Animator>();
            if (animTitle != null)
            {
                animTitle.Play(titleStartAnimState);
            }
            CanvasGroup canvasGroup = titleUI.GetComponent<CanvasGroup>();
            if (canvasGroup)
            {
                canvasGroup.alpha = 0;
                MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 1f, 0.5f);
            }
        }
        // userInfoUI is optional, so it is checked here as where it is hidden.
        if (userInfoUI)
        {
            userInfoUI.SetActive(true);
        }
        // Sets the platform rich presence to Adventure each time the player returns.
        PlatformManager.Current.RichPresenceToDisplay(RichPresence.Adventure);
    }

    public void ExitGame()
    {
        // The window is created under this menu's parent; if creation fails, nothing else happens.
        confirmWndComp = InGameConfirmWindow.InstantiateConfirmWindow(confirmationWindowPrefab, transform.parent);
        if (confirmWndComp)
        {
            confirmWndComp.ConfirmAction += ConfirmQuitGame;
            confirmWndComp.CancelAction += CancelQuitGame;
            confirmWndComp.Init(confirmExitGameTitleTerm, confirmExitGameDescTerm, confirmExitGameYesButtonTerm, confirmExitGameNoButtonTerm);
            // Menu buttons stay non-interactable until CancelQuitGame.
            if (buttonCanvasGroup)
                buttonCanvasGroup.interactable = false;

            PauseMenuMusic();
        }
    }

    private void ConfirmQuitGame()
    {
        MagicDebug.QuitGame();
    }

    /// <summary>
    /// Re-enables the buttons, unsubscribes both handlers so a later ExitGame window starts clean,
    /// and resumes the music paused in ExitGame.
    /// </summary>
    private void CancelQuitGame()
    {
        if (buttonCanvasGroup)
            buttonCanvasGroup.interactable = true;

        confirmWndComp.ConfirmAction -= ConfirmQuitGame;
        confirmWndComp.CancelAction -= CancelQuitGame;
        ResumeMenuMusic();
    }

    /// <summary>
    /// Pauses the game before showing the options; OnStartPvpMenu resumes it if PVP is opened while
    /// the options are shown.
    /// </summary>
    public void OpenOptionMenu()
    {
        PauseManager.PauseGame();
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(PlayerUI.GetPlayerUI().optionMenu);
    }

    public void PauseMenuMusic()
    {
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(onPauseMusicSound, transform);
    }
    public void ResumeMenuMusic()
    {
        DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(onResumeMusicSound, transform);
    }
}
