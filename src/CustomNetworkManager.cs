/*
 * Runs this game's online session over Photon: connecting, matchmaking into rooms, starting and
 * restarting matches, spawning networked objects and handing local Rewired controllers to the
 * right player slots. Players and game settings travel between clients as player and room custom
 * properties plus raised events, and OnReceiveRaiseEvent is the single switch that acts on those
 * events. The master client owns the four-slot netPlayers table and broadcasts it, and every
 * client then rebuilds its controller assignment from it. Rewired settings are backed up when a
 * room assigns controllers and restored when the client leaves the room or disconnects. The
 * connect, lobby, room and disconnect steps arrive as Photon callbacks named On..., so state such
 * as the disconnection flags is set by one method and read by whichever callback fires next.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using Magic;
using Magic.Helpers;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One manager per game, built on SingletonNoEdit; Awake must run before any matchmaking call
/// because it creates the room-name stack and subscribes the event handlers.
/// </summary>
public class CustomNetworkManager : SingletonNoEdit<CustomNetworkManager> {
	/// <summary>
	/// Per-mode configuration; the array holding these is indexed by the OnlineGameModes value.
	/// </summary>
	[System.Serializable]
	public class GameModeValues {
		public bool hasTeams;
		public int maxPlayers;
		/// <summary>
		/// Scene names for this mode; the room property gameMap is an index into this array, so its
		/// order must match on every client.
		/// </summary>
		public string[] legalMapsNames;
	}

	/// <summary>
	/// One entry of the slot table; the master fills it and sends the whole array to every client
	/// in the SendPlayers event.
	/// </summary>
	public class NetPlayer {
		public NetPlayer () {
			this.userName = string.Empty;
			this.nickname = string.Empty;
			// A controllerID of -1 marks the slot as free; AddPlayerToNetPlayers searches for that
			// value and OnPhotonPlayerDisconnected sets it back.
			this.controllerID = -1;
			this.isAdditionalPlayer = false;
		}

		public string userName;
		public string nickname;
		public int controllerID;
		public bool isAdditionalPlayer;
	}

	/// <summary>
	/// Snapshot of one Rewired player's controller settings, taken before online play changes them
	/// so ResetRewiredValues can put them back.
	/// </summary>
	private class RewiredSettingsBackup {
		public int playerIndex;
		public bool excludedFromAutoAssign;
		public bool isPlaying;
		public bool hasKeyboard;
		/// <summary>
		/// Stored as joystick ids rather than objects; on restore each id is looked up again, and
		/// ids with no connected joystick are skipped.
		/// </summary>
		public IList<int> joystickIDList;
	}
	/// <summary>
	/// Localization term key shown by OnlineWindowUI.ShowMessageWindow in the disconnect and
	/// master-switch popups.
	/// </summary>
	[Magic.Helpers.I2Term]
	public string disconnectMessage = "UI_MENU/PVP/DisconnectedGameServer";
	[Magic.Helpers.I2Term]
	public string disconnectErrorMessage = "UI_MENU/PVP/DisconnectedGameServerError";

	/// <summary>
	/// Cleared by ResetPlayerNetworkProperties at the start of each connection and round.
	/// </summary>
	public static bool _allReadyToSpawn = false;
	/// <summary>
	/// One-shot request: OnSceneLoaded consumes it after the next scene load and marks the local
	/// player as allowed to spawn.
	/// </summary>
	public static bool _needSpawnOnNextScene = false;
	/// <summary>
	/// Used only with a bitwise AND: IsGameModeBitmaskDuelOnly tests a mask against it, and a
	/// two-player room strips the bits it clears from its settings.
	/// </summary>
	public static readonly short _noDuelModeMask = -4682;
	/// <summary>
	/// Has one bit per OnlineGameModes name and is filled by the static constructor; it is the mask
	/// a party joiner advertises so it matches any room.
	/// </summary>
	public static readonly short _allModesMask;
	/// <summary>
	/// Registry of network-spawnable prefabs keyed by prefab name; a spawn event carries only the
	/// name, so every client must register the same prefabs under the same names.
	/// </summary>
	public static Dictionary<string, GameObject> allRuntimeInstantiablesPrefabs = new Dictionary<string, GameObject>();
	/// <summary>
	/// Sized to the enum count at construction, and OnValidate resizes it back to that count if it
	/// is edited.
	/// </summary>
	public GameModeValues[] onlineGameModes = new GameModeValues[System.Enum.GetNames(typeof(OnlineGameModes)).Length];
	/// <summary>
	/// Four slots indexed by hardware controller index, rebuilt by InitNetPlayers and replaced
	/// wholesale when a SendPlayers event arrives.
	/// </summary>
	public NetPlayer[] netPlayers;
	public bool useTransformViewForPosSync = false;

	/// <summary>
	/// Guards CheckForReplayingPlayers so a round restarts only once; ResetPlayerNetworkProperties
	/// clears it for the next round.
	/// </summary>
	bool allPlayersHitPlayAgain = false;
	/// <summary>
	/// Bitmask of acceptable online modes, one bit per OnlineGameModes value; the master narrows it
	/// as players join.
	/// </summary>
	short currentGameSettings;
	bool additionalPlayer = false;
	/// <summary>
	/// Candidate room names found in the lobby list; the last one pushed is the first one tried.
	/// </summary>
	Stack<string> availableRoomNames;
	/// <summary>
	/// connectionFail lets OnDisconnectedFromPhoton know OnConnectionFail already handled this
	/// drop, and normalDisconnection suppresses the popup for disconnects this class asked for.
	/// </summary>
	bool connectionFail = false;
	bool normalDisconnection = false;
	Controller mainPlayerJoystick = null;
	/// <summary>
	/// Rewired player index that receives every controller; set in AssignControllersLocal to the
	/// last slot owned by this client.
	/// </summary>
	int localPlayerId;
	/// <summary>
	/// Created on first use in AssignControllersLocal and emptied once ResetRewiredValues has
	/// restored it.
	/// </summary>
	List<RewiredSettingsBackup> settingsBackup;
	/// <summary>
	/// When regionChange is set, OnDisconnectedFromPhoton reconnects to friendRegion instead of
	/// staying offline.
	/// </summary>
	bool regionChange = false;
	CloudRegionCode friendRegion;
	/// <summary>
	/// The running WaitAndStartMatch instance, kept so a new timer or a match start can stop the
	/// old one.
	/// </summary>
	Coroutine matchmakingCoroutine;
	string localPlayerName = string.Empty;
	int additionalPlayerID = -1;

	/// <summary>
	/// Set by the BeforeSceneLoading and EndOfLoading messages; WaitLoadedThenLoadMainMenu waits
	/// while it is true.
	/// </summary>
	bool inLoading = false;
	bool canStartTestingForEnd = false;
	bool hasAdditionalPlayer = false;
	int mainPlayerID;
	/// <summary>
	/// Server time at which the matchmaking countdown started, chosen by the master and sent to
	/// others in SendMatchmakingTimer.
	/// </summary>
	double matchmakingStartTime;
	/// <summary>
	/// Seconds left on the matchmaking countdown; the coroutine keeps decreasing it each frame, and
	/// OnJoinedRoom puts it back to 30.
	/// </summary>
	public double matchmakingTimer = 30;
	/// <summary>
	/// Length of the matchmaking wait in seconds, used to decide when WaitAndStartMatch ends.
	/// </summary>
	double timerDuration = 30;
	bool isInPrivateGame = false;
	bool waitingMapChooseByHost = false;

	public string LocalPlayerName {
		// Generated once when first read while empty: Random.Range with int bounds excludes the
		// upper bound, so the name is "player" plus a number from 0 to 9999, then it is kept.
		get {
			if (string.IsNullOrEmpty (localPlayerName))
				localPlayerName = "player" + Random.Range (0, 10000);
			return localPlayerName;
		}
		set { this.localPlayerName = value; }
	}

	public bool CanStartTestingForEnd {
		get {
			return this.canStartTestingForEnd;
		}
		set {
			this.canStartTestingForEnd = value;
		}
	}
	public bool HasAdditionalPlayer {
		get {
			return this.hasAdditionalPlayer;
		}
		private set {
			this.hasAdditionalPlayer = value;
		}
	}

	public int AdditionalPlayerID {
		get {
			return additionalPlayerID;
		}

		private set {
			additionalPlayerID = value;
		}
	}

	public int MainPlayerID {
		get {
			return this.mainPlayerID;
		}

		private set {
			this.mainPlayerID = value;
		}
	}

	public bool IsInPrivateGame {
		get {
			return this.isInPrivateGame;
		}
	}

	public bool WaitingMapChooseByHost {
		get {
			return this.waitingMapChooseByHost;
		}
	}
	/// <summary>
	/// Builds _allModesMask by adding one bit per enum name; with six modes the loop adds
	/// 1+2+4+8+16+32 = 63.
	/// </summary>
	static CustomNetworkManager () {
		for (int i = 0; i < System.Enum.GetNames (typeof (OnlineGameModes)).Length; i++) {
			_allModesMask += (short)(1 << i);
		}
	}

	/// <summary>
	/// Runs for the whole connection and polls every 0.1 s; only the master acts, and only after it
	/// has pressed play again itself and at least one other player is in the room.
	/// </summary>
	IEnumerator CheckForReplayingPlayers () {
		while (PhotonNetwork.connected) {
			yield return new WaitForSeconds (0.1f);
			// The master's own playAgain flag is read with a direct cast, while the other players
			// are first checked with ContainsKey, so a player who never set the flag just counts
			// as not ready.
			if (PhotonNetwork.isMasterClient && (bool)PhotonNetwork.player.CustomProperties[GlobalNetworkParam.instance.playAgain] && !allPlayersHitPlayAgain && PhotonNetwork.playerList.Length > 1) {
				bool allPlayersReady = true;
				foreach (var player in PhotonNetwork.playerList) {
					if (!player.CustomProperties.ContainsKey (GlobalNetworkParam.instance.playAgain) || !(bool)player.CustomProperties[GlobalNetworkParam.instance.playAgain])
						allPlayersReady = false;
				}
				if (allPlayersReady) {
					allPlayersHitPlayAgain = true;
					// A private game goes back to the shared map choice for everyone, while a
					// matchmade game hides the end-of-game panel and reloads on a random map
					// straight away.
					if (IsInPrivateGame) {
						PhotonNetwork.RaiseEvent ((byte)NetworkGameEventsCode.ReturnTo3MapChoice, null, true, new RaiseEventOptions () { Receivers = ReceiverGroup.All });
					} else {
						PlayerUI.GetPlayerUI ().pvpData.pvp_EndOfGameOnline.SetActive (false);
						EffectiveRestartOnlineGame (true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears the local ready flag and the room's start time so the next round starts fresh, then
	/// tells every client, this one included since the receivers are All, to reload.
	/// </summary>
	public void EffectiveRestartOnlineGame (bool useRandomMap) {
		this.waitingMapChooseByHost = false;

		PhotonPlayer localPlayer = PhotonNetwork.player;
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.ready, false);
		localPlayer.SetCustomProperties (customProperties);
		Room room = PhotonNetwork.room;
		customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.gameStartTime, null);
		room.SetCustomProperties (customProperties);
		// The map index is written to the room before the reload event is raised, because the
		// ReloadCurrentMap handler reads gameMap from the room rather than from the event content.
		if (useRandomMap) {
			SetRandomMap ();
		}
		PhotonNetwork.RaiseEvent ((byte)NetworkGameEventsCode.ReloadCurrentMap, SceneManager.GetActiveScene ().name, true, new RaiseEventOptions () { Receivers = ReceiverGroup.All });
	}

	/// <summary>
	/// Picks from the map list of the mode at index 1, which is also the list the ReloadCurrentMap
	/// handler checks; with 5 names Random.Range(0, 5) gives 0 to 4, and an empty list gives 0,
	/// which that handler rejects.
	/// </summary>
	public void SetRandomMap () {
		int random = Random.Range (0, this.onlineGameModes[1].legalMapsNames.Length);
		Room room = PhotonNetwork.room;
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.gameMap, random);
		room.SetCustomProperties (customProperties);
	}

	public void OnValidate () {
		if (onlineGameModes.Length != System.Enum.GetNames (typeof (OnlineGameModes)).Length) {
			MagicDebug.DebugLogWarning ("Don't change the 'onlineGameModes' array size!");
			// Array.Resize keeps the existing entries, cutting the tail or padding with null
			// entries until the length matches the enum count again.
			System.Array.Resize (ref onlineGameModes, System.Enum.GetNames (typeof (OnlineGameModes)).Length);
		}
	}

	/// <summary>
	/// Event subscriptions live here, not in OnEnable, so they are made once for the singleton's
	/// lifetime; the pool's handler gets the same events as this class.
	/// </summary>
	public override void Awake () {
		base.Awake ();
		PhotonNetwork.OnEventCall += this.OnReceiveRaiseEvent;
		PhotonNetwork.OnEventCall += PrefabPool.OnReceiveRaiseEvent;
		ReInput.ControllerConnectedEvent += OnControllerConnected;
		// FindRoomWithSettings clears this stack, so it must exist before any matchmaking call.
		availableRoomNames = new Stack<string> ();
	}

	/// <summary>
	/// Each enable also resets the local player's ready, first-spawn and additional-player
	/// properties so stale values are not seen by others.
	/// </summary>
	void OnEnable () {
		EventManager.AddListener (CustomMessage.AllScenesLoaded, OnSceneLoaded);
		EventManager.AddListener (CustomMessage.EndOfLoading, OnEndOfLoading);
		EventManager.AddListener (CustomMessage.BeforeSceneLoading, OnStartLoading);
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable () {
			{ GlobalNetworkParam.instance.ready, false },
			{ GlobalNetworkParam.instance.canFirstSpawnPlayer, false },
			{ GlobalNetworkParam.instance.additionalPlayers, false },
		};
		PhotonNetwork.player.SetCustomProperties (customProperties);
	}

	void OnDisable () {
		PhotonNetwork.OnEventCall -= this.OnReceiveRaiseEvent;
		EventManager.RemoveListener (CustomMessage.AllScenesLoaded, OnSceneLoaded);
	}

	/// <summary>
	/// Called from both OnConnectedToMaster and OnJoinedLobby; each call rebuilds the empty slot
	/// table, resets this player's properties and starts the play-again poll.
	/// </summary>
	void InitializeOnConnect () {
		InitNetPlayers ();
		this.ResetPlayerNetworkProperties ();
		PlayerNetSpawner.isOnline = true;
		PhotonNetwork.UseRpcMonoBehaviourCache = true;
		StartCoroutine (CheckForReplayingPlayers ());
	}
	
	/// <summary>
	/// Always four slots, matching the room's largest size in CreateRoomWithSettings.
	/// </summary>
	public void InitNetPlayers () {
		this.netPlayers = new NetPlayer[4];
		for (int i = 0; i < this.netPlayers.Length; i++) {
			this.netPlayers[i] = new NetPlayer ();
		}
	}

	/// <summary>
	/// Puts this player's per-round flags back to false and republishes the saved online score; the
	/// replay guard is cleared last so CheckForReplayingPlayers can trigger again.
	/// </summary>
	public void ResetPlayerNetworkProperties () {
		_allReadyToSpawn = false;
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable () {
			{ GlobalNetworkParam.instance.ready, false },
			{ GlobalNetworkParam.instance.canFirstSpawnPlayer, false },
			{ GlobalNetworkParam.instance.playAgain, false }

		};
		// Adds one unspawn and one respawn flag key per entry in PlayerNetSpawner.possibleId, so
		// the key count follows that list.
		for (int i = 0; i < PlayerNetSpawner.possibleId.Count; i++) {
			customProperties.Add (GlobalNetworkParam.instance.canUnspawnPlayer + i, false);
			customProperties.Add (GlobalNetworkParam.instance.canRespawnPlayer + i, false);
		}
		// Score, before-post-loading and after-post-loading are each sent in their own
		// SetCustomProperties call before the combined table.
		PhotonNetwork.player.SetCustomProperties (new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.score, SaveManager.GetSavedData ().savedGameValues.GetOnlineScore () } });
		PhotonNetwork.player.SetCustomProperties (new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.beforePostLoading, false } });
		PhotonNetwork.player.SetCustomProperties (new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.afterPostLoading, false } });
		PhotonNetwork.player.SetCustomProperties (customProperties);
		allPlayersHitPlayAgain = false;
	}

	/// <summary>
	/// With resetGameOption false only the spawn flags and start time are cleared, keeping time,
	/// lives, bonus, possession and the private flag that SetUpPrivateGame wrote.
	/// </summary>
	public void ResetRoomProperties (bool resetGameOption = true) {
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
		for (int i = 0; i < PlayerNetSpawner.possibleId.Count; i++) {
			customProperties.Add (GlobalNetworkParam.instance.playerSpawned + i, false);
		}
		customProperties.Add (GlobalNetworkParam.instance.gameStartTime, null);
		// These defaults come from pvpBehavior, and the StartMatch handler later unboxes them with
		// (float), (int), (int) and (bool), so the stored types have to match those casts.
		if (resetGameOption) {
			customProperties.Add (GlobalNetworkParam.instance.matchmakingTimer, matchmakingStartTime);
			customProperties.Add (GlobalNetworkParam.instance.gameTime, SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.defaultMaxOnlineGameDuration);
			customProperties.Add (GlobalNetworkParam.instance.gameLivesCount, SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.defaultLivesPerPlayerOnline);
			customProperties.Add (GlobalNetworkParam.instance.gameBonusAppearance, SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.defaultBonusAppearanceRatioOnline);
			customProperties.Add (GlobalNetworkParam.instance.gameControlledPossession, SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.defaultUseControlledOnline);
			customProperties.Add (GlobalNetworkParam.instance.privateGame, false);
		}

		PhotonNetwork.room.SetCustomProperties (customProperties);
	}

	/// <summary>
	/// Returns true only when the client is still in the PeerCreated state and ConnectUsingSettings
	/// accepts the request; a client that is already connecting or connected gets false with no new
	/// attempt.
	/// </summary>
	public bool ConnectToPhotonServer () {
		PhotonNetwork.autoJoinLobby = true;
		PhotonNetwork.automaticallySyncScene = false;
		Application.runInBackground = true;
		PhotonNetwork.sendRate = 20;
		PhotonNetwork.sendRateOnSerialize = 20;

		// With platform invites available the platform sets the Photon user id; otherwise the
		// player name and user id are made equal, taken from the existing user id or from the
		// generated local name.
		if (PlatformManager.Current.IsStartOK () && PlatformManager.Current.IsInviteAvailable ()) {
			PlatformManager.Current.SetPhotonUserId ();
		} else {
			if (string.IsNullOrEmpty (PhotonNetwork.player.UserId))
				PhotonNetwork.playerName = PhotonNetwork.player.UserId = this.LocalPlayerName;
			else {
				PhotonNetwork.playerName = PhotonNetwork.player.UserId;
				this.LocalPlayerName = PhotonNetwork.player.UserId;
			}
		}

		PhotonNetwork.AddClassicTypesMonoMessageTargets ();
		// autoJoinLobby is set above, so a successful connect is followed by both
		// OnConnectedToMaster and OnJoinedLobby.
		if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated) {
			if (PhotonNetwork.ConnectUsingSettings (GetGameVersion ())) {
				MagicDebug.DebugLog ("CONNECT RETURNED TRUE");
				return true;
			} else {
				MagicDebug.DebugLogError ("CONNECT RETURNED FALSE");
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Photon only matches clients that connect with the same version string, so this fixed prefix
	/// plus curVersion keeps different builds apart.
	/// </summary>
	public static string GetGameVersion () {
		string target = "STEAM";
		return target + "_" + GlobalParam.GlobalGameParam.curVersion;
	}

	/// <summary>
	/// Without an error request the disconnect is marked normal, which stops OnConnectionFail and
	/// OnDisconnectedFromPhoton from showing the disconnect popup.
	/// </summary>
	public void DisconnectFromPhotonServer (bool showDisconnectError = false) {
		PhotonNetwork.Disconnect ();
		if (!showDisconnectError)
			this.normalDisconnection = true;
	}

	/// <summary>
	/// Disconnects first; OnDisconnectedFromPhoton sees regionChange and reconnects to the stored
	/// region, so the region is only switched after the disconnect callback.
	/// </summary>
	public void ChangePhotonRegion (CloudRegionCode region) {
		this.friendRegion = region;
		this.regionChange = true;
		this.normalDisconnection = true;

		PhotonNetwork.Disconnect ();
	}

	/// <summary>
	/// Settings with no bit inside _allModesMask are only logged and start no search.
	/// </summary>
	public void StartMatchmaking (short settings, bool hasAdditionalPlayer) {
		if (IsGameModeSettingsValid (settings)) {
			FindRoomWithSettings (settings, hasAdditionalPlayer);
		} else {
			MagicDebug.DebugLogError ("GAME MODE SETTINGS WRONG");
		}
	}

	/// <summary>
	/// Each value is sent in its own SetCustomProperties call; the handlers unbox time as float,
	/// lives and bonus as int and possession as bool, so these parameter types must stay as they
	/// are.
	/// </summary>
	public void SetUpPrivateGame (int mapID, float time, int life, int bonus, bool posses) {
		Room room = PhotonNetwork.room;
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.gameMap, mapID);
		room.SetCustomProperties (customProperties);
		Room room2 = PhotonNetwork.room;
		customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.gameTime, time);
		room2.SetCustomProperties (customProperties);
		Room room3 = PhotonNetwork.room;
		customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.gameLivesCount, life);
		room3.SetCustomProperties (customProperties);
		Room room4 = PhotonNetwork.room;
		customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.gameBonusAppearance, bonus);
		room4.SetCustomProperties (customProperties);
		Room room5 = PhotonNetwork.room;
		customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.gameControlledPossession, posses);
		room5.SetCustomProperties (customProperties);
		Room room6 = PhotonNetwork.room;
		customProperties = new ExitGames.Client.Photon.Hashtable ();
		customProperties.Add (GlobalNetworkParam.instance.privateGame, true);
		room6.SetCustomProperties (customProperties);
	}

	/// <summary>
	/// Creates a hidden room using whatever additionalPlayer value was last stored by
	/// FindRoomWithSettings.
	/// </summary>
	public void StartPrivateMatch () {
		currentGameSettings = 2;
		CreateRoomWithSettings (additionalPlayer, true);
	}

	/// <summary>
	/// For joining a room whose name comes from a party invite rather than from the lobby list.
	/// </summary>
	public void JoinRoomFromParty (string roomName) {
		PhotonPlayer pplayer = PhotonNetwork.player;
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
		// Advertising every mode makes the master's mask intersection in OnPhotonPlayerConnected
		// non-zero whatever the room allows.
		customProperties.Add (GlobalNetworkParam.instance.gameSettingsBitMask, _allModesMask);
		pplayer.SetCustomProperties (customProperties);
		// A failed JoinRoom call is only logged; there is no retry or fallback search.
		if (!PhotonNetwork.JoinRoom (roomName)) {
			MagicDebug.DebugLogError ("ERROR : FAILED TO JOIN ROOM");
		}
	}

	#region Matchmaking
	/// <summary>
	/// Stores the settings and additional-player choice, publishes the mask on this player, then
	/// joins a compatible open room or creates a new one.
	/// </summary>
	private void FindRoomWithSettings (short settingsBitMask, bool additionalPlayer) {
		this.currentGameSettings = settingsBitMask;
		this.HasAdditionalPlayer = additionalPlayer;
		this.additionalPlayer = additionalPlayer;
		PhotonNetwork.player.SetCustomProperties (new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.gameSettingsBitMask, settingsBitMask } });
		// Results from an earlier search are discarded so only rooms from the current lobby list
		// are tried.
		this.availableRoomNames.Clear ();
		// Outside a lobby nothing after publishing the mask happens: no room is joined or created.
		if (PhotonNetwork.insideLobby) {
			string[] expectedPlayers = GetExpectedPlayers ();

			RoomInfo[] rooms = PhotonNetwork.GetRoomList ();
			foreach (var room in rooms) {
				if (room.IsOpen) {
					// gameMode match
					short roomMask = (short)room.CustomProperties[GlobalNetworkParam.instance.gameSettingsBitMask];
					short matchedMask = (short)(roomMask & this.currentGameSettings);
					// A room must share at least one mode bit and have space for this player plus
					// every expected player; with two expected players only rooms holding 0 or 1
					// players qualify, since 4 - 2 = 2.
					if (matchedMask != 0 && room.PlayerCount < 4 - expectedPlayers.Length) {
						availableRoomNames.Push (room.Name);
					}
				}
			}

			// Pop takes the last room pushed, so the match found last in the lobby list is tried,
			// with the expected players reserved in it.
			if (availableRoomNames.Count > 0) {
				PhotonNetwork.JoinRoom (availableRoomNames.Pop (), expectedPlayers);
			} else {
				// With no compatible room this client creates one and becomes its master.
				CreateRoomWithSettings (additionalPlayer);
			}
		}
	}

	/// <summary>
	/// Both branches create the same room except that a private match sets IsVisible false, keeping
	/// it out of the lobby list that FindRoomWithSettings reads.
	/// </summary>
	private void CreateRoomWithSettings (bool additionalPlayer, bool privateMatch = false) {
		byte maxPlayers = 4;

		// A mask allowing only duel modes caps the room at 2 players instead of 4.
		if (IsGameModeBitmaskDuelOnly (currentGameSettings))
			maxPlayers = 2;

		if (privateMatch) {
			PhotonNetwork.CreateRoom (string.Empty, new RoomOptions () {
				IsVisible = false,
					CustomRoomPropertiesForLobby =
					new string[] { GlobalNetworkParam.instance.gameSettingsBitMask },

					MaxPlayers = maxPlayers,
					PublishUserId = true,
					CleanupCacheOnLeave = false,
					CustomRoomProperties = new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.gameSettingsBitMask, currentGameSettings } }
			}, (TypedLobby) null, GetExpectedPlayers ());
		} else {
			PhotonNetwork.CreateRoom (string.Empty, new RoomOptions () {
					CustomRoomPropertiesForLobby =
					new string[] { GlobalNetworkParam.instance.gameSettingsBitMask },

					MaxPlayers = maxPlayers,
					PublishUserId = true,
					CleanupCacheOnLeave = false,
					CustomRoomProperties = new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.gameSettingsBitMask, currentGameSettings } }
			}, (TypedLobby) null, GetExpectedPlayers ());
		}
	}

	/// <summary>
	/// Builds the list of user ids to reserve slots for in the room.
	/// </summary>
	private string[] GetExpectedPlayers () {
		List<string> users = new List<string> ();
		// A local second player is reserved under this client's own user id, so the room keeps a
		// second slot for the same user.
		if (additionalPlayer)
			users.Add (PhotonNetwork.player.UserId);
		if (PlatformManager.Current.IsStartOK () && PlatformManager.Current.IsInviteAvailable () && PlatformManager.Current.IsInParty ()) {
			List<string> partyUserIds = PlatformManager.Current.GetPlayerIdsInParty ();
			// Party ids are used only when the party has more than one member, and this client's
			// own id is left out.
			if (partyUserIds != null && partyUserIds.Count > 1) {
				foreach (var user in partyUserIds) {
					if (user != PhotonNetwork.player.UserId) {
						users.Add (user);
					}
				}
			}
		}

		return users.ToArray ();
	}

	/// <summary>
	/// True when the mask is not empty and shares no bit with _noDuelModeMask, that is, every
	/// allowed mode lies outside that mask.
	/// </summary>
	private bool IsGameModeBitmaskDuelOnly (short bitMask) {
		return bitMask != 0 && (bitMask & _noDuelModeMask) == 0 ? true : false;
	}

	/// <summary>
	/// Valid when at least one bit falls inside _allModesMask; bits beyond the enum's range alone
	/// make the settings invalid.
	/// </summary>
	private bool IsGameModeSettingsValid (short settings) {
		return (settings & _allModesMask) == 0 ? false : true;
	}

	/// <summary>
	/// Classic bits win over scoring bits: with mask 8, 8 &amp; 7 = 0 and 8 &amp; 56 = 8, giving
	/// ScoringGame, while mask 9 has 9 &amp; 7 = 1 and gives PvP.
	/// </summary>
	private GlobalGameplayManager.GameMode GetLocalGameModeFromBitMask (short mask) {
		short scoringModesMask = 56;
		short classicModesMask = 7;

		if ((mask & classicModesMask) != 0) {
			return GlobalGameplayManager.GameMode.PvP;
		} else if ((mask & scoringModesMask) != 0) {
			return GlobalGameplayManager.GameMode.ScoringGame;
		}

		MagicDebug.DebugLogError ("Wrong GameMode, please check the bitMask, returning classic PvP gameMode");
		return GlobalGameplayManager.GameMode.PvP;
	}

	/// <summary>
	/// Counts right shifts until the mask is zero, which gives the index of the highest set bit: 6
	/// shifts to 3, 1, 0 in three steps and returns 2. A zero mask returns -1, which the StartMatch
	/// range check rejects.
	/// </summary>
	private OnlineGameModes GetFirstModeInSettingsBitMask (short gameModeBitMask) {
		int i = 0;
		while (gameModeBitMask != 0) {
			i++;
			gameModeBitMask >>= 1;
		}

		return (OnlineGameModes)(i - 1);
	}

	/// <summary>
	/// The loop tests each enum index against the currentGameSettings field and draws uniformly
	/// from the modes whose bits are set; if none are set it logs and returns ArenaFFA.
	/// </summary>
	private OnlineGameModes GetRandomModeFromBitMask (short gameModeBitMask) {
		List<OnlineGameModes> possibilities = new List<OnlineGameModes> ();
		for (int i = 0; i < System.Enum.GetNames (typeof (OnlineGameModes)).Length; i++) {
			//if online mode is in room settings possiblilites
			if ((currentGameSettings & (short)(1 << i)) != 0) {
				possibilities.Add ((OnlineGameModes)i);
			}
		}
		if (possibilities.Count > 0) {
			return possibilities[Random.Range (0, possibilities.Count)];
		}
		MagicDebug.DebugLogError ("NO VALID GAME MODE, THIS SHOULD NOT BE CALLED EVER... returning default game mode");
		return OnlineGameModes.ArenaFFA;
	}
	#endregion Matchmaking

	#region Rewired Custom
	/// <summary>
	/// Always resets the hardware controllers; the Rewired restore runs only when a backup exists.
	/// </summary>
	private void ResetRewiredValues () {
		PlayerNetSpawner.InitHardwareController (true);
		Joystick joystickRef = null;
		// Each backed-up player is cleared and then rebuilt from the snapshot, so controllers
		// added during online play do not stay assigned.
		if (this.settingsBackup != null && this.settingsBackup.Count > 0) {
			foreach (var setting in this.settingsBackup) {
				ReInput.players.GetPlayer (setting.playerIndex).controllers.ClearAllControllers ();
				ReInput.players.GetPlayer (setting.playerIndex).controllers.excludeFromControllerAutoAssignment = setting.excludedFromAutoAssign;
				ReInput.players.GetPlayer (setting.playerIndex).isPlaying = setting.isPlaying;
				ReInput.players.GetPlayer (setting.playerIndex).controllers.hasKeyboard = setting.hasKeyboard;
				foreach (var id in setting.joystickIDList) {
					joystickRef = ReInput.controllers.GetJoystick (id);
					if (joystickRef != null) {
						ReInput.players.GetPlayer (setting.playerIndex).controllers.AddController (joystickRef, true);
					}
				}
			}
			// Joysticks that were not in any snapshot are given out by Rewired's automatic
			// assignment after the manual restore.
			ReInput.controllers.AutoAssignJoysticks ();
			// Emptying the backup lets the next AssignControllersLocal capture fresh settings.
			this.settingsBackup.Clear ();
		}
	}

	/// <summary>
	/// Gives every connected controller, keyboard included, to one Rewired player; the true
	/// argument removes each controller from any other player first.
	/// </summary>
	private void AssignAllControllersToPlayer (int playerID) {
		foreach (Controller joystick in ReInput.controllers.Controllers) {
			ReInput.players.GetPlayer (playerID).controllers.AddController (joystick, true);
		}
	}

	/// <summary>
	/// Applies the slot table received from the master to this machine: local slots get input and
	/// are shown, remote slots lose all controllers and stop auto-assignment.
	/// </summary>
	private void AssignControllersLocal () {
		if (this.settingsBackup == null)
			this.settingsBackup = new List<RewiredSettingsBackup> ();

		HasAdditionalPlayer = false;
		AdditionalPlayerID = -1;
		mainPlayerJoystick = ReInput.controllers.GetLastActiveController ();

		// Each slot also copies its nickname and user id onto the matching hardware controller so
		// other systems can show them.
		for (int i = 0; i < this.netPlayers.Length; i++) {
			PlayerNetSpawner.hardwareController[i].controllerNickname = this.netPlayers[i].nickname;
			PlayerNetSpawner.hardwareController[i].onlineUserID = this.netPlayers[i].userName;
			// A Rewired player is backed up only the first time it is seen, so later SendPlayers
			// events never overwrite the original settings.
			if (!AsControllerSettingBackup (i)) {
				RewiredSettingsBackup originalSettings = new RewiredSettingsBackup ();
				originalSettings.playerIndex = i;
				originalSettings.excludedFromAutoAssign = ReInput.players.GetPlayer (i).controllers.excludeFromControllerAutoAssignment;
				originalSettings.isPlaying = ReInput.players.GetPlayer (i).isPlaying;
				originalSettings.hasKeyboard = ReInput.players.GetPlayer (i).controllers.hasKeyboard;
				originalSettings.joystickIDList = new List<int> ();
				foreach (Joystick joystick in ReInput.players.GetPlayer (i).controllers.Joysticks) {
					originalSettings.joystickIDList.Add (joystick.id);
				}
				this.settingsBackup.Add (originalSettings);
			}

			// A slot belongs to this client when its user name equals the local Photon user id;
			// both the main and the additional slot match, so localPlayerId ends on whichever of
			// them comes last in the array.
			if (this.netPlayers[i].userName == PhotonNetwork.player.UserId) {
				if (!this.netPlayers[i].isAdditionalPlayer) {
					this.MainPlayerID = i;
				} else {
					HasAdditionalPlayer = true;
					AdditionalPlayerID = i;
				}
				// The team number is the slot index, so each slot is its own team.
				localPlayerId = i;
				PlayerNetSpawner.hardwareController[i].isLocalClient = true;
				PlayerNetSpawner.hardwareController[i].SetActive (true);
				PlayerNetSpawner.hardwareController[i].pvpData.team = i;
				ReInput.players.GetPlayer (i).controllers.excludeFromControllerAutoAssignment = false;
				ReInput.players.GetPlayer (i).isPlaying = true;
			} else {
				// Remote slots are shown only when taken, that is when their controllerID is not
				// -1.
				PlayerNetSpawner.hardwareController[i].isLocalClient = false;
				if (this.netPlayers[i].controllerID == -1) {
					PlayerNetSpawner.hardwareController[i].SetActive (false);
				} else {
					PlayerNetSpawner.hardwareController[i].SetActive (true);
					PlayerNetSpawner.hardwareController[i].pvpData.team = i;
				}
				ReInput.players.GetPlayer (i).controllers.ClearAllControllers ();
				ReInput.players.GetPlayer (i).controllers.excludeFromControllerAutoAssignment = true;
				ReInput.players.GetPlayer (i).isPlaying = false;
			}
		}
		// After the loop all controllers go to a single local player index.
		AssignAllControllersToPlayer (localPlayerId);
	}

	/// <summary>
	/// Linear search in the backup list by Rewired player index.
	/// </summary>
	private bool AsControllerSettingBackup (int playerIndex) {
		foreach (var setting in this.settingsBackup) {
			if (setting.playerIndex == playerIndex)
				return true;
		}

		return false;
	}

	/// <summary>
	/// A controller plugged in while in a room goes straight to the local player instead of being
	/// auto-assigned to a remote slot.
	/// </summary>
	private void OnControllerConnected (ControllerStatusChangedEventArgs args) {
		if (PlayerNetSpawner.isOnline && PhotonNetwork.inRoom) {
			Controller contr = ReInput.controllers.GetController (args.controllerType, args.controllerId);
			ReInput.players.GetPlayer (localPlayerId).controllers.AddController (contr, true);
		}
	}
    #endregion Rewired Custom

    #region Player Custom
    /// <summary>
    /// Restarting the coroutine keeps only one return to the main menu running when this is
    /// triggered more than once.
    /// </summary>
    public void DisconnectToMainMenu () {
		if (this.backToMainCoroutuine != null) {
			StopCoroutine (this.backToMainCoroutuine);
			this.backToMainCoroutuine = null;
		}
		this.backToMainCoroutuine = StartCoroutine (WaitLoadedThenLoadMainMenu ());
    }

	Coroutine backToMainCoroutuine;
	/// <summary>
	/// Waits for any scene load to finish plus 0.5 s before leaving, so the menu load does not
	/// start in the middle of another load.
	/// </summary>
	IEnumerator WaitLoadedThenLoadMainMenu () {
		if (inLoading) {
			while (inLoading) {
				yield return null;
			}
			yield return new WaitForSeconds (0.5f);
		}

		// Leaving through DisconnectFromPhotonServer marks the disconnect as normal, so no second
		// disconnect popup appears.
		if (PhotonNetwork.connected)
			this.DisconnectFromPhotonServer ();

		PlatformManager.Current.LeaveAll ();
		ScenesLoader.ReturnToMainMenu ();
	}

	/// <summary>
	/// Master-side slot allocation: the joining player takes the first free slot, and if they bring
	/// a second local player that player takes the next free slot; the slot index becomes the
	/// controllerID.
	/// </summary>
	private void AddPlayerToNetPlayers (PhotonPlayer newPlayer) {
		int i = 0;
		// A missing additionalPlayers property counts as no second player.
		bool additionalPlayer = newPlayer.CustomProperties.ContainsKey (GlobalNetworkParam.instance.additionalPlayers) ? (bool)newPlayer.CustomProperties[GlobalNetworkParam.instance.additionalPlayers] : false;
		bool secondState = false;
		// Example: with slot 0 taken and a joiner who has a second player, slot 1 gets the main
		// player and slot 2 the additional player.
		foreach (var netPlayer in this.netPlayers) {
			if (netPlayer.controllerID == -1) { //slot available
				netPlayer.userName = newPlayer.UserId;
				netPlayer.nickname = newPlayer.NickName;
				netPlayer.controllerID = i;
				netPlayer.isAdditionalPlayer = secondState;
				// Without a second player the loop stops at the first free slot; with one it
				// resets the flag and keeps going, so at most two slots are filled.
				if (!additionalPlayer)
					break;
				additionalPlayer = false; //we found one player, but additionalplayers still true
				secondState = true;
			}
			i++;
		}
		// The whole table is sent to everyone, this client included, even if no free slot was
		// found, and each receiver reassigns its controllers in the SendPlayers handler.
		PhotonNetwork.RaiseEvent ((byte)NetworkGameEventsCode.SendPlayers.GetHashCode (), this.netPlayers, true, new RaiseEventOptions () { Receivers = ReceiverGroup.All });
	}

	/// <summary>
	/// Counts other players whose user id is in the room's expected list and returns true when all
	/// expected users are present; an empty list gives 0 = 0 and is true.
	/// </summary>
	private bool CheckExpectedUsersAgainstPlayers () {
		int found = 0;
		foreach (var pplayer in PhotonNetwork.playerList) {
			if (pplayer != PhotonNetwork.player && PhotonNetwork.room.ExpectedUsers.Contains (pplayer.UserId)) {
				found++;
			}
		}

		if (found == PhotonNetwork.room.ExpectedUsers.Length)
			return true;
		return false;
	}

	private IEnumerator WaitAndStartMatch () {
		// PhotonNetwork.time stays 0 until a server timestamp arrives, which OnJoinedRoom
		// requests, so the loop waits frame by frame.
		double serverTime = PhotonNetwork.time;
		/// server time take some time ...
		while (serverTime == 0) {
			yield return null;
			serverTime = PhotonNetwork.time;
		}

		// The master's current server time is the shared start point; other clients get it through
		// the SendMatchmakingTimer event, which restarts this coroutine there.
		if (PhotonNetwork.isMasterClient) {
			this.matchmakingStartTime = serverTime;
			// event to send value ... custom properties don't work for danging reasons
			PhotonNetwork.RaiseEvent ((byte)NetworkGameEventsCode.SendMatchmakingTimer.GetHashCode (), this.matchmakingStartTime, true, null);
		}

		// A start time later than the current time means the server clock wrapped since the start,
		// so the start is moved back by one full clock range to keep the difference correct.
		if (serverTime < matchmakingStartTime) {
			this.matchmakingStartTime -= GlobalNetworkParam.instance.MAX_SERVER_TIME;
		}
		// Seconds left for display; with start 1000, duration 30 and now 1005 it is 25.
		this.matchmakingTimer = (float)(matchmakingStartTime + timerDuration - serverTime);

		bool isLooping = false;
		// The countdown crosses the clock's wrap point when start plus duration exceeds
		// MAX_SERVER_TIME.
		if (matchmakingStartTime + timerDuration > GlobalNetworkParam.instance.MAX_SERVER_TIME) {
			isLooping = true;
		}

		// PhotonNetwork.time return a float converted to seconds (max value is 4_294_967_296ms -> 165 days).
		// Estimated loop back when server are hard on or booted, thats shouldn't happen & is fine. 
		bool endOfTimer = false;
		while (!endOfTimer) {
			if (!isLooping) {
				// Without wrap the timer ends once now minus duration passes the start; with start
				// 1000 and duration 30 that is after 1030.
				endOfTimer = matchmakingStartTime < PhotonNetwork.time - timerDuration;
			} else {
				// With wrap the end lies past zero: for start = MAX - 10 and duration 30,
				// timeAfterLoop = 30 - 10 = 20, and the wait ends when the clock is below the
				// start and above 20.
				double timeAfterLoop = timerDuration - (GlobalNetworkParam.instance.MAX_SERVER_TIME - matchmakingStartTime);
				endOfTimer =
					PhotonNetwork.time < matchmakingStartTime &&
					PhotonNetwork.time > timeAfterLoop;
			}
			// The display counts down with unscaled frame time, so pausing or slowing the game
			// does not stop it.
			this.matchmakingTimer -= Time.unscaledDeltaTime;
			yield return null;
		}
		// Only the master starts the match after the wait; other clients just leave the loop and
		// wait for the StartMatch event.
		if (PhotonNetwork.inRoom) {
			if (PhotonNetwork.isMasterClient) {
				// With company, the room is closed and hidden and one random mode and map are
				// written before everyone gets StartMatch; the map index is drawn from that mode's
				// own map list.
				if (PhotonNetwork.room.PlayerCount > 1) {
					OnlineGameModes randMode = GetRandomModeFromBitMask (this.currentGameSettings);
					short randBitModeMask = (short)(1 << (int)randMode);
					int randMap = Random.Range (0, this.onlineGameModes[(int)randMode].legalMapsNames.Length);
					PhotonNetwork.room.IsOpen = false;
					PhotonNetwork.room.IsVisible = false;
					Room room = PhotonNetwork.room;
					ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
					customProperties.Add (GlobalNetworkParam.instance.gameSettingsBitMask, randBitModeMask);
					room.SetCustomProperties (customProperties);
					Room room2 = PhotonNetwork.room;
					customProperties = new ExitGames.Client.Photon.Hashtable ();
					customProperties.Add (GlobalNetworkParam.instance.gameMap, randMap);
					room2.SetCustomProperties (customProperties);
					PhotonNetwork.RaiseEvent ((byte)(NetworkGameEventsCode.StartMatch.GetHashCode ()), null, true, new RaiseEventOptions () { Receivers = ReceiverGroup.All });
				} else if (PhotonNetwork.room.PlayerCount <= 1) {
					// A master left alone starts a new countdown, which takes a new start time and
					// sends it out again.
					this.matchmakingCoroutine = StartCoroutine (WaitAndStartMatch ());
				}
			}
		}
	}

    /// <summary>
    /// Registers each default player prefab and, only when that prefab has a PhotonView, its
    /// transformation objects, so clients can spawn them by name.
    /// </summary>
    public static void AddPlayersToNetworkInstatiablesList()
    {
		foreach (var p in PlayerNetSpawner.MyInstance.defaultPlayers) {
			foreach (var pp in p.prefabs) {
				if (CheckAndAddPrefabToInstantiablesList (pp.prefab)) {
					OnSpawnPlayer os = pp.prefab.GetComponent<OnSpawnPlayer> ();
					CheckAndAddPrefabToInstantiablesList (os.transformationGameObject);
					for (int i = 0; i < os.allTransformationGameObjects.Length; i++) {
						CheckAndAddPrefabToInstantiablesList (os.allTransformationGameObjects[i]);
					}
				}
			}
		}
    }

	/// <summary>
	/// Only prefabs with a PhotonView somewhere in their hierarchy are registered; a second prefab
	/// with the same name replaces the first.
	/// </summary>
	public static bool CheckAndAddPrefabToInstantiablesList (GameObject prefab) {
		if (prefab == null) {
			MagicDebug.DebugLogError ("The Prefab you are trying to add to instantiables list is NULL");
			return false;
		}
		if (prefab.GetComponentInChildren<PhotonView> () != null) {
			allRuntimeInstantiablesPrefabs[prefab.name] = prefab;
			MagicDebug.DebugLog ("Prefab " + prefab.name + " added to network instantiable list");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removing a name that is not registered does nothing.
	/// </summary>
	public static void RemovePrefabFromInstantiablesList (string prefabName) {
		if (allRuntimeInstantiablesPrefabs.ContainsKey (prefabName))
			allRuntimeInstantiablesPrefabs.Remove (prefabName);
	}

	/// <summary>
	/// Local half of a network spawn: it reserves view ids, sends the spawn data to the others in
	/// the room cache so late joiners get it too, and builds the local copy through the same code
	/// the receivers run.
	/// </summary>
	public static GameObject InstantiateOnNetwork (GameObject prefab, Vector3 position, Quaternion rotation, object[] additionalParams = null, byte poolParams = 0) {
		if (!PhotonNetwork.inRoom) {
			MagicDebug.DebugLogError ("Not in a Room, use normal Gameobject.Instantiate");
			return null;
		}

		if (!allRuntimeInstantiablesPrefabs.ContainsKey (prefab.name)) {
			MagicDebug.DebugLogError ("Cannot find the Gameobject in the list of networked instantiables, Instantiation Cancelled");
			return null;
		}
		// One id is reserved per PhotonView in hierarchy order; receivers assign ids by that same
		// order, so the prefab hierarchy must be identical on every client.
		PhotonView[] views = prefab.GetComponentsInChildren<PhotonView> ();
		if (views == null) {
			MagicDebug.DebugLogError ("The GameObject you are trying to instantiate has no PhotonView component, Instantiation Cancelled");
			return null;
		}
		int[] viewIDs = new int[views.Length];
		for (int i = 0; i < viewIDs.Length; i++) {
			viewIDs[i] = PhotonNetwork.AllocateViewID ();
		}
		ExitGames.Client.Photon.Hashtable spawnInfos = new ExitGames.Client.Photon.Hashtable ();
		spawnInfos[(byte)0] = prefab.name;
		spawnInfos[(byte)1] = position;
		spawnInfos[(byte)2] = rotation;
		spawnInfos[(byte)3] = viewIDs;
		spawnInfos[(byte)4] = additionalParams;
		spawnInfos[(byte)5] = poolParams;
		// the mainView id is stored all the time : so you can make sure to delete an old one if inner viewIDs have been reused
		spawnInfos[(byte)7] = viewIDs[0];
		// Others only, because the sender builds its own copy below instead of receiving the
		// event.
		RaiseEventOptions raiseEventOptions = new RaiseEventOptions () {
			Receivers = ReceiverGroup.Others,
			CachingOption = EventCaching.AddToRoomCache
		};
		PhotonNetwork.RaiseEvent ((byte)NetworkGameEventsCode.InstantiateOnNetwork, spawnInfos, true, raiseEventOptions);
		// Returns the local instance, or null when the checks in InstantiateAndSetViewIDs fail.
		return InstantiateAndSetViewIDs (spawnInfos);
	}

	/// <summary>
	/// Shared by the sender and by receivers of the InstantiateOnNetwork event; it rebuilds the
	/// object from the numbered keys written by InstantiateOnNetwork.
	/// </summary>
	static GameObject InstantiateAndSetViewIDs (ExitGames.Client.Photon.Hashtable spawnInfos) {
		string prefabName = ((string)spawnInfos[(byte)0]);
		Vector3 position = ((Vector3)spawnInfos[(byte)1]);
		Quaternion rotation = ((Quaternion)spawnInfos[(byte)2]);
		int[] viewIDs = (int[])spawnInfos[(byte)3];
		byte poolParams = (byte)spawnInfos[(byte)5];
		object[] instantiationData = spawnInfos.ContainsKey ((byte)4) ? ((object[])spawnInfos[(byte)4]) : null;

		GameObject prefab;
		if (prefabName == null || viewIDs == null || !allRuntimeInstantiablesPrefabs.TryGetValue (prefabName, out prefab)) {
			MagicDebug.DebugLogError ("Cannot find the Gameobject in the list of networked instantiables, Instantiation Cancelled");
			return null;
		}
		// There must be at least as many ids as PhotonViews in the registered prefab, or the
		// object is not built.
		if (viewIDs.Length == 0 || viewIDs.Length < prefab.GetComponentsInChildren<PhotonView> ().Length) {
			MagicDebug.DebugLogError ("View IDs do not match the Gameobject, Instantiation Cancelled");
			return null;
		}

		// The registered prefab is looked up by name, so the local prefab is used even if the
		// sender's differs.
		GameObject obj = GameObject.Instantiate (prefab, position, rotation);
		PhotonView[] networkViews = obj.GetComponentsInChildren<PhotonView> ();
		// The i-th view gets the i-th id, and all of them share the first id as their
		// instantiation id.
		for (int i = 0; i < networkViews.Length; i++) {
			networkViews[i].viewID = viewIDs[i];
			networkViews[i].instantiationId = viewIDs[0];
		}

		// Instantiation data goes only to the first view found, which holds the mainView id.
		networkViews[0].instantiationData = instantiationData;
		// Bit 0 of poolParams puts the object in the pool and bit 1 is passed on as the pool's
		// flag: 3 pools with true, 1 pools with false, 2 does not pool.
		if ((poolParams & 0b00000001) != 0) {
			PrefabPool.NetworkAddToPool (allRuntimeInstantiablesPrefabs[prefabName], obj, (poolParams & 0b00000010) != 0);
		}

		// A GetOnlineSpawnData component, when present, reads its data after the view ids and
		// instantiation data are set.
		GetOnlineSpawnData onlinespawn = obj.GetComponent<GetOnlineSpawnData> ();
		if (onlinespawn)
			onlinespawn.SetData ();

		return obj;
	}
    #endregion Player Custom

    #region Photon Callbacks
    /// <summary>
    /// Raise event receiver (network command)
    /// </summary>
    /// <param name="eventcode">The event code.</param>
    /// <param name="content">The data sent trough Raise event.</param>
    /// <param name="senderid">The sender identifier.</param>
    private void OnReceiveRaiseEvent (byte eventcode, object content, int senderid) {
		// Event codes are compared as bytes, so senders must cast each NetworkGameEventsCode to
		// byte the same way.
		switch (eventcode) {
			// Every client applies the room's settings: the master stops its countdown, then mode,
			// map and rules are read from room properties, which must already hold gameMap,
			// gameTime, lives, bonus, possession and privateGame.
			case (byte)NetworkGameEventsCode.StartMatch:
				MagicDebug.DebugLogError ("Matching done 1");
				if (PhotonNetwork.isMasterClient) {
					if (this.matchmakingCoroutine != null) {
						MagicDebug.DebugLogError ("Matching done 2");
						StopCoroutine (this.matchmakingCoroutine);
						this.matchmakingCoroutine = null;
						MagicDebug.DebugLogError ("Matching done 3");
					}
				}
				MagicDebug.DebugLogError ("Matching done 4");
				short gameSettings = ((short)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameSettingsBitMask]);
				MagicDebug.DebugLogError ("Matching done 5");
				int map = (int)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameMap];
				MagicDebug.DebugLogError ("Matching done 6");
				// The rules are copied only when the gameplay manager and its pvpBehavior exist;
				// the privateGame flag is read either way.
				if (SingletonMagic<GlobalGameplayManager>.singleton && SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior) {
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxOnlineGameDuration = (float)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameTime];
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.livesPerPlayerOnline = (int)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameLivesCount];
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.bonusAppearanceRatioOnline = (int)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameBonusAppearance];
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.useControlledOnline = (bool)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameControlledPossession];
				}
				MagicDebug.DebugLogError ("Matching done 7");
				isInPrivateGame = (bool)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.privateGame];
				MagicDebug.DebugLogError ("Matching done 8");
				// arena udeal or thrashzone version
				GlobalGameplayManager.GameMode localGameMode = GetLocalGameModeFromBitMask (gameSettings);
				OnlineGameModes onlineGameMode = GetFirstModeInSettingsBitMask (gameSettings);
				MagicDebug.DebugLogError ("Matching done 9");
				// The local game mode is changed before the map index is checked, so a rejected
				// map still leaves the new mode in place.
				SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode (localGameMode, true);
				MagicDebug.DebugLogError ("Matching done 10");
				// The mode comes from the highest set bit and the map must index that mode's list;
				// a bad pair is logged and the next destination is left unchanged.
				if ((int)onlineGameMode < 0 || (int)onlineGameMode >= this.onlineGameModes.Length || map < 0 || map >= this.onlineGameModes[(int)onlineGameMode].legalMapsNames.Length) {
					MagicDebug.DebugLogError ("Invalid game mode or map index received");
					break;
				}
				PlayerUI.GetPlayerUI ().pvpData.nextMapDestination = new Destination () {
					scene = this.onlineGameModes[(int)onlineGameMode].legalMapsNames[map]
				};
				MagicDebug.DebugLogError ("Matching done 11");
				break;
			// Sent by the master, which starts its own timer directly; receivers store the start
			// time and restart their countdown from it.
			case (byte)NetworkGameEventsCode.SendMatchmakingTimer:
				this.matchmakingStartTime = (double)content;
				if (this.matchmakingCoroutine != null)
					StopCoroutine (this.matchmakingCoroutine);
				this.matchmakingCoroutine = StartCoroutine (WaitAndStartMatch ());
				break;
			// Sent only to a joiner whose modes do not overlap the room's; that client leaves and
			// searches again with its stored settings.
			case (byte)NetworkGameEventsCode.NoValidGameMode:
				PhotonNetwork.LeaveRoom (true);
				FindRoomWithSettings (this.currentGameSettings, this.HasAdditionalPlayer); //find again ...
				break;
			case (byte)NetworkGameEventsCode.ReloadCurrentMap:
				// The map index is checked against the list of the mode at index 1, the same list
				// SetRandomMap draws from.
				int map2 = (int)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameMap];
				if (map2 < 0 || map2 >= this.onlineGameModes[1].legalMapsNames.Length) {
					MagicDebug.DebugLogError ("Invalid map index received");
					break;
				}
				PlayerUI.GetPlayerUI ().pvpData.nextMapDestination = new Destination () {
					scene = this.onlineGameModes[1].legalMapsNames[map2]
				};
				if (SingletonMagic<GlobalGameplayManager>.singleton && SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior) {
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.maxOnlineGameDuration = (float)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameTime];
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.livesPerPlayerOnline = (int)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameLivesCount];
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.bonusAppearanceRatioOnline = (int)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameBonusAppearance];
					SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.useControlledOnline = (bool)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameControlledPossession];
				}
				isInPrivateGame = (bool)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.privateGame];
				// Play again goes through the end-of-game panel when it exists, otherwise through
				// the level chooser.
				var end = PlayerUI.GetPlayerUI ().pvpData.pvp_EndOfGameOnline ? PlayerUI.GetPlayerUI ().pvpData.pvp_EndOfGameOnline.GetComponent<PvP_EndOfPvp> () : null;
				if (end)
					end.OnlinePlayAgain ();
				else if (PlayerUI.GetPlayerUI ().pvpData.pvp_LevelChoose) {
					PlayerUI.GetPlayerUI ().pvpData.pvp_LevelChoose.OnlinePlayAgain ();
				}
				break;
			// The array sent by AddPlayerToNetPlayers replaces the local table, and controllers
			// are reassigned from it at once.
			case (byte)NetworkGameEventsCode.SendPlayers:
				this.netPlayers = (NetPlayer[])content;
				AssignControllersLocal ();
				break;
			// Content is {view id, controller index}; any missing or out-of-range part makes the
			// event be ignored.
			case (byte)NetworkGameEventsCode.InitSpawnPlayer:
				var intar = (int[])content;
				if (intar == null || intar.Length < 2)
					break;
				int viewId1 = intar[0];
				int controllerId = intar[1];
				// The controller index has to fall inside the four-slot table before it is used.
				if (this.netPlayers == null || controllerId < 0 || controllerId >= this.netPlayers.Length)
					break;
				PhotonView view1 = PhotonView.Find (viewId1);
				if (view1 == null)
					break;
				var player1 = view1.gameObject.GetComponentInChildren<PlayerControllerCustom> ();
				if (player1 == null)
					break;
				PlayerNetSpawner.PlayerSpawned (player1, (short)controllerId, -1);
				if (!SingletonMagic<GlobalGameplayManager>.singleton.IsPlayerUIDeterminedByPrefab ()) {
					PlayerUI.GetPlayerUI ().UpdatePortraitSprite (player1.UIspritePortrait, player1.playerIdInputs);
				}
				break;
			// Content is the controller index whose player is removed.
			case (byte)NetworkGameEventsCode.UnspawnPlayer:
				int serializedPlayers = (int)content;
				PlayerNetSpawner.UnspawnPlayer (serializedPlayers);
				break;
			// Same content and checks as InitSpawnPlayer, but it also resets the respawn state of
			// that hardware controller.
			case (byte)NetworkGameEventsCode.SpawnPlayer:
				var intar2 = (int[])content;
				if (intar2 == null || intar2.Length < 2)
					break;
				int viewId2 = intar2[0];
				int controllerId2 = intar2[1];
				if (this.netPlayers == null || controllerId2 < 0 || controllerId2 >= this.netPlayers.Length)
					break;
				PhotonView view2 = PhotonView.Find (viewId2);
				if (view2 == null)
					break;
				var player2 = view2.gameObject.GetComponentInChildren<PlayerControllerCustom> ();
				if (player2 == null)
					break;
				PlayerNetSpawner.PlayerSpawned (player2, (short)controllerId2, -1);
				PlayerNetSpawner.ResetHardwareRespawn (PlayerNetSpawner.hardwareController[controllerId2]);

				// The local respawn and unspawn requests for this player's input id are cleared so
				// the spawn is not repeated.
				PhotonNetwork.player.SetCustomProperties (new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.canRespawnPlayer + player2.playerIdInputs, false } });
				PhotonNetwork.player.SetCustomProperties (new ExitGames.Client.Photon.Hashtable () { { GlobalNetworkParam.instance.canUnspawnPlayer + player2.playerIdInputs, false } });
				MasterAudio.FireCustomEventOnMasterAudio (PlayerUI.GetPlayerUI ().UI_PlayerInfo_Select);
				break;
			// Content arrives as a Vector3 and is cast down to a Vector2 for the effect position.
			case (byte)NetworkGameEventsCode.SpawnBeam:
				PlayerNetSpawner.InstanciateSpawnFX ((Vector2)(Vector3)content, null);
				break;
			// Receivers run the same builder the sender used, with the ids chosen by the sender.
			case (byte)NetworkGameEventsCode.InstantiateOnNetwork:
				ExitGames.Client.Photon.Hashtable spawnInfos = (ExitGames.Client.Photon.Hashtable)content;
				InstantiateAndSetViewIDs (spawnInfos);
				break;
			// The master opens the map selection and everyone else waits; waitingMapChooseByHost
			// stays true until EffectiveRestartOnlineGame clears it.
			case (byte)NetworkGameEventsCode.ReturnTo3MapChoice:
				waitingMapChooseByHost = true;
				var end2 = PlayerUI.GetPlayerUI ().pvpData.pvp_EndOfGameOnline.GetComponent<PvP_EndOfPvp> ();
				if (end2) {
					if (PhotonNetwork.isMasterClient)
						end2.OpenOnlineMapSelection ();
					else
						end2.SetupWaitForHost ();
				}
				break;
		}

		#endregion Photon Callbacks
	}

	/// <summary>
	/// Runs after all scenes are loaded; the request flag is cleared so the first-spawn permission
	/// is sent once per request.
	/// </summary>
	void OnSceneLoaded (object obj) {
		if (_needSpawnOnNextScene) {
			// ready to spawn the player ...
			PhotonPlayer localPlayer = PhotonNetwork.player;
			ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
			customProperties.Add (GlobalNetworkParam.instance.canFirstSpawnPlayer, true);
			localPlayer.SetCustomProperties (customProperties);
			_needSpawnOnNextScene = false;
		}
	}

	/// <summary>
	/// Loading state for WaitLoadedThenLoadMainMenu, which waits until this sets it back to false.
	/// </summary>
	void OnEndOfLoading (object obj) {
		this.inLoading = false;
	}

	void OnStartLoading (object obj) {
		this.inLoading = true;
	}

    #region Photon Callbacks
    /// <summary>
    /// Only logs; the connect attempt is not retried here.
    /// </summary>
    public void OnFailedToConnectToPhoton (DisconnectCause cause) {
		MagicDebug.DebugLogError ("Connection failed: " + cause.ToString ());
	}

	/// <summary>Disconnected from Photon.</summary>
	public void OnConnectionFail (DisconnectCause cause) {
		// Marks this drop as handled so the OnDisconnectedFromPhoton that follows shows no second
		// popup.
		this.connectionFail = true;
		// A drop during a requested disconnect shows nothing, and the flag is cleared for the next
		// connection either way.
		if (!normalDisconnection) {
			OnlineWindowUI.ShowMessageWindow (disconnectMessage, this.DisconnectToMainMenu, string.Empty, string.Empty);
		}
		this.normalDisconnection = false;
		MagicDebug.DebugLogError ("Connection lost: " + cause.ToString ());
	}

	/// <summary>Disconnected from Photon.</summary>
	public void OnDisconnectedFromPhoton () {
		// Clears online mode and background running, the reverse of what ConnectToPhotonServer
		// turned on.
		PlayerNetSpawner.isOnline = false;
		Application.runInBackground = false;
		MagicDebug.DebugLogError ("NETWORK :Disconnected from Photon.");
		// The popup shows only when neither a connection failure nor a requested disconnect
		// already explains this one; both flags are then cleared.
		if (!this.connectionFail && !this.normalDisconnection) {
			OnlineWindowUI.ShowMessageWindow (disconnectMessage, this.DisconnectToMainMenu, string.Empty, string.Empty);
		}
		this.connectionFail = false;
		this.normalDisconnection = false;
		// Local controllers get their original Rewired settings back whenever the connection ends.
		ResetRewiredValues ();

		// A region change reconnects to the Photon cloud with the stored region as preferred,
		// reusing the same version string.
		if (this.regionChange) {
			this.regionChange = false;
			PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.PhotonCloud;
			PhotonNetwork.PhotonServerSettings.PreferredRegion = this.friendRegion;
			if (PhotonNetwork.ConnectUsingSettings (GetGameVersion ())) {
				MagicDebug.DebugLog ("CONNECT RETURNED TRUE");
			} else {
				MagicDebug.DebugLogError ("CONNECT RETURNED FALSE");
			}
		}
	}

	/// <summary>Connected to Photon Master Server. So called when a connection to the Master Server was succesful.</summary>
	public void OnConnectedToMaster () {
		// Both this and OnJoinedLobby run InitializeOnConnect, so a normal connect with
		// autoJoinLobby runs it twice.
		MagicDebug.DebugLogError ("CONNECTED TO PHOTON CUSTOMNETWORKMANAGER");
		InitializeOnConnect ();
	}

	/// <summary>Joined lobby on Photon. So call when you 'auto join' a lobby. </summary>
	public void OnJoinedLobby () {
		MagicDebug.DebugLogError ("CONNECTED TO PHOTON CUSTOMNETWORKMANAGER " + PhotonNetwork.player.UserId);
		InitializeOnConnect ();
	}

	/// <summary>When your player joins a room, you receive this. This can error (If the server was full). OnJoinedRoom is your indicator to begin spawning. NETWORK.Instantiate and RPCs towards other players work after this call is successful.</summary>
	public void OnJoinedRoom () {
		MagicDebug.DebugLogError ("ON JOINED ROOM");
		// The timestamp request is what lets PhotonNetwork.time become non-zero, which
		// WaitAndStartMatch waits for.
		PhotonNetwork.FetchServerTimestamp ();
		this.matchmakingTimer = 30;
	}

	/// <summary>
	/// When your player creates a room (this is done in "CreateRoom"), you instantly join that new room too. This is indicated with this callback.</summary>
	/// <remarks>You can check your "room" or any network Instatiate objects in here.</remarks>
	public void OnCreatedRoom () {
		short scenebitmask = (short)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameSettingsBitMask];
		int i = 0;

		while (scenebitmask != 0) {
			scenebitmask >>= 1;
			i++;
		}

		OnlineGameModes mode = (OnlineGameModes)(i - 1);

		// The creator, being master, builds the empty slot table, writes the default room settings
		// and takes its own slot or slots, which also broadcasts the table.
		InitNetPlayers ();
		ResetRoomProperties (true);
		AddPlayerToNetPlayers (PhotonNetwork.player);
	}

	public void OnLeftRoom () {
		// Leaving a room restores controllers and player properties the same way a disconnect
		// does.
		ResetRewiredValues ();
		ResetPlayerNetworkProperties ();
		// should have been stopped by update but just in case ...
		if (this.matchmakingCoroutine != null) {
			// Stopping the countdown keeps a finished timer from starting a match in a room this
			// client has left.
			StopCoroutine (this.matchmakingCoroutine);
			this.matchmakingCoroutine = null;
		}
	}

	/// <summary>A new player connects, update net player list (masterClient) </summary>
	/// <param name="newPlayer">New photon player.</param>
	public void OnPhotonPlayerConnected (PhotonPlayer newPlayer) {
		MagicDebug.DebugLogError ("ON PHOTON PLAYER CONNECTED");
		// Only the master handles joins: it gives the newcomer a slot and then either follows the
		// hidden-room rule or the matchmaking rules.
		if (PhotonNetwork.isMasterClient) {
			AddPlayerToNetPlayers (newPlayer);
			// if join in the middle of the game
			if (!PhotonNetwork.room.IsVisible) //isPrivate don't matter case of starting game at 4
            {
				MagicDebug.DebugLogError ("PRIVATE");
				//not waiting the last one. (he should be on battlefield yet old friend).
				if (PhotonNetwork.room.PlayerCount > PhotonNetwork.room.ExpectedUsers.Length) {
					// A hidden room starts once players outnumber expected users; with two invited
					// friends, the host plus both makes 3 > 2 and the match starts with the
					// settings already in the room.
					MagicDebug.DebugLogError ("START GAME");
					OnlineGameModes mode = OnlineGameModes.ArenaFFA;
					short bitmask = (short)(1 << (int)mode);
					MagicDebug.DebugLogError ("START GAME 2");
					PhotonNetwork.room.IsOpen = false;
					PhotonNetwork.room.IsVisible = false;
					MagicDebug.DebugLogError ("START GAME 3");
					PhotonNetwork.RaiseEvent ((byte)(NetworkGameEventsCode.StartMatch.GetHashCode ()), null, true, new RaiseEventOptions () { Receivers = ReceiverGroup.All });
					MagicDebug.DebugLogError ("START GAME 4");
				}
            } else //matchmaking mode
            {
				// Every join restarts the master's countdown, which takes a new start time and
				// sends it to the others.
				if (this.matchmakingCoroutine != null)
					StopCoroutine (this.matchmakingCoroutine);
				this.matchmakingCoroutine = StartCoroutine (WaitAndStartMatch ());

				// The newcomer's id is taken off the expected list so later checks count only
				// users still on the way.
				if (PhotonNetwork.room.ExpectedUsers != null) {
					// car en double le mec a resistÃ© a la premiere invitation
					if (PhotonNetwork.room.ExpectedUsers.Contains (newPlayer.UserId))
						PhotonNetwork.room.SetExpectedUsers (PhotonNetwork.room.ExpectedUsers.Where (elem => elem != newPlayer.UserId).ToArray ());
				}

				// The room keeps only the modes both sides accept; room 0b0110 with player 0b0011
				// leaves 0b0010.
				short playerGameModeSetting = ((short)newPlayer.CustomProperties[GlobalNetworkParam.instance.gameSettingsBitMask]);
				short roomGameModeSetting = ((short)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameSettingsBitMask]);
				short matchedBitmask = (short)(roomGameModeSetting & playerGameModeSetting);
				// An empty intersection sends NoValidGameMode only to the newcomer and returns
				// before any start check.
				if (matchedBitmask != 0) {
					this.currentGameSettings = matchedBitmask;
					Room room = PhotonNetwork.room;
					ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
					customProperties.Add (GlobalNetworkParam.instance.gameSettingsBitMask, this.currentGameSettings);
					room.SetCustomProperties (customProperties);
				} else {
					// normaly cant happen, quit room & go back to find
					PhotonNetwork.RaiseEvent ((byte)(NetworkGameEventsCode.NoValidGameMode.GetHashCode ()), null, true, new RaiseEventOptions () { TargetActors = new int[] { newPlayer.ID } });
					return;
				}

				// At two players, once all expected users are present a random mode is drawn: a
				// duel mode closes the room and starts it, otherwise duel modes are removed from
				// the settings and the room keeps waiting.
				if (PhotonNetwork.playerList.Length == 2) {
					if (PhotonNetwork.room.ExpectedUsers == null || CheckExpectedUsersAgainstPlayers ()) {
						OnlineGameModes randMode = GetRandomModeFromBitMask (this.currentGameSettings);
						short randBitModeMask = (short)(1 << (int)randMode);
						if (IsGameModeBitmaskDuelOnly (randBitModeMask)) {
							PhotonNetwork.room.IsOpen = false;
							PhotonNetwork.room.IsVisible = false;
							Room room = PhotonNetwork.room;
							ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
							customProperties.Add (GlobalNetworkParam.instance.gameSettingsBitMask, randBitModeMask);
							room.SetCustomProperties (customProperties);
							PhotonNetwork.RaiseEvent ((byte)(NetworkGameEventsCode.StartMatch.GetHashCode ()), null, true, new RaiseEventOptions () { Receivers = ReceiverGroup.All });
						} else {
							// Removing the duel bits means later random draws for this room come
							// only from the remaining modes.
							this.currentGameSettings &= _noDuelModeMask;
							Room room = PhotonNetwork.room;
							ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
							customProperties.Add (GlobalNetworkParam.instance.gameSettingsBitMask, this.currentGameSettings);
							room.SetCustomProperties (customProperties);
						}
					}
				}

				// A full room of four starts right away with a random mode and map, without
				// waiting for the countdown.
				if (PhotonNetwork.playerList.Length == 4) {
					OnlineGameModes randMode = GetRandomModeFromBitMask (this.currentGameSettings);
					short randBitModeMask = (short)(1 << (int)randMode);

					int randMap = Random.Range (0, this.onlineGameModes[(int)randMode].legalMapsNames.Length);
					PhotonNetwork.room.IsOpen = false;
					PhotonNetwork.room.IsVisible = false;
					Room room = PhotonNetwork.room;
					ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable ();
					customProperties.Add (GlobalNetworkParam.instance.gameSettingsBitMask, randBitModeMask);
					room.SetCustomProperties (customProperties);
					Room room2 = PhotonNetwork.room;
					customProperties = new ExitGames.Client.Photon.Hashtable ();
					customProperties.Add (GlobalNetworkParam.instance.gameMap, randMap);
					room2.SetCustomProperties (customProperties);
					PhotonNetwork.RaiseEvent ((byte)(NetworkGameEventsCode.StartMatch.GetHashCode ()), null, true, new RaiseEventOptions () { Receivers = ReceiverGroup.All });
				}
			}
		}
	}

	/// <summary>Called when the MasterClient switched. </summary>
	/// <param name="newMasterClient">The new MasterClient.</param>
	public void OnMasterClientSwitched (PhotonPlayer newMasterClient) {
		MagicDebug.DebugLogError (" ON MASTER CLIENT SWITCH " + PhotonNetwork.playerList.Length);
		// Losing the master during a game map ends the session with the disconnect popup; in other
		// scenes a switch is ignored.
		if (CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap) {
			OnlineWindowUI.ShowMessageWindow (disconnectMessage, this.DisconnectToMainMenu, string.Empty, string.Empty);
			MagicDebug.DebugLogError ("left the game: MasterClient disconnected");
		}
	}

	/// <summary>
	/// Someone left the room, young said goodbye.
	/// </summary>
	public void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer) {
		MagicDebug.DebugLogError ("NETWORK :" + otherPlayer.UserId + " left the room, resetting hardware values " + PhotonNetwork.playerList.Length);
		// Every slot owned by the leaving user is freed, which covers both their main and
		// additional player since both share one user name.
		for (int i = 0; i < this.netPlayers.Length; i++) {
			if (this.netPlayers[i].userName == otherPlayer.UserId) {
				PlayerNetSpawner.UnspawnPlayer (this.netPlayers[i].controllerID);
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].additiveLockedPlayer = false;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].controllerNickname = string.Empty;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].firstChooseIndex = -1;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].isAI = false;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].playerprefabIndex = -1;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].pvpAvailable = false;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].spawnedPlayer = null;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].isLocalClient = false;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].respawnInfo = new RespawnInfo ();
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].pvpData = new PvPBehavior.PlayerPVPData ();
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].pvpData.hardwareIndex = this.netPlayers[i].controllerID;
				PlayerNetSpawner.hardwareController[this.netPlayers[i].controllerID].SetActive (false);
				ReInput.players.GetPlayer (this.netPlayers[i].controllerID).controllers.ClearAllControllers ();
				ReInput.players.GetPlayer (this.netPlayers[i].controllerID).controllers.excludeFromControllerAutoAssignment = false;
				// Setting controllerID back to -1 lets AddPlayerToNetPlayers reuse the slot for
				// the next joiner.
				this.netPlayers[i].controllerID = -1;
				this.netPlayers[i].userName = string.Empty;
				this.netPlayers[i].isAdditionalPlayer = false;
				PlayerUI.GetPlayerUI ().PlayerUIUpdate (true, true);
			}
		}

		// One player left alone on a game map is sent back to the main menu through the popup.
		if (PhotonNetwork.room.PlayerCount <= 1 && CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap) {
			OnlineWindowUI.ShowMessageWindow (disconnectMessage, this.DisconnectToMainMenu, string.Empty, string.Empty);
			MagicDebug.DebugLogError ("Alone in room, disconnecting");
		}
	}
	#endregion Photon Callbacks
}
