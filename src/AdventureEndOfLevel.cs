/*
 * Runs the end-of-level results screen of an adventure level in two phases. Init pauses the game
 * and builds one stat panel per hardware player. UpdateUIValue then computes per-player and team
 * ranks from per-map statistics, fills the panels, stores the best rank per scene in the save data
 * and spawns character figures by ranking. Phase 1 shows the team medal and animated characters; a
 * validate press plays a transition, and EffectiveChangeToPhase2 then swaps to the detailed view.
 * A second press fades out and, after a delay, LoadNewWorld leaves for the main menu, a forced
 * level, or the skin or map selector, with canContinue gating input between these steps.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using Magic.Helpers;
using Magic.Visual;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AdventureEndOfLevel : AdditionalMenuUI
{
	/// <summary>
	/// Lower values are better: S is 0 and C is 3, so the saved per-scene rank keeps the smaller
	/// integer, and the value indexes rankImage and maps to rankColor in this same S to C order.
	/// </summary>
	public enum Rank
	{
		S,
		A,
		B,
		C
	}

	public enum PhaseStatus
	{
		Phase1,
		Phase2
	}

	/// <summary>
	/// Per-player results for one hardware slot; playerID and rankingPosition stay -1 until
	/// ComputePlayersRank fills them, and a -1 playerID keeps the slot out of the ranking.
	/// </summary>
	public class PlayerStats
	{
		public EndOfLevelStatUI playerStatCmpt;

		public int playerID = -1;

		/// <summary>
		/// Slot 0 is the top of the results; the value indexes LevelStatRankingPos and
		/// characterVisuPosition.
		/// </summary>
		public int rankingPosition = -1;

		public int DeathCount;

		public int KillCount;

		public int CoinCollected;

		public Rank GlobalRank;

		public Rank DeathRank;

		public Rank KillRank;

		public Rank CoinsRank;

		public Rank TimeRank;

		/// <summary>
		/// Weighted score from ComputePlayersRank that orders the players; GlobalRank is derived
		/// from it.
		/// </summary>
		public float globalRankValue;
	}

	/// <summary>
	/// One anchor per ranking position; SpawnPrevisualisationPlayer parents figures here and
	/// rescales and offsets the anchor itself.
	/// </summary>
	public Transform[] characterVisuPosition;

	/// <summary>
	/// Indexed by character index, not by position; the cartoon arrays are used instead when the
	/// PlayerSubtype rule is active.
	/// </summary>
	public float[] normalCharacterOverrideScale;

	public float[] cartoonCharacterOverrideScale;

	public Vector3[] normalCharacterOffsetPosition;

	public Vector3[] cartoonCharacterOffsetPosition;

	public float timeBeforeCanContinue = 1.5f;

	/// <summary>
	/// Checked by name after every rank computation, once the per-scene rank has been saved.
	/// </summary>
	private AchievementName[] achievementToCheck = new AchievementName[3]
	{
		AchievementName.LevelEmeraldRank,
		AchievementName.WorldEmeraldRank,
		AchievementName.GameEmeraldRank
	};

	[Header("Character")]
	public string victoryAnim = "Victory";

	public string defeatAnim = "Defeat";

	public float defeatPercentLimit = 15f;

	/// <summary>
	/// Four slots, one per possible hardware player; only the first GetHardWarePlayerCount entries
	/// are created in InstantiateLevelStatUI, the rest stay null.
	/// </summary>
	public PlayerStats[] playerStat = new PlayerStats[4];

	[Header("Phase 1")]
	public GameObject normalCharacterFolder;

	public GameObject cartoonCharacterFolder;

	public Animator[] normalCharacterAnimator;

	public Animator[] cartoonCharacterAnimator;

	/// <summary>
	/// Points at either the normal or the cartoon animator array, chosen in Init; characterRenderer
	/// is built alongside it with the same length and indices.
	/// </summary>
	private Animator[] characterAnimator;

	private MeshRenderer[] characterRenderer;

	public GameObject phase1RankObjectNormal;

	public GameObject phase1RankObjectCartoon;

	public Image phase1RankImageNormal;

	public Image phase1RankImageCartoon;

	public CanvasGroup continuePanel;

	[Header("Sound")]
	public string validationPhase1Sound = string.Empty;

	public string validationPhase2Sound = string.Empty;

	public string bronzeMedalSound = string.Empty;

	public string silverMedalSound = string.Empty;

	public string goldMedalSound = string.Empty;

	public string jadeMedalSound = string.Empty;

	public string bronzeMedalPt2Sound = string.Empty;

	public string silverMedalPt2Sound = string.Empty;

	public string goldMedalPt2Sound = string.Empty;

	public string jadeMedalPt2Sound = string.Empty;

	[Header("UI Link")]
	public GameObject phase1Object;

	public GameObject phase2Object;

	public GameObject phase1Menu;

	public GameObject phase2Menu;

	public GameObject phase2CamTarget;

	public GameObject phaseTransitionEffect;

	public Animator phaseTransitionEffectAnimator;

	public ArtSetting phase2ArtSettings;

	public Transform levelStatUIParent;

	public GameObject levelStatUIPrefab;

	public Transform[] LevelStatRankingPos;

	public Localize globalRankText;

	[I2Term]
	public string globalRankSinglePlayerTerm;

	[I2Term]
	public string globalRankMultiPlayerTerm;

	[I2Term]
	public string playerTerm;

	public GameObject globalCoin;

	public Text globalCoinText;

	public Image globalRankImage;

	/// <summary>
	/// Team coin total written by ComputePlayersRank and shown by UpdateUIValue in multiplayer.
	/// </summary>
	private int totalCoinsStat;

	[Header("Rank")]
	public Color[] rankColor;

	public Sprite[] rankImage;

	private PhaseStatus phaseStatus;

	private Rank finalRank;

	/// <summary>
	/// Gate for validate input in Update; cleared on each accepted press and in Init, set again by
	/// EnableContinueOnPhase1 and by the delayed callback in EffectiveChangeToPhase2.
	/// </summary>
	private bool canContinue;

	/// <summary>
	/// True when the PlayerSubtype special rule is active; selects cartoon animators, scales and
	/// offsets, and skips the skin tutorial in LoadNewWorld.
	/// </summary>
	private bool isCharacterChild;

	/// <summary>
	/// Spawned figures; solo play indexes it by character, multiplayer by player slot.
	/// </summary>
	protected GameObject[] characters = new GameObject[4];

	/// <summary>
	/// Everything starts hidden; Init turns on the phase 1 object when the screen is opened.
	/// </summary>
	private void Awake()
	{
		phase1Object.SetActive(value: false);
		phase2Object.SetActive(value: false);
		phaseTransitionEffect.SetActive(value: false);
	}

	private void Start()
	{
		fadeOnExit = false;
	}

	/// <summary>
	/// Acts only when canContinue is set and at least one Rewired player presses MenuValidate this
	/// frame.
	/// </summary>
	private void Update()
	{
		if (!canContinue || !ReInput.players.AllPlayers.Any((Player t) => t.GetButtonDown("MenuValidate")))
		{
			return;
		}
		switch (phaseStatus)
		{
		// Phase 1 only starts the transition animation; the switch itself happens in
		// EffectiveChangeToPhase2. Clearing canContinue stops a second press from restarting it.
		case PhaseStatus.Phase1:
			canContinue = false;
			phaseTransitionEffect.SetActive(value: true);
			phaseTransitionEffectAnimator.Play("TransitionEffect");
			MasterAudio.FireCustomEvent(validationPhase1Sound, base.transform, false);
			break;
		case PhaseStatus.Phase2:
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);
			// By now menuGameObject is phase2Menu, set in EffectiveChangeToPhase2.
			if (menuGameObject)
			{
				menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
			}
			PlayerCamera.singleton.FadeInCamera();
			canContinue = false;
			MasterAudio.FireCustomEvent(validationPhase2Sound, base.transform, false);
			// Loading waits four fade times so the camera fade and menu fade finish first; real time, as the game is paused.
			MagicUtility.RunAfter(this, delegate
			{
				LoadNewWorld();
			}, GlobalGameParam.singleton.loadingFadeTime * 4f, true);
			break;
		}
	}

	/// <summary>
	/// Order matters: the PlayerStats entries and stat panels must exist before UpdateUIValue,
	/// which fills them through ComputePlayersRank and then spawns the characters.
	/// </summary>
	public override void Init()
	{
		base.transform.position = new Vector3(-25000f, -25000f, 0f);
		base.Init();
		PauseManager.PauseGame();
		PlayerUI.GetPlayerUI().HideUI();
		// The game is paused just above, so shadow animation and the camera are set to keep
		// updating; Exit restores both.
		ArtSettingManager.singleton.SetAnimateShadowUnscaledTimeUse(true);
		PlayerCamera.singleton.UpdateWhenGameInPause = true;
		PlayerNetSpawner.UnspawnAllPlayers();
		CinematicManager.CameraSwitching.ResetChangesFromTrigger(0f);
		isCharacterChild = SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.PlayerSubtype);
		if (isCharacterChild)
		{
			characterAnimator = cartoonCharacterAnimator;
		}
		else
		{
			characterAnimator = normalCharacterAnimator;
		}
		// Renderers come from the same objects as the animators, so index i in both arrays is the
		// same character.
		characterRenderer = new MeshRenderer[characterAnimator.Length];
		for (int i = 0; i < characterAnimator.Length; i++)
		{
			characterRenderer[i] = characterAnimator[i].GetComponent<MeshRenderer>();
		}
		canContinue = false;
		continuePanel.alpha = 0f;
		phase1Object.SetActive(value: true);
		phase2Object.SetActive(value: false);
		phaseTransitionEffect.SetActive(value: false);
		phaseStatus = PhaseStatus.Phase1;
		normalCharacterFolder.SetActive(value: false);
		cartoonCharacterFolder.SetActive(value: false);
		UnrulyAnalytics.OnEndLevel();
		InstantiateLevelStatUI();
		UpdateUIValue();
	}

	/// <summary>
	/// Creates one PlayerStats and one stat panel under levelStatUIParent for each hardware player
	/// among the four slots; UpdateUIValue later reparents each panel to its ranking anchor.
	/// </summary>
	private void InstantiateLevelStatUI()
	{
		int hardWarePlayerCount = PlayerNetSpawner.GetHardWarePlayerCount();
		for (int i = 0; i < 4; i++)
		{
			if (i < hardWarePlayerCount)
			{
				playerStat[i] = new PlayerStats();
				GameObject statUI = UnityEngine.Object.Instantiate(levelStatUIPrefab, levelStatUIParent);
				playerStat[i].playerStatCmpt = statUI.GetComponent<EndOfLevelStatUI>();
				statUI.transform.localRotation = Quaternion.Euler(Vector3.zero);
			}
		}
	}

	/// <summary>
	/// Undoes the pause-time settings made in Init and the phase 2 art setting before the base
	/// exit.
	/// </summary>
	public override void Exit()
	{
		ArtSettingManager.singleton.RemoveEffectOfArtSetting(phase2ArtSettings);
		PlayerCamera.singleton.UpdateWhenGameInPause = false;
		ArtSettingManager.singleton.SetAnimateShadowUnscaledTimeUse(false);
		base.Exit();
	}

	/// <summary>
	/// Shows the continue prompt with a quarter-second unscaled fade and opens input for the phase
	/// 1 press.
	/// </summary>
	public void EnableContinueOnPhase1()
	{
		canContinue = true;
		MagicAnimation.CrossFadeAlphaCanvasGroup(this, continuePanel, 1f, 0.25f, unscaleTime: true);
	}

	/// <summary>
	/// Swaps the visible objects to phase 2, makes phase2Menu the menu the later fade-out targets,
	/// and pins the camera on the phase 2 target. Input reopens only after half a second of
	/// unscaled time.
	/// </summary>
	public void EffectiveChangeToPhase2()
	{
		phaseStatus = PhaseStatus.Phase2;
		phase1Object.SetActive(value: false);
		phase2Object.SetActive(value: true);
		menuGameObject = phase2Menu;
		PlayerCamera.singleton.SetPosition(phase2CamTarget.transform.position);
		PlayerCamera.singleton.BlockCameraPositionTo(phase2CamTarget.transform.position, 1f);
		MagicUtility.RunAfter(this, delegate
		{
			canContinue = true;
		}, 0.5f, true);
	}

	/// <summary>
	/// Picks one of three exits. With no next destination, or in demo mode, it returns to the main
	/// menu. If the active scene's level descriptor overrides the next level, it goes to the main
	/// menu when the forced name is "MainMenu", or else saves checkpoint 0 in the forced scene and
	/// loads it. Otherwise it opens the skin selector when the skin tutorial is pending and the
	/// cartoon subtype is off, or else the map selector.
	/// </summary>
	private void LoadNewWorld()
	{
		canContinue = false;
		if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.NextMapDestination == null || GlobalParam.GlobalSettingsInfo.demoMode)
		{
			fadeOnExit = false;
			Exit();
			StatisticsManager.ResetAllHardwarePerMapData(true);
			// The pause from Init is lifted before any scene load.
			PauseManager.ResumeGame(true);
			ScenesLoader.ReturnToMainMenu();
			return;
		}
		DescriptorLinker descriptorLinker = GlobalParam.LevelDescriptorList.levels.FirstOrDefault((DescriptorLinker desc) => desc.name == SceneManagerHelper.ActiveSceneName);
		MagicDebug.DebugLogError("Check level descriptor for " + SceneManagerHelper.ActiveSceneName);
		if (descriptorLinker != null)
		{
			MagicDebug.DebugLog("level descriptor found, check for override");
			if (descriptorLinker.descriptor && descriptorLinker.descriptor.overrideNextLevel)
			{
				MagicDebug.DebugLog("Override found, Wanted level :" + descriptorLinker.descriptor.forcedNextLevel);
				fadeOnExit = false;
				Exit();
				PauseManager.ResumeGame(true);
				if (descriptorLinker.descriptor.forcedNextLevel == "MainMenu")
				{
					ScenesLoader.ReturnToMainMenu();
					StatisticsManager.ResetAllHardwarePerMapData(true);
				}
				else
				{
					// Checkpoint 0 of the forced scene becomes the saved destination, so
					// LoadLastCheckPoint loads that scene.
					SaveManager.SaveCheckPoint(new Destination
					{
						checkpointID = 0,
						scene = descriptorLinker.descriptor.forcedNextLevel
					}, true);
					PlayerNetSpawner.LoadLastCheckPoint();
					StatisticsManager.ResetAllHardwarePerMapData(true);
				}
				return;
			}
		}
		Exit();
		StatisticsManager.ResetAllHardwarePerMapData(true);
		if (SaveManager.GetSavedData().savedGameValues.needToDisplaySkinTutorial && !isCharacterChild)
		{
			// The callback runs once the menu is loaded and tells it where it was opened from.
			PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.SkinSelector, enableMenuGameObject: false, unblockCloseMenu: false, fadeOnExit: false, InitSkinSelectorWhenLoaded);
		}
		else
		{
			PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.MapSelector, enableMenuGameObject: false, unblockCloseMenu: false, fadeOnExit: false, InitMapSelectorWhenLoaded);
		}
	}

	/// <summary>
	/// Marks the map selector as opened from a finished level; nothing happens if the current menu
	/// is another type.
	/// </summary>
	private void InitMapSelectorWhenLoaded()
	{
		AdventureMapSelection currentAdditionalMenu = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as AdventureMapSelection;
		if (currentAdditionalMenu != null)
		{
			currentAdditionalMenu.OpenMenuFrom = AdventureMapSelection.MenuSource.FinishLevel;
		}
	}

	private void InitSkinSelectorWhenLoaded()
	{
		SkinSelectorUI currentAdditionalMenu = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as SkinSelectorUI;
		if (currentAdditionalMenu != null)
		{
			currentAdditionalMenu.OpenMenuFrom = SkinSelectorUI.MenuSource.FirstUnlock;
		}
	}

	private void UpdateUIValue()
	{
		float elapsedTime = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetElapsedTime();
		// Only minutes and seconds are shown, so an hour or more is capped to 59:59, and the time
		// rank is computed from the capped value too. For 125 seconds the text is "02.05".
		TimeSpan timeSpan = TimeSpan.FromSeconds(elapsedTime);
		if (timeSpan.Hours > 0)
		{
			timeSpan = new TimeSpan(0, 59, 59);
		}
		string timeText = $"{timeSpan.Minutes:D2}.{timeSpan.Seconds:D2}";
		// Must run before the loop: it fills the counts, ranks and rankingPosition read below.
		ComputePlayersRank(timeSpan);
		int hardWarePlayerCount = PlayerNetSpawner.GetHardWarePlayerCount();
		for (int i = 0; i < 4; i++)
		{
			if (i < hardWarePlayerCount)
			{
				LocalizationManager.TryGetTermTranslation(playerTerm, out string Translation);
				// playerID is zero-based, so slot 0 reads as the translated player term followed
				// by 1.
				playerStat[i].playerStatCmpt.playerNameRef.text = Translation + " " + (playerStat[i].playerID + 1);
				playerStat[i].playerStatCmpt.playerDeathRef.text = playerStat[i].DeathCount.ToString();
				playerStat[i].playerStatCmpt.playerKillRef.text = playerStat[i].KillCount.ToString();
				playerStat[i].playerStatCmpt.playerCoinsRef.text = playerStat[i].CoinCollected.ToString();
				playerStat[i].playerStatCmpt.playerTimeRef.text = timeText;
				playerStat[i].playerStatCmpt.playerDeathRef.color = GetRankColor(playerStat[i].DeathRank);
				playerStat[i].playerStatCmpt.playerCoinsRef.color = GetRankColor(playerStat[i].CoinsRank);
				playerStat[i].playerStatCmpt.playerTimeRef.color = GetRankColor(playerStat[i].TimeRank);
				// Each panel moves under the anchor of its ranking position, and its local
				// transform is reset so it sits exactly on that anchor.
				playerStat[i].playerStatCmpt.transform.parent = LevelStatRankingPos[playerStat[i].rankingPosition];
				playerStat[i].playerStatCmpt.transform.localPosition = Vector3.zero;
				playerStat[i].playerStatCmpt.transform.localScale = Vector3.one;
				playerStat[i].playerStatCmpt.transform.localRotation = Quaternion.identity;
				// Kills are hidden when playing alone.
				if (hardWarePlayerCount == 1)
				{
					playerStat[i].playerStatCmpt.playerKillHandler.SetActive(value: false);
				}
			}
			else
			{
				// Unused ranking anchors are hidden; with two players, anchors 2 and 3 are turned
				// off.
				LevelStatRankingPos[i].gameObject.SetActive(value: false);
			}
		}
		if (hardWarePlayerCount > 1)
		{
			globalCoin.SetActive(value: true);
			// Shows collected over collectible coins for the whole team, with "??" when the level
			// has no descriptor; its colour uses the same coin ratio as the team rank.
			globalCoinText.text = totalCoinsStat + "/" + ((SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor != null) ? SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.collectibleCoinCount.ToString() : "??");
			globalCoinText.color = GetRankColor(GetRank(GetCoinRankValue(totalCoinsStat)));
		}
		else
		{
			globalCoin.SetActive(value: false);
		}
		// The rank enum value indexes rankImage directly.
		globalRankImage.sprite = rankImage[(int)finalRank];
		phase1RankImageNormal.sprite = rankImage[(int)finalRank];
		phase1RankImageCartoon.sprite = rankImage[(int)finalRank];
		if (isCharacterChild)
		{
			phase1RankObjectNormal.SetActive(value: false);
			phase1RankObjectCartoon.SetActive(value: true);
		}
		else
		{
			phase1RankObjectNormal.SetActive(value: true);
			phase1RankObjectCartoon.SetActive(value: false);
		}
		if (hardWarePlayerCount == 1)
		{
			globalRankText.Term = globalRankSinglePlayerTerm;
		}
		else
		{
			globalRankText.Term = globalRankMultiPlayerTerm;
		}
		InstantiateCharacter();
	}

	/// <summary>
	/// Shows the character set matching the subtype, hides every renderer and plays EndLevel;
	/// CheckCharacterAnimatorState reveals each one only once its animator is in the EndLevel
	/// state.
	/// </summary>
	private void AnimPhase1Character()
	{
		if (!isCharacterChild)
		{
			normalCharacterFolder.SetActive(value: true);
		}
		else
		{
			cartoonCharacterFolder.SetActive(value: true);
		}
		HidePhase1Character();
		foreach (Animator animator in characterAnimator)
		{
			animator.Play("EndLevel");
		}
		StartCoroutine(CheckCharacterAnimatorState());
	}

	/// <summary>
	/// Maps the team rank to a medal sound: S jade, A gold, B silver, C bronze;
	/// LaunchRankSoundPart2 uses the same mapping for the second sound.
	/// </summary>
	private void LaunchRankSound()
	{
		switch (finalRank)
		{
		case Rank.S:
			MasterAudio.FireCustomEvent(jadeMedalSound, base.transform, false);
			break;
		case Rank.A:
			MasterAudio.FireCustomEvent(goldMedalSound, base.transform, false);
			break;
		case Rank.B:
			MasterAudio.FireCustomEvent(silverMedalSound, base.transform, false);
			break;
		case Rank.C:
			MasterAudio.FireCustomEvent(bronzeMedalSound, base.transform, false);
			break;
		}
	}

	private void LaunchRankSoundPart2()
	{
		switch (finalRank)
		{
		case Rank.S:
			MasterAudio.FireCustomEvent(jadeMedalPt2Sound, base.transform, false);
			break;
		case Rank.A:
			MasterAudio.FireCustomEvent(goldMedalPt2Sound, base.transform, false);
			break;
		case Rank.B:
			MasterAudio.FireCustomEvent(silverMedalPt2Sound, base.transform, false);
			break;
		case Rank.C:
			MasterAudio.FireCustomEvent(bronzeMedalPt2Sound, base.transform, false);
			break;
		}
	}

	/// <summary>
	/// Yields first, then checks every frame. A renderer is enabled once, when it is still off and
	/// layer 0 reports EndLevel; the coroutine ends when as many renderers have been revealed as
	/// exist.
	/// </summary>
	private IEnumerator CheckCharacterAnimatorState()
	{
		int visibleCount = 0;
		while (true)
		{
			yield return null;
			for (int i = 0; i < characterAnimator.Length; i++)
			{
				if (!characterRenderer[i].enabled && characterAnimator[i].GetCurrentAnimatorStateInfo(0).IsName("EndLevel"))
				{
					characterRenderer[i].enabled = true;
					visibleCount++;
				}
			}
			if (visibleCount == characterRenderer.Length)
			{
				break;
			}
		}
	}

	private void HidePhase1Character()
	{
		foreach (MeshRenderer meshRenderer in characterRenderer)
		{
			meshRenderer.enabled = false;
		}
	}

	/// <summary>
	/// In solo play the four characters are ordered by the time the single controller played each
	/// one; in multiplayer each player's own prefab goes to that player's ranking position.
	/// Position 0 plays victoryAnim and position 3 defeatAnim; the others keep their default
	/// animation.
	/// </summary>
	private void InstantiateCharacter()
	{
		int hardWarePlayerCount = PlayerNetSpawner.GetHardWarePlayerCount();
		if (hardWarePlayerCount == 1)
		{
			// Distinct times are sorted in descending order, and characters sharing a time take
			// consecutive positions in index order. For times 120, 0, 30, 0 the order is 120, 30,
			// 0, giving character 0 position 0, character 2 position 1, and characters 1 and 3
			// positions 2 and 3.
			List<float> times = new List<float>();
			for (int i = 0; i < 4; i++)
			{
				float timeWithCharacter = PlayerNetSpawner.hardwareController[0].perMapStatistics.GetTimeWithCharacter(i);
				if (!times.Contains(timeWithCharacter))
				{
					times.Add(timeWithCharacter);
				}
			}
			int position = 0;
			times.Sort((float a, float b) => -1 * a.CompareTo(b));
			foreach (float item in times)
			{
				for (int j = 0; j < 4; j++)
				{
					if (PlayerNetSpawner.hardwareController[0].perMapStatistics.GetTimeWithCharacter(j) != item)
					{
						continue;
					}
					characters[j] = SpawnPrevisualisationPlayer(j, position);
					Animator animator = characters[j].GetComponent<Animator>();
					if (animator != null)
					{
						if (position == 0)
						{
							animator.Play(victoryAnim);
						}
						else if (position == 3)
						{
							animator.Play(defeatAnim);
						}
					}
					position++;
				}
			}
		}
		else
		{
			for (int k = 0; k < 4; k++)
			{
				if (k < hardWarePlayerCount)
				{
					// Here the prefab index comes from the controller, while the spawn position
					// comes from the player's ranking.
					characters[k] = SpawnPrevisualisationPlayer(PlayerNetSpawner.hardwareController[k].playerprefabIndex, playerStat[k].rankingPosition);
					Animator animator = characters[k].GetComponent<Animator>();
					if (animator != null)
					{
						if (playerStat[k].rankingPosition == 0)
						{
							animator.Play(victoryAnim);
						}
						else if (playerStat[k].rankingPosition == 3)
						{
							animator.Play(defeatAnim);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills each player's counts and per-stat ranks, then computes a team rank, the ranking
	/// positions and the saved best rank for the scene, and runs the achievement checks.
	/// </summary>
	private void ComputePlayersRank(TimeSpan currentTime)
	{
		int hardWarePlayerCount = PlayerNetSpawner.GetHardWarePlayerCount();
		TimeSpan bestRankTime = default(TimeSpan);
		// bestRankTime is read as minutes:seconds behind a zero hour, so "02:30" becomes 2 min 30
		// s; without a descriptor 10:10 is used. A failed parse leaves bestRankTime at zero.
		TimeSpan.TryParse("00:" + ((SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor == null) ? "10:10" : SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.bestRankTime), out bestRankTime);
		float globalValue = 0f;
		float deathValue = 0f;
		float killValue = 0f;
		float coinValue = 0f;
		float timeValue = 0f;
		TimeSpan timeDiff = currentTime - bestRankTime;
		// Time is shared by the team, so every player gets the same time rank.
		timeValue = GetTimeRankValue(timeDiff);
		Rank timeRank = GetRank(timeValue);
		float totalDeaths = 0f;
		float totalCoins = 0f;
		for (int i = 0; i < 4; i++)
		{
			if (i >= hardWarePlayerCount)
			{
				continue;
			}
			playerStat[i].playerID = i;
			playerStat[i].DeathCount = PlayerNetSpawner.activeHardwareController[i].perMapStatistics.LivesLost;
			playerStat[i].KillCount = PlayerNetSpawner.activeHardwareController[i].perMapStatistics.TotalEnemiesKilled;
			playerStat[i].CoinCollected = PlayerNetSpawner.activeHardwareController[i].perMapStatistics.CollectedCoinsCount;
			deathValue = GetDeathRankValue(playerStat[i].DeathCount);
			playerStat[i].DeathRank = GetRank(deathValue);
			totalDeaths += (float)playerStat[i].DeathCount;
			// With no spawned enemies the kill ratio counts as perfect.
			if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetTotalSpawnedEnemies() == 0)
			{
				killValue = 1f;
			}
			else
			{
				killValue = (float)playerStat[i].KillCount / (float)SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetTotalSpawnedEnemies();
			}
			playerStat[i].KillRank = GetRank(killValue);
			// Coins from inactive controllers are shared out before the coin ratio is taken, so
			// they count for active players.
			playerStat[i].CoinCollected += GetDisablePlayerCoinCollected(i);
			coinValue = GetCoinRankValue(playerStat[i].CoinCollected);
			playerStat[i].CoinsRank = GetRank(coinValue);
			totalCoins += (float)playerStat[i].CoinCollected;
			playerStat[i].TimeRank = timeRank;
			// Player score is a weighted average of death, kill, coin and time ratios, with kills
			// weighted 1. With all factors at 1, ratios 1, 0.5, 0.74 and 0.75 give 2.99 / 4 =
			// 0.7475.
			globalValue = (deathValue * GlobalGameParam.singleton.rankDeathFactor + killValue + coinValue * GlobalGameParam.singleton.rankCoinsFactor + timeValue * GlobalGameParam.singleton.rankTimeFactor) / (GlobalGameParam.singleton.rankDeathFactor + GlobalGameParam.singleton.rankCoinsFactor + GlobalGameParam.singleton.rankTimeFactor + 1f);
			playerStat[i].GlobalRank = GetRank(globalValue);
			playerStat[i].globalRankValue = globalValue;
		}
		// The team score drops kills and uses the average deaths per player, truncated to an
		// integer, together with the summed coins.
		deathValue = GetDeathRankValue((int)(totalDeaths / (float)hardWarePlayerCount));
		coinValue = GetCoinRankValue((int)totalCoins);
		totalCoinsStat = (int)totalCoins;
		globalValue = (deathValue * GlobalGameParam.singleton.rankDeathFactor + coinValue * GlobalGameParam.singleton.rankCoinsFactor + timeValue * GlobalGameParam.singleton.rankTimeFactor) / (GlobalGameParam.singleton.rankDeathFactor + GlobalGameParam.singleton.rankCoinsFactor + GlobalGameParam.singleton.rankTimeFactor);
		finalRank = GetRank(globalValue);
		// S is kept only when the team coin ratio is exactly 1.
		if (coinValue != 1f && finalRank == Rank.S)
		{
			finalRank = Rank.A;
		}
		// Only filled slots take part. The last entry of the ordered list gets position 0, so with
		// three players list indices 0, 1 and 2 become positions 2, 1 and 0.
		List<PlayerStats> ranking = MagicLinq.OrderByCustom(playerStat.Where((PlayerStats t) => t != null && t.playerID != -1).ToList(), (PlayerStats t) => t.globalRankValue);
		for (int j = 0; j < ranking.Count; j++)
		{
			playerStat.FirstOrDefault((PlayerStats t) => t.playerID == ranking[j].playerID).rankingPosition = ranking.Count - 1 - j;
		}
		// The save keeps one entry per level name and only replaces its rank with a better, that
		// is smaller, value.
		if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor != null)
		{
			SceneRank sceneRank = SaveManager.GetSavedData().savedGameValues.rankPerScene.FirstOrDefault((SceneRank r) => r.scene == SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.levelName);
			if (sceneRank == null)
			{
				SceneRank newSceneRank = new SceneRank
				{
					scene = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.levelName,
					WorldId = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.worldId,
					rank = (int)finalRank
				};
				SaveManager.GetSavedData().savedGameValues.rankPerScene.Add(newSceneRank);
			}
			else if ((int)finalRank < sceneRank.rank)
			{
				sceneRank.rank = (int)finalRank;
			}
		}
		// Runs after the saved rank has been updated.
		CheckAchievement();
	}

	/// <summary>
	/// Coins from controllers that are not activated are split evenly across the active
	/// controllers, and player index 0 also gets the remainder. For 7 such coins and 2 active
	/// controllers, each gets 3 and player 0 gets 4.
	/// </summary>
	private int GetDisablePlayerCoinCollected(int playerIndex)
	{
		int disabledCoins = 0;
		for (int i = 0; i < 4; i++)
		{
			if (!PlayerNetSpawner.hardwareController[i].activated)
			{
				disabledCoins += PlayerNetSpawner.hardwareController[i].perMapStatistics.CollectedCoinsCount;
			}
		}
		int remainder = disabledCoins % PlayerNetSpawner.ActiveHardwareCount;
		return disabledCoins / PlayerNetSpawner.ActiveHardwareCount + ((playerIndex == 0) ? remainder : 0);
	}

	/// <summary>
	/// Resets the checkpoint activation value first, then checks each listed achievement by name
	/// and finally the end-level achievement.
	/// </summary>
	private void CheckAchievement()
	{
		if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior)
		{
			SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.ResetCheckpointActivateValue();
		}
		for (int i = 0; i < achievementToCheck.Length; i++)
		{
			AchievementName achName = achievementToCheck[i];
			SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(achName);
		}
		SingletonNoEdit<AchievementManager>.singleton.CheckEndLevelAchievement();
	}

	/// <summary>
	/// Writes rank 0, the S value, for every Level-type descriptor without a saved entry, using the
	/// current level's world id, and sets an existing entry to 0 when finalRank is better than the
	/// stored rank.
	/// </summary>
	private void LevelRankAchievementTest()
	{
		for (int i = 0; i < GlobalParam.LevelDescriptorList.levels.Count; i++)
		{
			if (GlobalParam.LevelDescriptorList.levels[i] == null || !(GlobalParam.LevelDescriptorList.levels[i].descriptor != null) || GlobalParam.LevelDescriptorList.levels[i].descriptor.levelType != LevelDescriptor.LevelType.Level)
			{
				continue;
			}
			SceneRank sceneRank = SaveManager.GetSavedData().savedGameValues.rankPerScene.FirstOrDefault((SceneRank r) => r.scene == GlobalParam.LevelDescriptorList.levels[i].name);
			if (sceneRank == null)
			{
				SceneRank newSceneRank = new SceneRank
				{
					scene = GlobalParam.LevelDescriptorList.levels[i].name,
					WorldId = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.worldId,
					rank = 0
				};
				SaveManager.GetSavedData().savedGameValues.rankPerScene.Add(newSceneRank);
			}
			else if ((int)finalRank < sceneRank.rank)
			{
				sceneRank.rank = 0;
			}
		}
	}

	/// <summary>
	/// Only an exact 1 gives S; values above 1, possible for coins, fall through to the gold
	/// threshold. Thresholds come from GlobalGameParam, so with gold at 0.8 and silver at 0.5 a
	/// value of 0.7475 gives B.
	/// </summary>
	private Rank GetRank(float value)
	{
		if (value == 1f)
		{
			return Rank.S;
		}
		if (value >= GlobalGameParam.singleton.goldRankRatio)
		{
			return Rank.A;
		}
		if (value >= GlobalGameParam.singleton.silverRankRatio)
		{
			return Rank.B;
		}
		return Rank.C;
	}

	/// <summary>
	/// Up to two deaths count as perfect; beyond that the ratio falls linearly to 0 at
	/// rankWorstDeathCount and goes negative past it. With a worst count of 12, seven deaths give 1
	/// - 5/10 = 0.5.
	/// </summary>
	private float GetDeathRankValue(int deathCount)
	{
		if (deathCount <= 2)
		{
			return 1f;
		}
		return 1f - (float)(deathCount - 2) / (float)(GlobalGameParam.singleton.rankWorstDeathCount - 2);
	}

	/// <summary>
	/// Ratio of coins to the level's collectible count; without a descriptor, or with a zero count,
	/// it divides by 100 instead, so the divisor is never zero. 37 of 50 coins gives 0.74.
	/// </summary>
	private float GetCoinRankValue(int coinCount)
	{
		if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor == null || (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor != null && SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.collectibleCoinCount == 0))
		{
			return (float)coinCount / 100f;
		}
		return (float)coinCount / (float)SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.collectibleCoinCount;
	}

	/// <summary>
	/// At or under the best time the ratio is 1; each minute over removes 1/rankWorstTimeDiff. A
	/// best time of 02:30, an actual time of 03:30 and a worst difference of 4 minutes give 0.75.
	/// </summary>
	private float GetTimeRankValue(TimeSpan timeDiff)
	{
		return 1f - (float)((timeDiff.TotalMinutes < 0.0) ? 0.0 : timeDiff.TotalMinutes) / GlobalGameParam.singleton.rankWorstTimeDiff;
	}

	/// <summary>
	/// rankColor must hold four entries in S, A, B, C order.
	/// </summary>
	private Color GetRankColor(Rank rank)
	{
		switch (rank)
		{
		case Rank.S:
			return rankColor[0];
		case Rank.A:
			return rankColor[1];
		case Rank.B:
			return rankColor[2];
		case Rank.C:
			return rankColor[3];
		default:
			return Color.white;
		}
	}

	/// <summary>
	/// Instantiates only the graphics prefab of a player type, with its first skin, under the
	/// anchor for positionIndex. The "-1" skin name marks that no controller was found. When
	/// nothing usable exists, an empty GameObject is returned, so callers still get an object and
	/// find no Animator on it.
	/// </summary>
	public GameObject SpawnPrevisualisationPlayer(int characterIndex, int positionIndex)
	{
		GameObject graphicPrefab = null;
		GameObject instance = null;
		GameObject playerTypePrefab = PlayerNetSpawner.GetPlayerTypePrefab(characterIndex, 0, ForceModeGetPlayerPrefab.Prefab);
		string skinName = "-1";
		if (playerTypePrefab)
		{
			Custom2DController controller = playerTypePrefab.GetComponent<Custom2DController>();
			if (controller)
			{
				graphicPrefab = controller.onlyGraphicPrefab;
				skinName = controller.allSkinData[0].Name;
			}
		}
		if (graphicPrefab && skinName != "-1")
		{
			instance = UnityEngine.Object.Instantiate(graphicPrefab, characterVisuPosition[positionIndex]);
			Spine.Unity.SkeletonAnimator skeletonAnimator = instance.GetComponent<Spine.Unity.SkeletonAnimator>();
			if (skeletonAnimator)
			{
				// A failed skin change is ignored and the default skin stays.
				try
				{
					skeletonAnimator.Skeleton.SetSkin(skinName);
				}
				catch
				{
				}
			}
			MeshRenderer meshRenderer = instance.GetComponent<MeshRenderer>();
			if (meshRenderer)
			{
				// The renderer stays hidden for 0.1 s after spawning, then is shown.
				meshRenderer.enabled = false;
				meshRenderer.sortingOrder = 0;
				MagicUtility.RunAfter(this, delegate
				{
					meshRenderer.enabled = true;
				}, 0.1f);
			}
			instance.transform.localPosition = Vector3.zero;
			instance.layer = LayerMask.NameToLayer("Default");
			// Scale and offset are chosen per character and applied to the anchor, not the
			// instance; the offset is added to the anchor's current position rather than assigned.
			float scale = (isCharacterChild ? cartoonCharacterOverrideScale[characterIndex] : normalCharacterOverrideScale[characterIndex]);
			characterVisuPosition[positionIndex].localScale = new Vector3(scale, scale, scale);
			Vector3 offset = (isCharacterChild ? cartoonCharacterOffsetPosition[characterIndex] : normalCharacterOffsetPosition[characterIndex]);
			characterVisuPosition[positionIndex].localPosition += offset;
		}
		else
		{
			instance = new GameObject();
		}
		return instance;
	}
}
