/*
 * Serves as the base for platform loaders: it declares the party, identity, avatar and save
 * operations each platform implements, and handles the shared Photon connection callbacks. A
 * subclass's ConnectOnline sets isFromConnectionAttempt. The first of OnConnectedToMaster,
 * OnJoinedLobby or OnFailedToConnectToPhoton to run then clears that flag and raises
 * eventAuthFinished once. On joining a Photon room, a party owner relays the room name to the
 * party through SendJoinGameRoom.
 */
using Photon;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Magic.Helpers;

public abstract class PlatformLoaderBase : MonoBehaviour
{
    public delegate void OnNetworkAuthFinishedDelegate(ConnectResult result, string error);
    public event OnNetworkAuthFinishedDelegate eventAuthFinished;

    /// <summary>
    /// Raises eventAuthFinished only if something is subscribed; on success, error defaults to
    /// empty.
    /// </summary>
    protected virtual void OnAuthFinished(ConnectResult result, string error = "")
    {
        if (eventAuthFinished != null)
            eventAuthFinished(result, error);
    }

    public void ClearOnAuthFinishedEvent()
    {
        // Drops every subscriber at once.
        eventAuthFinished = null;
    }

    public virtual void OnConnectedToMaster()
    {
        MagicDebug.DebugLogError("CONNECTED TO PHOTON MASTER");
        // The flag is cleared before reporting, so whichever of this and OnJoinedLobby runs first
        // reports success and the other stays silent.
        if (isFromConnectionAttempt)
        {
            isFromConnectionAttempt = false;
            OnAuthFinished(ConnectResult.SUCCESS);
        }
    }

    public virtual void OnJoinedLobby()
    {
        MagicDebug.DebugLogError("CONNECTED TO PHOTON LOBBY");
        if (isFromConnectionAttempt)
        {
            isFromConnectionAttempt = false;
            OnAuthFinished(ConnectResult.SUCCESS);
        }
    }

    public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        if (isFromConnectionAttempt)
        {
            isFromConnectionAttempt = false;
            // Reports the failure as retryable, with the Photon cause appended to the base error
            // text.
            OnAuthFinished(ConnectResult.FAILURE_TRY_AGAIN, $"{ConnectionErrors.PhotonConnectFailure} {cause.ToString()}");
            MagicDebug.DebugLogError($"FAILED TO CONNECT TO PHOTON, Cause: {cause}");
        }
    }

    public virtual void OnCustomAuthenticationFailed(string debugMessage)
    {
        MagicDebug.DebugLogError($"FAILED CUSTOM AUTH, ERROR: {debugMessage}");
    }

    public virtual void OnCreatedRoom() { }

    public virtual void OnJoinedRoom()
    {
        // Only a started, invite-capable party owner broadcasts the room, so members who join it
        // do not rebroadcast.
        if (IsStartOK() && IsInviteAvailable() && IsInParty() && IsPartyOwner())
        {
            SendJoinGameRoom(PhotonNetwork.room.Name);
        }
    }
    
    #region ABSTRACT_CLASSES
    //entry point for platform loader
    public abstract void Init();

    public abstract void OnEnable();
    public abstract void OnDisable();

    public abstract bool IsStartOK();
    public abstract void DisplaySaveWarning();

    public abstract bool IsInviteAvailable();

    public abstract ulong PlayerId { get; }
    public abstract string UserID { get; }
    public abstract string PlayerNickname { get; }

    public abstract Texture2D GetAvatar(ulong id);
    public abstract OnlineFriendData[] GetOnlineFriends();

    public abstract void InviteFriendToParty();
    public abstract List<string> GetPlayerIdsInParty();
    public abstract List<string> GetPartyPlayerNameList();
    public abstract int GetPartyMemberScore(int memberId);
    public abstract int GetPartyPlayerCount();
    public abstract string GetNameFromID(ulong playerID);
    public abstract bool IsPartyOwner();
    public abstract bool IsInParty();
    public abstract bool IsInvitedToParty();
    public abstract void SetLobbyToJoinId(ulong id);
    public abstract void SetPartyJoinable(bool joinable);
    public abstract void JoinParty();
    public abstract void LeaveParty();
    public abstract void LeaveAll();
    public abstract void SendJoinGameRoom(string roomName);
    public abstract CloudRegionCode GetHostRegion();

    public abstract void SetOnJoinedPartyCallback(Action<bool, string> action, bool remove = false);
    public abstract void ConnectOnline();
    public abstract void SetPhotonUserId();

    public abstract bool CanSave();
    public abstract bool LaunchEventReceived();
    public abstract void DisplayProfileInParty(int partyIndex);

    public abstract void RichPresenceToDisplay(RichPresence presenceId);
    #endregion

    protected bool authProcessSuccess;
    /// <summary>
    /// Set by ConnectOnline and consumed by the Photon callbacks above; while it is false, those
    /// callbacks report nothing.
    /// </summary>
    protected bool isFromConnectionAttempt = false;
    protected Coroutine authCoroutine;
    public const float singleOperationTimeout = 20;


    /// <summary>
    /// Localization term keys for the party-join failure messages.
    /// </summary>
    [I2Term]
    public string notJoinableMessage = "UI_MENU/PVP/Online/PartyClosed";

    [I2Term]
    public string alreadyStartedMessage = "UI_MENU/PVP/Online/AlreadyStarted";

    [I2Term]
    public string notFoundMessage = "UI_MENU/PVP/Online/PartyNotFound";

    [I2Term]
    public string fullMessage = "UI_MENU/PVP/Online/PartyFull";

    [I2Term]
    public string joinFailedMessage = "UI_MENU/PVP/Online/JoinFail";

    [I2Term]
    public string joinFriendFailedMessage = "UI_MENU/PVP/JoinFriendFail";
}
