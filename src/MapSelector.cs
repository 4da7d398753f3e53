/*
 * Runs a two-stage map selection menu: worlds first, then the levels inside the chosen world.
 * Update waits out a minimum startup delay and any mode-switch transition. It then handles
 * MenuCancel and mirrors the EventSystem selection into SelectWorld or SelectLevel, which swap
 * lock cameras, toggle the per-entry selection objects and fill the level info UI. Clicking a
 * world enters Level mode, and cancelling there returns to World mode; cancelling in World mode
 * fades out and returns to the main or pause menu. Shared state is currentChooseMode with the two
 * indices; currentlyLoadingLevel and menuDisable freeze Update until ReInit.
 */
using System;
using System.Linq;
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using Magic.Helpers;
using UnityEngine.EventSystems;
using System.Collections;

[HelpURL("http://studio-wiki.example/w/page/118189575/HOW%20TO%20-%20Map%20Selector")]
public class MapSelector : AdditionalMenuUI
{
	#region vars

	public enum ChooseMode
	{
		World,
		Level
	}

	public enum MenuSource
	{
		MainMenu,
		PauseMenu
	}

	[Serializable]
	public class WorldInfos
	{
		[Header("General infos")]
		public string Name;
		[ReadOnly]
		public int index;
		public Button button;
		public GameObject holder;

		[Header("OnSelection")]
		public GameObject toEnableOnSelect;
		public GameObject toDisableOnSelect;

		[Header("World Lock Cam")]
		public LockCameraActivable worldLockCam;

		[Header("Levels")]
		public GameObject allLevelsHolder;
		public LevelInfos[] allLevelsInfos;
	}

	[Serializable]
	public class LevelInfos
	{
		[Header("General infos")]
		public string Name;
		[ReadOnly]
		public int index;
		public GameObject graphic;
		public Transform iconPosition;
		[I2Term]
		public string displayedName;
		public Image levelIcon;
		public Button button;
		public GameObject holder;

		[Header("OnSelection")]
		public GameObject toEnableOnSelect;
		public GameObject toDisableOnSelect;
		public Destination destination;
		public bool loadPlayerChooser;
		public GlobalGameplayManager.GameMode gameMode;

		[Header("Level Lock Cam")]
		public LockCameraActivable levelLockCam;

		/// <summary>
		/// A level counts as unlocked when its destination is an activated checkpoint in the save
		/// data; DesactivateNotUnlockedLevels and SelectWorldFromClick both gate on this.
		/// </summary>
		public bool IsSelectable()
		{
			return SaveManager.GetSavedData().savedCheckPointValues.IsActivated(destination);
		}
	}

	/// <summary>
	/// Read by BackToPreviousMenu to choose between returning to the game mode menu and resuming
	/// the paused game.
	/// </summary>
	public MenuSource OpenMenuFrom
	{
		get;
		set;
	}

	/// <summary>
	/// When OpenMenuFrom is MainMenu, this object must carry a GameModeMenu component, because
	/// EffectiveBackToMainMenu reads it directly.
	/// </summary>
	public GameObject MainMenuReference
	{
		get;
		set;
	}

	public WorldInfos[] allWorldInfos;
	public GameObject allWorldHolder;

	public GameObject iconSelector;

	public float cooldownChangeWorld = 0.15f;
	public float cooldownChangeLevel = 0.15f;
	/// <summary>
	/// Seconds of unscaled time during which Update ignores input and selection after each mode
	/// switch; every switch copies it into inWorldLevelTransition.
	/// </summary>
	public float transitionTimeLevelToWorld = 1f;
	/// <summary>
	/// Index into allWorldInfos; currentLevelInfoIndex indexes that world's allLevelsInfos and is
	/// reset to 0 whenever Level mode is entered or left.
	/// </summary>
	int currentWorldInfoIndex;
	int currentLevelInfoIndex;
	float currentCooldownChangeWorld;
	float currentCooldownChangeLevel;
	ChooseMode currentChooseMode = ChooseMode.World;
	/// <summary>
	/// Once set by a cancel or by LoadLevel, Update returns immediately; only ReInit clears it.
	/// </summary>
	bool currentlyLoadingLevel = false;
	bool menuDisable;
	float inWorldLevelTransition;

	[Header("Level UI")]
	public GameObject levelInfoUI;
	public Text levelName;
	public Image levelIcon;
	public Text coinsCollectiblesCount;
	public Text scrollCollectiblesCount;

	public GameObject uiButton;

	/// <summary>
	/// Set by the first Init; later Init calls run ReInit first so a reopened menu starts from
	/// World mode.
	/// </summary>
	bool init;

	/// <summary>
	/// Only accumulates, and ReInit does not reset it, so the 1.5 s MINIMUM_TIME guard in Update
	/// and SelectWorldFromClick applies once per component lifetime.
	/// </summary>
	float timeSinceStart;
	const float MINIMUM_TIME = 1.50f;

	#endregion

	#region methods

	/// <summary>
	/// Rewrites the read-only index fields to match array order, e.g. the third level of any world
	/// gets index 2.
	/// </summary>
	void OnValidate()
	{
		for (int i = 0; i < allWorldInfos.Length; i++)
		{
			allWorldInfos[i].index = i;
			for (int k = 0; k < allWorldInfos[i].allLevelsInfos.Length; k++)
			{
				allWorldInfos[i].allLevelsInfos[k].index = k;
			}
		}
	}

	/// <summary>
	/// Passes three times the global loading fade time to RunAfter before uiButton is shown again.
	/// </summary>
	public void OnEnable()
	{
		if (uiButton)
		{
			MagicUtility.RunAfter(this, () =>
			{
				uiButton.SetActive(true);
			}, GlobalGameParam.singleton.loadingFadeTime * 3);
		}
	}

	public void OnDisable()
	{
	}

	/// <summary>
	/// Does the same work as the parameterless Init, minus base.Init; Start calls it when no
	/// ScenesLoader singleton exists. It needs at least one world, because First() throws on an
	/// empty array.
	/// </summary>
	public void Init(object param = null)
	{
		if (init)
		{
			ReInit();
		}

		EventSystem.current.SetSelectedGameObject(allWorldInfos.First().holder);
		ActivateAllWorldButton(true);
		ActivateAllLevelButton(false);

		if (allWorldInfos.Length > 0 && allWorldInfos[0].worldLockCam)
		{
			// Places the camera at world 0's lock target before the forced SelectWorld below
			// activates that lock camera.
			SingletonNoEdit<PlayerCamera>.singleton.SetPosition(allWorldInfos[0].worldLockCam.target.position);
		}

		// force is required because currentWorldInfoIndex is often already 0, and without it
		// SelectWorld would return false without activating the camera or selection objects.
		SelectWorld(0, 1f, true);
		init = true;
	}

	public override void Init()
	{
		base.Init();

		if (init)
		{
			ReInit();
		}

		EventSystem.current.SetSelectedGameObject(allWorldInfos.First().holder);
		ActivateAllWorldButton(true);
		ActivateAllLevelButton(false);

		if (allWorldInfos.Length > 0 && allWorldInfos[0].worldLockCam)
		{
			SingletonNoEdit<PlayerCamera>.singleton.SetPosition(allWorldInfos[0].worldLockCam.target.position);
		}
		SelectWorld(0, 1f, true);

		init = true;
	}

	/// <summary>
	/// Clears both freeze flags so Update runs again, reapplies the unlock state and hides every
	/// level holder. If the menu was left in Level mode, it drops back to World mode with the
	/// transition delay.
	/// </summary>
	void ReInit()
	{
		currentlyLoadingLevel = false;
		menuDisable = false;
		DesactivateNotUnlockedLevels();
		DisableAllWorldsLevels();
		if (currentChooseMode == ChooseMode.Level)
		{
			inWorldLevelTransition = transitionTimeLevelToWorld;
			currentLevelInfoIndex = 0;
			currentChooseMode = ChooseMode.World;
			DisableAllWorldsLevels();
		}
	}

	/// <summary>
	/// Hides locked levels and all level holders up front; it only initialises itself when no
	/// ScenesLoader singleton exists, otherwise it waits for an Init call.
	/// </summary>
	public void Start()
	{
		DesactivateNotUnlockedLevels();
		DisableAllWorldsLevels();
		if (!SingletonNoEdit<ScenesLoader>.singleton)
		{
			Init(null);
		}
	}

	/// <summary>
	/// Only switches things off: a locked level loses its graphic and button, and nothing here
	/// turns them back on.
	/// </summary>
	void DesactivateNotUnlockedLevels()
	{
		foreach (WorldInfos world in allWorldInfos)
		{
			foreach (LevelInfos level in world.allLevelsInfos)
			{
				if (!level.IsSelectable())
				{
					level.graphic.SetActive(false);
					level.button.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Order matters: every holder is hidden first and then the current world's is shown; the
	/// reverse order would hide the current world's levels too.
	/// </summary>
	void EnableCurrentWorldLevels()
	{
		ActivateCurrentLevelButton(true);
		DisableAllWorldsLevels();
		if (allWorldInfos[currentWorldInfoIndex].allLevelsHolder)
		{
			allWorldInfos[currentWorldInfoIndex].allLevelsHolder.SetActive(true);
		}
	}

	void DisableAllWorldsLevels()
	{
		foreach (WorldInfos w in allWorldInfos)
		{
			if (w != null && w.allLevelsHolder != null)
			{
				w.allLevelsHolder.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Maps an EventSystem selection to a world by matching holder; objects that are no world's
	/// holder, such as level buttons, are ignored.
	/// </summary>
	public void SelectWorld(GameObject selected)
	{
		if (selected)
		{
			WorldInfos w = allWorldInfos.Where(world => world.holder == selected).FirstOrDefault();
			if (w != null)
			{
				SelectWorld(Array.IndexOf(allWorldInfos, w));
			}
		}
	}

	/// <summary>
	/// Same lookup as the world overload, but limited to the current world's levels.
	/// </summary>
	public void SelectLevel(GameObject selected)
	{
		if (selected)
		{
			LevelInfos w = allWorldInfos[currentWorldInfoIndex].allLevelsInfos.Where(level => level.holder == selected).FirstOrDefault();
			if (w != null)
			{
				SelectLevel(Array.IndexOf(allWorldInfos[currentWorldInfoIndex].allLevelsInfos, w));
			}
		}
	}

	/// <summary>
	/// Toggles Button.enabled rather than the GameObject; Update treats a selected object whose
	/// Button is disabled as invalid and moves the selection.
	/// </summary>
	public void ActivateAllWorldButton(bool activate)
	{
		foreach (WorldInfos w in allWorldInfos)
		{
			if (w.button)
			{
				w.button.enabled = activate;
			}
		}
	}

	public void ActivateCurrentLevelButton(bool activate)
	{
		foreach (LevelInfos l in allWorldInfos[currentWorldInfoIndex].allLevelsInfos)
		{
			if (l.button)
			{
				l.button.enabled = activate;
			}
		}
	}

	public void ActivateAllLevelButton(bool activate)
	{
		foreach (WorldInfos w in allWorldInfos)
		{
			foreach(LevelInfos l in w.allLevelsInfos)
			{
				if (l.button)
				{
					l.button.enabled = activate;
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when it actually switched; an out-of-range index, or the same index
	/// without force, returns false. The level info UI is hidden in every case.
	/// </summary>
	public bool SelectWorld(int index, float camSpeedRatio = 1, bool force = false)
	{
		if (levelInfoUI)
		{
			levelInfoUI.SetActive(false);
		}

		if (index >= 0 && index < allWorldInfos.Length)
		{
			if (index != currentWorldInfoIndex || force)
			{
				LockCameraActivable lockCam = allWorldInfos[currentWorldInfoIndex].worldLockCam;
				if (lockCam)
				{
					lockCam.Deactivate();
				}
				//old
				if (currentLevelInfoIndex < allWorldInfos[currentWorldInfoIndex].allLevelsInfos.Length)
				{
					lockCam = allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].levelLockCam;
					if (lockCam)
					{
						lockCam.Deactivate();
					}
				}

				// The outgoing world's objects are restored only on a real change; on a forced
				// reselect of the same world they are simply reapplied below.
				if (currentWorldInfoIndex != index)
				{
					GameObject oldEnable = allWorldInfos[currentWorldInfoIndex].toEnableOnSelect;
					if (oldEnable)
					{
						oldEnable.SetActive(false);
					}
					GameObject oldDis = allWorldInfos[currentWorldInfoIndex].toDisableOnSelect;
					if (oldDis)
					{
						oldDis.SetActive(true);
					}
				}

				currentWorldInfoIndex = index;
				//new
				lockCam = allWorldInfos[currentWorldInfoIndex].worldLockCam;
				if (lockCam)
				{
					// The speed ratio is set before Activate, so it applies to this camera move;
					// Init and the cancel path pass 1.
					lockCam.SpeedMultiplier = camSpeedRatio;
					lockCam.Activate();
				}
				GameObject newEnable = allWorldInfos[currentWorldInfoIndex].toEnableOnSelect;
				if (newEnable)
				{
					newEnable.SetActive(true);
				}
				GameObject newDis = allWorldInfos[currentWorldInfoIndex].toDisableOnSelect;
				if (newDis)
				{
					newDis.SetActive(false);
				}

				if (iconSelector)
				{
					iconSelector.SetActive(false);
				}

				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Mirrors SelectWorld for levels of the current world. It then places the icon marker and
	/// shows the level name, icon and collectible counts.
	/// </summary>
	public bool SelectLevel(int indexLevel, float camSpeedRatio = 1, bool force = false)
	{
		if (indexLevel >= 0 && indexLevel < allWorldInfos[currentWorldInfoIndex].allLevelsInfos.Length)
		{
			if (indexLevel != currentLevelInfoIndex || force)
			{
				LockCameraActivable lockCam = allWorldInfos[currentWorldInfoIndex].worldLockCam;
				if (lockCam)
				{
					lockCam.Deactivate();
				}
				//old
				lockCam = allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].levelLockCam;
				if (lockCam)
				{
					lockCam.Deactivate();
				}

				if (indexLevel != currentLevelInfoIndex)
				{
					GameObject oldEnable = allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].toEnableOnSelect;
					if (oldEnable)
					{
						oldEnable.SetActive(false);
					}
					GameObject oldDis = allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].toDisableOnSelect;
					if (oldDis)
					{
						oldDis.SetActive(true);
					}
				}

				currentLevelInfoIndex = indexLevel;
				LevelInfos levelInfo = allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex];

				//new
				lockCam = levelInfo.levelLockCam;
				if (lockCam)
				{
					lockCam.SpeedMultiplier = camSpeedRatio;
					lockCam.Activate();
				}
				GameObject newEnable = levelInfo.toEnableOnSelect;
				if (newEnable)
				{
					newEnable.SetActive(true);
				}
				GameObject newDis = levelInfo.toDisableOnSelect;
				if (newDis)
				{
					newDis.SetActive(false);
				}

				if (iconSelector)
				{
					iconSelector.SetActive(true);
					// The marker sits one unit along negative z from the level's icon position.
					iconSelector.transform.position = levelInfo.iconPosition.position - Vector3.forward;
				}

				if (levelInfoUI)
				{
					levelInfoUI.SetActive(true);
					if (levelName)
					{
						// Falls back to the destination scene name when the displayedName term has
						// no translation.
						levelName.text = GetLocalized(levelInfo.displayedName, levelInfo.destination.scene);
					}
					if (levelIcon)
					{
						levelIcon.sprite = levelInfo.levelIcon.sprite;
					}
				}

				// Takes the first preload mapping whose Name equals the destination scene; the
				// descriptor is then found by that same name.
				PerMapData mapping = null;
				foreach (PerMapData m in GlobalParam.PreLoadingDataPerMap.allMapping)
				{
					if (m != null && m.Name == levelInfo.destination.scene)
					{
						mapping = m;
						break;
					}
				}

				// Counts are only rewritten when both texts are assigned and a descriptor is
				// found; otherwise the previous level's counts stay on screen.
				if (mapping != null
					&& coinsCollectiblesCount && scrollCollectiblesCount)
				{
					LevelDescriptor levelDescriptor = null;
					if (!string.IsNullOrEmpty(mapping.Name))
					{
						DescriptorLinker descriptorLinker = GlobalParam.LevelDescriptorList.levels.FirstOrDefault((desc) => desc.name == mapping.Name);
						if (descriptorLinker != null)
						{
							levelDescriptor = descriptorLinker.descriptor;
						}
					}

					if (levelDescriptor != null)
					{
						int coinCount = SaveManager.GetSavedData().collectibleSaveData.GetMapCoinCollectibleTotalValue(levelDescriptor.levelName, levelDescriptor.collectibleCoinCount);
						int scrollCount = SaveManager.GetSavedData().collectibleSaveData.GetMapCollectibleCount(levelDescriptor.levelName, CollectibleData.CollectibleType.Scroll, levelDescriptor.collectibleScrollCount);

						// Coins are zero-padded to three digits and scrolls are not: 7 of 120
						// coins and 3 of 5 scrolls show "007 / 120" and "3 / 5".
						coinsCollectiblesCount.text = coinCount.ToString("000") + " / " + levelDescriptor.collectibleCoinCount;
						scrollCollectiblesCount.text = scrollCount + " / " + levelDescriptor.collectibleScrollCount;
					}
				}

				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Click handler that opens a world's levels. It is ignored during the first MINIMUM_TIME,
	/// while the menu is disabled, and when the world's first level is locked or missing.
	/// </summary>
	public void SelectWorldFromClick(int index)
	{
		if (timeSinceStart < MINIMUM_TIME || menuDisable)
		{
			return;
		}
		LevelInfos selectedFirstLevel = allWorldInfos[index].allLevelsInfos.FirstOrDefault();
		if (selectedFirstLevel != null && selectedFirstLevel.IsSelectable())
		{
			currentWorldInfoIndex = index;
			inWorldLevelTransition = transitionTimeLevelToWorld;
			currentLevelInfoIndex = 0;
			currentChooseMode = ChooseMode.Level;
			// Disabling the world buttons makes the still-selected world button invalid, so once
			// the transition ends Update moves the selection to the current level's holder.
			ActivateAllWorldButton(false);
			EnableCurrentWorldLevels();
			SelectLevel(0, 1, true);
		}
	}

	/// <summary>
	/// Order per frame: freeze and startup guards, transition countdown, cancel handling, then
	/// selection sync.
	/// </summary>
	void Update()
	{
		if (currentlyLoadingLevel || menuDisable)
		{
			return;
		}

		timeSinceStart += Time.unscaledDeltaTime;

		if (timeSinceStart < MINIMUM_TIME)
		{
			return;
		}

		// While inWorldLevelTransition is positive, the else branch only counts it down; a 1 s
		// transition at 60 fps skips about 60 frames of input.
		if (inWorldLevelTransition <= 0 && allWorldInfos[currentWorldInfoIndex] != null && allWorldInfos[currentWorldInfoIndex].allLevelsInfos != null)
		{
			LevelInfos currentLevel = currentLevelInfoIndex < allWorldInfos[currentWorldInfoIndex].allLevelsInfos.Length ? allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex] : null;
			switch (currentChooseMode)
			{
				case ChooseMode.World:
					// Cancel in World mode sets both freeze flags, so later frames return early;
					// uiButton becomes menuGameObject so the fade-out acts on it.
					for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
					{
						Player p = ReInput.players.AllPlayers[i];
						if (p.GetButtonDown("MenuCancel"))
						{
							currentlyLoadingLevel = true;
							if (uiButton)
							{
								menuGameObject = uiButton;
							}
							menuDisable = true;
							StartCoroutine(BackToPreviousMenu());
							SingletonNoEdit<PlayerCamera>.singleton.FadeInCamera();
						}
					}
					break;
				case ChooseMode.Level:
					if (currentCooldownChangeLevel <= 0)
					{
						for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
						{
							Player p = ReInput.players.AllPlayers[i];
							if (p.GetButtonDown("MenuCancel"))
							{
								// Returns to World mode. The forced SelectWorld reactivates the
								// world lock camera and hides the level UI.
								inWorldLevelTransition = transitionTimeLevelToWorld;
								currentLevelInfoIndex = 0;
								currentChooseMode = ChooseMode.World;
								ActivateAllWorldButton(true);
								ActivateAllLevelButton(false);
								DisableAllWorldsLevels();
								SelectWorld(currentWorldInfoIndex, 1f, true);
								break;
							}
						}
					}
					else
					{
						currentCooldownChangeLevel -= Time.unscaledDeltaTime;
					}
					break;
			}

			// A selection counts as valid only if it carries an enabled Button, so buttons
			// disabled by the other mode fail and the selection snaps to the current holder. A
			// valid selection is passed to SelectWorld or SelectLevel, which ignore objects
			// outside the current list.
			bool previousSelectedIsCorrectMenuItem = false;

			GameObject eventSystemCurrentSelected = EventSystem.current.currentSelectedGameObject;
			bool eventSystemCurrentSelected_isNull = eventSystemCurrentSelected == null;

			if (!eventSystemCurrentSelected_isNull)
			{
				Button tmpButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
				if (tmpButton && tmpButton.enabled)
				{
					previousSelectedIsCorrectMenuItem = true;
				}
			}

			if (currentChooseMode == ChooseMode.Level)
			{
				if (!previousSelectedIsCorrectMenuItem)
				{
					EventSystem.current.SetSelectedGameObject(currentLevel.holder);
				}
				else
				{
					SelectLevel(EventSystem.current.currentSelectedGameObject);
				}
			}
			else
			{
				if (!previousSelectedIsCorrectMenuItem)
				{
					EventSystem.current.SetSelectedGameObject(allWorldInfos[currentWorldInfoIndex].holder);
				}
				else
				{
					SelectWorld(EventSystem.current.currentSelectedGameObject);
				}
			}
		}
		else
		{
			inWorldLevelTransition -= Time.unscaledDeltaTime;
		}
	}

	/// <summary>
	/// Starts the menu fade, waits two loading fade times in real time so a paused timeScale does
	/// not stall it, then exits and hands control back.
	/// </summary>
	IEnumerator BackToPreviousMenu()
	{
		if (menuGameObject)
		{
			menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
		}
		yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 2);
		Exit();

		if (OpenMenuFrom == MenuSource.MainMenu)
		{
			EffectiveBackToMainMenu();
		}
		else
		{
			EffectiveBackToPauseMenu();
		}
	}

	/// <summary>
	/// Switches off the world lock camera before showing the game mode menu and sending CameraInit.
	/// </summary>
	void EffectiveBackToMainMenu()
	{
		if (allWorldInfos[currentWorldInfoIndex].worldLockCam) allWorldInfos[currentWorldInfoIndex].worldLockCam.Deactivate();
		GameModeMenu gameModeMenu = MainMenuReference.GetComponent<GameModeMenu>();
		PlayerUI.GetPlayerUI().menuManager.ShowMenu(gameModeMenu.gameModeMenuObject);
		gameModeMenu.BackFromMapSelection();
		EventManager.SendMessage(CustomMessage.CameraInit);
	}

	void EffectiveBackToPauseMenu()
	{
		if (allWorldInfos[currentWorldInfoIndex].worldLockCam) allWorldInfos[currentWorldInfoIndex].worldLockCam.Deactivate();
		PauseManager.ResumeGame(true);
		PlayerUI.GetPlayerUI().EffectivePausePlayerUI(false, false);
	}

	/// <summary>
	/// TryGetTermTranslation overwrites toReturn through its out parameter, so defaultValue is
	/// returned explicitly when the lookup fails.
	/// </summary>
	public string GetLocalized(string name, string defaultValue)
	{
		string toReturn = defaultValue;
		if (I2.Loc.LocalizationManager.TryGetTermTranslation(name, out toReturn))
		{
			return toReturn;
		}
		return defaultValue;
	}

	/// <summary>
	/// Ignored while already loading. It sets the level index directly without SelectLevel and
	/// turns off fadeOnExit before Exit, so Exit runs without its fade.
	/// </summary>
	public void LoadLevel(int index)
	{
		if (!currentlyLoadingLevel)
		{
			currentLevelInfoIndex = index;
			PauseManager.ResumeGame(true);
			LoadLevel();
			fadeOnExit = false;
			Exit();
		}
	}

	/// <summary>
	/// With loadPlayerChooser set, it hands the destination to the PvP player chooser and changes
	/// the game mode. Otherwise it saves the destination as the checkpoint and loads that
	/// checkpoint. Either way, currentlyLoadingLevel freezes Update.
	/// </summary>
	public void LoadLevel()
	{
		if (levelInfoUI)
		{
			levelInfoUI.SetActive(false);
		}
		if (uiButton)
		{
			menuGameObject = uiButton;
		}

		currentlyLoadingLevel = true;

		if (allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].loadPlayerChooser)
		{
			SingletonNoEdit<PlayerCamera>.singleton.FadeOutThenInCamera(false);
			PlayerUI.GetPlayerUI().pvpData.pvp_PlayerChooser.destination = allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].destination;
			SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode(allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].gameMode, false);
		}
		else
		{
			PlayerUI.GetPlayerUI().ChangeLoadingScreen(SingletonNoEdit<ScenesLoader>.singleton.defaultLoading);
			SaveManager.SaveCheckPoint(allWorldInfos[currentWorldInfoIndex].allLevelsInfos[currentLevelInfoIndex].destination, true);
			PlayerNetSpawner.LoadLastCheckPoint();
		}
	}

	#endregion
}
