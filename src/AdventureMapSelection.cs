/*
 * Runs the adventure map screen, where the player browses worlds and levels, sees their progress
 * and launches one. Init links every level across all worlds into one chain and reads unlock and
 * collectible state from save data. It then picks the starting selection from OpenMenuFrom and,
 * after a one-second realtime wait, either enables input or sends a PlayMaker FSM event for the
 * finish or scroll-unlock sequence. Update follows the EventSystem selection into SelectLevel,
 * which refreshes the info panels and sets targetOffset; UpdatePanelPostion eases the camera
 * toward that offset. Confirm opens the description window and confirm again saves and loads the
 * level. selectedWorld and selectedLevel are the shared cursor state most methods read.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using DarkTonic.MasterAudio;
using Rewired;
using I2.Loc;
using Magic.Helpers;
using Magic.Visual;

/// <summary>
/// Builds on AdditionalMenuUI and uses its Init, Exit, menuGameObject, FadeOutMenu,
/// menuFadeOutCoroutine and fadeOnExit members.
/// </summary>
public class AdventureMapSelection : AdditionalMenuUI
{
	/// <summary>
	/// Only HorizontalPanel enables world switching with left and right, and camera easing in
	/// UpdatePanelPostion; SimpleView keeps the offset Init snapped to.
	/// </summary>
	public enum MenuMode
	{
		SimpleView,
		HorizontalPanel
	}

	/// <summary>
	/// Read through OpenMenuFrom to choose the starting selection in Init, the FSM event in
	/// EffectiveInitMenu and the exit path in BackToPreviousMenu.
	/// </summary>
	public enum MenuSource
	{
		MainMenu,
		PauseMenu,
		UnlockScroll,
		FinishLevel
	}

	[Header("Display")]
	public MenuMode displayMode;

	[Header("Worlds and Levels Info")]
	public WorldInfos[] allWorldInfos;

	public Transform mapTransform;

	public GameObject levelProgressionPrefab;

	/// <summary>
	/// Tint given to a locked level's graphicFinished image; UnlockLevel(true) fades it from this
	/// colour to white.
	/// </summary>
	public Color lockColor;

	[Header("Global Reference")]
	public LockCameraActivable mapGlobalLockCam;

	/// <summary>
	/// Indexed by the best rank from save data; OpenMapDescriptor uses index 4 for unranked levels,
	/// so at least five entries are needed there.
	/// </summary>
	public Sprite[] rankImageRef;

	public Text TotalCoinsRef;

	public Text TotalScrollRef;

	public GameObject lockLevelVFXPrefab;

	[Header("Current LevelInfo")]
	public Localize worldNameTextInfo;

	public Localize levelNameTextInfo;

	public GameObject coinsCompleteInfo;

	public GameObject scrollCompleteInfo;

	public Image rankCompleteInfo;

	[Header("FSM")]
	public PlayMakerFSM fsmRef;

	[Header("Map description window")]
	public GameObject mapDescription;

	public Localize mapDescriptionMapText;

	public Text mapDescriptionCoinsText;

	public Text mapDescriptionScrollText;

	public Image mapDescriptionRankImage;

	[Header("Selection Cursor")]
	public GameObject selectionCursor;

	public GameObject selectionVFXPrefab;

	public Transform selectionVFXParent;

	private Animator selectionCursorVFXAnimator;

	[Header("Sound")]
	public string openMenuSound;

	public string closeMenuSound;

	public string openMapDescriptionSound;

	public string closeMapDescriptionSound;

	public string switchMapSound;

	public string launchMapSound;

	public string unlockLevelSound;

	/// <summary>
	/// Index inside allWorldInfos[selectedWorld].allLevelsInfos, not a global level number.
	/// </summary>
	private int selectedLevel;

	private int selectedWorld;

	/// <summary>
	/// When true, Update and the confirm and cancel handlers ignore input; UpdatePanelPostion still
	/// runs.
	/// </summary>
	private bool disableUpdate;

	private bool init;

	/// <summary>
	/// Set when leaving by load or by back and not cleared in this class; it blocks all input and
	/// freezes the camera easing.
	/// </summary>
	private bool currentlyLoadingLevel;

	/// <summary>
	/// Horizontal camera offset that UpdatePanelPostion approaches each frame.
	/// </summary>
	private float targetOffset;

	private bool mapDescriptionOpen;

	private Animator mapDescriptionAnimator;

	private int closeTrigger;

	private int levelSelectedAnimatorBool;

	/// <summary>
	/// Appended to a level Name to match ScrollToUnlockName, so a level named "Forest" matches
	/// "Forest_00_Scroll".
	/// </summary>
	private const string SCROLL_COLLECTIBLE_SUFFIX = "_00_Scroll";

	/// <summary>
	/// Rewired action ids are passed by number here, unlike the actions looked up by name.
	/// </summary>
	private const int MENU_LEFT_ACTION_ID = 34;

	private const int MENU_RIGHT_ACTION_ID = 35;

	public MenuSource OpenMenuFrom { get; set; }
	/// <summary>
	/// Must carry a GameModeMenu when OpenMenuFrom is MainMenu, because EffectiveBackToMainMenu
	/// calls it.
	/// </summary>
	public GameObject MainMenuReference { get; set; }

	public string selectedLevelParameter = "Selected";

	[Header("Scroll scroll")]
	public float worldOffset = 1280f;
	/// <summary>
	/// Lerp factor per second in UpdatePanelPostion; larger values close the gap faster.
	/// </summary>
	public float scrollSpeed = 10f;

	/// <summary>
	/// Expected to hold a level Name plus SCROLL_COLLECTIBLE_SUFFIX for TriggerUnlockScroll to find
	/// a match.
	/// </summary>
	public string ScrollToUnlockName
	{
		get { return scrollToUnlockName; }
		set { scrollToUnlockName = value; }
	}

	public string finishLevelFSMEvent = "levelFinish";
	public string unlockScrollFSMEvent = "unlockScroll";

	private string scrollToUnlockName = string.Empty;

	[Header("Animator")]
	public string scrollUnlockStateToPlay = "Unlock";

	private bool selectLevelMouseClick;

	/// <summary>
	/// While true, SelectLevel plays no selection sound, so a boss level's sound is not cut by
	/// quick navigation.
	/// </summary>
	private bool isBossSoundOn;
	private Coroutine waitSoundBossOff;

	[Serializable]
	public class WorldInfos
	{
		[Header("General infos")]
		public string Name;
		[ReadOnly] public int index;
		[I2Term] public string displayedName;

		[Header("World Lock Cam")]
		public LockCameraActivable worldLockCam;

		[Header("Levels")]
		public GameObject allLevelsHolder;
		public LevelInfos[] allLevelsInfos;
		/// <summary>
		/// Needs one entry per level, since ScrollToSelectedWorld indexes it by the selected level
		/// index.
		/// </summary>
		public float[] levelsCamOffset;
	}

	[Serializable]
	public class LevelInfos
	{
		[Header("General infos")]
		public string Name;
		[ReadOnly] public int index;
		public bool isABoss = false;
		public GameObject graphic;
		public GameObject graphicFinished;
		public GameObject graphicScroll;
		public GameObject nextLevelTransitionGraphic;
		public Transform vfxHolder;
		public CanvasGroup progressionGroup;

		[I2Term]
		public string displayedName;
		public Button button;
		public GameObject holder;

		[Header("OnSelection")]
		public Destination destination;
		public GlobalGameplayManager.GameMode gameMode;

		[Header("Sound")]
		public string selectLevelSound;
		public string unlockLevelSound;
		/// <summary>
		/// Seconds during which further selection sounds are suppressed after this boss level is
		/// selected.
		/// </summary>
		public float bossSoundDuration = 2f;

		public Animator HolderAnimator { get; set; }
		public Animator ScrollAnimator { get; set; }
		public Animator LockVFXAnimator { get; set; }
		public LevelInfos PreviousLevel { get; set; }
		public LevelInfos NextLevel { get; set; }
		public int AssociatedWorldIndex { get; set; }
		public AdventureMapSelection AssociatedAdventureMapCmp { get; set; }
		public LevelProgressionUI ProgressionInfo { get; set; }
		public bool Unlocked { get; set; }
		public bool Finished { get; set; }
		public int TotalCoinValueCollected { get; set; }

		/// <summary>
		/// With true, plays the unlock: fades graphicFinished to white over one second, stops the
		/// lock VFX, refreshes progress, enables the button and hides the lock graphic after two
		/// seconds. With false, it only applies the locked look and disables the button.
		/// </summary>
		public void UnlockLevel(bool lockState)
		{
			if (lockState)
			{
				Unlocked = true;
				graphicFinished.SetActive(true);
				AssociatedAdventureMapCmp.StartCoroutine(CrossFadeColor(graphicFinished.GetComponent<Image>(), Color.white, 1f));
				HolderAnimator.Play("Unlock");

				if (LockVFXAnimator)
					LockVFXAnimator.Play("Stop");

				// Unlocked is already true here, so the progress widget becomes visible with alpha
				// 1.
				UpdateProgressionInfo();

				button.enabled = true;
				AssociatedAdventureMapCmp.RunAfter(() =>
				{
					graphic.SetActive(false);
				}, 2f, true);

				// Because Unlocked was set first, the previous level's transition graphic now
				// turns on toward this level.
				if (PreviousLevel != null)
				{
					PreviousLevel.UpdateTransitionInfo();
				}
			}
			else
			{
				Unlocked = false;
				graphic.SetActive(false);
				graphicFinished.SetActive(true);
				graphicFinished.GetComponent<Image>().color = AssociatedAdventureMapCmp.lockColor;
				button.enabled = false;
			}
		}

		/// <summary>
		/// Shows the finished graphic and plays the "Finish" state; callers check Finished first to
		/// avoid replaying it.
		/// </summary>
		public void MarkAsFinished()
		{
			Finished = true;
			graphicFinished.SetActive(true);
			HolderAnimator.Play("Finish");
		}

		/// <summary>
		/// Uses unscaled time so the fade runs while the game is paused. It yields before the first
		/// lerp, then lerps until t passes 1 and snaps to the exact target; with duration 1, a
		/// frame at 0.5 s shows the halfway colour.
		/// </summary>
		public IEnumerator CrossFadeColor(Image image, Color targetColor, float duration)
		{
			float t = 0;
			float startTime = Time.unscaledTime;
			Color startValue = image.color;

			while (t <= 1)
			{
				yield return null;
				t = (Time.unscaledTime - startTime) / duration;
				image.color = Color.Lerp(startValue, targetColor, t);
			}
			image.color = targetColor;
		}

		/// <summary>
		/// Each call adds another prefab instance under progressionGroup and points ProgressionInfo
		/// at the newest one.
		/// </summary>
		public void InstantiateProgressionInfo()
		{
			var currentProgInfo = GameObject.Instantiate(AssociatedAdventureMapCmp.levelProgressionPrefab, progressionGroup.transform);
			ProgressionInfo = currentProgInfo.GetComponent<LevelProgressionUI>();
			UpdateProgressionInfo();
		}

		public void UpdateProgressionInfo()
		{
			// The descriptor is found through the level's scene; when there is none, the widget,
			// its alpha and the transition graphic are left untouched.
			var LevelDescriptorInfo = AssociatedAdventureMapCmp.GetMapLevelDescriptor(this);
			if (LevelDescriptorInfo == null)
				return;

			// Coins count as complete only on an exact match with the descriptor's total.
			ProgressionInfo.coinsCompleteInfo.SetActive(TotalCoinValueCollected == LevelDescriptorInfo.collectibleCoinCount);
			ProgressionInfo.scrollCompleteInfo.SetActive(SaveManager.GetSavedData().collectibleSaveData.GetMapScrollCollectibleComplete(LevelDescriptorInfo.levelName, LevelDescriptorInfo.collectibleScrollCount));

			// A rank of -1 means none is recorded; any other value indexes rankImageRef.
			int rank = SaveManager.GetSavedData().savedGameValues.GetBestLevelRank(LevelDescriptorInfo.levelName);
			if (rank == -1)
			{
				ProgressionInfo.rankCompleteInfo.gameObject.SetActive(false);
				ProgressionInfo.rankEmptyInfo.SetActive(true);
			}
			else
			{
				ProgressionInfo.rankCompleteInfo.gameObject.SetActive(true); ;
				ProgressionInfo.rankEmptyInfo.SetActive(false);
				ProgressionInfo.rankCompleteInfo.sprite = AssociatedAdventureMapCmp.rankImageRef[rank];
			}

			// Alpha hides the widget for locked levels without deactivating it, so it can reappear
			// on unlock.
			if (Unlocked)
			{
				progressionGroup.alpha = 1f;
			}
			else
			{
				progressionGroup.alpha = 0f;
			}

			UpdateTransitionInfo();
		}

		/// <summary>
		/// Shows the link to the next level only when that level exists and is unlocked; levels
		/// without a transition graphic are skipped.
		/// </summary>
		public void UpdateTransitionInfo()
		{
			if (nextLevelTransitionGraphic)
			{
				if (NextLevel != null && NextLevel.Unlocked)
				{
					nextLevelTransitionGraphic.SetActive(true);
				}
				else
				{
					nextLevelTransitionGraphic.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Hashes are computed once; closeTrigger is only needed when a description animator exists.
	/// </summary>
	private void Start()
	{
		if (mapDescription != null)
		{
			mapDescriptionAnimator = mapDescription.GetComponent<Animator>();
			closeTrigger = Animator.StringToHash("Close");
		}

		levelSelectedAnimatorBool = Animator.StringToHash(selectedLevelParameter);
	}

	public override void Init()
	{
		transform.position = new Vector3(-25000f, -25000f, 0f);

		base.Init();

		// Must run first: it sets Unlocked from save data, links the level chain and creates the
		// progress widgets that the later steps use.
		UpdateLevelInfo();

		//always unlocked first map
		allWorldInfos.First().allLevelsInfos.First().Unlocked = true;
		// The first level is forced unlocked after the save data was read, so it is never given
		// the locked look below.
		allWorldInfos.First().allLevelsInfos.First().graphic.SetActive(false);

		if (allWorldInfos.First().allLevelsInfos.First().LockVFXAnimator)
			allWorldInfos.First().allLevelsInfos.First().LockVFXAnimator.gameObject.SetActive(false);

		// Applies the locked look to every level still not unlocked.
		DesactivateNotUnlockedLevels();

		EventSystem.current.SetSelectedGameObject(allWorldInfos.First().allLevelsInfos.First().holder);

		if (mapGlobalLockCam)
		{
			PlayerCamera.singleton.SetPosition(mapGlobalLockCam.target.position);
		}

		// The cursor VFX is instantiated here and the cursor stays hidden until EffectiveInitMenu
		// or EnableSelectionMenu shows it.
		GameObject curSel = Instantiate(selectionVFXPrefab, selectionVFXParent);
		selectionCursorVFXAnimator = curSel.GetComponent<Animator>();
		selectionCursor.SetActive(false);

		// PauseMenu falls into default, so it starts on the level whose scene is active, like
		// FinishLevel; UnlockScroll keeps the indices left from the previous session of this
		// component.
		switch (OpenMenuFrom)
		{
			case MenuSource.MainMenu:
				selectedWorld = 0;
				selectedLevel = 0;
				break;

			case MenuSource.UnlockScroll:
				//keep last select world and level
				break;

			case MenuSource.FinishLevel:
				InitCurrentLevel();
				// The checkpoint is saved after UpdateLevelInfo read the unlock states, so the
				// next level stays locked on the map until UnlockLevel(true) is called on it.
				if (GlobalGameplayManager.singleton.adventureBehavior.NextMapDestination != null)
					SaveManager.SaveCheckPoint(GlobalGameplayManager.singleton.adventureBehavior.NextMapDestination, true);
				break;

			default:
				//find level in progression which = current level
				InitCurrentLevel();
				break;
		}

		// Shown as "collected/total", e.g. "37/200".
		TotalCoinsRef.text = SaveManager.GetSavedData().savedGameValues.coinsCount.ToString() + "/" + GlobalGameParam.singleton.totalCoins;
		TotalScrollRef.text = SaveManager.GetSavedData().collectibleSaveData.NumberOfscrollCollected().ToString() + "/" + GlobalGameParam.singleton.totalScrolls;

		// force makes it apply even though the indices equal the current ones, and the sound is
		// muted for the opening selection.
		SelectLevel(selectedWorld, selectedLevel, 1f, true, false, true);

		// Snaps the camera to the new target at once instead of letting UpdatePanelPostion ease it
		// in from an older offset.
		PlayerCamera.singleton.toolAndCineOffsetHandler.localPosition = new Vector2(targetOffset, PlayerCamera.singleton.toolAndCineOffsetHandler.localPosition.y);

		if (ArtSettingManager.BrownianMotionReference)
		{
			ArtSettingManager.BrownianMotionReference.enabled = false;
		}

		// Input stays off until EffectiveInitMenu or the FSM sequence re-enables it; the cursor
		// stays hidden from above.
		DisableSelectionMenu();

		// Opened from pause: hides the pause background and removes the art setting effects that
		// the pause screen applied.
		if (OpenMenuFrom == MenuSource.PauseMenu)
		{
			if (PlayerUI.GetPlayerUI().pauseBackground)
			{
				PlayerUI.GetPlayerUI().pauseBackground.SetActive(false);

				if (PlayerUI.GetPlayerUI().pauseArtSetting)
				{
					foreach (var item in PlayerUI.GetPlayerUI().pauseArtSetting.directArtSetting)
					{
						ArtSettingManager.singleton.RemoveEffectOfArtSetting(item);
					}
				}
			}
		}

		PlayerCamera.singleton.StopFadeInCamera();
		PlayerCamera.singleton.FadeOutCamera();
		StartCoroutine(EffectiveInitMenu());
		// Set last: until then Update returns early, though the camera easing already runs.
		init = true;
	}

	/// <summary>
	/// The realtime wait works while the game is paused. For FinishLevel and UnlockScroll, input
	/// stays disabled here and control goes to the FSM event instead.
	/// </summary>
	private IEnumerator EffectiveInitMenu()
	{
		yield return new WaitForSecondsRealtime(1f);

		MasterAudio.FireCustomEvent(openMenuSound, transform);

		if (OpenMenuFrom != MenuSource.UnlockScroll)
		{
			// Guards against an empty world list before indexing with selectedWorld.
			if (allWorldInfos.Length > 0 && allWorldInfos[selectedWorld].worldLockCam != null)
			{
				allWorldInfos[selectedWorld].worldLockCam.Activate();
			}
		}

		switch (OpenMenuFrom)
		{
			case MenuSource.FinishLevel:
				fsmRef.SendEvent(finishLevelFSMEvent);
				break;

			case MenuSource.UnlockScroll:
				fsmRef.SendEvent(unlockScrollFSMEvent);
				break;

			default:
				//startup stuff, selection
				EnableSelectionMenu();
				selectionCursor.SetActive(true);
				selectionCursorVFXAnimator.Play("On");
				break;
		}
	}

	/// <summary>
	/// Defaults to world 0, level 0 when no scene matches. break only leaves the inner loop, so a
	/// match in a later world overwrites an earlier one.
	/// </summary>
	private void InitCurrentLevel()
	{
		string sceneName = SceneManager.GetActiveScene().name;
		selectedWorld = 0;
		selectedLevel = 0;
		foreach (var item in allWorldInfos)
		{
			foreach (var levelDescriptor in item.allLevelsInfos)
			{
				if (levelDescriptor.destination.scene == sceneName)
				{
					selectedWorld = levelDescriptor.AssociatedWorldIndex;
					selectedLevel = levelDescriptor.index;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Disables every level button, locked or not.
	/// </summary>
	private void DisableButton()
	{
		foreach (var world in allWorldInfos)
		{
			foreach (LevelInfos info in world.allLevelsInfos)
			{
				info.button.enabled = false;
			}
		}
	}

	/// <summary>
	/// Re-enables only unlocked levels, so locked buttons stay non-interactive.
	/// </summary>
	private void EnableButton()
	{
		foreach (var world in allWorldInfos)
		{
			foreach (LevelInfos info in world.allLevelsInfos)
			{
				if (info.Unlocked)
					info.button.enabled = true;
			}
		}
	}

	public void EnableSelectionMenu()
	{
		disableUpdate = false;
		EnableButton();
		selectionCursor.SetActive(true);
		selectionCursorVFXAnimator.Play("On");
	}

	/// <summary>
	/// The cursor stays visible unless hideSelectionCursor is true.
	/// </summary>
	public void DisableSelectionMenu(bool hideSelectionCursor = false)
	{
		disableUpdate = true;
		DisableButton();

		if (hideSelectionCursor)
		{
			selectionCursor.SetActive(false);
		}
	}

	/// <summary>
	/// One pass over all worlds: index restarts at 0 in each world, but previousLevel carries over,
	/// so the chain crosses worlds.
	/// </summary>
	private void UpdateLevelInfo()
	{
		LevelInfos previousLevel = null;

		for (int iw = 0; iw < allWorldInfos.Length; iw++)
		{
			int index = 0;
			foreach (var item in allWorldInfos[iw].allLevelsInfos)
			{
				item.index = index;
				item.AssociatedWorldIndex = iw;
				item.AssociatedAdventureMapCmp = this;

				item.Unlocked = SaveManager.GetSavedData().savedCheckPointValues.IsActivated(item.destination);
				if (item.Unlocked)
				{
					item.graphic.SetActive(false);
				}

				item.HolderAnimator = item.holder.GetComponent<Animator>();
				item.ScrollAnimator = item.graphicScroll != null ? item.graphicScroll.GetComponent<Animator>() : null;

				if (previousLevel != null)
				{
					item.PreviousLevel = previousLevel;
					previousLevel.NextLevel = item;
					// A level counts as finished exactly when its successor is unlocked; e.g. if
					// level 2 is unlocked, level 1 is Finished.
					item.PreviousLevel.Finished = item.Unlocked;
					// The previous level ran UpdateTransitionInfo earlier while NextLevel was
					// still null, so this call corrects its transition graphic.
					previousLevel.UpdateTransitionInfo();
				}

				// The scroll is looked up by level Name with id 0, and the scroll graphic shows
				// only when it was collected.
				bool scrollIsCollected = SaveManager.GetSavedData().collectibleSaveData.IsCollected(GlobalParam.CollectibleList.GetCollectible(item.Name, 0, CollectibleData.CollectibleType.Scroll));
				if (item.graphicScroll != null)
				{
					item.graphicScroll.SetActive(scrollIsCollected);
				}

				// With no descriptor, TotalCoinValueCollected keeps its current value.
				LevelDescriptor currentDescriptor = GetMapLevelDescriptor(iw, item.index);
				if (currentDescriptor != null)
				{
					item.TotalCoinValueCollected = SaveManager.GetSavedData().collectibleSaveData.GetMapCoinCollectibleTotalValue(currentDescriptor.levelName, currentDescriptor.collectibleCoinCount);
				}

				// Runs after AssociatedAdventureMapCmp, Unlocked and the coin total are set,
				// because the progress widget reads them.
				item.InstantiateProgressionInfo();

				previousLevel = item;
				index++;
			}
		}
	}

	/// <summary>
	/// Camera easing runs before the input guards, so it continues while input is blocked.
	/// </summary>
	private void Update()
	{
		UpdatePanelPostion();

		if (disableUpdate || !init || currentlyLoadingLevel)
		{
			return;
		}

		if (!mapDescriptionOpen)
		{
			// Every Rewired player is polled, so any of them can drive the menu; cancel returns at
			// once.
			for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
			{
				Player p = ReInput.players.AllPlayers[i];

				if (p.GetButtonDown("MenuCancel"))
				{
					InitiateBackToPreviousMenu();
					return;
				}

				// Change map with inputs
				if (p.GetButtonDown(MENU_LEFT_ACTION_ID))
				{
					SelectPreviousWorld();
				}
				else
				if (p.GetButtonDown(MENU_RIGHT_ACTION_ID))
				{
					SelectNextWorld();
				}

				// Editor and debug builds only: a long Heavy Attack unlocks every level that has a
				// predecessor, and a long Attack plays the finish-level FSM sequence.
				if (Application.isEditor || Debug.isDebugBuild)
				{
					if (p.GetButtonLongPress("Heavy Attack"))
					{
						for (int nwi = 0; nwi < allWorldInfos.Length; nwi++)
						{
							for (int li = 0; li < allWorldInfos[nwi].allLevelsInfos.Length; li++)
							{
								if (allWorldInfos[nwi].allLevelsInfos[li].NextLevel != null)
									allWorldInfos[nwi].allLevelsInfos[li].NextLevel.UnlockLevel(true);
							}
						}
					}

					if (p.GetButtonLongPress("Attack"))
					{
						DisableSelectionMenu(true);
						fsmRef.SendEvent(finishLevelFSMEvent);
					}
				}
			}

			// Keyboard or pad navigation moves EventSystem focus, and this block syncs selection
			// state to it. It only follows enabled buttons, and it reselects the current level
			// when nothing has focus.
			bool validScene = false;

			bool currentSelectedObjIsNull = (EventSystem.current.currentSelectedGameObject == null);

			if (!currentSelectedObjIsNull)
			{
				var but = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();

				// Fix selected object if the map is unlocked in menu
				if (but && but.enabled)
				{
					validScene = true;
				}
			}
			else
			{
				EventSystem.current.SetSelectedGameObject(allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].button.gameObject);
			}

			if (validScene)
			{
				// The object is matched against each level's holder; SelectLevel does nothing when
				// the indices are unchanged.
				SelectLevel(EventSystem.current.currentSelectedGameObject);
			}
		}
		else
		{
			// While the description is open, validate launches the selected level and cancel
			// closes the window.
			for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
			{
				Player p = ReInput.players.AllPlayers[i];

				if (p.GetButtonDown("MenuValidate"))
				{
					LoadLevel(selectedLevel);
					return;
				}

				if (p.GetButtonDown("MenuCancel"))
				{
					CloseMapDescritor();
					return;
				}
			}
		}

		// The flag clears only after the left mouse button is released, so OnLevelSelected ignores
		// the click that just changed the selection.
		if (selectLevelMouseClick && !Input.GetMouseButton(0))
		{
			selectLevelMouseClick = false;
		}
	}

	/// <summary>
	/// Passes 0, which OnLevelSelected ignores; the level used is always selectedLevel.
	/// </summary>
	public void OnConfirmButtonDown()
	{
		if (disableUpdate || !init || currentlyLoadingLevel)
			return;

		if (!mapDescriptionOpen)
			OnLevelSelected(0);
		else
			LoadLevel(selectedLevel);
	}

	public void OnCancelButtonDown()
	{
		if (disableUpdate || !init || currentlyLoadingLevel)
			return;

		if (!mapDescriptionOpen)
			InitiateBackToPreviousMenu();
		else
			CloseMapDescritor();
	}

	/// <summary>
	/// currentlyLoadingLevel blocks further input and freezes camera easing during the fade back.
	/// </summary>
	void InitiateBackToPreviousMenu()
	{
		currentlyLoadingLevel = true;
		DisableSelectionMenu();
		StartCoroutine(BackToPreviousMenu());
		PlayerCamera.singleton.FadeInCamera();
		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);
	}

	/// <summary>
	/// Exponential ease: with a 0 offset, a -1280 target, speed 10 and dt 0.016, the first frame
	/// moves 16 %, to about -205. The target is approached, not reached exactly.
	/// </summary>
	void UpdatePanelPostion()
	{
		if (displayMode == MenuMode.HorizontalPanel)
		{
			if (!currentlyLoadingLevel)
			{
				PlayerCamera.singleton.toolAndCineOffsetHandler.localPosition = Vector2.Lerp(PlayerCamera.singleton.toolAndCineOffsetHandler.localPosition, new Vector2(targetOffset, PlayerCamera.singleton.toolAndCineOffsetHandler.localPosition.y), scrollSpeed * Time.unscaledDeltaTime);
			}
		}
	}

	/// <summary>
	/// Waits four times loadingFadeTime in realtime before Exit; fadeOnExit is turned off when
	/// returning after a finished level.
	/// </summary>
	IEnumerator BackToPreviousMenu()
	{
		if (menuGameObject)
		{
			menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
		}

		if (OpenMenuFrom == MenuSource.FinishLevel)
		{
			fadeOnExit = false;
		}

		yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 4f);

		Exit();

		MasterAudio.FireCustomEvent(closeMenuSound, transform);

		switch (OpenMenuFrom)
		{
			case MenuSource.MainMenu:
				EffectiveBackToMainMenu();
				break;

			case MenuSource.PauseMenu:
				EffectiveBackToPauseMenu();
				break;

			case MenuSource.FinishLevel:
				PauseManager.ResumeGame(true);
				ScenesLoader.ReturnToMainMenu();
				break;

			case MenuSource.UnlockScroll:
				PauseManager.ResumeGame(true);
				break;
		}
	}

	/// <summary>
	/// Releases the world camera lock, then hands control back to the main menu and sends the
	/// camera init message.
	/// </summary>
	void EffectiveBackToMainMenu()
	{
		if (allWorldInfos[selectedWorld].worldLockCam != null)
		{
			allWorldInfos[selectedWorld].worldLockCam.Deactivate();
		}

		GameModeMenu MainMenuReferenceCmp = MainMenuReference.GetComponent<GameModeMenu>();
		MainMenuReferenceCmp.BackFromMapSelection();
		Magic.Helpers.EventManager.SendMessage(CustomMessage.CameraInit);
	}

	void EffectiveBackToPauseMenu()
	{
		if (allWorldInfos[selectedWorld].worldLockCam != null)
		{
			allWorldInfos[selectedWorld].worldLockCam.Deactivate();
		}

		PauseManager.ResumeGame(true);
		PlayerUI.GetPlayerUI().EffectivePausePlayerUI(false, true);
	}

	/// <summary>
	/// Takes the first world whose level holder matches; it does nothing for an unknown object.
	/// </summary>
	void SelectLevel(GameObject selectedLevel)
	{
		if (selectedLevel)
		{
			LevelInfos lvlInfo = null;
			foreach (WorldInfos world in allWorldInfos)
			{
				lvlInfo = world.allLevelsInfos
					.Where(level => level.holder == selectedLevel)
					.FirstOrDefault();

				if (lvlInfo != null)
					break;
			}

			if (lvlInfo != null)
				SelectLevel(lvlInfo.AssociatedWorldIndex, lvlInfo.index, 1f);
		}
	}

	/// <summary>
	/// Follows the chain, so it can move into the next world; unlockLevel switches the sound to
	/// unlockLevelSound.
	/// </summary>
	public void SelectNextLevel()
	{
		LevelInfos nextLevelInfo = allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].NextLevel;
		if (nextLevelInfo != null)
			SelectLevel(nextLevelInfo.AssociatedWorldIndex, nextLevelInfo.index, 1, false, true);
	}

	/// <summary>
	/// Only indexLevel is range-checked, so indexWorld must already be valid. Returns true when the
	/// selection is applied and false when it is out of range or unchanged without force.
	/// </summary>
	public bool SelectLevel(int indexWorld, int indexLevel, float camSpeedRatio = 1f, bool force = false, bool unlockLevel = false, bool dontPlaySound = false)
	{
		if (indexLevel >= 0 && indexLevel < allWorldInfos[indexWorld].allLevelsInfos.Length)
		{
			if (indexLevel != selectedLevel || indexWorld != selectedWorld || force)
			{
				selectionCursor.transform.position = allWorldInfos[indexWorld].allLevelsInfos[indexLevel].holder.transform.position;

				allWorldInfos[indexWorld].allLevelsInfos[indexLevel].button.Select();

				// The cursor is scaled up by 2.3 on the last level of a world.
				if (indexLevel == allWorldInfos[indexWorld].allLevelsInfos.Length - 1)
				{
					selectionCursor.transform.localScale = Vector3.one * 2.3f;
				}
				else
				{
					selectionCursor.transform.localScale = Vector3.one;
				}

				selectionCursorVFXAnimator.Play("On");

				//set current level and world display name
				worldNameTextInfo.Term = allWorldInfos[indexWorld].displayedName;
				levelNameTextInfo.Term = allWorldInfos[indexWorld].allLevelsInfos[indexLevel].displayedName;

				Canvas.ForceUpdateCanvases();
				worldNameTextInfo.transform.parent.gameObject.SetActive(false);
				worldNameTextInfo.transform.parent.gameObject.SetActive(true);

				// Update level description info
				LevelDescriptor currentDescriptor = GetMapLevelDescriptor(indexWorld, indexLevel);
				if (currentDescriptor != null)
				{
					coinsCompleteInfo.SetActive(allWorldInfos[indexWorld].allLevelsInfos[indexLevel].TotalCoinValueCollected == currentDescriptor.collectibleCoinCount);
					scrollCompleteInfo.SetActive(SaveManager.GetSavedData().collectibleSaveData.GetMapScrollCollectibleComplete(currentDescriptor.levelName, currentDescriptor.collectibleScrollCount));

					int rank = SaveManager.GetSavedData().savedGameValues.GetBestLevelRank(currentDescriptor.levelName);
					if (rank == -1)
					{
						rankCompleteInfo.gameObject.SetActive(false);
					}
					else
					{
						rankCompleteInfo.gameObject.SetActive(true);
						rankCompleteInfo.sprite = rankImageRef[rank];
					}
				}
				else
				{
					coinsCompleteInfo.SetActive(false);
					scrollCompleteInfo.SetActive(false);

					rankCompleteInfo.gameObject.SetActive(false);
				}

				// Selection sound
				if (!isBossSoundOn && dontPlaySound == false)
				{
					MasterAudio.FireCustomEvent(
						unlockLevel ? unlockLevelSound : allWorldInfos[indexWorld].allLevelsInfos[indexLevel].selectLevelSound,
						this.transform
					);

					if (allWorldInfos[indexWorld].allLevelsInfos[indexLevel].isABoss)
					{
						if (waitSoundBossOff != null)
							StopCoroutine(waitSoundBossOff);

						isBossSoundOn = true;

						waitSoundBossOff =
							this.RunAfter(() => { isBossSoundOn = false; },
								allWorldInfos[indexWorld].allLevelsInfos[indexLevel].bossSoundDuration,
								true
								);
					}
				}

				//update the new selection animator bool
				allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].HolderAnimator.SetBool(levelSelectedAnimatorBool, false);
				allWorldInfos[indexWorld].allLevelsInfos[indexLevel].HolderAnimator.SetBool(levelSelectedAnimatorBool, true);

				//apply new level and world index as current select level
				selectedLevel = indexLevel;
				selectedWorld = indexWorld;

				ScrollToSelectedWorld();

				if (Input.GetMouseButton(0))
					selectLevelMouseClick = true;

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// levelIndex is ignored; the window always shows selectedLevel.
	/// </summary>
	public void OnLevelSelected(int levelIndex)
	{
		if (selectLevelMouseClick)
			return;

		OpenMapDescriptor();
	}

	void DesactivateNotUnlockedLevels()
	{
		foreach (var world in allWorldInfos)
		{
			foreach (LevelInfos info in world.allLevelsInfos)
			{
				if (!info.Unlocked)
				{
					info.UnlockLevel(false);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing while the window is open or still active during its 0.75 s close delay, so a
	/// reopen during the close animation is ignored.
	/// </summary>
	void OpenMapDescriptor()
	{
		if (!mapDescriptionOpen && !mapDescription.GetActive())
		{
			MasterAudio.FireCustomEvent(openMapDescriptionSound, transform);

			mapDescriptionOpen = true;
			mapDescription.SetActive(true);
			DisableButton();
		}
		else
		{
			return;
		}

		mapDescriptionMapText.Term = allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].displayedName;

		if (mapDescriptionCoinsText && mapDescriptionScrollText)
		{
			LevelDescriptor currentDescriptor = GetMapLevelDescriptor(selectedWorld, selectedLevel);

			if (currentDescriptor != null)
			{
				int totalCoin = allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].TotalCoinValueCollected;
				int totalScroll = SaveManager.GetSavedData().collectibleSaveData.GetMapCollectibleCount(currentDescriptor.levelName, CollectibleData.CollectibleType.Scroll, currentDescriptor.collectibleScrollCount);

				int rank = SaveManager.GetSavedData().savedGameValues.GetBestLevelRank(currentDescriptor.levelName);

				// Coins are padded to three digits: 7 of 120 shows "007 / 120".
				mapDescriptionCoinsText.text = totalCoin.ToString("000") + " / " + currentDescriptor.collectibleCoinCount;
				mapDescriptionScrollText.text = totalScroll + " / " + currentDescriptor.collectibleScrollCount;

				if (rank == -1)
				{
					// Without a rank, slot 4 of rankImageRef is shown.
					mapDescriptionRankImage.sprite = rankImageRef[4];
				}
				else
				{
					mapDescriptionRankImage.gameObject.SetActive(true);
					mapDescriptionRankImage.sprite = rankImageRef[rank];
				}
			}
		}

		if (mapDescriptionAnimator)
		{
			mapDescriptionAnimator.Play("Open");
		}

		// Input is ignored for 0.25 s after opening.
		disableUpdate = true;
		this.RunAfter(() => { disableUpdate = false; }, 0.25f, true);
	}

	/// <summary>
	/// Throws if either index is out of range; there is no bounds check here.
	/// </summary>
	public LevelDescriptor GetMapLevelDescriptor(int worldIndex, int levelIndex)
	{
		LevelInfos allLevelsInfo = allWorldInfos[worldIndex].allLevelsInfos[levelIndex];
		return GetMapLevelDescriptor(allLevelsInfo);
	}

	/// <summary>
	/// Two-step lookup: scene name to PerMapData, then a DescriptorLinker with that name. Returns
	/// null if either lookup fails or the mapping name is empty.
	/// </summary>
	public LevelDescriptor GetMapLevelDescriptor(LevelInfos allLevelsInfo)
	{
		PerMapData mapping = null;
		foreach (PerMapData map in GlobalParam.PreLoadingDataPerMap.allMapping)
		{
			if (map != null && map.Name == allLevelsInfo.destination.scene)
			{
				mapping = map;
				break;
			}
		}

		if (mapping != null && !string.IsNullOrEmpty(mapping.Name))
		{
			DescriptorLinker current = GlobalParam.LevelDescriptorList.levels.FirstOrDefault(desc => desc.name == mapping.Name);

			if (current != null)
				return current.descriptor;
		}

		return null;
	}

	/// <summary>
	/// mapDescriptionOpen clears at once, but the window stays active and the buttons stay disabled
	/// for 0.75 s until ReinitControlAfterClosingMapDescr.
	/// </summary>
	void CloseMapDescritor()
	{
		if (mapDescriptionAnimator)
		{
			mapDescriptionAnimator.SetTrigger(closeTrigger);
		}

		mapDescriptionOpen = false;
		MasterAudio.FireCustomEvent(closeMapDescriptionSound, transform);

		this.RunAfter(() => { ReinitControlAfterClosingMapDescr(); }, 0.75f, true);
	}

	void ReinitControlAfterClosingMapDescr()
	{
		allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].button.Select();
		mapDescription.SetActive(false);
		EnableButton();
	}

	/// <summary>
	/// index replaces the level within the current world; the flag stops a second press from
	/// starting another load.
	/// </summary>
	public void LoadLevel(int index)
	{
		if (!currentlyLoadingLevel)
		{
			selectedLevel = index;
			currentlyLoadingLevel = true;
			StartCoroutine(EffectiveLoadLevel());

			MasterAudio.FireCustomEvent(launchMapSound, transform);
		}
	}

	/// <summary>
	/// The order matters: resume from pause, save the selected destination as the checkpoint, reset
	/// statistics, then load the last checkpoint, which is the one just saved.
	/// </summary>
	public IEnumerator EffectiveLoadLevel()
	{
		PlayerCamera.singleton.FadeInCamera();

		if (mapDescriptionAnimator)
		{
			mapDescriptionAnimator.Play("Close");
		}

		if (menuGameObject)
		{
			menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
		}

		yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 3.5f);

		PauseManager.ResumeGame(true);

		PlayerUI.GetPlayerUI().ChangeLoadingScreen(ScenesLoader.singleton.defaultLoading);

		SaveManager.SaveCheckPoint(allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].destination, true);

		//Reset stats when changing map by any method
		StatisticsManager.ResetAllHardwarePerMapData(true);
		GlobalGameplayManager.singleton.adventureBehavior.ReinitLastCheckpointSessionStatistic();

		PlayerNetSpawner.LoadLastCheckPoint();

		MasterAudio.FireCustomEvent(closeMenuSound, transform);

		// Cleared before Exit so the base exit does not run its own fade.
		fadeOnExit = false;

		Exit();
	}

	/// <summary>
	/// Re-enables the Brownian motion that Init turned off.
	/// </summary>
	public override void Exit()
	{
		base.Exit();

		if (ArtSettingManager.BrownianMotionReference)
		{
			ArtSettingManager.BrownianMotionReference.enabled = true;
		}
	}

	/// <summary>
	/// Requires the selected level to have a nextLevelTransitionGraphic.
	/// </summary>
	public void EnableTransition()
	{
		allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].nextLevelTransitionGraphic.SetActive(true);
	}

	/// <summary>
	/// Skips levels that are already unlocked, so the unlock animation is not replayed.
	/// </summary>
	public void TriggerUnlockNextLevel()
	{
		if (allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].NextLevel != null)
		{
			if (!allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].NextLevel.Unlocked)
			{
				allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].NextLevel.UnlockLevel(true);
			}
		}
	}

	public void TriggerFinishCurrentLevel()
	{
		if (!allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].Finished)
		{
			allWorldInfos[selectedWorld].allLevelsInfos[selectedLevel].MarkAsFinished();
		}
	}

	/// <summary>
	/// Scans every level and the last match wins; nothing happens without a match. The matched
	/// level needs a graphicScroll.
	/// </summary>
	public void TriggerUnlockScroll()
	{
		LevelInfos levelToUnlockScrollOn = null;
		foreach (var world in allWorldInfos)
		{
			foreach (var level in world.allLevelsInfos)
			{
				if (level.Name + SCROLL_COLLECTIBLE_SUFFIX == ScrollToUnlockName)
				{
					levelToUnlockScrollOn = level;
				}
			}
		}

		if (levelToUnlockScrollOn == null)
			return;

		levelToUnlockScrollOn.graphicScroll.SetActive(true);

		if (levelToUnlockScrollOn.ScrollAnimator)
		{
			levelToUnlockScrollOn.ScrollAnimator.Play(scrollUnlockStateToPlay);
		}
	}

	/// <summary>
	/// Acts only when the map was opened for a scroll unlock, then returns to the previous menu
	/// like a cancel.
	/// </summary>
	public void TriggerEndUnlockScroll()
	{
		if (OpenMenuFrom != MenuSource.UnlockScroll)
		{
			return;
		}

		PlayerCamera.singleton.FadeInCamera();
		StartCoroutine(BackToPreviousMenu());
	}

	public void ScrollToWorldPanel(int worldIndex)
	{
		targetOffset = -worldIndex * worldOffset;
	}

	/// <summary>
	/// Uses the per-level offset, not the worldOffset panel width.
	/// </summary>
	public void ScrollToSelectedWorld()
	{
		targetOffset = allWorldInfos[selectedWorld].levelsCamOffset[selectedLevel];
	}

	/// <summary>
	/// Only moves EventSystem focus to the previous world's first level; Update picks it up and
	/// calls SelectLevel.
	/// </summary>
	public void SelectPreviousWorld()
	{
		if (displayMode != MenuMode.HorizontalPanel || selectedWorld == 0)
		{
			return;
		}

		EventSystem.current.SetSelectedGameObject(allWorldInfos[selectedWorld - 1].allLevelsInfos.First().holder);
	}

	/// <summary>
	/// Refuses to move into a world whose first level is still locked.
	/// </summary>
	public void SelectNextWorld()
	{
		if (displayMode != MenuMode.HorizontalPanel || selectedWorld == allWorldInfos.Length - 1)
		{
			return;
		}

		if (allWorldInfos[selectedWorld + 1].allLevelsInfos.First().Unlocked == false)
		{
			return;
		}

		EventSystem.current.SetSelectedGameObject(allWorldInfos[selectedWorld + 1].allLevelsInfos.First().holder);
	}
}
