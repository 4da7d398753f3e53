/*
 * Fills up to four player slots in a lobby panel, each with a name, an online score and a
 * localized invite prompt. Update rebuilds them every frame: after SetRoomSearchStarted(true) it
 * lists the Photon room's players, otherwise the local player alone or the platform party members.
 * Leftover slots are dimmed and flagged unassigned, and InviteFriend reads that flag to either
 * send a party invite or open the occupant's profile. CheckForAdditionalPlayer lets a second local
 * controller join or leave slot 1 and publishes the choice as a Photon custom property.
 */
using Magic.Helpers;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ConnectedPlayersUI : Photon.PunBehaviour {
	[System.Serializable]
	public class PlayerCanvasGroup {
		public CanvasGroup canvasGroup;
		public Text playerName;
		public Text onlineScore;
		public Localize localize;

		public bool unassigned { get; set; }
	}
	/// <summary>
	/// Update writes from index 0 up to index 3, plus one per listed player, so the array needs at
	/// least four entries and one per player.
	/// </summary>
	public PlayerCanvasGroup[] playerCanvasRefs;

	public GameObject RoomIdHolder;
	public Text RoomIdText; 

	[I2Term]
	public string inviteFriendTerm;

	bool additionalPlayer = false;

	/// <summary>
	/// Chooses what Update reads: Photon room players when true, platform party data when false.
	/// </summary>
	bool roomSearchStarted = false;

	/// <summary>
	/// Fetched in Awake; OnEnable and SetUpInteractable toggle its interactable flag, so this
	/// object needs a CanvasGroup.
	/// </summary>
	CanvasGroup connectdPlayersCanvasGroup;

	void Awake()
	{
		connectdPlayersCanvasGroup = GetComponent<CanvasGroup>();
	}

	private void OnEnable()
	{
		// Slot 0 shows the local Photon player at once, before the first Update runs.
		playerCanvasRefs[0].playerName.text = PhotonNetwork.player.NickName;
		playerCanvasRefs[0].canvasGroup.alpha = 1.0f;

		playerCanvasRefs[0].localize.gameObject.SetActive(false);
		playerCanvasRefs[0].playerName.gameObject.SetActive(true);
		playerCanvasRefs[0].onlineScore.gameObject.SetActive(true);

		RoomIdHolder.SetActive(false);
		connectdPlayersCanvasGroup.interactable = true;
	}

	private void OnDisable()
	{
	}

	void Update()
	{
		// Shared cursor: each branch advances it once per filled slot, and the padding loop
		// carries on from there to slot 3.
		int playerIndex = 0;

		if (roomSearchStarted)
		{
			if (RoomIdHolder.activeSelf)
			{
				RoomIdHolder.SetActive(false);
			}

			foreach (PhotonPlayer player in PhotonNetwork.playerList)
			{
				playerCanvasRefs[playerIndex].localize.SetTerm(string.Empty);
				playerCanvasRefs[playerIndex].playerName.text = player.NickName;
				playerCanvasRefs[playerIndex].onlineScore.text = ((int)(player.CustomProperties[GlobalNetworkParam.instance.score])).ToString();

				playerCanvasRefs[playerIndex].canvasGroup.alpha = 1.0f;

				playerCanvasRefs[playerIndex].localize.gameObject.SetActive(false);
				playerCanvasRefs[playerIndex].playerName.gameObject.SetActive(true);
				playerCanvasRefs[playerIndex].onlineScore.gameObject.SetActive(true);

				playerIndex++;
			}         

			// Pads the rest of the row: with two room players, slots 2 and 3 are dimmed to 0.6 and
			// flagged unassigned, and the invite prompt stays hidden.
			for (; playerIndex < 4; playerIndex++)
			{
				playerCanvasRefs[playerIndex].canvasGroup.alpha = 0.6f;
				playerCanvasRefs[playerIndex].localize.Term = inviteFriendTerm;
				playerCanvasRefs[playerIndex].unassigned = true;

				playerCanvasRefs[playerIndex].localize.gameObject.SetActive(false);
				playerCanvasRefs[playerIndex].playerName.gameObject.SetActive(false);
				playerCanvasRefs[playerIndex].onlineScore.gameObject.SetActive(false);
			}
		}
		else
		{
			// If the platform is not started or offers no invites, no slot is filled and all four
			// fall through to the padding below.
			if (PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
			{
				if (!PlatformManager.Current.IsInParty())
				{
					if (RoomIdHolder.activeSelf)
					{
						RoomIdHolder.SetActive(false);
					}
					playerCanvasRefs[0].localize.SetTerm(string.Empty);
					playerCanvasRefs[0].playerName.text = PhotonNetwork.playerName;
					
					int score = SaveManager.GetSavedData().savedGameValues.GetOnlineScore();

					// A negative saved score, such as -1, leaves the score text blank.
					playerCanvasRefs[0].onlineScore.text = (score >= 0)?score.ToString():string.Empty;
					playerCanvasRefs[0].canvasGroup.alpha = 1.0f;

					playerCanvasRefs[playerIndex].unassigned = false;

					playerCanvasRefs[0].localize.gameObject.SetActive(false);
					playerCanvasRefs[0].playerName.gameObject.SetActive(true);
					playerCanvasRefs[0].onlineScore.gameObject.SetActive(true);

					playerIndex++;
				}
				else
				{
					List<string> usernameList = PlatformManager.Current.GetPartyPlayerNameList();
					if (usernameList != null && usernameList.Count > 0)
					{
						foreach (var itemUsername in usernameList)
						{
							playerCanvasRefs[playerIndex].localize.SetTerm(string.Empty);
							playerCanvasRefs[playerIndex].playerName.text = itemUsername;
							// Party scores are fetched by slot index, so the name order must match
							// the platform's member indexing.
							playerCanvasRefs[playerIndex].onlineScore.text = PlatformManager.Current.GetPartyMemberScore(playerIndex).ToString();

							playerCanvasRefs[playerIndex].canvasGroup.alpha = 1.0f;

							playerCanvasRefs[playerIndex].unassigned = false;

							playerCanvasRefs[playerIndex].localize.gameObject.SetActive(false);
							playerCanvasRefs[playerIndex].playerName.gameObject.SetActive(true);
							playerCanvasRefs[playerIndex].onlineScore.gameObject.SetActive(true);

							playerIndex++;
						}
					}
				}
			}

			// Unlike the room-search padding, empty slots here show the invite prompt.
			if (playerIndex < 4)
			{
				///Set the remaining text to unassignted
				for (; playerIndex < 4; playerIndex++)
				{

					playerCanvasRefs[playerIndex].canvasGroup.alpha = 0.6f;
					playerCanvasRefs[playerIndex].localize.Term = inviteFriendTerm;
					playerCanvasRefs[playerIndex].unassigned = true;

					playerCanvasRefs[playerIndex].localize.gameObject.SetActive(true);
					playerCanvasRefs[playerIndex].playerName.gameObject.SetActive(false);
					playerCanvasRefs[playerIndex].onlineScore.gameObject.SetActive(false);
				}
			}
		}
	}

	public bool IsSecondPlayerActive()
	{
		return additionalPlayer;
	}

	public void SetRoomSearchStarted(bool lookingForRoom)
	{
		roomSearchStarted = lookingForRoom;
	}

	void CheckForAdditionalPlayer(int count)
	{
		// Rewired player index 1 drives slot 1; whether its hardware controller entry is already
		// active decides between listening for a join and for a leave.
		Player playerActionSource = ReInput.players.GetPlayer(1);

		if (!PlayerNetSpawner.hardwareController[playerActionSource.id].activated)
		{
			if (playerActionSource.GetButtonDown("MenuValidate") ||
				playerActionSource.GetButtonDown("MenuCancel") ||
				playerActionSource.GetButtonDown("Select") ||
				playerActionSource.GetButtonDown("Start") ||
				playerActionSource.GetButtonDown("Jump") ||
				playerActionSource.GetButtonDown("Grab") ||
				playerActionSource.GetButtonDown("Attack") ||
				playerActionSource.GetButtonDown("Special Attack"))
			{
				ControllerType lastController = InputVisual.GetLastActiveControllerType(playerActionSource);

				PlayerNetSpawner.hardwareController[playerActionSource.id].SetActive(true);

				PhotonPlayer player = PhotonNetwork.player;
				ExitGames.Client.Photon.Hashtable customProps = new ExitGames.Client.Photon.Hashtable();
				customProps.Add(GlobalNetworkParam.instance.additionalPlayers, true);
				// The join state is published on the local Photon player's custom properties.
				player.SetCustomProperties(customProps, null, false);

				playerCanvasRefs[1].playerName.text = PhotonNetwork.player.NickName + "(2)";

				playerCanvasRefs[1].localize.gameObject.SetActive(false);
				playerCanvasRefs[1].playerName.gameObject.SetActive(true);
				playerCanvasRefs[1].onlineScore.gameObject.SetActive(true);

				additionalPlayer = true;
				count++;
			}
		}
		else
		{
			if (playerActionSource.GetButtonDown("MenuCancel"))
			{
				count--;
				additionalPlayer = false;
				playerCanvasRefs[1].playerName.text = "press start to join (NEED LOCALIZATION)";
				PlayerNetSpawner.hardwareController[playerActionSource.id].SetActive(false);
            
				PhotonPlayer player = PhotonNetwork.player;
				ExitGames.Client.Photon.Hashtable customProps = new ExitGames.Client.Photon.Hashtable();
				customProps.Add(GlobalNetworkParam.instance.additionalPlayers, false);
				player.SetCustomProperties(customProps, null, false);
			}
		}


	}

	public void InviteFriend(int index)
	{
		// Unassigned slots send a party invite when the platform allows it; occupied slots open
		// that member's profile.
		if(playerCanvasRefs[index].unassigned)
		{
			if(PlatformManager.Current.IsStartOK() && PlatformManager.Current.IsInviteAvailable())
			{
				PlatformManager.Current.InviteFriendToParty();
			}
		}
		else
		{
			DisplayProfile(index);
		}
	}

	public void DisplayProfile(int index)
	{
		PlatformManager.Current.DisplayProfileInParty(index);
	}

	public void SetUpInteractable(bool interactable)
	{
		connectdPlayersCanvasGroup.interactable = interactable;
	}
}
