/*
 * Drives the PvP menu flow: Init opens the first screen chosen by firstMenuToDisplay, handles the
 * camera fade and registers the chooser components in PlayerUI's pvpData, and Exit turns the
 * unscaled-time shadow animation back off. Leaving runs through a coroutine that fades the menu,
 * waits two loading fade times in real time, calls Exit, then returns to the main menu either in
 * place or by scene load, depending on OpenMenuFrom. Opening the options submenu disables a
 * caller's CanvasGroup and remembers the selected control, and DesactivatePvpOptionMenu restores
 * both. Map loading and the begin-fight panel also run as coroutines; the panel's prefab comes
 * from an asset bundle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Magic;
using Magic.Helpers;
using Magic.Visual;

public class Pvp_Menu : AdditionalMenuUI
{
    public enum MenuSource
    {
        MainMenu,
        FinishLevel,
        PauseMenu
    }

    /// <summary>
    /// Init handles MapChoose, PlayerChoose, JoinOnline and PlayTogether and sends any other value
    /// to its default branch. Activate_PVP_LevelModeChoose handles only MapChoose, PlayerChoose,
    /// OnlineLobby and ReturnFromPlayerChooserSwitch and does nothing for the rest.
    /// </summary>
    public enum PVPmenuType
    {
        LocalOrOnline,
        MapChoose,
        PlayerChoose,
        JoinOnline,
        PlayTogether,
        OnlineLobby,
        ReturnFromPlayerChooserSwitch
    }

    #region FAP_VAR
    /// <summary>
    /// Set to true when the menu starts leaving or starts loading a map, and never reset to false
    /// in this class. Other code reads it through MenuDisable.
    /// </summary>
    private bool menuDisable = false;

    public bool MenuDisable
    {
        get { return menuDisable; }
    }

    public GlobalGameplayManager.GameMode gameMode = GlobalGameplayManager.GameMode.PvP;
    public LoadingScreen.ChangeLoadingScreenParam overrideLoadingScreen = new LoadingScreen.ChangeLoadingScreenParam();

    public PvP_LevelChoose levelChooseCmp;

    public PvP_PlayerChooser pvpPlayerChooserCmp;

    public PvpOptions pvpOptions;

    public GameObject MainMenuReference { get; set; }

    /// <summary>
    /// Chooses whether Init hides the pause background and which return path BackToPreviousMenu
    /// takes.
    /// </summary>
    public MenuSource OpenMenuFrom { get; set; }
    #endregion

    public PVPmenuType firstMenuToDisplay;

    /// <summary>
    /// Hold the menu and the selected control that were disabled when the options submenu opened,
    /// so they can be restored when it closes.
    /// </summary>
    CanvasGroup lastCanvasGroup;
    Selectable lastSelectable;

    #region BUNDLES
    public BundleReference beginFightBundle;

    [Header("Bundle")]
    public string prefabName = "PvP_ Begin";

    #endregion

    #region FAP_FUNCTIONS
    private void Start()
    {
    }

    public override void Init()
    {
        base.Init();

        // Opened from pause: hides the pause background and removes each effect of the pause art
        // setting.
        if (OpenMenuFrom == MenuSource.PauseMenu && PlayerUI.GetPlayerUI().pauseBackground)
        {
            PlayerUI.GetPlayerUI().pauseBackground.SetActive(false);

            if (PlayerUI.GetPlayerUI().pauseArtSetting)
            {
                foreach (var item in PlayerUI.GetPlayerUI().pauseArtSetting.directArtSetting)
                {
                    ArtSettingManager.singleton.RemoveEffectOfArtSetting(item);
                }
            }
        }

        levelChooseCmp.gameObject.SetActive(true);
        // Shadow animation switches to unscaled time here and back in Exit, so calls to Init and
        // Exit should come in pairs.
        ArtSettingManager.singleton.SetAnimateShadowUnscaledTimeUse(true);

        // Every branch except PlayerChoose stops any camera fade-in and fades the camera out.
        // PlayerChoose leaves the camera as it is.
        switch (firstMenuToDisplay)
        {
            case PVPmenuType.MapChoose:
                levelChooseCmp.ChangeMode(gameMode);
                levelChooseCmp.LoadLevelChoose(false);
                PlayerCamera.singleton.StopFadeInCamera();
                PlayerCamera.singleton.FadeOutCamera();
                break;
            case PVPmenuType.PlayerChoose:
                levelChooseCmp.LoadPlayerChoose(true, false);
                break;
            case PVPmenuType.JoinOnline:
                levelChooseCmp.StartJoiningParty();
                PlayerCamera.singleton.StopFadeInCamera();
                PlayerCamera.singleton.FadeOutCamera();
                break;
            case PVPmenuType.PlayTogether:
                levelChooseCmp.StartPlayTogetherProcess();
                PlayerCamera.singleton.StopFadeInCamera();
                PlayerCamera.singleton.FadeOutCamera();
                break;
            default:
                PlayerCamera.singleton.StopFadeInCamera();
                PlayerCamera.singleton.FadeOutCamera();
                break;
        }

        PlayerUI.GetPlayerUI().pvpData.pvp_PlayerChooser = pvpPlayerChooserCmp;
        PlayerUI.GetPlayerUI().pvpData.pvp_LevelChoose = levelChooseCmp;
    }

    public override void Exit()
    {
        ArtSettingManager.singleton.SetAnimateShadowUnscaledTimeUse(false);
        base.Exit();
    }

    private void Update()
    {
    }

    /// <summary>
    /// Bouton
    /// </summary>
    public void Activate_PVP_PlayerChooser(bool active = true)
    {
        if (active)
        {
            PlayerUI.GetPlayerUI().menuManager.ShowMenu(pvpPlayerChooserCmp.gameObject);
        }
        else
        {
            // Hides the current menu only when it is the player chooser, so no other open menu
            // gets closed.
            if (PlayerUI.GetPlayerUI().menuManager.currentMenu == pvpPlayerChooserCmp.gameObject)
            {
                PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
            }
        }
    }

    public void Activate_PVP_LevelModeChoose(PVPmenuType firstMenu)
    {
        levelChooseCmp.gameObject.SetActive(true);

        switch (firstMenu)
        {
            case PVPmenuType.MapChoose:
                levelChooseCmp.LoadLevelChoose(true);
                break;
            case PVPmenuType.PlayerChoose:
                levelChooseCmp.LoadPlayerChoose(true, true);
                break;
            case PVPmenuType.OnlineLobby:
                levelChooseCmp.LoadMatchmakingMenu();
                break;
            case PVPmenuType.ReturnFromPlayerChooserSwitch:
                levelChooseCmp.ReloadFromPlayerSelect();
                break;
        }
    }

    public void Activate_PVP_PlayerChoose()
    {
        // Online from a finished level, the private game is set up to restart. Online from
        // anywhere else, a private game starts. Offline, the player chooser opens.
        if (PlayerNetSpawner.isOnline)
        {
            if (OpenMenuFrom == MenuSource.FinishLevel)
            {
                levelChooseCmp.SetUpRestartPrivateGame();
                //Load Level pour restart la cam
                CustomNetworkManager.singleton.EffectiveRestartOnlineGame(false);
            }
            else
            {
                levelChooseCmp.EffectiveStartOnlinePrivateGame();
            }
        }
        else
        {
            levelChooseCmp.LoadPlayerChoose(true, true);
        }
    }

    public void BackToMainMenu()
    {
        PlayerCamera.singleton.FadeInCamera();

        // Flagged before the coroutine starts, so the flag is already set during the fade.
        menuDisable = true;
        StartCoroutine(BackToPreviousMenu());
    }

    public void BackToPauseMenu()
    {
        PlayerCamera.singleton.FadeInCamera();

        menuDisable = true;
        StartCoroutine(BackToPreviousMenu());
    }

    IEnumerator BackToPreviousMenu()
    {
        if (menuGameObject)
        {
            menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
        }

        // Waits in real time, so it also works while the game is paused. With loadingFadeTime 0.5,
        // the wait is 1 second.
        yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 2);

        Exit();

        switch (OpenMenuFrom)
        {
            case MenuSource.MainMenu:
                EffectiveBackToMainMenu();
                break;
            case MenuSource.FinishLevel:
            case MenuSource.PauseMenu:
                fadeOnExit = false;
                EffectiveLoadMainMenu();
                break;
            default:
                break;
        }
    }

    void EffectiveBackToMainMenu()
    {
        // With no main menu reference, the main menu scene is loaded. Otherwise the GameModeMenu
        // comes back from PvP in place and the camera is told to initialise.
        if (MainMenuReference == null)
        {
            ScenesLoader.ReturnToMainMenu();
        }
        else
        {
            var gmm = MainMenuReference.GetComponent<GameModeMenu>();
            gmm.BackFromPVP();
            EventManager.SendMessage(CustomMessage.CameraInit);
        }
    }

    void EffectiveLoadMainMenu()
    {
        // Unpauses through PauseManager before loading the main menu scene; this path serves menus
        // opened from pause or from a finished level.
        PauseManager.ResumeGame(true);
        ScenesLoader.ReturnToMainMenu();
    }

    public void ActivatePvpOptionMenu(CanvasGroup currentMenu, GlobalGameplayManager.GameMode desiredGameMode, bool openCharChooseOnValidate)
    {
        if (pvpOptions)
        {
            lastCanvasGroup = currentMenu;

            // The selection is captured only if it carries a Selectable. Otherwise it stays null
            // and no selection is restored on close.
            lastSelectable = EventSystem.current.currentSelectedGameObject ? EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() : null;

            // Blocks input on the underlying menu while the options are open.
            lastCanvasGroup.interactable = false;

            pvpOptions.OpenFromCharacterChoose = openCharChooseOnValidate;
            pvpOptions.SetDesiredMode(desiredGameMode);
            pvpOptions.gameObject.SetActive(true);
        }
    }

    public bool IsPvpOptionMenuActive()
    {
        return pvpOptions && pvpOptions.gameObject.activeSelf;
    }

    /// <summary>
    /// This function must be call by Cancel button and Validate button of the PvpOptionsMenu
    /// </summary>
    public void DesactivatePvpOptionMenu(bool updatePlayerChooseUI = false)
    {
        if (pvpOptions)
        {

            if (lastCanvasGroup)
            {
                lastCanvasGroup.interactable = true;
            }
            if (lastSelectable)
            {
                // Clearing first makes EventSystem treat the next call as a change even if the
                // same object was selected. OnSelect is then called directly to refresh the
                // control's selected state.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(lastSelectable.gameObject);
                lastSelectable.OnSelect(null);
            }


            pvpOptions.gameObject.SetActive(false);

            //Refresh the PLayerChooser UI only if it is activated
            if (updatePlayerChooseUI && pvpPlayerChooserCmp != null && pvpPlayerChooserCmp.gameObject.activeSelf)
            {
                pvpPlayerChooserCmp.UpdateUIToNewRules();
            }
        }
    }

    public void LoadCurrentPvPMap(Destination destination)
    {
        menuDisable = true;
        StartCoroutine(EffectiveLoadCurrentPvPMap(destination));
    }

    /// <summary>
    /// Unlike the return path, fadeOnExit is cleared before Exit. The loading screen is overridden
    /// and the game unpaused before destination.scene loads.
    /// </summary>
    IEnumerator EffectiveLoadCurrentPvPMap(Destination destination)
    {
        if (menuGameObject)
        {
            menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
        }

        yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 2);

        fadeOnExit = false;

        Exit();

        PlayerUI.GetPlayerUI().ChangeLoadingScreen(overrideLoadingScreen);
        PlayerUI.GetPlayerUI().OverrideNextLoading();

        PauseManager.ResumeGame(true);
        MagicDebug.DebugLogError("EffectiveLoadCurrentPvPMap", null);
        CustomSceneManager.CompleteLoadScene(destination.scene, false);
    }

    public void ExitEditorMenu()
    {
        StartCoroutine(EffectiveExitEditorMenu());
    }

    IEnumerator EffectiveExitEditorMenu()
    {
        // Waits one fade time only, with no menu fade-out and no change to menuDisable.
        yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime);

        fadeOnExit = false;

        Exit();
    }

    public void DisplayBeginFight(bool fromMapSel = false)
    {
        StartCoroutine(EffectiveLoadBeginFight(fromMapSel));
    }

    IEnumerator EffectiveLoadBeginFight(bool fromMapSel = false)
    {
        // The bundle file sits in the platform-specific bundle directory under
        // beginFightBundle.BundleName.
        string path = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + beginFightBundle.BundleName;

        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);

        yield return request;

        AssetBundle bundle = request.assetBundle;

        // The prefab is looked up by prefabName inside the loaded bundle.
        GameObject prefab = bundle.LoadAsset<GameObject>(prefabName);

        yield return null;

        GameObject beginObject = Object.Instantiate(prefab);
        PvP_BeginFightUI beginFight = beginObject.GetComponent<PvP_BeginFightUI>();

        // Only one reference is set: the player chooser by default, or the level chooser when
        // called from map selection.
        if (!fromMapSel)
        {
            beginFight.PlayerChooserRef = pvpPlayerChooserCmp;
        }
        else
        {
            beginFight.LevelChooseRef = levelChooseCmp;
        }

        // The loaded bundle is handed to the panel and is not unloaded here.
        beginFight.panelBundle = bundle;

        // Init runs one frame after instantiation, after the references above have been set.
        MagicUtility.RunAfterOneFrame(this, () => { beginFight.Init(); });
    }
    #endregion
}
