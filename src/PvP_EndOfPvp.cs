/*
 * Builds the post-match results screen. When enabled it resets the camera and, after a short
 * delay, removes the in-game players, spawns posed character previews for winners and losers, and
 * fills the title and one stats row per player. Init reads the winner and loser lists from
 * EndMenu, so Pvp_EndMenu must assign EndMenu before Init runs. Online, it computes and publishes
 * the local player's new score through Photon custom properties, refreshes every row's score every
 * two seconds, and shows replay-ready icons when players change their properties. statCompTable
 * links online user IDs to their rows; the polling coroutine and the disconnect handler both read
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using I2.Loc;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PvP_EndOfPvp : MonoBehaviour
{
	public class TransformAndOffset
	{
		public Transform trans;

		public Vector3 offset;
	}

	[Header("Data")]
	public Button playAgainButton;

	public Button ChangeMapButton;

	public Button returnToMenuButton;

	public PvP_PlayerChooser characterChooser;

	public Text titleText;

	public GameObject waitingHostWindow;

	[Header("Positionning")]
	public Transform[] winnerTarget;

	public Transform[] looserTarget;

	[Header("Stats")]
	public GameObject playerStatsPrefab;

	public Transform playerStatsHolder;

	public Image modeStatIcon;

	public Sprite pvpIcon;

	public Sprite harvestIcon;

	public Image statsBackground;

	/// <summary>
	/// Maps an online user ID to that player's stats row. Only FillStatEntry adds entries, and only
	/// when online, so offline this stays empty.
	/// </summary>
	private Dictionary<string, PvP_PlayerStatUI> statCompTable = new Dictionary<string, PvP_PlayerStatUI>();

	/// <summary>
	/// Remembers the previous UI selection so Update can detect when focus moves.
	/// </summary>
	protected GameObject lastSelectedButton;
    
    private Coroutine updateScoreCoroutine;

	public float moveStickCD = 0.5f;

	/// <summary>
	/// Winner previews use this uniform scale; loser previews keep scale one.
	/// </summary>
	public float winnerScale = 2.25f;

	public string victoryAnim = "Victory";

	public string defeatAnim = "Defeat";

	/// <summary>
	/// Indexed by controller index, not by row. FillStatsArray replaces the four-slot inspector
	/// array with one sized to the active hardware count.
	/// </summary>
	public Image[] replayIcons = new Image[4];

	public Image[] resultIcons = new Image[4];

	/// <summary>
	/// Toggled by PlayAgainPressed and published as the playAgain player property.
	/// </summary>
	private bool localReadyToReplay;

	/// <summary>
	/// Width added to the stats background each time FillStatsArray runs online; the height is left
	/// unchanged.
	/// </summary>
	public float onlineBackgroundOffset = 90f;

	private Pvp_EndMenu endMenu;

	public bool LocalReadyToReplay
	{
		get
		{
			return localReadyToReplay;
		}
	}

	public Pvp_EndMenu EndMenu
	{
		get
		{
			return endMenu;
		}
		set
		{
			endMenu = value;
		}
	}

	/// <summary>
	/// Pvp_EndMenu.EffectiveChangeToPhase2 assigns EndMenu only after calling ShowMenu on this
	/// object, and Init reads endMenu, so Init is deferred by 0.01 s instead of running here.
	/// </summary>
	private void OnEnable()
	{
		SingletonNoEdit<PlayerCamera>.singleton.InitializeCamera();
		MagicUtility.RunAfter(this, Init, 0.01f);
	}

	private void Init()
	{
		// Gameplay players are removed first so that only the previews spawned below remain in the
		// scene.
		PlayerNetSpawner.UnspawnAllPlayers();
        playAgainButton.interactable = true;
        returnToMenuButton.interactable = true;
        if (PlayerNetSpawner.isOnline)
        {
            ChangeMapButton.gameObject.SetActive(false);
        }
		localReadyToReplay = false;
		List<HardwareControllerAndInfo> activeHardwareController = PlayerNetSpawner.ActiveHardwareController;
		// Winner i is placed at winnerTarget[i], so winnerTarget needs at least as many entries as
		// there are winners; likewise looserTarget for losers. The preview is built from the
		// controller found by its hardware index.
		for (int i = 0; i < endMenu.winners.Count; i++)
		{
			GameObject winnerPreview = PvP_PlayerPrevisualisation.SpawnPrevisualisationObject(this, PlayerNetSpawner.hardwareController[endMenu.winners[i].index], winnerTarget[i]);
			winnerPreview.transform.localScale = Vector3.one * winnerScale;
			Animator winnerAnimator = winnerPreview.GetComponent<Animator>();
			if (winnerAnimator)
			{
				winnerAnimator.Play(victoryAnim);
			}
			winnerPreview.layer = LayerMask.NameToLayer("Default");
		}
		for (int j = 0; j < endMenu.loosers.Count; j++)
		{
			GameObject looserPreview = PvP_PlayerPrevisualisation.SpawnPrevisualisationObject(this, PlayerNetSpawner.hardwareController[endMenu.loosers[j].index], looserTarget[j]);
			looserPreview.transform.localScale = Vector3.one;
			Animator looserAnimator = looserPreview.GetComponent<Animator>();
			if (looserAnimator)
			{
				looserAnimator.Play(defeatAnim);
			}
			looserPreview.layer = LayerMask.NameToLayer("Default");
		}
		FillTitleText();
		FillStatsArray();
		// FillStatsArray has already added this match's points to onlineScore, so this save writes
		// the updated score.
		SaveManager.SaveNormalSave();
		if (PlayerNetSpawner.isOnline)
		{
			// The handle is kept so that OnDisable can stop the endless polling loop.
			updateScoreCoroutine = StartCoroutine(updateScoreOnline());
		}
		SingletonNoEdit<PlayerCamera>.singleton.StopFadeInCamera();
	}

	private void Update()
	{
		// A sound plays only when focus moves between two objects; the first selection after
		// nothing was selected is silent.
		if (lastSelectedButton != EventSystem.current.currentSelectedGameObject)
		{
			if (lastSelectedButton != null)
			{
				MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchMediumSoundEvent);
			}
			lastSelectedButton = EventSystem.current.currentSelectedGameObject;
		}
	}

	private void FillTitleText()
	{
		titleText.text = endMenu.GetWinnerName();
		titleText.color = endMenu.GetWinnerColor();
	}

	private void FillStatsArray()
	{
		// Both icon arrays are reallocated here, before any row is built, because FillStatEntry
		// writes into them by controller index.
		replayIcons = new Image[PlayerNetSpawner.ActiveHardwareCount];
		resultIcons = new Image[PlayerNetSpawner.ActiveHardwareCount];
		int rowIndex = 0;
		foreach (HardwareControllerAndInfo winner in endMenu.winners)
		{
			// Each row is built inside its own try block, so an exception in one row is logged and
			// the remaining rows are still built.
			try
			{
				FillStatEntry(winner, true, rowIndex);
			}
			catch (System.Exception ex)
			{
				MagicDebug.DebugLogError(ex.Message);
			}
			// rowIndex counts rows but FillStatEntry places icons by controller index.
			rowIndex++;
		}
		foreach (HardwareControllerAndInfo looser in endMenu.loosers)
		{
			try
			{
				FillStatEntry(looser, false, rowIndex);
			}
			catch (System.Exception ex)
			{
				MagicDebug.DebugLogError(ex.Message);
			}
			rowIndex++;
		}
		if (PlayerNetSpawner.isOnline)
		{
			statsBackground.rectTransform.sizeDelta = new Vector2(statsBackground.rectTransform.sizeDelta.x + onlineBackgroundOffset, statsBackground.rectTransform.sizeDelta.y);
		}
	}

    /// <summary>
    /// Loops until stopped. WaitForSecondsRealtime is used because Pvp_EndMenu.Init pauses the game
    /// and this wait must not depend on game time. A row's text is rewritten only when it differs
    /// from the player's published score. The cast reads the score property of every listed player.
    /// </summary>
    public IEnumerator updateScoreOnline()
    {
        while (true)
        {
            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                if (statCompTable.ContainsKey(player.UserId) && statCompTable[player.UserId].onlineScoreText.text != ((int)player.CustomProperties[GlobalNetworkParam.instance.score]).ToString())
                {
                    statCompTable[player.UserId].onlineScoreText.text = ((int)player.CustomProperties[GlobalNetworkParam.instance.score]).ToString();
                }
            }
            yield return new WaitForSecondsRealtime(2.0f);
        }

    }

	/// <summary>
	/// Returns without building a row if the controller, the instantiated row, or its
	/// PvP_PlayerStatUI is null. The index argument is not read; icon slots come from
	/// controller.index.
	/// </summary>
	private void FillStatEntry(HardwareControllerAndInfo controller, bool isWinner, int index)
	{
		if (controller == null)
		{
			return;
		}
		GameObject statsRow = Instantiate(playerStatsPrefab, playerStatsHolder);
		if (statsRow == null)
		{
			return;
		}
		PvP_PlayerStatUI statUI = statsRow.GetComponent<PvP_PlayerStatUI>();
		if (statUI == null)
		{
			return;
		}
		statUI.onlineScore.SetActive(false);
		if (PlayerNetSpawner.isOnline)
		{
			statCompTable[controller.onlineUserID] = statUI;
		}
		statUI.playerNameText.text = endMenu.GetControllerName(controller);
		Color colorOfTeam = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetColorOfTeam(controller.pvpData.team);
		statUI.playerNameOutline.effectColor = colorOfTeam;
		statUI.background.color = colorOfTeam;
		if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.PvP)
		{
			modeStatIcon.sprite = pvpIcon;
			// In PvP mode this column shows deaths, computed as lives per player minus lives left.
			// For example, 5 lives with 2 remaining shows 3. In the scoring mode the same text
			// shows the player's score, and the mode icon is swapped.
			statUI.deathText.text = (PvPBehavior.singleton.GetInstance().LivesPerPlayer - controller.pvpData.lives).ToString();
		}
		else if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.ScoringGame)
		{
			modeStatIcon.sprite = harvestIcon;
			statUI.deathText.text = ScoringModeBehavior.singleton.GetInstance().GetPlayerScore(controller).ToString();
		}
		statUI.killsText.text = controller.pvpData.kills.ToString();

		if (isWinner)
		{
			statUI.background.sprite = statUI.winnerSprite;
			statUI.backgroundImageColor.color = statUI.backgroundWinColor;
		}
		else
		{
			statUI.background.sprite = statUI.looserSprite;
			statUI.backgroundImageColor.color = statUI.backgroundLooseColor;
		}
		// Stored by controller index so that OnPhotonPlayerPropertiesChanged can reach these icons
		// through the controller ID it looks up.
		replayIcons[controller.index] = statUI.readyIcon;
		resultIcons[controller.index] = statUI.RankImage;
		if (PlayerNetSpawner.isOnline)
		{
			if (controller.isLocalClient)
			{
				// The multiplier moves linearly from the start value to the end value according to
				// the match's time ratio.
				float scoreMultiplier = Mathf.Lerp(GlobalNetworkParam.instance.startTimeMultiplier, GlobalNetworkParam.instance.endTimeMultiplier, PvPBehavior.singleton.GetInstance().GetTimeRatio());
				int earnedPoints = 0;
				int bestScore = 0;
				// bestScore starts at 0 and ends as the highest score published by anyone in the
				// room.
				foreach (PhotonPlayer player in PhotonNetwork.playerList)
				{
					if ((int)player.CustomProperties[GlobalNetworkParam.instance.score] > bestScore)
					{
						bestScore = (int)player.CustomProperties[GlobalNetworkParam.instance.score];
					}
				}
				if (SaveManager.GetSavedData().savedGameValues.onlineScore < bestScore)
				{
					// A catch-up bonus applies when the saved score is below the room's best. For
					// example, best 999 and own 99 gives log10(1000 / 100) = 1, which doubles the
					// multiplier; own 0 and best 9 also gives a factor of 2.
					scoreMultiplier *= 1 + Mathf.Log10((1f + bestScore) / (1 + SaveManager.GetSavedData().savedGameValues.onlineScore));
				}
				if (isWinner)
				{
					earnedPoints += GlobalNetworkParam.instance.winPoints;
				}
				else
				{
					earnedPoints += GlobalNetworkParam.instance.loosePoints;
				}
				earnedPoints += controller.pvpData.kills * GlobalNetworkParam.instance.killPoints;
				// The result is truncated toward zero after scaling. For example, a win worth 10
				// plus 3 kills at 5 each is 25, and 25 × 1.5 truncates to 37.
				earnedPoints = (int)(earnedPoints * scoreMultiplier);
				SaveManager.GetSavedData().savedGameValues.onlineScore += earnedPoints;
				// Clamping keeps the stored score between 0 and maxScore, even after negative
				// points.
				SaveManager.GetSavedData().savedGameValues.onlineScore = Mathf.Clamp(SaveManager.GetSavedData().savedGameValues.onlineScore, 0, GlobalNetworkParam.instance.maxScore);
				PhotonPlayer localPlayer = PhotonNetwork.player;
				Hashtable hash = new Hashtable();
				
				// Publishing the score lets other clients' updateScoreOnline loops show it. The
				// local row displays the saved value immediately.
				hash.Add(GlobalNetworkParam.instance.score, SaveManager.GetSavedData().savedGameValues.onlineScore);
				localPlayer.SetCustomProperties(hash);
				statUI.onlineScore.SetActive(true);
				statUI.UpdateOnlineRank(SaveManager.GetSavedData().savedGameValues.onlineScore.ToString(), isWinner);
			}
			else
			{
				statUI.onlineScore.SetActive(true);
				// Remote rows start with a placeholder; updateScoreOnline later writes their
				// published score into onlineScoreText.
				statUI.UpdateOnlineRank("updating...", isWinner);
			}
		}
		else
		{
			statUI.onlineScore.SetActive(false);
		}
	}

    /// <summary>
    /// Stops the polling loop while hidden. Enabling the object again runs Init, which starts a new
    /// loop.
    /// </summary>
    private void OnDisable()
    {
        if(updateScoreCoroutine != null)
        {
            StopCoroutine(updateScoreCoroutine);
        }
    }
    /// <summary>
    /// Online, each press flips the ready flag, so a second press cancels it. Offline this does
    /// nothing; Pvp_EndMenu.PlayAgain sends offline requests to LocalPlayAgain instead.
    /// </summary>
    public void PlayAgainPressed()
	{
		if (PlayerNetSpawner.isOnline)
		{
			localReadyToReplay = !localReadyToReplay;
			PhotonPlayer localPlayer = PhotonNetwork.player;
			Hashtable hash = new Hashtable
			{
				{
					GlobalNetworkParam.instance.playAgain,
					localReadyToReplay
				}
			};
			localPlayer.SetCustomProperties(hash);
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateLightSoundEvent);
		}
	}

	public void FadeOutAndInCam()
	{
		SingletonNoEdit<PlayerCamera>.singleton.FadeOutThenInCamera();
	}

	public void ReturnToMenuPressed()
	{
		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
		if (PlayerNetSpawner.isOnline)
		{
			SingletonNoEdit<CustomNetworkManager>.singleton.DisconnectFromPhotonServer();
			PlatformManager.Current.LeaveAll();
		}
		// All three buttons are disabled so the return cannot be triggered twice. This method
		// itself does not load any scene.
		playAgainButton.interactable = false;
		returnToMenuButton.interactable = false;
		ChangeMapButton.interactable = false;
	}

	/// <summary>
	/// Photon passes the changed player at index 0 and the changed properties at index 1. The
	/// controller ID is found by matching the player's UserId against net player user names. A
	/// ready flag shows the replay icon and hides the rank image; clearing it does the reverse.
	/// </summary>
	private void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		PhotonPlayer target = playerAndUpdatedProps[0] as PhotonPlayer;
		Hashtable changedProps = playerAndUpdatedProps[1] as Hashtable;
		if (changedProps.ContainsKey(GlobalNetworkParam.instance.playAgain))
		{
			int controllerID = SingletonNoEdit<CustomNetworkManager>.singleton.netPlayers.Where((CustomNetworkManager.NetPlayer netPlayer) => netPlayer.userName == target.UserId).FirstOrDefault().controllerID;
			if (controllerID >= 0 && replayIcons.Length > controllerID && resultIcons.Length > controllerID)
			{
				replayIcons[controllerID].gameObject.SetActive((bool)changedProps[GlobalNetworkParam.instance.playAgain]);
				resultIcons[controllerID].enabled = !(bool)changedProps[GlobalNetworkParam.instance.playAgain];
				// When the player has the additionalPlayers property set to true, the next
				// controller slot belongs to the same player and gets the same icon state,
				// provided both arrays reach that index.
				if (target.CustomProperties.ContainsKey(GlobalNetworkParam.instance.additionalPlayers) && (bool)target.CustomProperties[GlobalNetworkParam.instance.additionalPlayers] && replayIcons.Length > controllerID + 1 && resultIcons.Length > controllerID + 1)
				{
					replayIcons[controllerID + 1].gameObject.SetActive((bool)changedProps[GlobalNetworkParam.instance.playAgain]);
					resultIcons[controllerID + 1].enabled = !(bool)changedProps[GlobalNetworkParam.instance.playAgain];
				}
			}
		}
	}

	public void OnlinePlayAgain()
	{
		endMenu.OnlinePlayAgain();
	}

	public void OpenOnlineMapSelection()
	{
		endMenu.ChangeMap();
	}

	public void SetupWaitForHost()
	{
		// Shows the waiting window and blocks Play Again; the other buttons are left as they are.
		waitingHostWindow.SetActive(true);
        playAgainButton.interactable = false;
	}

	public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		PvP_PlayerStatUI statUI;
		// Returns if this user has no row, for example because the game is offline or the row
		// failed to build.
		if (!statCompTable.TryGetValue(otherPlayer.UserId, out statUI) || statUI == null)
		{
			return;
		}
		statUI.readyIcon.gameObject.SetActive(false);
		// The row stays on screen but is dimmed to alpha 0.1, and its ready icon is hidden.
		statUI.canvasGroup.alpha = 0.1f;
	}
}
