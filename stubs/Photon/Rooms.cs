// Stand-in for Photon PUN 1's players, rooms and their options (online-play library; the real one can't be had here).
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>A player in the current room. Here only the local player exists.</summary>
public partial class PhotonPlayer
{
    private int actorID = -1;
    private string nickName = string.Empty;
    public readonly bool IsLocal;

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        this.IsLocal = isLocal;
        this.actorID = actorID;
        this.nickName = name ?? string.Empty;
        this.CustomProperties = new Hashtable();
    }

    public int ID
    {
        get { return actorID; }
    }

    public string NickName
    {
        get { return nickName; }
        set { nickName = value ?? string.Empty; }
    }

    public string UserId { get; set; }

    /// <summary>Only string keys are kept; a key set to null is removed.</summary>
    public Hashtable CustomProperties { get; internal set; }

    /// <summary>
    /// Kept at once (there is no server to confirm it) and reported to every MonoBehaviour's
    /// OnPhotonPlayerPropertiesChanged(object[] { player, changedProps }), as PUN does offline.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null)
        {
            return;
        }
        Hashtable customProps = Extensions.StripToStringKeys(propertiesToSet);
        CustomProperties.Merge(customProps);
        CustomProperties.StripKeysWithNullValues();
        PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", this, customProps);
    }

    internal void ChangeLocalID(int newID)
    {
        actorID = newID;
    }

    public override string ToString()
    {
        return string.IsNullOrEmpty(NickName) ? "#" + ID.ToString("00") : "'" + NickName + "'";
    }
}

/// <summary>What the lobby lists about a room.</summary>
public partial class RoomInfo
{
    protected string name;
    protected bool isOpen = true;
    protected bool isVisible = true;
    protected byte maxPlayers;
    protected int playerCount;
    private Hashtable customProperties = new Hashtable();

    protected internal RoomInfo(string roomName, Hashtable properties)
    {
        name = roomName;
        if (properties != null)
        {
            customProperties.Merge(Extensions.StripToStringKeys(properties));
            customProperties.StripKeysWithNullValues();
        }
    }

    public Hashtable CustomProperties
    {
        get { return customProperties; }
    }

    public string Name
    {
        get { return name; }
    }

    public virtual bool IsOpen
    {
        get { return isOpen; }
        set { isOpen = value; }
    }

    public virtual bool IsVisible
    {
        get { return isVisible; }
        set { isVisible = value; }
    }

    public virtual int MaxPlayers
    {
        get { return maxPlayers; }
        set { maxPlayers = (byte)value; }
    }

    public virtual int PlayerCount
    {
        get { return playerCount; }
    }
}

/// <summary>The room the local player is in (an offline-mode room: it lives on this machine only).</summary>
public partial class Room : RoomInfo
{
    private string[] expectedUsers;

    internal Room(string roomName, RoomOptions options, string[] expectedUsers) : base(roomName, options != null ? options.CustomRoomProperties : null)
    {
        if (options != null)
        {
            isVisible = options.IsVisible;
            isOpen = options.IsOpen;
            maxPlayers = options.MaxPlayers;
        }
        this.expectedUsers = expectedUsers ?? new string[0];
    }

    public override int PlayerCount
    {
        get { return PhotonNetwork.playerList.Length; }
    }

    public string[] ExpectedUsers
    {
        get { return expectedUsers; }
    }

    public void SetExpectedUsers(string[] newExpectedUsers)
    {
        if (newExpectedUsers == null || newExpectedUsers.Length == 0)
        {
            UnityEngine.Debug.LogError("newExpectedUsers array is null or empty, call Room.ClearExpectedUsers() instead if this is what you want.");
            return;
        }
        expectedUsers = newExpectedUsers;
    }

    /// <summary>
    /// Kept at once and reported to every MonoBehaviour's
    /// OnPhotonCustomRoomPropertiesChanged(Hashtable changedProps).
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null)
        {
            return;
        }
        Hashtable customProps = Extensions.StripToStringKeys(propertiesToSet);
        CustomProperties.Merge(customProps);
        CustomProperties.StripKeysWithNullValues();
        PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", customProps);
    }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", name, isVisible ? "visible" : "hidden", isOpen ? "open" : "closed", PlayerCount, maxPlayers);
    }
}

public partial class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public bool CleanupCacheOnLeave = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
    public bool PublishUserId;
}

/// <summary>A lobby kind and name; the game only passes null (the default lobby).</summary>
public partial class TypedLobby
{
}

public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2
}

public enum EventCaching : byte
{
    DoNotCache = 0,
    MergeCache = 1,
    ReplaceCache = 2,
    RemoveCache = 3,
    AddToRoomCache = 4,
    AddToRoomCacheGlobal = 5,
    RemoveFromRoomCache = 6,
    RemoveFromRoomCacheForActorsLeft = 7,
    SliceIncreaseIndex = 10,
    SliceSetIndex = 11,
    SlicePurgeIndex = 12,
    SlicePurgeUpToIndex = 13
}

public partial class RaiseEventOptions
{
    public EventCaching CachingOption;
    public int[] TargetActors;
    public ReceiverGroup Receivers;
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}
