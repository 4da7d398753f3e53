/*
 * Runs the end-of-match menu in two phases. Init pauses the game, hides the player UI, works out
 * winner and loser controllers and the winning team numbers, and starts phase 1 with the end-fight
 * UI. EffectiveChangeToPhase2 locks the camera on a fixed target, shows the results menu and gives
 * it this instance as EndMenu. From there the player can return to the main menu, change map,
 * replay locally by reloading the active scene, or replay online by loading the next map
 * destination. menuDisable gates every action so only one runs. Replays go through
 * DisplayBeginFight, which loads a begin-fight prefab from an asset bundle and hands itself to it
 * as EndMenuRef.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using I2.Loc;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Pvp_EndMenu : AdditionalMenuUI
{
	public enum PhaseStatus
	{
		Phase1,
		Phase2
	}

	public GameObject pvp_EndOfGameOnline;

	public GameObject pvp_EndOfGame;

	/// <summary>
	/// Set when an action starts, and for 1.25 s after phase 2 opens, so that repeated presses are
	/// ignored.
	/// </summary>
	private bool menuDisable;
    
	public GameObject phase1Object;

	public GameObject phase2Object;

	public GameObject phaseTransitionEffect;

	[Header("Phase1")]
	public PvP_EndFightUI endfightUI;

	public Text winnerText;

	[Header("Phase2")]
	public GameObject phase2CamTarget;

	[I2Term]
	public string playerTerm;

	[I2Term]
	public string winnerTerm;

	[I2Term]
	public string drawTerm;

	[I2Term]
	public string teamTerm;

	public ArtSetting phase2ArtSetting;

	[Header("Sound")]
	public string startPhase1SoundEvent;

	public string startPhase2SoundEvent;

	public string stopPhase2SoundEvent;

	/// <summary>
	/// Assigned in EffectiveChangeToPhase2; PlayAgain relies on it when online.
	/// </summary>
	private PvP_EndOfPvp endOfPVPCpnt;

	public BundleReference beginFightBundle;

	[Header("Bundle")]
	public string prefabName = "PvP_Begin";

	public LoadingScreen.ChangeLoadingScreenParam overrideLoadingScreen = new LoadingScreen.ChangeLoadingScreenParam();

	[Header("Debug")]
	public int defaultWinnerIndex;

	public int defaultLooserIndex;

	public Color drawTextColor = Color.white;
	private PhaseStatus phaseStatus;

	/// <summary>
	/// Distinct controllers of the winners; loosers holds every other active controller.
	/// </summary>
	public List<HardwareControllerAndInfo> winners { get; set; }

	public List<HardwareControllerAndInfo> loosers { get; set; }

	/// <summary>
	/// Distinct team numbers among the winners. One team means a single side won; several teams are
	/// treated as a draw by GetWinnerName and GetWinnerColor.
	/// </summary>
	private List<int> winnerTeam;

	public override void Init()
	{
        transform.position = new Vector3(-100000, -100000, 0);
        base.Init();
		PauseManager.PauseGame();
		GlobalGameplayManager.FadingEndOfPVP = false;
		PlayerUI.GetPlayerUI().HideUI();
		SingletonMagic<ArtSettingManager>.singleton.SetAnimateShadowUnscaledTimeUse(true);
		phaseStatus = PhaseStatus.Phase1;
		List<HardwareControllerAndInfo> activeHardwareController = PlayerNetSpawner.ActiveHardwareController;
		// The lists are rebuilt only when the gameplay manager reports at least one winner.
		if (SingletonMagic<GlobalGameplayManager>.singleton.winners != null && SingletonMagic<GlobalGameplayManager>.singleton.winners.Count > 0)
		{
			// Each winner entry is mapped to its controller by hardware index. Distinct drops
			// repeated entries for the same hardware, and the losers are the active controllers
			// minus the winners.
			winners = (from win in SingletonMagic<GlobalGameplayManager>.singleton.winners
				select PlayerNetSpawner.hardwareController[win.hardwareIndex]).Distinct().ToList();
			loosers = activeHardwareController.Except(winners).Distinct().ToList();
			winnerTeam = (from win in SingletonMagic<GlobalGameplayManager>.singleton.winners
				select win.team).Distinct().ToList();
		}
		// Phase 1 is shown first, and the phase 2 object stays hidden until
		// EffectiveChangeToPhase2.
		ActivatePhase1();
		phase2Object.SetActive(false);
		if (phaseTransitionEffect)
		{
			phaseTransitionEffect.SetActive(false);
		}
	}

	public void ActivatePhase1()
	{
		phase1Object.SetActive(true);
		endfightUI.endMenuRef = this;
		endfightUI.Init();
		MasterAudio.FireCustomEvent(startPhase1SoundEvent, base.transform);
	}

	public void EnableTransition()
	{
		phaseTransitionEffect.SetActive(true);
	}

	public void EffectiveChangeToPhase2()
	{
		phaseStatus = PhaseStatus.Phase2;
		phase2Object.SetActive(true);
		// The camera is moved to the target and then locked there; Exit releases it with
		// StopBlockPosition.
		SingletonNoEdit<PlayerCamera>.singleton.SetPosition(phase2CamTarget.transform.position);
		SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(phase2CamTarget.transform.position);
		if (pvp_EndOfGame)
		{
			PlayerUI.GetPlayerUI().menuManager.ShowMenu(pvp_EndOfGame);
			if(PlayerNetSpawner.isOnline)
			{
				PlayerUI.GetPlayerUI().pvpData.pvp_EndOfGameOnline = pvp_EndOfGame;
			}
			// The results component receives this instance only after ShowMenu, which is why
			// PvP_EndOfPvp defers its own Init.
			endOfPVPCpnt = pvp_EndOfGame.GetComponent<PvP_EndOfPvp>();
			if (endOfPVPCpnt)
			{
				endOfPVPCpnt.EndMenu = this;
			}
		}
		MasterAudio.FireCustomEvent(startPhase2SoundEvent, base.transform);
		menuDisable = true;
		// Input is locked for 1.25 s after the results appear.
		MagicUtility.RunAfter(this, delegate
		{
			menuDisable = false;
		}, 1.25f);
	}

	/// <summary>
	/// Undoes the phase 2 art setting, stops the phase 2 sound, releases the camera lock and
	/// restores normal shadow animation time before the base class exit runs.
	/// </summary>
	public override void Exit()
	{
		SingletonMagic<ArtSettingManager>.singleton.RemoveEffectOfArtSetting(phase2ArtSetting);
		MasterAudio.FireCustomEvent(stopPhase2SoundEvent, base.transform);
		SingletonNoEdit<PlayerCamera>.singleton.StopBlockPosition();
		SingletonMagic<ArtSettingManager>.singleton.SetAnimateShadowUnscaledTimeUse(false);
		base.Exit();
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnEnable()
	{
	}

	public void BackToMainMenu()
	{
		if (!menuDisable)
		{
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
			menuDisable = true;
			StartCoroutine(EffectiveBackToPreviousMenu());
			SingletonNoEdit<PlayerCamera>.singleton.FadeInCamera();
		}
	}

	/// <summary>
	/// Waits four loading-fade durations in real time because the game is paused. It then exits,
	/// resumes the game and loads the main menu, in that order.
	/// </summary>
	private IEnumerator EffectiveBackToPreviousMenu()
	{
			if (menuGameObject)
			{
				menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
			}
			yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 4f);
			fadeOnExit = false;
			Exit();
			PauseManager.ResumeGame();
			ScenesLoader.ReturnToMainMenu();
	}

	public void ChangeMap()
	{
		if (!menuDisable)
		{
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
			menuDisable = true;
			StartCoroutine(EffectiveChangeMap());
			SingletonNoEdit<PlayerCamera>.singleton.FadeInCamera();
		}
	}

	private IEnumerator EffectiveChangeMap()
	{
			if (menuGameObject)
			{
				menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
			}
			yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 4f);
			fadeOnExit = false;
			Exit();
            // One frame passes after Exit before the PvP menu is opened with InitMapSelWhenLoaded
            // as its callback.
            yield return null;
            PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.PVP, false, false, false, InitMapSelWhenLoaded);
	}

    /// <summary>
    /// Makes the newly opened PvP menu start on map choice with the current game mode and the
    /// finish-level source. It does nothing if the current menu is not a Pvp_Menu.
    /// </summary>
    void InitMapSelWhenLoaded()
    {
        Pvp_Menu currentPvpMenu = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as Pvp_Menu;
        if (currentPvpMenu != null)
        {
            currentPvpMenu.gameMode = SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode();
            currentPvpMenu.firstMenuToDisplay = Pvp_Menu.PVPmenuType.MapChoose;
            currentPvpMenu.OpenMenuFrom = Pvp_Menu.MenuSource.FinishLevel;
        }
    }

    /// <summary>
    /// Online, the press toggles the ready flag through the results screen; offline it goes
    /// straight to a local replay.
    /// </summary>
    public void PlayAgain()
	{
		if (PlayerNetSpawner.isOnline)
		{
			if (!menuDisable)
			{
				endOfPVPCpnt.PlayAgainPressed();
			}
		}
		else
		{
			LocalPlayAgain();
		}
	}

	/// <summary>
	/// The two branches restart differently: online loads the next map destination, and offline
	/// reloads the active scene.
	/// </summary>
	public void EffectiveRestartGame()
	{
		if (PlayerNetSpawner.isOnline)
		{
			EffectiveCloseMenu();
		}
		else
		{
			EffectivePlayAgain();
		}
	}

	public void LocalPlayAgain()
	{
		if (!menuDisable)
		{
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
			menuDisable = true;
			DisplayBeginFight();
		}
	}

	/// <summary>
	/// Reloads the active scene only when the current mode implies PvP; otherwise the menu simply
	/// exits.
	/// </summary>
	private void EffectivePlayAgain()
	{
		if (menuGameObject)
		{
			menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
		}
		fadeOnExit = false;
		Exit();
		UnrulyAnalytics.OnChangeMap(string.Empty, string.Empty);
		if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
		{
			PlayerUI.GetPlayerUI().ChangeLoadingScreen(overrideLoadingScreen);
			PlayerUI.GetPlayerUI().OverrideNextLoading();
			CustomSceneManager.CompleteLoadScene(SceneManagerHelper.ActiveSceneName, false);
			PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
		}
	}

	/// <summary>
	/// Clears the beforePostLoading and afterPostLoading player flags with two separate property
	/// updates, then shows the begin-fight UI.
	/// </summary>
	public void OnlinePlayAgain()
	{
		if (!menuDisable)
		{
			menuDisable = true;
			PhotonPlayer localPlayer = PhotonNetwork.player;
			Hashtable hash = new Hashtable
			{
				{
					GlobalNetworkParam.instance.beforePostLoading,
					false
				}
			};
			localPlayer.SetCustomProperties(hash);
			PhotonPlayer localPlayer2 = PhotonNetwork.player;
			hash = new Hashtable
			{
				{
					GlobalNetworkParam.instance.afterPostLoading,
					false
				}
			};
			localPlayer2.SetCustomProperties(hash);
			DisplayBeginFight();
		}
	}

	private void EffectiveCloseMenu()
	{
		if (menuGameObject)
		{
			menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
		}
		fadeOnExit = false;
		Exit();
		// Player properties are reset on every client, but room properties only by the master
		// client.
		SingletonNoEdit<CustomNetworkManager>.singleton.ResetPlayerNetworkProperties();
		if (PhotonNetwork.isMasterClient)
		{
			SingletonNoEdit<CustomNetworkManager>.singleton.ResetRoomProperties(false);
		}
		PhotonPlayer localPlayer = PhotonNetwork.player;
		Hashtable hash = new Hashtable
		{
			{
				GlobalNetworkParam.instance.ready,
				false
			}
		};
		localPlayer.SetCustomProperties(hash);
		// Flags that players must be spawned after the next scene loads, which is the next map
		// destination set on PlayerUI.
		CustomNetworkManager._needSpawnOnNextScene = true;
		PlayerUI.GetPlayerUI().ChangeLoadingScreen(overrideLoadingScreen);
		PlayerUI.GetPlayerUI().OverrideNextLoading();
		CustomSceneManager.CompleteLoadScene(PlayerUI.GetPlayerUI().pvpData.nextMapDestination.scene, false);
	}

	/// <summary>
	/// Several winning teams return the draw text. One winning team with several winners returns
	/// the winner term, the team term and the team number plus one; for example, team index 1 gives
	/// 2. Otherwise the first winner's controller name is appended.
	/// </summary>
	public string GetWinnerName()
	{
		if (winners.Count > 1 && winnerTeam.Count > 1)
		{
			string drawTranslation = string.Empty;
			LocalizationManager.TryGetTermTranslation(drawTerm, out drawTranslation);

			return drawTranslation;
		}
		string winnerTranslation = string.Empty;
		LocalizationManager.TryGetTermTranslation(winnerTerm, out winnerTranslation);
		if (winners.Count > 1 && winnerTeam.Count == 1)
		{
			string teamTranslation = string.Empty;
			LocalizationManager.TryGetTermTranslation(teamTerm, out teamTranslation);

			return winnerTranslation + " " + teamTranslation + " " + (winnerTeam[0] + 1);
		}
		return winnerTranslation + " " + GetControllerName(winners[0]);
	}

	/// <summary>
	/// A draw uses drawTextColor; otherwise the color comes from the first winning team.
	/// </summary>
	public Color GetWinnerColor()
	{
		if (winners.Count > 1 && winnerTeam.Count > 1)
		{
			return drawTextColor;
		}
		return SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetColorOfTeam(winnerTeam[0]);
	}

	/// <summary>
	/// Online, this returns the nickname. Offline, names number from one: an AI at index 2 gives
	/// "CPU 3", and a human uses the translated player term followed by the same number.
	/// </summary>
	public string GetControllerName(HardwareControllerAndInfo controller)
	{
		if (PlayerNetSpawner.isOnline)
		{
			return controller.controllerNickname;
		}
		if (controller.isAI)
		{
			return "CPU " + (controller.index + 1);
		}
		string playerTranslation = string.Empty;
		LocalizationManager.TryGetTermTranslation(playerTerm, out playerTranslation);
		return playerTranslation + " " + (controller.index + 1);
	}

	public void DisplayBeginFight()
	{
		StartCoroutine(EffectiveLoadBeginFight());
	}

	/// <summary>
	/// The bundle path joins the platform bundle directory and the bundle name. After the async
	/// load, the prefab is loaded, one frame passes, and the object is instantiated. The loaded
	/// bundle is handed to the begin-fight UI as panelBundle rather than unloaded here. Its Init
	/// runs one frame after that.
	/// </summary>
	private IEnumerator EffectiveLoadBeginFight()
	{
		MagicDebug.DebugLogError("EffectiveLoadBeginFight");
		string path = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + beginFightBundle.BundleName;
		AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
		yield return request;
		AssetBundle bundle = request.assetBundle;
		GameObject prefab = bundle.LoadAsset<GameObject>(prefabName);
		yield return null;
        GameObject beginObject = Instantiate(prefab);
		PvP_BeginFightUI beginFight = beginObject.GetComponent<PvP_BeginFightUI>();
		beginFight.EndMenuRef = this;
		beginFight.panelBundle = bundle;
		MagicUtility.RunAfterOneFrame(this, delegate
		{
			beginFight.Init();
		});
	}
}
