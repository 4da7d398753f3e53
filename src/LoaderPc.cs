/*
 * Implements the platform loader on top of Facepunch.Steamworks, using a Steam lobby as the party
 * that friends join before a Photon match. Init creates the Steam client and subscribes to invite,
 * join-request, lobby chat, achievement and lobby-joined events only when that client is valid.
 * Update then pumps Steam callbacks each frame. A join request stores the lobby id and starts a
 * coroutine that returns to the main menu and opens the PvP menu; JoinParty later joins that
 * stored lobby. The lobby owner relays the Photon room name as lobby chat, and other members join
 * that room when it arrives. Members publish their score as lobby member data, and the lobby
 * creator also publishes its Photon region; the getters read both back.
 */
using Facepunch.Steamworks;
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoaderPc : PlatformLoaderBase
{
    /// <summary>
    /// Your application ID from https://partner.steamgames.com/apps/index
    /// </summary>
    private const uint gameID = 780350;

    /// <summary>
    /// True only when the Steam client came up valid in Init. It gates Update and IsStartOK, and
    /// the Steam event handlers are subscribed only when it is set.
    /// </summary>
    private bool canProceed = false;

    private Facepunch.Steamworks.Client steamManager;

    private Texture2D texture;
    private List<Texture2D> textures;

    /// <summary>
    /// Lobby id from a pending invite. Zero means no invite, which is what IsInvitedToParty tests,
    /// and JoinParty resets it to zero after joining.
    /// </summary>
    private ulong lobbyToJoin;

    private string joinDataKey = "PhotonRoom";
    public bool achievementsInitOk = false;
    public Vector2 scrollPosition;

    // steam id to use when testing invitations, only for steam
    public ulong testID = 76561198042285161;
    public ulong testID2 = 76561198025346884;

    /// <summary>
    /// Maps each caller's two-argument callback to the one-argument wrapper actually subscribed to
    /// OnLobbyJoined, so the same wrapper can be found and unsubscribed later.
    /// </summary>
    private Dictionary<Action<bool, string>, Action<bool>> joinedPartyCallbacks = new Dictionary<Action<bool, string>, Action<bool>>();

    public override void Init()
    {
        Config.ForUnity(Application.platform.ToString());
        steamManager = new Facepunch.Steamworks.Client(gameID);
        SteamManager.OnAnyCallback += DebugPrintSteamCallback;

        // Checks the static Client.Instance rather than the field. When Steam is unavailable this
        // stays false, and the identity properties below return their fallbacks.
        canProceed = Client.Instance != null && Client.Instance.IsValid;

        // Reset on every Init and set only by OnAchievementsUpdated once Steam reports achievement
        // data.
        achievementsInitOk = false;
        if (canProceed)
        {
            Client.Instance.Friends.OnInvitedToGame += OnInvitedToGame;
            Client.Instance.Lobby.OnLobbyJoinRequested += OnReceiveLobbyJoinRequest;
            Client.Instance.Lobby.OnChatStringRecieved += OnMessageReceived;
            Client.Instance.Achievements.OnUpdated += OnAchievementsUpdated;
            Client.Instance.Lobby.OnLobbyJoined += OnSteamLobbyJoined;
        }
    }

    public override void RichPresenceToDisplay(RichPresence presence)
    {
    }

    private void OnAchievementsUpdated()
    {
        achievementsInitOk = true;
    }

    private void OnInvitedToGame(SteamFriend friend, string connect)
    {
        MagicDebug.DebugLog($"{friend.Name} invited me {connect}");
    }

    public override void OnEnable() { }

    public override OnlineFriendData[] GetOnlineFriends()
    {
        return null;
    }

    public override bool CanSave()
    {
        return true;
    }

    public override Texture2D GetAvatar(ulong id)
    {
        // A null image is logged and yields a null texture, so callers must handle null.
        Image steamTex = Client.Instance.Friends.Get(id).GetAvatar(Friends.AvatarSize.Medium);
        if (null == steamTex)
        {
            MagicDebug.DebugLogError($"Bad data got");
            return null;
        }

        Texture2D texture = new Texture2D(steamTex.Height, steamTex.Width);
        for (int y = 0; y < steamTex.Height; y++)
        {
            for (int x = 0; x < steamTex.Width; x++)
            {
                Facepunch.Steamworks.Color pixel = steamTex.GetPixel(x, y);
                // Steam channels are bytes from 0 to 255 and Unity colours are floats from 0 to 1,
                // so 255 maps to 1.0 and 128 to about 0.502.
                UnityEngine.Color color = new UnityEngine.Color(pixel.r / 255.0f, pixel.g / 255.0f, pixel.b / 255.0f, pixel.a / 255.0f);
                // Writes the rows in reverse order, flipping the image vertically to match Unity's
                // bottom-up row order.
                texture.SetPixel(x, steamTex.Height - y, color);
            }
        }

        // Apply uploads the SetPixel changes to the GPU; until it is called, the texture does not
        // show the new pixels.
        texture.Apply();

        return texture;
    }

    private void DebugPrintSteamCallback(System.Object obj)
    {
    }

    // Update is called once per frame
    private void Update()
    {
        // Pumps Steam callbacks each frame; the events subscribed in Init fire from within this
        // call.
        if (canProceed) SteamManager.Update();
    }

    public override void OnDisable()
    {
        // Disposes the Steam client when the loader is disabled; PlatformManager forwards its own
        // OnDisable here.
        SteamManager.Dispose();
    }

    public override bool IsStartOK()
    {
        return canProceed;
    }

    public override bool IsInviteAvailable()
    {
        return true;
    }

    public override void InviteFriendToParty()
    {
        // If this client already owns a valid lobby, only the invite overlay is needed. Otherwise
        // a friends-only lobby with room for 4 members is created first, and OnSteamLobbyCreated
        // opens the overlay.
        if (Client.Instance.Lobby.IsValid && Client.Instance.Lobby.IsOwner)
            Client.Instance.Lobby.OpenFriendInviteOverlay();
        else
        {
            // This uses assignment rather than +=, so repeated invites replace the creation
            // handler instead of stacking it.
            Client.Instance.Lobby.OnLobbyCreated = OnSteamLobbyCreated;
            Client.Instance.Lobby.Create(Lobby.Type.FriendsOnly, 4);
        }
    }

    List<string> partyIdList = new List<string>();
    /// <summary>
    /// Returns the same reused list on every call, cleared and refilled, so a caller holding an
    /// earlier result sees it change. Ids are stored as decimal strings, which
    /// DisplayProfileInParty parses back.
    /// </summary>
    public override List<string> GetPlayerIdsInParty()
    {
        partyIdList.Clear();
        var memberIds = Client.Instance.Lobby.GetMemberIDs();
        foreach (var id in memberIds)
        {
            partyIdList.Add(id.ToString());
        }

        return partyIdList;
    }

    List<string> partyNameList = new List<string>();
    /// <summary>
    /// Names come in lobby member order, so they line up index for index with GetPlayerIdsInParty
    /// while membership is unchanged.
    /// </summary>
    public override List<string> GetPartyPlayerNameList()
    {
        partyNameList.Clear();
        var memberIds = Client.Instance.Lobby.GetMemberIDs();
        foreach (var id in memberIds)
        {
            partyNameList.Add(Client.Instance.Friends.GetName(id));
        }

        return partyNameList;
    }

    /// <summary>
    /// memberId is an index into the current member array, not a Steam id. The method reads that
    /// member's sc entry: stored text 1500 returns 1500, while missing or non-numeric data returns
    /// -1.
    /// </summary>
    public override int GetPartyMemberScore(int memberId)
    {
        var memberIds = Client.Instance.Lobby.GetMemberIDs();
        string scoreStr = Client.Instance.Lobby.GetMemberData(memberIds[memberId], "sc");
        int score = 0;
        if (Int32.TryParse(scoreStr, out score))
            return score;

        return -1;
    }

    public override int GetPartyPlayerCount()
    {
        var memberIds = Client.Instance.Lobby.GetMemberIDs();
        return memberIds.Length;
    }

    public override string GetNameFromID(ulong playerID)
    {
        return Client.Instance.Friends.GetName(playerID);
    }

    public override bool IsPartyOwner()
    {
        return Client.Instance.Lobby.IsOwner;
    }

    /// <summary>
    /// Takes the same path as an incoming Steam join request: it stores the lobby and starts the
    /// menu coroutine. The actual join waits for JoinParty.
    /// </summary>
    public override void SetLobbyToJoinId(ulong lobbyId)
    {
        lobbyToJoin = lobbyId;
        StartCoroutine(WaitAndLoadPvpSelectorScene());
    }

    public override bool IsInvitedToParty()
    {
        return lobbyToJoin != 0;
    }

    public override void SetPartyJoinable(bool joinable)
    {
        Client.Instance.Lobby.Joinable = joinable;
    }

    public override void JoinParty()
    {
        // Clears the pending id so IsInvitedToParty turns false once the join is issued.
        Client.Instance.Lobby.Join(lobbyToJoin);
        lobbyToJoin = 0;
    }

    public override void LeaveParty()
    {
        Client.Instance.Lobby.Leave();
    }
	
    public override bool IsInParty()
    {
        return Client.Instance.Lobby.IsValid;
    }

    public override void SendJoinGameRoom(string roomName)
    {
        // The room name goes out as lobby chat; OnMessageReceived on the other members treats chat
        // from the owner as a room to join.
        Client.Instance.Lobby.SendChatMessage(roomName);
    }

    public override CloudRegionCode GetHostRegion()
    {
        // Reads the region the lobby owner published in OnSteamLobbyCreated, stored as the enum's
        // integer value. When the entry is absent or unparsable, it falls back to this client's
        // own Photon region.
        string regionStr = Client.Instance.Lobby.GetMemberData(Client.Instance.Lobby.Owner, "reg");
        int region = 0;
        if (Int32.TryParse(regionStr, out region))
            return (CloudRegionCode)region;

        return PhotonNetwork.CloudRegion;
    }

    public override void SetOnJoinedPartyCallback(Action<bool, string> action, bool remove = false)
    {
        if (null == action)
            return;

        Action<bool> registered;
        // Any earlier registration of the same delegate is dropped first. Registering twice
        // therefore replaces rather than duplicates, and remove=true only unsubscribes.
        if (joinedPartyCallbacks.TryGetValue(action, out registered))
        {
            // avoid adding this call back multiple times
            Client.Instance.Lobby.OnLobbyJoined -= registered;
            joinedPartyCallbacks.Remove(action);
        }

        if (!remove)
        {
            // The wrapper adapts the one-argument Steam event to the two-argument callback,
            // passing an empty string each time.
            Action<bool> callback = (ok) =>
            {
                action.Invoke(ok, string.Empty);
            };

            joinedPartyCallbacks[action] = callback;
            Client.Instance.Lobby.OnLobbyJoined += callback;
        }
    }

    public override bool LaunchEventReceived()
    {
        return true;
    }

    public override void DisplayProfileInParty(int partyIndex)
    {
        List<string> playerIdsList = GetPlayerIdsInParty();
        if (null != playerIdsList)
        {
            // partyIndex indexes the decimal id strings, which are parsed back to a Steam id for
            // the profile overlay.
            ulong userId = ulong.Parse(playerIdsList[partyIndex]);
            SteamManager.Overlay.OpenProfile(userId);
        }
        else
        {
            MagicDebug.DebugLogError($"Error: no existing profile list");
        }
    }

    void OnSteamLobbyCreated(bool lobbyCreated)
    {
        if (lobbyCreated)
        {
            // Once the lobby exists, invites can go out. Score and region are published so members
            // can read them through GetPartyMemberScore and GetHostRegion.
            Client.Instance.Lobby.OpenFriendInviteOverlay();
            
            Client.Instance.Lobby.SetMemberData("sc", (SaveManager.GetSavedData().savedGameValues.GetOnlineScore().ToString()));
            Client.Instance.Lobby.SetMemberData("reg", ((int)PhotonNetwork.CloudRegion).ToString());
        }
        else
        {
            MagicDebug.DebugLogError($"STEAM LOBBY CREATION FAILED");
        }
    }

    void OnSteamLobbyJoined(bool joinSuccess)
    {
        // Publishes this player's online score for GetPartyMemberScore; it runs whatever the value
        // of joinSuccess.
        Client.Instance.Lobby.SetMemberData("sc", (SaveManager.GetSavedData().savedGameValues.GetOnlineScore().ToString()));
        MagicDebug.DebugLog($"LOBBY JOINED {joinSuccess}");
    }

    // on message reveived from steam lobby
    void OnMessageReceived(ulong steamId, string msg)
    {
        // Only chat from the lobby owner that did not come from this client is treated as a Photon
        // room name, so the owner ignores its own relay.
        if (steamId == Client.Instance.Lobby.Owner && steamId != Client.Instance.SteamId)
        {
            CustomNetworkManager.singleton.JoinRoomFromParty(msg);
        }
    }

    void OnReceiveLobbyJoinRequest(ulong lobbyID)
    {
        lobbyToJoin = lobbyID;
        StartCoroutine(WaitAndLoadPvpSelectorScene());
    }

    IEnumerator WaitAndLoadPvpSelectorScene()
    {
        // Waits out any scene load in progress before touching the menus.
        while (!ScenesLoader.GetIsLoaded())
        {
            yield return null;
        }

        // Outside the main menu, this closes the options and pause menus, resumes the game and
        // returns to the main menu, then waits for that load to finish.
        if(CustomSceneManager.currentMapType != CustomSceneManager.MapType.MainMenu)
        {
            if (PlayerUI.GetPlayerUI().IsOptionsShown())
            {
                PlayerUI.GetPlayerUI().menuManager.ShowMenu(PlayerUI.GetPlayerUI().pauseMenu);
            }
            if (PlayerUI.IsPauseMenuShown)
                PlayerUI.GetPlayerUI().EffectiveUnPausePlayerUI();

            PauseManager.ResumeGame(true);
            ScenesLoader.ReturnToMainMenu();
            while (!ScenesLoader.GetIsLoaded())
            {
                yield return null;
            }
        }

        GameModeMenu gameMode = FindObjectOfType<GameModeMenu>();
        if (gameMode)
        {
            gameMode.OnStartPvpMenu();
        }

        // Uses a real-time wait so it still elapses when the time scale is zero; it is skipped
        // when an additional menu is already open.
        if(!PlayerUI.GetPlayerUI().IsInAdditionalMenu)
            yield return new WaitForSecondsRealtime(3f);

        // Sets the Photon identity before the PvP menu starts joining, using the Steam id and name
        // or their fallbacks.
        PhotonNetwork.player.UserId = UserID;
        PhotonNetwork.playerName = PlayerNickname;
        StartPvpMenuAndJoin(gameMode ? gameMode.gameObject : null);
    }

    void StartPvpMenuAndJoin(GameObject mainMenuRef)
    {
        // An already open PvP menu starts joining directly. Otherwise the current menu is closed
        // and the PvP menu is opened with a callback that points it at the online join screen.
        if (PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu is Pvp_Menu)
        {
            MagicDebug.DebugLogError($"GetCurrentAdditionalMenu");
            (PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as Pvp_Menu).levelChooseCmp.StartJoiningParty();
        }
        else
        {
            PlayerUI.GetPlayerUI().ExitCurrentAdditionalMenu();
            MagicDebug.DebugLogError($"ENABLE MENU PVP");
            PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.PVP, true, true, false, () =>
            {
                MagicDebug.DebugLogError($"ENABLED PVP MENU");
                var pvp = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as Pvp_Menu;
                if (pvp != null)
                {
                    pvp.firstMenuToDisplay = Pvp_Menu.PVPmenuType.JoinOnline;
                    pvp.OpenMenuFrom = Pvp_Menu.MenuSource.MainMenu;
                    pvp.MainMenuReference = mainMenuRef;
                }
            });
        }
        RichPresenceToDisplay(RichPresence.PVP);
    }

    void OnMemberDataChange(ulong steamID)
    {
    }

    public override void ConnectOnline()
    {
        // Marks this as an explicit attempt, so the base Photon callbacks report the auth result
        // once.
        isFromConnectionAttempt = true;
        PhotonNetwork.AuthValues = new AuthenticationValues(UserID);
        CustomNetworkManager.singleton.ConnectToPhotonServer();
    }

    public override void SetPhotonUserId()
    {
        // Uses the same identity values as ConnectOnline and the join coroutine, read through
        // PlatformManager.Current.
        PhotonNetwork.player.UserId = PlatformManager.Current.UserID;
        PhotonNetwork.playerName = PlatformManager.Current.PlayerNickname;
    }

    public override void LeaveAll()
    {
        // The null and validity checks let this run even when Steam never started.
        if(Client.Instance != null && Client.Instance.Lobby != null && Client.Instance.Lobby.IsValid)
            Client.Instance.Lobby.Leave();
    }

    public override ulong PlayerId
    {
        get
        {
            // Zero stands for no valid Steam client.
            if (null == SteamManager || false == SteamManager.IsValid)
            {
                return 0;
            }

            return SteamManager.SteamId;
        }
    }

    public override string UserID
    {
        get
        {
            if (null == SteamManager || false == SteamManager.IsValid)
            {
                // The fallback id is Player plus a number from 0 to 99999, drawn anew on each
                // read, so two reads can differ, for example Player4821 and then Player77.
                return "Player" + UnityEngine.Random.Range(0, 100000);
            }

            return PlayerId.ToString();
        }
    }

    public override string PlayerNickname
    {
        get
        {
            if (null == SteamManager || false == SteamManager.IsValid)
            {
                // Falls back to the operating system account name when Steam is unavailable.
                return Environment.UserName;
            }

            return SteamManager.Username;
        }
    }

    /// <summary>
    /// Exposes the client created in Init; it is null before Init runs.
    /// </summary>
    public Facepunch.Steamworks.Client SteamManager
    {
        get
        {
            return steamManager;
        }
    }

    public override void DisplaySaveWarning()
    {
    }
}
