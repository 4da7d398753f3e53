// Stand-in for Photon PUN 1's PhotonNetwork (online-play library; the real one and its servers can't be had here).
//
// An offline, single-machine PUN. Nothing goes over the network.
//
// Without offline mode (the game's own path), connecting fails as on a machine without internet:
//   PhotonNetwork.ConnectUsingSettings(version) answers true and sets connectionStateDetailed to
//   ConnectingToNameServer; on the next frame every active MonoBehaviour gets
//   OnFailedToConnectToPhoton(DisconnectCause.ExceptionOnConnect), then OnDisconnectedFromPhoton(),
//   and the state is PeerCreated again. connected and inRoom stay false, player.ID is -1.
//
// Offline mode (PUN's own feature; test API):
//   PhotonNetwork.offlineMode = true;        // connected = true, isMasterClient = true,
//                                            // OnConnectedToMaster() sent at once
//   (or PhotonServerSettings.HostType = ServerSettings.HostingOption.OfflineMode before ConnectUsingSettings)
//   PhotonNetwork.CreateRoom("r", new RoomOptions { CustomRoomProperties = ... }, null, null);
//                                            // inRoom = true, room.Name "r", player.ID = 1,
//                                            // OnCreatedRoom() then OnJoinedRoom() sent at once
//   PhotonNetwork.JoinRoom("r")              // the same, also sends OnCreatedRoom
//   PhotonNetwork.Instantiate("PrefabInResources", pos, rot, 0)
//                                            // Resources.Load<GameObject>; views get ids 1001, 1002...
//                                            // owned by the local player; OnPhotonInstantiate(info) sent
//   view.RPC("Name", PhotonTargets.All, args)// calls [PunRPC] Name(args[, PhotonMessageInfo]) at once on
//                                            // the view's GameObject (All, AllBuffered, AllViaServer,
//                                            // MasterClient, or the local PhotonPlayer; never Others)
//   PhotonNetwork.RaiseEvent(code, content, true, new RaiseEventOptions { Receivers = ReceiverGroup.All })
//                                            // OnEventCall(code, content, player.ID) on the next frame
//                                            // (All, MasterClient, or TargetActors holding player.ID)
//   player.SetCustomProperties(h) / room.SetCustomProperties(h)
//                                            // kept at once (string keys only, null removes);
//                                            // OnPhotonPlayerPropertiesChanged(object[] { player, h }) /
//                                            // OnPhotonCustomRoomPropertiesChanged(h) sent at once
//   PhotonNetwork.LeaveRoom()                // OnLeftRoom()
//   PhotonNetwork.Disconnect()               // offlineMode = false, OnDisconnectedFromPhoton()
// Callbacks are found by name (public or not, no or one parameter) on every MonoBehaviour of every
// active GameObject. Queued incoming messages (RaiseEvent, connection results) are handled at the
// start of each frame (UnityEngine.EngineHost.FrameUpdate) while isMessageQueueRunning.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;

public static partial class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Receives RaiseEvent events (here: those the local player raised for itself).</summary>
    public static EventCallback OnEventCall;

    private static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
    private static bool isOfflineMode;
    private static Room offlineModeRoom;
    private static int masterClientId;
    private static ClientState state = ClientState.PeerCreated;
    private static int connectAttempt;
    private static bool messageQueueRunning = true;
    private static int sendRateOnSerializeField = 10;
    private static int sendRateField = 20;
    private static int lastUsedViewSubId;
    private static readonly HashSet<int> manuallyAllocatedViewIds = new HashSet<int>();
    private static readonly Dictionary<int, PhotonView> photonViewList = new Dictionary<int, PhotonView>();
    private static readonly List<Action> incoming = new List<Action>();
    private static bool dispatcherHooked;
    private static readonly Dictionary<(Type, string, Type, int), MethodInfo> messageMethodCache = new Dictionary<(Type, string, Type, int), MethodInfo>();
    private static readonly Dictionary<Type, List<MethodInfo>> rpcMethodCache = new Dictionary<Type, List<MethodInfo>>();

    /// <summary>
    /// A fresh object whose HostType starts as PhotonCloud, not the PhotonServerSettings asset that
    /// PUN loads from Resources, so values saved in that asset are not seen here unless this field
    /// is assigned.
    /// </summary>
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static AuthenticationValues AuthValues { get; set; }
    public static bool autoJoinLobby = true;
    public static bool automaticallySyncScene { get; set; }
    /// <summary>
    /// Ignored in this stub: ExecuteRpc calls GetComponents on the view for every RPC, whereas in
    /// PUN setting this true makes each view keep and reuse a cached list of its MonoBehaviours for
    /// RPCs.
    /// </summary>
    public static bool UseRpcMonoBehaviourCache;

    private static string gameVersion;

    static PhotonNetwork()
    {
        EngineHost.ResetHooks += ResetForHost;
    }

    /// <summary>EngineHost.Reset (tests): back to a fresh, unconnected PUN.</summary>
    private static void ResetForHost()
    {
        isOfflineMode = false;
        offlineModeRoom = null;
        masterClientId = 0;
        state = ClientState.PeerCreated;
        connectAttempt++;
        messageQueueRunning = true;
        sendRateField = 20;
        sendRateOnSerializeField = 10;
        lastUsedViewSubId = 0;
        manuallyAllocatedViewIds.Clear();
        photonViewList.Clear();
        incoming.Clear();
        OnEventCall = EngineHost.KeepStatic(OnEventCall);
        localPlayer.ChangeLocalID(-1);
        localPlayer.NickName = string.Empty;
        localPlayer.UserId = null;
        localPlayer.CustomProperties = new Hashtable();
        PhotonServerSettings = new ServerSettings();
        AuthValues = null;
        autoJoinLobby = true;
        automaticallySyncScene = false;
        UseRpcMonoBehaviourCache = false;
        gameVersion = null;
    }

    #region State

    public static bool offlineMode
    {
        get { return isOfflineMode; }
        set
        {
            if (value == isOfflineMode)
            {
                return;
            }
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            if (state != ClientState.PeerCreated)
            {
                // An attempt under way is dropped without callbacks.
                connectAttempt++;
                state = ClientState.PeerCreated;
            }
            isOfflineMode = value;
            if (isOfflineMode)
            {
                localPlayer.ChangeLocalID(-1);
                SendMonoMessage("OnConnectedToMaster");
            }
            else
            {
                offlineModeRoom = null;
                localPlayer.ChangeLocalID(-1);
            }
        }
    }

    public static ClientState connectionStateDetailed
    {
        get
        {
            if (isOfflineMode)
            {
                return offlineModeRoom != null ? ClientState.Joined : ClientState.ConnectedToMaster;
            }
            return state;
        }
    }

    /// <summary>True in offline mode only: no server can be reached here.</summary>
    public static bool connected
    {
        get
        {
            if (isOfflineMode)
            {
                return true;
            }
            return state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.Disconnecting && state != ClientState.ConnectingToNameServer;
        }
    }

    public static bool inRoom
    {
        get { return connectionStateDetailed == ClientState.Joined; }
    }

    /// <summary>No lobby is ever joined (offline mode has none either).</summary>
    public static bool insideLobby
    {
        get { return false; }
    }

    public static bool isMasterClient
    {
        get
        {
            if (isOfflineMode)
            {
                return true;
            }
            return inRoom && masterClientId == localPlayer.ID;
        }
    }

    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return inRoom ? new PhotonPlayer[] { localPlayer } : new PhotonPlayer[0]; }
    }

    public static Room room
    {
        get { return isOfflineMode ? offlineModeRoom : null; }
    }

    public static string playerName
    {
        get { return localPlayer.NickName; }
        set { localPlayer.NickName = value; }
    }

    public static string ServerAddress
    {
        get { return "<not connected>"; }
    }

    public static CloudRegionCode CloudRegion
    {
        get { return CloudRegionCode.none; }
    }

    /// <summary>Offline: Time.time. Not connected: 0, as no server clock was ever fetched.</summary>
    public static double time
    {
        get { return isOfflineMode ? (double)Time.time : 0.0; }
    }

    public static int ServerTimestamp
    {
        get { return isOfflineMode ? (int)(Time.time * 1000f) : 0; }
    }

    public static int sendRate
    {
        get { return sendRateField; }
        set
        {
            sendRateField = value;
            if (value < sendRateOnSerializeField)
            {
                sendRateOnSerializeField = value;
            }
        }
    }

    public static int sendRateOnSerialize
    {
        get { return sendRateOnSerializeField; }
        set
        {
            if (value > sendRateField)
            {
                Debug.LogError("Error: Can not set the OnSerialize rate higher than the overall SendRate.");
                value = sendRateField;
            }
            sendRateOnSerializeField = value;
        }
    }

    /// <summary>While false, incoming messages (events, connection results) wait in the queue.</summary>
    public static bool isMessageQueueRunning
    {
        get { return messageQueueRunning; }
        set
        {
            messageQueueRunning = value;
            if (value && incoming.Count > 0)
            {
                HookDispatcher();
            }
        }
    }

    #endregion

    #region Connection

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != ClientState.PeerCreated)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + connectionStateDetailed);
            return false;
        }
        PhotonNetwork.gameVersion = gameVersion;
        if (PhotonServerSettings.HostType == ServerSettings.HostingOption.OfflineMode)
        {
            offlineMode = true;
            return true;
        }
        if (isOfflineMode)
        {
            Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
        }
        offlineMode = false;
        isMessageQueueRunning = true;

        // The name server can't be reached: the attempt fails on the next frame.
        state = ClientState.ConnectingToNameServer;
        int attempt = ++connectAttempt;
        EnqueueIncoming(delegate
        {
            if (attempt != connectAttempt)
            {
                return;
            }
            state = ClientState.PeerCreated;
            SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (isOfflineMode)
        {
            offlineMode = false;
            offlineModeRoom = null;
            state = ClientState.PeerCreated;
            SendMonoMessage("OnDisconnectedFromPhoton");
            return;
        }
        if (state == ClientState.PeerCreated)
        {
            Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + state);
            return;
        }
        // Drops the attempt under way; the disconnection is reported on the next frame.
        state = ClientState.Disconnecting;
        int attempt = ++connectAttempt;
        EnqueueIncoming(delegate
        {
            if (attempt != connectAttempt)
            {
                return;
            }
            state = ClientState.PeerCreated;
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>
    /// Does nothing in this stub; PUN asks the server for its time here, and no server is ever
    /// reached in this stub.
    /// </summary>
    public static void FetchServerTimestamp()
    {
    }

    public static RoomInfo[] GetRoomList()
    {
        // Always empty in this stub; PUN answers the rooms listed in the joined lobby, and
        // insideLobby never becomes true here.
        return new RoomInfo[0];
    }

    #endregion

    #region Rooms

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
    {
        if (isOfflineMode)
        {
            if (offlineModeRoom != null)
            {
                Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom(roomName, roomOptions, expectedUsers, true);
            return true;
        }
        Debug.LogError("CreateRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    public static bool JoinRoom(string roomName)
    {
        return JoinRoom(roomName, null);
    }

    public static bool JoinRoom(string roomName, string[] expectedUsers)
    {
        if (isOfflineMode)
        {
            if (offlineModeRoom != null)
            {
                Debug.LogError("JoinRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom(roomName, null, expectedUsers, true);
            return true;
        }
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
            return false;
        }
        Debug.LogError("JoinRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (isOfflineMode)
        {
            offlineModeRoom = null;
            SendMonoMessage("OnLeftRoom");
            return true;
        }
        Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionStateDetailed);
        return false;
    }

    private static void EnterOfflineRoom(string roomName, RoomOptions roomOptions, string[] expectedUsers, bool createdRoom)
    {
        offlineModeRoom = new Room(roomName, roomOptions, expectedUsers);
        localPlayer.ChangeLocalID(1);
        masterClientId = 1;
        if (createdRoom)
        {
            SendMonoMessage("OnCreatedRoom");
        }
        SendMonoMessage("OnJoinedRoom");
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        return inRoom && id == localPlayer.ID ? localPlayer : null;
    }

    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null)
        {
            // Null clears every property of the local player.
            customProperties = new Hashtable();
            foreach (object key in localPlayer.CustomProperties.Keys)
            {
                customProperties[(string)key] = null;
            }
        }
        localPlayer.SetCustomProperties(customProperties);
    }

    #endregion

    #region Views and instantiation

    /// <summary>A free viewID of the local player (player.ID * 1000 + n), kept until the view is destroyed.</summary>
    public static int AllocateViewID()
    {
        int id = AllocateViewID(localPlayer.ID);
        manuallyAllocatedViewIds.Add(id);
        return id;
    }

    private static int AllocateViewID(int ownerId)
    {
        int ownerIdOffset = ownerId * MAX_VIEW_IDS;
        for (int i = 1; i < MAX_VIEW_IDS; i++)
        {
            int newSubId = (lastUsedViewSubId + i) % MAX_VIEW_IDS;
            if (newSubId == 0)
            {
                continue;
            }
            int newViewId = newSubId + ownerIdOffset;
            if (!photonViewList.ContainsKey(newViewId) && !manuallyAllocatedViewIds.Contains(newViewId))
            {
                lastUsedViewSubId = newSubId;
                return newViewId;
            }
        }
        throw new Exception(string.Format("AllocateViewID() failed. User {0} is out of subIds, as all viewIDs are used.", ownerId));
    }

    internal static void RegisterView(PhotonView view)
    {
        if (view.viewID == 0)
        {
            return;
        }
        PhotonView listed;
        if (photonViewList.TryGetValue(view.viewID, out listed) && listed != view && listed != null)
        {
            Debug.LogError(string.Format("PhotonView ID duplicate found: {0}. New: {1} old: {2}. Maybe one wasn't destroyed on scene load?!", view.viewID, view, listed));
        }
        photonViewList[view.viewID] = view;
        view.Registered = true;
    }

    internal static void UnregisterView(PhotonView view)
    {
        if (!view.Registered)
        {
            return;
        }
        PhotonView listed;
        if (photonViewList.TryGetValue(view.viewID, out listed) && ReferenceEquals(listed, view))
        {
            photonViewList.Remove(view.viewID);
            manuallyAllocatedViewIds.Remove(view.viewID);
        }
        view.Registered = false;
    }

    internal static PhotonView FindView(int viewID)
    {
        PhotonView view;
        if (photonViewList.TryGetValue(viewID, out view) && view != null)
        {
            return view;
        }
        return null;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return Instantiate(prefabName, position, rotation, group, null);
    }

    /// <summary>
    /// Loads the prefab from Resources like PUN, instantiates it, gives its views new viewIDs owned
    /// by the local player and sends OnPhotonInstantiate(PhotonMessageInfo) to its components.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!connected || !inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
            return null;
        }
        GameObject prefabGo = Resources.Load<GameObject>(prefabName);
        if (prefabGo == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        if (prefabGo.GetComponent<PhotonView>() == null)
        {
            Debug.LogError("Failed to Instantiate prefab:" + prefabName + ". Prefab must have a PhotonView component.");
            return null;
        }
        int viewCount = prefabGo.GetComponentsInChildren<PhotonView>(true).Length;
        int[] viewIDs = new int[viewCount];
        for (int i = 0; i < viewIDs.Length; i++)
        {
            viewIDs[i] = AllocateViewID(localPlayer.ID);
        }

        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefabGo, position, rotation);
        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < views.Length && i < viewIDs.Length; i++)
        {
            views[i].Registered = false;
            views[i].instantiationId = viewIDs[0];
            views[i].instantiationData = data;
            views[i].viewID = viewIDs[i];
        }
        PhotonMessageInfo info = new PhotonMessageInfo(localPlayer, ServerTimestamp, null);
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
        {
            InvokeMessage(behaviour, "OnPhotonInstantiate", new object[] { info });
        }
        return go;
    }

    /// <summary>Destroys a GameObject made by PhotonNetwork.Instantiate, with its views.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because it's null.");
            return;
        }
        PhotonView[] views = targetGo.GetComponentsInChildren<PhotonView>(true);
        if (views == null || views.Length <= 0)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
            return;
        }
        PhotonView viewZero = views[0];
        if (inRoom)
        {
            if (!viewZero.isMine)
            {
                Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + viewZero);
                return;
            }
            if (viewZero.instantiationId < 1)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + viewZero + ". Not Destroying GameObject or PhotonViews!");
                return;
            }
        }
        foreach (PhotonView view in views)
        {
            UnregisterView(view);
        }
        UnityEngine.Object.Destroy(targetGo);
    }

    #endregion

    #region RPC and events

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] parameters)
    {
        if (!connected)
        {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return;
        }
        if (room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        bool local;
        if (targetPlayer != null)
        {
            local = targetPlayer == localPlayer;
        }
        else
        {
            switch (target)
            {
                case PhotonTargets.All:
                case PhotonTargets.AllBuffered:
                case PhotonTargets.AllViaServer:
                case PhotonTargets.AllBufferedViaServer:
                    local = true;
                    break;
                case PhotonTargets.MasterClient:
                    local = isMasterClient;
                    break;
                default:
                    local = false;
                    break;
            }
        }
        if (local)
        {
            ExecuteRpc(view, methodName, parameters ?? new object[0]);
        }
    }

    private static void ExecuteRpc(PhotonView view, string methodName, object[] parameters)
    {
        PhotonMessageInfo info = new PhotonMessageInfo(localPlayer, ServerTimestamp, view);
        int receivers = 0;
        foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
        {
            if (behaviour == null)
            {
                continue;
            }
            foreach (MethodInfo method in GetRpcMethods(behaviour.GetType()))
            {
                if (method.Name != methodName)
                {
                    continue;
                }
                object[] args = MatchRpcArguments(method.GetParameters(), parameters, info);
                if (args == null)
                {
                    continue;
                }
                receivers++;
                // The return value is dropped, so a [PunRPC] method written as an iterator (with
                // yield) runs none of its body here; PUN starts such an IEnumerator result as a
                // coroutine on the behaviour.
                Invoke(method, behaviour, args);
            }
        }
        if (receivers == 0)
        {
            List<string> argTypes = new List<string>();
            foreach (object parameter in parameters)
            {
                argTypes.Add(parameter == null ? "null" : parameter.GetType().Name);
            }
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + string.Join(", ", argTypes));
        }
    }

    private static List<MethodInfo> GetRpcMethods(Type type)
    {
        List<MethodInfo> methods;
        if (rpcMethodCache.TryGetValue(type, out methods))
        {
            return methods;
        }
        methods = new List<MethodInfo>();
        HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.IsDefined(typeof(PunRPC), true) && seen.Add(method.GetBaseDefinition()))
                {
                    methods.Add(method);
                }
            }
        }
        rpcMethodCache[type] = methods;
        return methods;
    }

    /// <summary>The arguments for the method, with the PhotonMessageInfo appended if it takes one; null if they don't fit.</summary>
    private static object[] MatchRpcArguments(ParameterInfo[] parameterInfos, object[] parameters, PhotonMessageInfo info)
    {
        int count = parameters.Length;
        bool withInfo = parameterInfos.Length == count + 1 && parameterInfos[count].ParameterType == typeof(PhotonMessageInfo);
        if (parameterInfos.Length == 1 && parameterInfos[0].ParameterType == typeof(object[]) && !(count == 1 && (parameters[0] == null || parameters[0] is object[])))
        {
            return new object[] { parameters };
        }
        if (parameterInfos.Length != count && !withInfo)
        {
            return null;
        }
        object[] args = new object[parameterInfos.Length];
        for (int i = 0; i < count; i++)
        {
            object converted;
            if (!TryConvertArgument(parameterInfos[i].ParameterType, parameters[i], out converted))
            {
                return null;
            }
            args[i] = converted;
        }
        if (withInfo)
        {
            args[count] = info;
        }
        return args;
    }

    private static bool TryConvertArgument(Type parameterType, object value, out object converted)
    {
        converted = value;
        if (value == null)
        {
            return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
        }
        Type valueType = value.GetType();
        if (parameterType.IsAssignableFrom(valueType))
        {
            return true;
        }
        if (parameterType.IsEnum && Enum.GetUnderlyingType(parameterType) == valueType)
        {
            converted = Enum.ToObject(parameterType, value);
            return true;
        }
        if (valueType.IsEnum && Enum.GetUnderlyingType(valueType) == parameterType)
        {
            converted = Convert.ChangeType(value, parameterType);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sends the event to the local OnEventCall listeners on the next frame when the receivers include
    /// the local player (ReceiverGroup.All or MasterClient, or TargetActors holding player.ID).
    /// </summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom || eventCode >= 200)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        bool local;
        if (options == null)
        {
            local = false;
        }
        else if (options.TargetActors != null)
        {
            local = Array.IndexOf(options.TargetActors, localPlayer.ID) >= 0;
        }
        else
        {
            local = options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && isMasterClient);
        }
        if (local)
        {
            int senderId = localPlayer.ID;
            EnqueueIncoming(delegate
            {
                EventCallback callback = OnEventCall;
                if (callback != null)
                {
                    callback(eventCode, eventContent, senderId);
                }
            });
        }
        return true;
    }

    #endregion

    #region Callbacks by name

    /// <summary>In this stand-in every MonoBehaviour is a target of the callbacks; the call is kept for the game.</summary>
    public static void AddClassicTypesMonoMessageTargets()
    {
    }

    /// <summary>Forgets the callback methods found so far (they are looked up again).</summary>
    public static void ClearCacheSendMonoMessageTargets()
    {
        messageMethodCache.Clear();
    }

    /// <summary>
    /// Calls methodName on every MonoBehaviour of every active GameObject, as PUN's SendMonoMessage
    /// does: one argument is passed as is, several as one object[].
    /// </summary>
    internal static void SendMonoMessage(string methodName, params object[] parameters)
    {
        object[] args;
        if (parameters == null || parameters.Length == 0)
        {
            args = new object[0];
        }
        else if (parameters.Length == 1)
        {
            args = parameters;
        }
        else
        {
            args = new object[] { parameters };
        }
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (behaviour == null || !behaviour.gameObject.activeInHierarchy)
            {
                continue;
            }
            InvokeMessage(behaviour, methodName, args);
        }
    }

    private static void InvokeMessage(MonoBehaviour behaviour, string methodName, object[] args)
    {
        MethodInfo method = FindMessageMethod(behaviour.GetType(), methodName, args.Length == 1 ? args[0] : null, args.Length);
        if (method == null)
        {
            return;
        }
        try
        {
            Invoke(method, behaviour, method.GetParameters().Length == 0 ? null : args);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static MethodInfo FindMessageMethod(Type type, string methodName, object arg, int argCount)
    {
        (Type, string, Type, int) key = (type, methodName, arg != null ? arg.GetType() : null, argCount);
        MethodInfo found;
        if (messageMethodCache.TryGetValue(key, out found))
        {
            return found;
        }
        found = null;
        for (Type t = type; t != null && found == null; t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.Name != methodName)
                {
                    continue;
                }
                ParameterInfo[] parameterInfos = method.GetParameters();
                if (parameterInfos.Length == 0)
                {
                    found = found ?? method;
                }
                else if (parameterInfos.Length == 1 && argCount == 1 && (arg == null ? !parameterInfos[0].ParameterType.IsValueType : parameterInfos[0].ParameterType.IsInstanceOfType(arg)))
                {
                    found = method;
                    break;
                }
            }
        }
        messageMethodCache[key] = found;
        return found;
    }

    private static object Invoke(MethodInfo method, object target, object[] args)
    {
        try
        {
            return method.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    #endregion

    #region Incoming queue

    private static void EnqueueIncoming(Action message)
    {
        incoming.Add(message);
        HookDispatcher();
    }

    private static void HookDispatcher()
    {
        if (!dispatcherHooked)
        {
            dispatcherHooked = true;
            EngineHost.FrameUpdate += DispatchIncomingCommands;
        }
    }

    /// <summary>Handles the queued incoming messages, in order, while isMessageQueueRunning.</summary>
    private static void DispatchIncomingCommands()
    {
        while (messageQueueRunning && incoming.Count > 0)
        {
            Action message = incoming[0];
            incoming.RemoveAt(0);
            try
            {
                message();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (incoming.Count == 0)
        {
            EngineHost.FrameUpdate -= DispatchIncomingCommands;
            dispatcherHooked = false;
        }
    }

    #endregion
}

public enum ClientState
{
    Uninitialized,
    PeerCreated,
    Queued,
    Authenticated,
    JoinedLobby,
    DisconnectingFromMasterserver,
    ConnectingToGameserver,
    ConnectedToGameserver,
    Joining,
    Joined,
    Leaving,
    DisconnectingFromGameserver,
    ConnectingToMasterserver,
    QueuedComingFromGameserver,
    Disconnecting,
    Disconnected,
    ConnectedToMaster,
    ConnectingToNameServer,
    ConnectedToNameServer,
    DisconnectingFromNameServer,
    Authenticating
}

public enum DisconnectCause
{
    DisconnectByServerUserLimit = 1042,
    ExceptionOnConnect = 1023,
    DisconnectByServerTimeout = 1041,
    DisconnectByServerLogic = 1043,
    Exception = 1026,
    InvalidAuthentication = 32767,
    MaxCcuReached = 32757,
    InvalidRegion = 32756,
    SecurityExceptionOnConnect = 1022,
    DisconnectByClientTimeout = 1040,
    InternalReceiveException = 1039,
    AuthenticationTicketExpired = 32753
}

/// <summary>Photon Cloud regions (their int values are stored by the game).</summary>
public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    au = 5,
    usw = 6,
    sa = 7,
    cae = 8,
    kr = 9,
    @in = 10,
    ru = 11,
    rue = 12,
    none = 4
}

/// <summary>PUN's connection settings (the PhotonServerSettings asset).</summary>
public partial class ServerSettings
{
    public enum HostingOption
    {
        NotSet = 0,
        PhotonCloud = 1,
        SelfHosted = 2,
        OfflineMode = 3,
        BestRegion = 4
    }

    public HostingOption HostType = HostingOption.PhotonCloud;
    public CloudRegionCode PreferredRegion;
}

/// <summary>The user id sent when connecting.</summary>
public partial class AuthenticationValues
{
    public AuthenticationValues()
    {
    }

    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }

    public string UserId { get; set; }
}

/// <summary>PUN's helper for the active scene's name.</summary>
public partial class SceneManagerHelper
{
    public static string ActiveSceneName
    {
        get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }
    }
}

/// <summary>PUN's extension methods.</summary>
public static partial class Extensions
{
    public static bool AlmostEquals(this float target, float second, float floatDiff)
    {
        return Mathf.Abs(target - second) < floatDiff;
    }

    internal static void Merge(this Hashtable target, Hashtable addHash)
    {
        if (addHash == null || target.Equals(addHash))
        {
            return;
        }
        foreach (KeyValuePair<object, object> pair in addHash)
        {
            target[pair.Key] = pair.Value;
        }
    }

    internal static Hashtable StripToStringKeys(Hashtable original)
    {
        Hashtable target = new Hashtable();
        if (original != null)
        {
            foreach (KeyValuePair<object, object> pair in original)
            {
                if (pair.Key is string)
                {
                    target[pair.Key] = pair.Value;
                }
            }
        }
        return target;
    }

    internal static void StripKeysWithNullValues(this Hashtable original)
    {
        List<object> keys = new List<object>();
        foreach (KeyValuePair<object, object> pair in original)
        {
            if (pair.Value == null)
            {
                keys.Add(pair.Key);
            }
        }
        foreach (object key in keys)
        {
            original.Remove(key);
        }
    }
}
