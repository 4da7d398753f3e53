using UnityEngine;
using System.Collections.Generic;
using Rewired;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using Magic;
using Magic.Helpers;
using I2.Loc;

using UnityEngine.EventSystems;

public class PvP_LevelChoose : MonoBehaviour
{

    public enum PvP_LevelChoose_State
    {
        OnlineOrLocalChoose, // first state, choose online or local pvp
        ModeChoose, //choose which mode: PvP, 1 V 1 ...
        MapChoose, // several map
        WaitConnection, // client connection or creating PHOTON room
        MatchmakingChoose, // Online menu , choose host/join
        MatchmakingConnecting, // hosting or joining, trying to connect to room, find match
        MatchmakingConnected, // hosting or joining, connected to room
        PartyMember // for pvp, user is in a party created by a friend. It waits for friend connection
    }

    public enum GameModeTogglesNames
    {
        Arena,
        Fruits
    }

    public enum GameSettingTogglesNames
    {
        Duel,
        FreeForAll,
        Team
    }

    [System.Serializable]
    public class PerMode
    {
        public GlobalGameplayManager.GameMode gameMode;
        public GameObject menu;
        public GameObject firstSelected;
    }

	[Header("Links")]
	public GameObject firstMenu;

    public GameObject uiButton;
    public GameObject menuMode;
    public GameObject firstSelectedButton;
    public GameObject localOrOnlineMenu;

    public Pvp_Menu pvpMenu;
    public PvP_PlayerChooser playerChooser;

    public CanvasGroup LevelChooseCanvasGroup;
    public CanvasGroup LevelChooseFadePanel;
    public Text MatchmakingTimerText;

    [Header("Online Lobby Links")]
    public GameObject onlineMenu;

    public GameObject searchingWindow;
    public Localize searchingLocalizeText;
    public LocalizationParamsManager searchingLocParamMng;
    [I2Term]
    public string lookingForPlayerTerm;
    [I2Term]
    public string waitingForHostTerm;

    public GameObject connectingWindow;
    public Localize connectingLocalizeText;
    [I2Term]
    public string connectedTerm;
    [I2Term]
    public string connectingToServerTerm;
    [I2Term]
    public string partyAlreadyInGameTerm;
    [I2Term]
    public string partyJoinFailTerm;

    public Button buttonStart;
    public Button buttonStartPrivate;

    public ConnectedPlayersUI connectedPlayersUI;
    public GameObject confirmUI;
    public GameObject inviteFriendUI;
    public GameObject joinFriendUI;
    public GameObject joinFriendWindow;

    [I2Term]
    public string startConnectionTerm;
    [I2Term]
    public string connectingSuccessTerm;
    [I2Term]
    public string connectingTerm;
    [I2Term]
    public string connectionFailedTerm;
    [I2Term]
    public string realyLeaveTerm;

    [Header("lockCam")]
    public LockCameraActivable lockCam;

    [HeaderAttribute("Per mode")]
    public PerMode[] allModes;

    [Header("All Maps")]
    public Destination[] allPossibleDestination;
    public GlobalGameplayManager.GameMode[] allDestinationGameMode;
    public Button[] allMapsButton;
    public Color disableMapColor;
    public BundleReference beginFightBundle;

    [Header("Bundle")]
    public string prefabName = "PvP_Begin";

    public Toggle[] gameModeToggles = new Toggle[System.Enum.GetNames(typeof(GameModeTogglesNames)).Length];
    public Toggle[] gameSettingToggles = new Toggle[System.Enum.GetNames(typeof(GameSettingTogglesNames)).Length];

    Destination currentDestination;
    int currentDestinationIndex = 0;

    PerMode currentMode;

    PvP_LevelChoose_State currentState = PvP_LevelChoose_State.OnlineOrLocalChoose;

    private GlobalGameplayManager.GameMode gameMode = GlobalGameplayManager.GameMode.PvP;

    bool loading = false;

    float timeSinceStart = 0f;
    const float MINIMUM_TIME = 1f;

    bool startingPrivateGame = false; // hack

    int currentSelectedDestinationIndex = 0;
    GlobalGameplayManager.GameMode currentDestinationGameMode;

    short settingValuesBits = 0;

    bool matchmakingDone = false;

    string errorDialog;

    bool triedToConnect = false;

    bool inJoinRoomWindow = false;

    private void OnEnable()
    {
        loading = false;

        SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(lockCam.GetComponentInChildren<CameraTargetEditor>().transform.position, true);

        if (GlobalParam.GlobalSettingsInfo.demoMode)
            return;

        LoadOnlineChoose();

        PhotonNetwork.OnEventCall += this.OnReceiveRaiseEvent;


        if (PlatformManager.Current && PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable() && PlatformManager.Current.IsInvitedToParty())
        {
            PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
            currentState = PvP_LevelChoose_State.WaitConnection;
        }
    }

    private void Start()
    {


    }

    void OnDestroy()
    {


    }

    void OnDisable()
    {

        PhotonNetwork.OnEventCall -= this.OnReceiveRaiseEvent;
    }

    GameObject lastSelectedButton = null;


    bool CheckButtonDown(string buttonName, Rewired.Player player)
    {
        // prevent input if something is waiting validation
        if (player.GetButtonDown(buttonName) && !OnlineWindowUI.IsWindowActive())
            return true;
        return false;
    }


    float newStateTimer = 0;
    static System.Action bgb;

    void Update()
    {
        if (loading || pvpMenu.MenuDisable || pvpMenu.IsPvpOptionMenuActive())
            return;

        timeSinceStart += Time.unscaledDeltaTime;
        
        if (timeSinceStart < MINIMUM_TIME)
            return;

        foreach (Rewired.Player player in Rewired.ReInput.players.AllPlayers)
        {
            switch (currentState)
            {
                case PvP_LevelChoose_State.PartyMember:
                    if (CheckButtonDown("MenuCancel", player))
                    {
                        Cancel_PartyMember();
                        return;
                    }

                    if (CheckButtonDown("Attack", player) && !connectedPlayersUI.IsSecondPlayerActive() &&
                        PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
                    {
#if UNITY_SWITCH
                        if (Application.platform != RuntimePlatform.Switch)
#endif
                            PlatformManager.Current.InviteFriendToParty();
                    }

                    if (PlatformManager.Current.IsPartyOwner())
                    LoadMatchmakingMenu();

                    if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable() &&
                        !PlatformManager.Current.IsInParty())
                    {
                        if (PlayerNetSpawner.isOnline)
                            LoadMatchmakingMenu();
                        else
                            LoadOnlineChoose();
                    }
                    break;
                case PvP_LevelChoose_State.MatchmakingConnected:
                    if (PhotonNetwork.inRoom)
                    {
                        if (PhotonNetwork.room.PlayerCount > 1 && !MatchmakingTimerText.gameObject.activeSelf)
                            MatchmakingTimerText.gameObject.SetActive(true);

                        if (PhotonNetwork.room.PlayerCount <= 1 && MatchmakingTimerText.gameObject.activeSelf)
                            MatchmakingTimerText.gameObject.SetActive(false);

                        MatchmakingTimerText.text = string.Format("{0}", (int)(CustomNetworkManager.singleton.matchmakingTimer + 0.7f));

                        if (!PhotonNetwork.room.IsVisible)
                        {
                            searchingLocalizeText.Term = lookingForPlayerTerm;
                            searchingLocalizeText.OnLocalize(false);
                        }
                        else
                        {
                            searchingLocalizeText.Term = lookingForPlayerTerm;
                            searchingLocalizeText.OnLocalize(false);
                            searchingLocParamMng.SetParameterValue("PLAYER_COUNT", (PhotonNetwork.room.MaxPlayers - PhotonNetwork.room.PlayerCount).ToString(), true);
                        }

                    }
                    if (CheckButtonDown("MenuCancel", player) && !matchmakingDone && newStateTimer <= 0)
                    {
                        if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable() && PlatformManager.Current.IsInParty() && PlatformManager.Current.GetPartyPlayerCount() > 1)
                        {
                            OnlineWindowUI.ShowMessageWindow(realyLeaveTerm,
                                        () =>
                                        {
                                            Cancel_MatchmakingConnected();
                                        },
                                        () =>
                                        {
                                        });
                        }
                        else
                        {
                            Cancel_MatchmakingConnected();
                        }
                        return;
                    }
                    if(newStateTimer > 0)
                    {
                        newStateTimer -= Time.unscaledDeltaTime;
                    }
                    break;
                case PvP_LevelChoose_State.MatchmakingConnecting:

                    if (PhotonNetwork.inRoom)
                    {
                        if (PhotonNetwork.room.PlayerCount > 1 && !MatchmakingTimerText.gameObject.activeSelf)
                        {
                            MatchmakingTimerText.gameObject.SetActive(true);
                            MatchmakingTimerText.text = string.Format("{0}", (int)(CustomNetworkManager.singleton.matchmakingTimer + 0.7f));
                        }

                        connectingLocalizeText.Term = connectedTerm;
                        currentState = PvP_LevelChoose_State.MatchmakingConnected;
                        PlayerUI.GetPlayerUI().menuManager.ShowMenu(searchingWindow);
                    }
                    else
                    {
                        connectingLocalizeText.Term = connectingToServerTerm;

                    }
                    if (CheckButtonDown("MenuCancel", player) && newStateTimer <= 0)
                    {
                            Cancel_MatchmakingConnecting();
                            return;
                    }
                    if (newStateTimer > 0)
                    {
                        newStateTimer -= Time.unscaledDeltaTime;
                    }
                    break;
                case PvP_LevelChoose_State.MatchmakingChoose:

                    if (PhotonNetwork.inRoom)
                        PhotonNetwork.LeaveRoom(true);

                    if (!PhotonNetwork.connected)
                    {
                        PlatformManager.Current.LeaveAll();
                        LoadOnlineChoose();
                    }

                    if (inJoinRoomWindow)
                        break;

                    if (gameSettingToggles[(int)GameSettingTogglesNames.Duel])
                    {
                        if (connectedPlayersUI.IsSecondPlayerActive())
                        {
                            gameSettingToggles[(int)GameSettingTogglesNames.Duel].interactable = false;
                            gameSettingToggles[(int)GameSettingTogglesNames.Duel].isOn = false;
                            SetFreeForAllArenaByteSettingsValue();
                        }
                        else
                        {
                            gameSettingToggles[(int)GameSettingTogglesNames.Duel].interactable = true;
                        }
                    }

                    if (player.GetAnyButtonDown())
                    {
                        if (EventSystem.current.currentSelectedGameObject == null)
                        {
                            EventSystem.current.SetSelectedGameObject(buttonStart.gameObject);
                            lastSelectedButton = null;
                        }
                    }

                    if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable() && PlatformManager.Current.IsInParty() && PlatformManager.Current.IsPartyOwner())
                    {
                        if (PlatformManager.Current.GetPartyPlayerCount() <= 1)
                            buttonStartPrivate.interactable = false;
                        else
                            buttonStartPrivate.interactable = true;
                    }
                    else
                    {
                        buttonStartPrivate.interactable = false;
                    }

                    if (CheckButtonDown("MenuCancel", player))
                    {
                        Cancel_MatchmakingChoose();
                        return;
                    }
                    if (CheckButtonDown("Attack", player) && !connectedPlayersUI.IsSecondPlayerActive() && PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
                    {
#if UNITY_SWITCH
                        if (Application.platform == RuntimePlatform.Switch)
                        {
                            LoadJoinRoom();
                            return;
                        }
#endif
                       PlatformManager.Current.InviteFriendToParty();
                        return;
                    }

                    UpdateSelectedSound(true);

                    break;
                case PvP_LevelChoose_State.OnlineOrLocalChoose:
                    if (pvpMenu.IsPvpOptionMenuActive())
                        break;
                    if (CheckButtonDown("MenuCancel", player))
                    {
                        Cancel_OnlineOrLocalChoose();
                        return;
                    }
                    UpdateSelectedSound();
                    break;
                case PvP_LevelChoose_State.ModeChoose:
                    if (CheckButtonDown("MenuCancel", player))
                    {
                        Cancel_ModeChoose();
                        return;
                    }
                    break;
                case PvP_LevelChoose_State.MapChoose:
                    if (pvpMenu.IsPvpOptionMenuActive())
                        break;
                    if (CheckButtonDown("MenuCancel", player))
                    {
                        if (PlayerNetSpawner.isOnline)
                        {
                            if (pvpMenu.OpenMenuFrom != Pvp_Menu.MenuSource.FinishLevel)
                            {
                                CancelPrivateMatchMakingMapChoose();
                            }
                        }
                        else if (GlobalParam.GlobalSettingsInfo.demoMode)
                        {
                            Cancel_OnlineOrLocalChoose();
                            return;
                        }
                        else
                        {
                            LoadOnlineChoose();
                            DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
                            lastSelectedButton = null;
                            return;
                        }
                    }
                    UpdateSelectedSound(false, GlobalGameParam.singleton.menu_switchPaperSoundEvent);
                    break;
            }

        }
    }

    void UpdateSelectedSound(bool light = false, string overrideSoundEvent = null)
    {
        if (lastSelectedButton != EventSystem.current.currentSelectedGameObject)
        {
            if (lastSelectedButton != null)
            {
                if (overrideSoundEvent != null)
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(overrideSoundEvent);
                }
                else
                {
                    DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(light ? GlobalGameParam.singleton.menu_switchLightSoundEvent : GlobalGameParam.singleton.menu_switchMediumSoundEvent);
                }
            }
            lastSelectedButton = EventSystem.current.currentSelectedGameObject;
        }
    }

    void Cancel_PartyMember()
    {
        currentState = PvP_LevelChoose_State.WaitConnection;
        OnlineWindowUI.ShowMessageWindow(realyLeaveTerm,
            OnLeavePartyAccept,
            () =>
            {
                currentState = PvP_LevelChoose_State.PartyMember;
            });
    }

    void Cancel_MatchmakingConnected()
    {
        if (matchmakingDone)
            return;

        MatchmakingTimerText.gameObject.SetActive(false);
        PhotonNetwork.LeaveRoom(true);
        if (PlatformManager.Current.IsStartOK())
            PlatformManager.Current.LeaveParty();
        StartCoroutine(TimerWaitAfterCancel());
        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
    }

    IEnumerator TimerWaitAfterCancel()
    {
        currentState = PvP_LevelChoose_State.WaitConnection;
        float timer = MINIMUM_TIME;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        LoadMatchmakingMenu();
        connectedPlayersUI.SetRoomSearchStarted(false);
    }

    void Cancel_MatchmakingConnecting()
    {
        StartCoroutine(TimerWaitAfterCancel());
        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
    }

    void Cancel_MatchmakingChoose()
    {
        if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable() && PlatformManager.Current.IsInParty() &&
            PlatformManager.Current.GetPartyPlayerCount() > 1 && !PlatformManager.Current.IsPartyOwner())
        {
            currentState = PvP_LevelChoose_State.WaitConnection;
            OnlineWindowUI.ShowMessageWindow(realyLeaveTerm,
                                        OnLeavePartyAccept,
                                        () =>
                                        {
                                            currentState = PvP_LevelChoose_State.MatchmakingChoose;

                                        }
                                        );
        }
        else
        {
            PlatformManager.Current.LeaveAll();
            CustomNetworkManager.singleton.DisconnectFromPhotonServer();
            LoadOnlineChoose();
            DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
        }
    }

    void Cancel_OnlineOrLocalChoose()
    {
        loading = true;
        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
        lastSelectedButton = null;
        pvpMenu.menuGameObject = localOrOnlineMenu;
        pvpMenu.BackToMainMenu();
    }

    void Cancel_ModeChoose()
    {
        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
        lastSelectedButton = null;
        LoadOnlineChoose();
    }

    #region connection

    public void AskForConnection()
    {
        currentState = PvP_LevelChoose_State.WaitConnection;

        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();

        StartConnectionProcess();
    }

    #endregion

    #region OnClick

    //clic sur le bouton correspondant à un mode de jeu
    public void ChangeModeClick(int gameMode)
    {
        if (loading)
            return;

        this.gameMode = (GlobalGameplayManager.GameMode)gameMode;
        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
    }

    public void ChangeMode(GlobalGameplayManager.GameMode newGameMode)
    {
        gameMode = newGameMode;
    }

   
    public void ChangeDestinationClick(int desiredDestinationIndex)
    {
        if (loading)
            return;

        currentDestination = allPossibleDestination[desiredDestinationIndex];
        currentDestinationIndex = desiredDestinationIndex;
    }

    public void ValidateMap(int newGameMode)
    {
        if (loading)
            return;

        gameMode = (GlobalGameplayManager.GameMode)newGameMode;

        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
        lastSelectedButton = null;
        pvpMenu.ActivatePvpOptionMenu(LevelChooseCanvasGroup, gameMode, false);
    }

    public void OnMapChanged(int desiredDestinationIndex)
    {
        currentSelectedDestinationIndex = desiredDestinationIndex;
        currentDestinationGameMode = allDestinationGameMode[desiredDestinationIndex];
    }

    public void OnConfirmButtonDown_LocalOnline()
    {
        if (loading || pvpMenu.MenuDisable || pvpMenu.IsPvpOptionMenuActive())
            return;
    }

    public void OnCancelButtonDown_LocalOnline()
    {
        if (loading || pvpMenu.MenuDisable || pvpMenu.IsPvpOptionMenuActive())
            return;
        switch (currentState)
        {
            case PvP_LevelChoose_State.PartyMember:
                Cancel_PartyMember();
                break;
            case PvP_LevelChoose_State.MatchmakingConnected:
                Cancel_MatchmakingConnected();
                break;
            case PvP_LevelChoose_State.MatchmakingConnecting:
                Cancel_MatchmakingConnecting();
                break;
            case PvP_LevelChoose_State.MatchmakingChoose:
                Cancel_MatchmakingChoose();
                break;
            case PvP_LevelChoose_State.OnlineOrLocalChoose:
                Cancel_OnlineOrLocalChoose();
                break;
            case PvP_LevelChoose_State.ModeChoose:
                Cancel_ModeChoose();
                break;
        }
    }

    public void OnConfirmButtonDown_Map()
    {
        if (loading || pvpMenu.MenuDisable || pvpMenu.IsPvpOptionMenuActive())
            return;
        ChangeDestinationClick(currentSelectedDestinationIndex);
        ValidateMap((int)currentDestinationGameMode);
    }

    public void OnCancelButtonDown_Map()
    {
        if (loading || pvpMenu.MenuDisable || pvpMenu.IsPvpOptionMenuActive())
            return;
        LoadOnlineChoose();
    }

    #endregion

    #region LOAD METHOD
    public void LoadPlayerChoose(bool chooseDestination = true, bool doFadeIn = true)
    {
        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose A");

        if (loading)
        {
            return;
        }

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose B");

        loading = true;

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose C");

        if (uiButton)
            this.uiButton.SetActive(false);

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose D");

        if (connectedPlayersUI)
            this.connectedPlayersUI.gameObject.SetActive(false);

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose E");

        OnlineWindowUI.HideMessage();

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose F");

        StartCoroutine(EffectiveLoadPlayerChoose(chooseDestination, doFadeIn));

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose G");
    }

    public IEnumerator EffectiveLoadPlayerChoose(bool chooseDestination, bool doFadeIn)
    {
        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 1");

        MagicAnimation.CrossFadeAlphaCanvasGroup(this, LevelChooseFadePanel, 1.0f, GlobalGameParam.singleton.loadingFadeTime, true);

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 2");

        if (doFadeIn)
            SingletonNoEdit<PlayerCamera>.singleton.FadeInCamera();

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 3");

        yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 2.5f);

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 4");

        connectedPlayersUI.gameObject.SetActive(false);

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 5");

        LevelChooseFadePanel.alpha = 0f;

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 6");

        SingletonNoEdit<PlayerCamera>.singleton.StopFadeInCamera();

        SingletonNoEdit<PlayerCamera>.singleton.FadeOutCamera();

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 7");
        lockCam.Deactivate();

        this.gameObject.SetActive(false);

        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 8");

        if (chooseDestination)
        {
            Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 9");
            playerChooser.destination = currentDestination;
            Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 10");
        }
        else
        {
            Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 11");
            playerChooser.destination = PlayerUI.GetPlayerUI().pvpData.nextMapDestination;
            Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 12");
        }


        if (!PlayerNetSpawner.isOnline)
        {
            Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 13");
            SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode(gameMode, true);

            Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 14");
        }
        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 15");

        pvpMenu.Activate_PVP_PlayerChooser(true);
        Magic.Helpers.MagicDebug.DebugLogError("LoadPlayerChoose 16");
    }
    
    public void SetToggleValue()
    {
        ComputeByteSettingsValue();
    }

    public void StartOnlineGame()
    {
        MatchmakingTimerText.gameObject.SetActive(false);
        matchmakingDone = false;

        if (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby)
            return;

        SetFreeForAllArenaByteSettingsValue();
        inviteFriendUI.SetActive(false);
        joinFriendUI.SetActive(false);

        PhotonPlayer player;
        ExitGames.Client.Photon.Hashtable setValue;

        player = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.gameSettingsBitMask, settingValuesBits);
        player.SetCustomProperties(setValue);

        CustomNetworkManager.singleton.StartMatchmaking(settingValuesBits, connectedPlayersUI.IsSecondPlayerActive());

        if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
        {
            PlatformManager.Current.SetPartyJoinable(false);
        }

        newStateTimer = 2f;
        currentState = PvP_LevelChoose_State.MatchmakingConnecting;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(connectingWindow);
        connectedPlayersUI.SetRoomSearchStarted(true);
    }

    public void Start1V1OnlineGame()
    {
        matchmakingDone = false;

        if (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby)
            return;

        settingValuesBits = 1;

        inviteFriendUI.SetActive(false);
        joinFriendUI.SetActive(false);

        PhotonPlayer player;
        ExitGames.Client.Photon.Hashtable setValue;

        player = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.gameSettingsBitMask, settingValuesBits);
        player.SetCustomProperties(setValue);

        player = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.privateGame, true);
        player.SetCustomProperties(setValue);
        
        CustomNetworkManager.singleton.StartMatchmaking(settingValuesBits, connectedPlayersUI.IsSecondPlayerActive());
        
        if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
        {
            PlatformManager.Current.SetPartyJoinable(false);
        }

        newStateTimer = 2f;
        currentState = PvP_LevelChoose_State.MatchmakingConnecting;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(connectingWindow);
        connectedPlayersUI.SetRoomSearchStarted(true);
    }

    public void StartOnlinePrivateGame()
	{
        MatchmakingTimerText.gameObject.SetActive(false);
        matchmakingDone = false;

		if (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby)
			return;

        // go to map choose
        LoadLevelChoose(true);
        connectedPlayersUI.SetUpInteractable(false);
        inviteFriendUI.SetActive(false);
        joinFriendUI.SetActive(false);
    }

    void CancelPrivateMatchMakingMapChoose()
    {
        connectedPlayersUI.SetUpInteractable(true);
        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(onlineMenu);
        SetFreeForAllArenaByteSettingsValue();
        currentState = PvP_LevelChoose_State.MatchmakingChoose;

#if UNITY_SWITCH
        if (Application.platform == RuntimePlatform.Switch)
        {
            joinFriendUI.SetActive(true);
        }
        else
#endif
        {
            inviteFriendUI.SetActive(true);
        }
        currentState = PvP_LevelChoose_State.MatchmakingChoose;
    }

    public void SetUpRestartPrivateGame()
    {
        CustomNetworkManager.singleton.SetUpPrivateGame(currentDestinationIndex, (int)SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxGameDuration, SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.livesPerPlayer, SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.bonusAppearanceRatio, SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.useControlled);
    }

    public void EffectiveStartOnlinePrivateGame()
    {
        if (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby)
            return;
        connectedPlayersUI.SetUpInteractable(true);

        SetFreeForAllArenaByteSettingsValue();
        inviteFriendUI.SetActive(false);
        joinFriendUI.SetActive(false);

        PhotonPlayer player;
        ExitGames.Client.Photon.Hashtable setValue;

        player = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.gameSettingsBitMask, settingValuesBits);
        player.SetCustomProperties(setValue);

        CustomNetworkManager.singleton.StartPrivateMatch();

        if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
        {
            PlatformManager.Current.SetPartyJoinable(false);
        }

        startingPrivateGame = true;
        newStateTimer = 2f;
        currentState = PvP_LevelChoose_State.MatchmakingConnecting;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(connectingWindow);
    }

    public void OnlinePlayAgain()
    {
        PhotonPlayer player;
        ExitGames.Client.Photon.Hashtable setValue;

        player = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.beforePostLoading, false);
        player.SetCustomProperties(setValue);

        player = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.afterPostLoading, false);
        player.SetCustomProperties(setValue);

        pvpMenu.DisplayBeginFight(true);
    }

    public void EffectiveRestartGame()
    {
        pvpMenu.ExitEditorMenu();

        CustomNetworkManager.singleton.ResetPlayerNetworkProperties();
        if (PhotonNetwork.isMasterClient)
            CustomNetworkManager.singleton.ResetRoomProperties(false);
        SetFreeForAllArenaByteSettingsValue();

        if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
        {
            PlatformManager.Current.SetPartyJoinable(false);
        }

        PhotonPlayer player;
        ExitGames.Client.Photon.Hashtable setValue;

        player = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.ready, false);
        player.SetCustomProperties(setValue);

        CustomNetworkManager._needSpawnOnNextScene = true;


        PlayerUI.GetPlayerUI().ChangeLoadingScreen(pvpMenu.overrideLoadingScreen);
        

        PlayerUI.GetPlayerUI().OverrideNextLoading();
        CustomSceneManager.CompleteLoadScene(PlayerUI.GetPlayerUI().pvpData.nextMapDestination.scene, false);
    }

    IEnumerator LoadMatchmakingChooseCoroutine()
    {
        currentState = PvP_LevelChoose_State.WaitConnection;
        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();

        OnlineWindowUI.ShowMessageWindow(connectingTerm, "", "");

        CanvasGroup canvasgrp = connectedPlayersUI.GetComponent<CanvasGroup>();
        if (canvasgrp)
        {
            canvasgrp.alpha = 1f;
            MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasgrp, 0.0f, 0.5f, true);
        }

        float time = 0f;
        while (!PlatformManager.Current.IsInParty())
        {
            yield return null;
            time += Time.unscaledDeltaTime;
            if (time > 40f)
            {
                MagicDebug.DebugLogError("ERROR: wait for session creation over");
                OnConnectFinished(ConnectResult.FAILURE_TRY_AGAIN, "");
                yield break;
            }
        }

        EffectiveLoadMatchmakingMenu();

    }

    void EffectiveLoadMatchmakingMenu()
    {
        OnlineWindowUI.HideMessage();
        if (uiButton)
            this.uiButton.SetActive(true);

        this.confirmUI.SetActive(true);

        connectedPlayersUI.SetRoomSearchStarted(false);
        this.connectedPlayersUI.gameObject.SetActive(true);
        CanvasGroup canvasgrp = connectedPlayersUI.GetComponent<CanvasGroup>();
        if (canvasgrp)
        {
            canvasgrp.alpha = 0;
            MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasgrp, 1.0f, 0.5f, true);
        }

        matchmakingDone = false;

        CanvasGroup onlinemenugrp = onlineMenu.GetComponent<CanvasGroup>();
        onlinemenugrp.alpha = 0f;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(onlineMenu);
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, onlinemenugrp, 1.0f, 0.5f, true);

        SetFreeForAllArenaByteSettingsValue();
        currentState = PvP_LevelChoose_State.MatchmakingChoose;
#if UNITY_SWITCH
        if (Application.platform == RuntimePlatform.Switch)
        {
            joinFriendUI.SetActive(true);
        }
        else
#endif
        {
            inviteFriendUI.SetActive(true);
        }
    }

    public void LoadMatchmakingMenu()
    {
        EffectiveLoadMatchmakingMenu();
    }

    public void ReloadFromPlayerSelect()
    {
        currentState = PvP_LevelChoose_State.WaitConnection;
        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
        OnlineWindowUI.ShowMessageWindow(connectingTerm, "", "");
        PlatformManager.Current.ClearOnAuthFinishedEvent();
        PlatformManager.Current.eventAuthFinished += OnConnectFinished;
    }

    private void LoadOnlineChoose()
    {
        if (loading)
            return;
        confirmUI.SetActive(true);
        inviteFriendUI.SetActive(false);
        joinFriendWindow.SetActive(false);

        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);

        PhotonPlayer photonPlayer;
        ExitGames.Client.Photon.Hashtable setValue;

        photonPlayer = PhotonNetwork.player;
        setValue = new ExitGames.Client.Photon.Hashtable();
        setValue.Add(GlobalNetworkParam.instance.additionalPlayers, false);
        photonPlayer.SetCustomProperties(setValue);

        currentState = PvP_LevelChoose_State.OnlineOrLocalChoose;
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(firstMenu);
        this.connectedPlayersUI.gameObject.SetActive(false);

        lastSelectedButton = null;
    }

    public void LoadModeChoose()
    {
        if (loading)
            return;

        DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);

        gameMode = GlobalGameplayManager.GameMode.PvP;
        LoadLevelChoose(false);
    }

    public void LoadLevelChoose(bool doFade = false)
    {
        if (loading)
            return;

        if (uiButton)
            this.uiButton.SetActive(true);

        this.confirmUI.SetActive(true);
        currentState = PvP_LevelChoose_State.MapChoose;

        currentMode = allModes.Where(mode => mode.gameMode == this.gameMode).FirstOrDefault();
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(currentMode.menu);
        EventSystem.current.SetSelectedGameObject(currentMode.firstSelected);

        lastSelectedButton = null;

        if (doFade)
        {
            LevelChooseFadePanel.alpha = 1f;
            MagicAnimation.CrossFadeAlphaCanvasGroup(this, LevelChooseFadePanel, 0.0f, GlobalGameParam.singleton.loadingFadeTime, true);
        }

        if (GlobalParam.GlobalSettingsInfo.demoMode)
        {
            for (int i = 0; i < allMapsButton.Length; ++i)
            {
                if (GlobalParam.GlobalSettingsInfo.demoPvPLevelIndex.Contains(i))
                {
                    allMapsButton[i].interactable = true;
                    allMapsButton[i].gameObject.GetComponent<Image>().color = Color.white;
                }
                else
                {
                    allMapsButton[i].interactable = false;
                    allMapsButton[i].gameObject.GetComponent<Image>().color = disableMapColor;
                }
            }
        }
        if (PlayerNetSpawner.isOnline)
        {
            allMapsButton[(int)OfflineArenaDestination.map].interactable = false;
            allMapsButton[(int)OfflineArenaDestination.map].gameObject.GetComponent<Image>().color = disableMapColor;
        }
    }

    void LoadPartyMemberState()
    {
        connectedPlayersUI.SetRoomSearchStarted(false);

        PlatformManager.Current.SetOnJoinedPartyCallback(OnPartyJoin, false);
        PlatformManager.Current.JoinParty();

        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
        currentState = PvP_LevelChoose_State.WaitConnection;

    }

    void LoadJoinRoom()
    {
        inJoinRoomWindow = true;

        CanvasGroup onlinemenugrp = onlineMenu.GetComponent<CanvasGroup>();
        onlinemenugrp.alpha = 0.7f;
        onlinemenugrp.interactable = false;
        onlinemenugrp = connectedPlayersUI.gameObject.GetComponent<CanvasGroup>();
        onlinemenugrp.alpha = 0.7f;
        onlinemenugrp.interactable = false;

        JoinRoomWindow joinComp = joinFriendWindow.GetComponent<JoinRoomWindow>();
        if (joinComp)
        {
            joinComp.levelChooseCmp = this;

            joinFriendWindow.SetActive(true);            
        }
    }

    public void CloseJoinRoom()
    {
        inJoinRoomWindow = false;

        CanvasGroup onlinemenugrp = onlineMenu.GetComponent<CanvasGroup>();
        onlinemenugrp.alpha = 1f;
        onlinemenugrp.interactable = true;
        onlinemenugrp = connectedPlayersUI.gameObject.GetComponent<CanvasGroup>();
        onlinemenugrp.alpha = 1f;
        onlinemenugrp.interactable = true;
    }

    public void StartJoiningParty()
    {
        if (!gameObject.activeSelf && pvpMenu.pvpPlayerChooserCmp != null && pvpMenu.pvpPlayerChooserCmp.gameObject.activeSelf)
        {
            pvpMenu.pvpPlayerChooserCmp.ForceCloseMenu();
        }
        if (pvpMenu.IsPvpOptionMenuActive())
            pvpMenu.DesactivatePvpOptionMenu(false);

        if (!PlayerNetSpawner.isOnline)
        {
            PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
            StartConnectionProcess();
            currentState = PvP_LevelChoose_State.WaitConnection;
        }
        else
        {
            if (PhotonNetwork.inRoom)
                PhotonNetwork.LeaveRoom(true);
            LoadPartyMemberState();
        }

    }


    public void StartPlayTogetherProcess()
    {
        if (!PlayerNetSpawner.isOnline)
        {
            PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
            StartConnectionProcess();
            currentState = PvP_LevelChoose_State.WaitConnection;
        }
        else
        {
            LoadMatchmakingMenu();
        }
    }

    void OnPartyJoin(bool isJoinSuccess, string message)
    {
        if (isJoinSuccess)
        {
#if UNITY_SWITCH
            if (Application.platform == RuntimePlatform.Switch)
            {
                joinFriendUI.SetActive(false);
            }
            else
#endif
            {
                inviteFriendUI.SetActive(true);
            }
            PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
            PlayerUI.GetPlayerUI().menuManager.ShowMenu(searchingWindow);
            confirmUI.SetActive(false);
            searchingLocalizeText.Term = waitingForHostTerm;
            searchingLocalizeText.OnLocalize(false);
            currentState = PvP_LevelChoose_State.PartyMember;

            CloudRegionCode hostRegion = PlatformManager.Current.GetHostRegion();
            if (!PlatformManager.Current.IsPartyOwner() && hostRegion != PhotonNetwork.CloudRegion)
                CustomNetworkManager.singleton.ChangePhotonRegion(hostRegion);
        }
        else
        {
            OnlineWindowUI.ShowMessageWindow(message,
                () =>
                {
                    if (PlayerNetSpawner.isOnline)
                        LoadMatchmakingMenu();
                    else
                        LoadOnlineChoose();
                });
        }
        PlatformManager.Current.SetOnJoinedPartyCallback(OnPartyJoin, true);
    }

    void StartConnectionProcess()
    {
        OnlineWindowUI.ShowMessageWindow(connectingTerm, "", "");
        PlatformManager.Current.ClearOnAuthFinishedEvent();
        PlatformManager.Current.eventAuthFinished += OnConnectFinished;
        PlatformManager.Current.ConnectOnline();
    }

    IEnumerator ConnectSuccessCoroutine()
    {
        OnlineWindowUI.ShowMessageWindow(connectingSuccessTerm, "", "");
        MagicDebug.DebugLogError("connecting success ");
        yield return new WaitForSecondsRealtime(1.0f);
        OnlineWindowUI.HideMessage();

        this.connectedPlayersUI.gameObject.SetActive(true);
        CanvasGroup canvasgrp = connectedPlayersUI.GetComponent<CanvasGroup>();
        if (canvasgrp)
        {
            canvasgrp.alpha = 0f;
            MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasgrp, 1.0f, 0.5f, true);
        }
        MagicDebug.DebugLogError("canvas group faded");

        PlayerNetSpawner.InitHardwareController(true);
        
        MagicDebug.DebugLogError("playernetspawner init done");
        if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable() && PlatformManager.Current.IsInvitedToParty())
        {
            MagicDebug.DebugLogError("load party state ");
            LoadPartyMemberState();
        }
        else
        {
            LoadMatchmakingMenu();
        }
    }


    void OnConnectFinished(ConnectResult res, string error)
    {
        if (res == ConnectResult.SUCCESS)
        {
            StartCoroutine(ConnectSuccessCoroutine());
        }
        else
        if (res == ConnectResult.FAILURE_TRY_AGAIN)
        {
            PlatformManager.Current.LeaveAll();
            CustomNetworkManager.singleton.DisconnectFromPhotonServer();
            currentState = PvP_LevelChoose_State.WaitConnection;
            OnlineWindowUI.ShowMessageWindow(connectionFailedTerm,
                () =>
                {
                    StartConnectionProcess();
                },
                () =>
                {
                    LoadOnlineChoose();
                });
        }
        else
        if (res == ConnectResult.FAILURE_CANCEL)
        {
            PlatformManager.Current.LeaveAll();
            OnlineWindowUI.ShowMessageWindow(connectionFailedTerm,
                () =>
                {
                    LoadOnlineChoose();
                });
        }

    }

    void OnLeavePartyAccept()
    {
        if (PlatformManager.Current.IsStartOK())
            PlatformManager.Current.LeaveParty();

        if (PlayerNetSpawner.isOnline)
            LoadMatchmakingMenu();
        else
            LoadOnlineChoose();
    }

    public void WaitForJoinCallback()
    {
        PlatformManager.Current.SetOnJoinedPartyCallback(OnPartyJoin, false);
        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
        currentState = PvP_LevelChoose_State.WaitConnection;
        }


    #endregion LOAD METHOD

    void SetFreeForAllArenaByteSettingsValue()
    {
        settingValuesBits = (short)(1 << (int)OnlineGameModes.ArenaFFA);
    }
        
    void ComputeByteSettingsValue()
    {
        // Reset des booleens
        settingValuesBits = 0;
        
        for (int indexBitGameMode = 0; indexBitGameMode < System.Enum.GetNames(typeof(GameModeTogglesNames)).Length; ++indexBitGameMode)
        {
            for (int indexBitGameSetting = 0; indexBitGameSetting < System.Enum.GetNames(typeof(GameSettingTogglesNames)).Length; ++indexBitGameSetting)
            {
                if (gameModeToggles[indexBitGameMode] != null && gameModeToggles[indexBitGameMode].isOn && 
                    gameSettingToggles [indexBitGameSetting]!= null && gameSettingToggles[indexBitGameSetting].isOn)
                {
                    short bitInMask = (short)(1 << (indexBitGameMode * System.Enum.GetNames(typeof(GameSettingTogglesNames)).Length));
                    bitInMask <<= (indexBitGameSetting);
                    settingValuesBits |= bitInMask;
                }
                else
                {
                    short bitInMask = (short)(1 << (indexBitGameMode * System.Enum.GetNames(typeof(GameSettingTogglesNames)).Length));
                    bitInMask <<= indexBitGameSetting;
                    bitInMask = (short)~bitInMask;
                    settingValuesBits &= bitInMask;
                }
            }
        }
    }

    #region EVENT METHOD

    void OnReceiveRaiseEvent(byte eventcode, object content, int senderid)
    {
        switch ((NetworkGameEventsCode)eventcode)
        {
            case NetworkGameEventsCode.StartMatch:
                MagicDebug.DebugLogError("LEVEL CHOOSE MATCHMAKING DONE");
                matchmakingDone = true;
                LoadPlayerChoose(false, true);
                MagicDebug.DebugLogError("LEVEL CHOOSE MATCHMAKING DONE end");
                break;
        }
    }

    public void OnJoinedRoom()
    {
        currentState = PvP_LevelChoose_State.MatchmakingConnected;
        if (PhotonNetwork.room.PlayerCount > 1 && !MatchmakingTimerText.gameObject.activeSelf)
        {
            MatchmakingTimerText.gameObject.SetActive(true);
            MatchmakingTimerText.text = string.Format("{0}", (int)(CustomNetworkManager.singleton.matchmakingTimer + 0.7));
        }
        PlayerUI.GetPlayerUI().menuManager.ShowMenu(searchingWindow);

        connectedPlayersUI.SetRoomSearchStarted(true);
    }

    public void OnCreatedRoom()
    {
        if (!startingPrivateGame)
            CustomNetworkManager.singleton.SetRandomMap();
        else
        {
            SetUpRestartPrivateGame();
            startingPrivateGame = false;
        }
    }

    public void OnFailedToConnectToPhoton(object parameters)
    {
        MagicDebug.DebugLogError("NETWORK :OnFailedToConnectToPhoton. StatusCode: " + parameters + " ServerAddress: " + PhotonNetwork.ServerAddress);
    }

    public void OnDisconnectedFromLoadBalancing()
    {
        CloseJoinRoom();
        PlatformManager.Current.LeaveAll();
        CustomNetworkManager.singleton.DisconnectFromPhotonServer(true);        
        LoadOnlineChoose();
    }

    #endregion
}
