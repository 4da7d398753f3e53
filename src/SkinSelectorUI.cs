/*
 * Drives a two-stage picker: the player first highlights and confirms one of the character
 * previews spawned into fixed slots, then browses that character's skins and picks or buys one
 * with collected coins. Init builds the cursor, spawns the previews and only then sets isInit and
 * highlights character 0. From there, UI button callbacks and the per-frame input polling in
 * Update move through SelectionState. selectedCharacter, selectedSkin (the skin stored in the
 * save) and currentSkin (the hovered skin) are shared by every handler. Leaving runs
 * BackToPreviousMenu, which calls Exit and returns to whichever menu OpenMenuFrom names.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Magic;
using Magic.Helpers;
using Magic.Visual;
using Rewired;
using I2.Loc;
using Spine.Unity;
using DarkTonic.MasterAudio;

public class SkinSelectorUI : AdditionalMenuUI
{
	/// <summary>
	/// Layout data for one character slot; characterPrefab holds the preview instance spawned into
	/// slotPosition, not a prefab asset.
	/// </summary>
	[Serializable]
	public class CharacterDataInfo
	{
		public Button button;
		public Transform slotPosition;
		public GameObject selectionBackground;
		public Transform selectionIconPos;
		public Transform previsParent;
		/// <summary>
		/// Used by EnableSkinMenu as the local x position of the skin panel while this character is
		/// chosen.
		/// </summary>
		public float colorChooseHorizontalOffset;
		public GameObject characterPrefab { get; set; }
		/// <summary>
		/// Uniform preview scale for the normal subtype; the cartoon scale and offset apply only
		/// when the spawner reports the Child subtype.
		/// </summary>
		public float normalScaleFactor = 1f;
		public float cartoonScaleFactor = 1f;
		public Vector2 cartoonBaseOffset = Vector2.zero;
	}

	/// <summary>
	/// Entry i of skinButton stands for skin i of the chosen character's allSkinData; normal and
	/// locked are shown exclusively, and selected marks the saved skin.
	/// </summary>
	[Serializable]
	public class SkinButtonInfo
	{
		public Button button;
		public Image normal;
		public Image selected;
		public Image locked;
		/// <summary>
		/// Filled by InitSkinButton from the button's own Animator.
		/// </summary>
		public Animator animator { get; set; }
	}

	/// <summary>
	/// Decides which input Update listens to and what ConfirmButtonDown and CancelButtonDown do.
	/// </summary>
	public enum SelectionState
	{
		Character,
		Skins,
		FirstUnlock,
	}

	/// <summary>
	/// Read by BackToPreviousMenu to pick which menu to return to.
	/// </summary>
	public enum MenuSource
	{
		MainMenu,
		PauseMenu,
		FirstUnlock,
	}

	public GameObject menuRef;
	public GameObject playerSelectionPrefab;
	public GameObject playerSelectionVisualPrefab;
	public GameObject PlayerHelphSelect;
	public GameObject confirmationWindowPrefab;
	public GameObject firstSkinUnlock;
	public Animator coinInfoAnimator;
	public Text coinCollectibleText;
	public GameObject fxOnPlayerSelected;
	public Color cursorColor;

	public CharacterDataInfo[] characterData;
	[Header("Text Localization")]
	public string selectLocaTerm;
	public string unlockLocaTerm;
	public string confirmWindowSkinTitleTerm;
	public string confirmWindowSkinDescTerm;
	[Header("Skin Selection Menu")]
	public GameObject skinselectionRef;
	public SkinButtonInfo[] skinButton;
	public GameObject skinPriceRef;
	public Text skinPriceText;
	/// <summary>
	/// Created once in Init and then reparented under each highlighted character's
	/// selectionIconPos.
	/// </summary>
	GameObject playerSelectionCursor;
	Animator playerSelectionCursorAnimator;
	Localize selectLabelLocalize;

	SelectionState currentSelectionState = SelectionState.Character;

	/// <summary>
	/// Index into characterData for the highlighted or confirmed character.
	/// </summary>
	int selectedCharacter = 0;
	/// <summary>
	/// Skin stored in the save for selectedCharacter; DisableSkinMenu reverts the preview to it
	/// when currentSkin differs.
	/// </summary>
	int selectedSkin = 0;
	/// <summary>
	/// Skin button currently hovered, whose skin the preview shows even when locked.
	/// </summary>
	int currentSkin = 0;
	/// <summary>
	/// Animator hash of "Shake", computed in Start and played on coinInfoAnimator when a skin costs
	/// more than the available coins.
	/// </summary>
	int coinInfoShakeID;

	[Header("Sound")]
	public string validationSound = "Menu_PVP_Butt_Valid_PC";
	public string switchPlayerSound = "Menu_PVP_Switch_PC";
	public string switchSkinSound = "Menu_PVP_Switch_PC";
	public string unselectPlayerSound = "Menu_PVP_Butt_Back";
	public string unlockNewSkinSound = string.Empty;
	public string notEnoughtMoneySound = string.Empty;
	public string confirmFirstSkin = "Menu_PVP_Butt_Valid_PC";

	CanvasGroup canvasGrpMenu;

	/// <summary>
	/// Skins of the confirmed character, taken from its Custom2DController in PlayerSelected and
	/// passed to ChangeSkin.
	/// </summary>
	SkinData[] currentCharSkinData { get; set; }

	InGameConfirmWindow confirmWndComp;

	/// <summary>
	/// PlayerChanged and PlayerSelected do nothing until Init has created the cursor and previews.
	/// </summary>
	bool isInit = false;
	/// <summary>
	/// While true, Update ignores all input; it is set while the buy window is open or the exit
	/// coroutine runs.
	/// </summary>
	bool menuDisable = false;

	/// <summary>
	/// Camera movement setting saved by Init; only the pause-menu return path restores it.
	/// </summary>
	bool lastCameraMovementBehaviourValue = false;

	public MenuSource OpenMenuFrom { get; set; }

    public GameObject MainMenuReference { get; set; }

	/// <summary>
	/// Hides every selection background so that only the one PlayerChanged turns on is visible.
	/// </summary>
	public void Start()
	{
		if (PlayerHelphSelect)
		{
			selectLabelLocalize = PlayerHelphSelect.GetComponent<Localize>();
		}
		coinInfoShakeID = Animator.StringToHash("Shake");
		foreach (CharacterDataInfo info in characterData)
		{
			info.selectionBackground.SetActive(false);
		}
	}

	public override void Init()
    {
		transform.position = new Vector3(-100000f, -100000f, 0f);
        base.Init();
		// The camera keeps updating while the game is paused, and its movement behaviour is
		// switched off after the old value is saved.
		SingletonNoEdit<PlayerCamera>.singleton.UpdateWhenGameInPause = true;

		lastCameraMovementBehaviourValue = SingletonNoEdit<PlayerCamera>.singleton.EnabledMovementBehavior;
		SingletonNoEdit<PlayerCamera>.singleton.EnabledMovementBehavior = false;
		CinematicManager.CameraSwitching.ResetChangesFromTrigger(0f);

		SingletonMagic<ArtSettingManager>.singleton.SetAnimateShadowUnscaledTimeUse(true);

		PlayerUI.GetPlayerUI().menuManager.ShowMenu(menuRef);

		// Since the field keeps its value, later Init calls reuse the cursor built the first time.
		if (!playerSelectionCursor)
		{
			playerSelectionCursor = Instantiate(playerSelectionPrefab);
			GameObject visual = Instantiate(playerSelectionVisualPrefab, playerSelectionCursor.transform.GetChild(0));
			visual.transform.localPosition = Vector3.zero;
			visual.transform.localRotation = Quaternion.identity;
			visual.transform.localScale = Vector3.one;

			playerSelectionCursorAnimator = playerSelectionCursor.GetComponentInChildren<Animator>();

			Text text = playerSelectionCursor.GetComponentInChildren<Text>();
			Image image = playerSelectionCursor.GetComponentInChildren<Image>();
			text.text = string.Empty;
			image.color = cursorColor;
		}

        // Each opening starts on character choice; the tutorial branch below may switch to
        // FirstUnlock.
        currentSelectionState = SelectionState.Character;

		SpawnPrevisualizationCharacters();

		UpdateCollectibleInfoText();

		InitSkinButton();

		// isInit must be true before PlayerChanged(0), or that call would return without
		// highlighting the first character.
		isInit = true;

        PlayerChanged(0);

		// Kept so that ConfirmButtonDown can make the menu interactable again after the tutorial.
		canvasGrpMenu = menuRef.GetComponent<CanvasGroup>();

		// On the tutorial path, the panel starts transparent and fades in after 0.5 s. The menu
		// stays non-interactable and the state is FirstUnlock, so Update only listens to
		// MenuValidate. The saved flag is cleared, so the next opening skips it.
		if (SaveManager.GetSavedData().savedGameValues.needToDisplaySkinTutorial)
		{
			firstSkinUnlock.SetActive(true);
			CanvasGroup canvasGrp = firstSkinUnlock.GetComponent<CanvasGroup>();
			canvasGrp.alpha = 0f;

			canvasGrpMenu.interactable = false;
			MagicUtility.RunAfter(this, () =>
			{
				MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGrp, 1, 0.2f, true);
			}, 0.5f);

			currentSelectionState = SelectionState.FirstUnlock;
			SaveManager.GetSavedData().savedGameValues.needToDisplaySkinTutorial = false;
		}
		else
		{
			firstSkinUnlock.SetActive(false);
		}

		// The screen fade-out starts 0.1 s after setup, so it begins after the steps above.
		MagicUtility.RunAfter(this, () => {
            EffectiveDoFadeOut();
        }, 0.1f);
        
    }

    /// <summary>
    /// When opened from the pause menu, hides the pause background and removes every effect of the
    /// pause art settings, then swaps any camera fade-in for a fade-out.
    /// </summary>
    private void EffectiveDoFadeOut()
    {
        if (OpenMenuFrom == MenuSource.PauseMenu && PlayerUI.GetPlayerUI().pauseBackground)
        {
            PlayerUI.GetPlayerUI().pauseBackground.SetActive(false);

            if (PlayerUI.GetPlayerUI().pauseArtSetting)
            {
                foreach (Magic.Visual.ArtSetting artSetting in PlayerUI.GetPlayerUI().pauseArtSetting.directArtSetting)
                {
                    SingletonMagic<ArtSettingManager>.singleton.RemoveEffectOfArtSetting(artSetting);
                }
            }
        }

        SingletonNoEdit<PlayerCamera>.singleton.StopFadeInCamera();
        SingletonNoEdit<PlayerCamera>.singleton.FadeOutCamera();
    }

	/// <summary>
	/// Caches each skin button's Animator for PlayerSelected, SkinChanged and UnSelectSkin.
	/// </summary>
	void InitSkinButton()
	{
		foreach (SkinButtonInfo info in skinButton)
		{
			info.animator = info.button.GetComponent<Animator>();
		}
	}

    /// <summary>
    /// Undoes Init's unscaled shadow animation and paused camera updates, and applies the saved
    /// skins to the players through PlayerNetSpawner before the base exit.
    /// </summary>
    public override void Exit()
    {
		SingletonMagic<ArtSettingManager>.singleton.SetAnimateShadowUnscaledTimeUse(false);

		PlayerNetSpawner.UpdateHardwareWithSavedSkin();
		SingletonNoEdit<PlayerCamera>.singleton.UpdateWhenGameInPause = false;
        base.Exit();
   
    }

	/// <summary>
	/// In each state, the first Rewired player pressing the relevant action is handled and the
	/// frame ends there. Character cancel leaves the menu, Skins cancel goes back to character
	/// choice, and FirstUnlock validate closes the tutorial.
	/// </summary>
	public void Update()
	{
		if (menuDisable)
		{
			return;
		}

		if (currentSelectionState == SelectionState.Character)
		 {
			for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
			{
				Player player = ReInput.players.AllPlayers[i];
				if (player.GetButtonDown("MenuCancel"))
				{
					BackOnCharacterSel();
					return;
				}
			}
		}
		else if (currentSelectionState == SelectionState.Skins)
		{
			for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
			{
				Player player = ReInput.players.AllPlayers[i];
				if (player.GetButtonDown("MenuCancel"))
				{
					BackToCharacterSel();
					return;
				}
			}
		}
		else if(currentSelectionState == SelectionState.FirstUnlock)
		{
			for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
			{
				Player player = ReInput.players.AllPlayers[i];
				if (player.GetButtonDown("MenuValidate"))
				{
					ConfirmButtonDown();
					return;
				}
			}
		}

		// In debug builds, holding Attack while pressing Heavy Attack adds 999 coins and refreshes
		// the counter; it is reached only when no state action returned first.
		if (Debug.isDebugBuild)
		{
			for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
			{
				Player player = ReInput.players.AllPlayers[i];
				if (player.GetButtonDown("Heavy Attack") && player.GetButton("Attack"))
				{
					SaveManager.GetSavedData().savedGameValues.AddCollectedCoins(999);
					UpdateCollectibleInfoText();
				}
			}
		}
	}

	/// <summary>
	/// In Skins state, currentSkin is forwarded; SkinSelected itself also works on currentSkin
	/// rather than its argument.
	/// </summary>
	public void ConfirmButtonDown()
	{
		switch (currentSelectionState)
		{
			case SelectionState.FirstUnlock:
				currentSelectionState = SelectionState.Character;
				MagicAnimation.CrossFadeAlphaCanvasGroup(this, firstSkinUnlock.GetComponent<CanvasGroup>(), 0, 0.5f, true);
				canvasGrpMenu.interactable = true;
				MasterAudio.FireCustomEvent(confirmFirstSkin, transform);
				break;
			case SelectionState.Character:
				PlayerSelected(selectedCharacter);
				break;
			case SelectionState.Skins:
				SkinSelected(currentSkin);
				break;
		}
        
    } 

    /// <summary>
    /// FirstUnlock has no case, so cancel does nothing while the tutorial is shown.
    /// </summary>
    public void CancelButtonDown()
	{
		switch (currentSelectionState)
		{
			case SelectionState.Skins:
				BackToCharacterSel();
				break;
			case SelectionState.Character:
				BackOnCharacterSel();
				break;
		}
    }

    /// <summary>
    /// menuDisable stops Update from handling more input while BackToPreviousMenu waits for the
    /// fade.
    /// </summary>
    void BackOnCharacterSel()
	{
		menuDisable = true;
		DisableCharacterMenu();
        StartCoroutine(BackToPreviousMenu());
        SingletonNoEdit<PlayerCamera>.singleton.FadeInCamera();
    }
	void BackToCharacterSel()
	{
		DisableSkinMenu();
        MasterAudio.FireCustomEvent(unselectPlayerSound, transform);
    }

	/// <summary>
	/// Waits in unscaled time, because the game may be paused. With loadingFadeTime 0.4, for
	/// example, the wait is 1.4 real seconds before Exit runs.
	/// </summary>
	IEnumerator BackToPreviousMenu()
	{
		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);

		if (menuGameObject)
		{
			menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
		}

		yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 3.5f);

		if (OpenMenuFrom == MenuSource.FirstUnlock)
		{
			// The exit fade is skipped when the map selector is opened right after.
			fadeOnExit = false;
		}
		
		Exit();

		switch (OpenMenuFrom)
		{
			case MenuSource.MainMenu:

				// This local menuRef hides the field of the same name inside this case.
				GameModeMenu menuRef = MainMenuReference.GetComponent<GameModeMenu>();
				menuRef.BackFromSkinSelection();

				//Init camera 
				EventManager.SendMessage(CustomMessage.CameraInit);
				break;

			case MenuSource.PauseMenu:
				
				SingletonNoEdit<PlayerCamera>.singleton.EnabledMovementBehavior = lastCameraMovementBehaviourValue;

				PauseManager.ResumeGame();
				PlayerUI.GetPlayerUI().EffectivePausePlayerUI(true, false);
				break;

			case MenuSource.FirstUnlock:
				// InitMapSelectorWhenLoaded is passed as the callback for when the map selector is
				// ready.
				PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.MapSelector, false, false, false, InitMapSelectorWhenLoaded);
				break;
		}
	}

	/// <summary>
	/// Marks the now-open map selector as reached from a finished level, if the current additional
	/// menu is an AdventureMapSelection.
	/// </summary>
	void InitMapSelectorWhenLoaded()
	{
		AdventureMapSelection adventureSkinMenu = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as AdventureMapSelection;

		if (adventureSkinMenu != null)
		{
			adventureSkinMenu.OpenMenuFrom = AdventureMapSelection.MenuSource.FinishLevel;
		}
	}

	/// <summary>
	/// Hover handler: turns off the old background and moves the cursor under the new icon with
	/// zero local offset and unit scale. It then puts the cursor animation back in Idle.
	/// </summary>
	public void PlayerChanged(int index)
    {
		if (!isInit)
		{
			return;
		}

		characterData[selectedCharacter].selectionBackground.SetActive(false);
		selectedCharacter = index;
		playerSelectionCursor.transform.position = characterData[selectedCharacter].selectionIconPos.position;
		playerSelectionCursor.transform.SetParent(characterData[selectedCharacter].selectionIconPos);
		playerSelectionCursor.transform.localPosition = Vector3.zero;
		playerSelectionCursor.transform.localScale = Vector3.one;
		characterData[selectedCharacter].selectionBackground.SetActive(true);

		if (playerSelectionCursorAnimator)
		{
			if (!playerSelectionCursorAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				playerSelectionCursorAnimator.Play("Idle");
			}
		}

		MasterAudio.FireCustomEvent(switchPlayerSound, transform);
    }

	/// <summary>
	/// Confirm handler: reads the saved skin, recolours and locks the skin buttons from the
	/// character's skins, and opens the skin panel focused on the saved skin.
	/// </summary>
	public void PlayerSelected(int index)
	{
		if (!isInit)
		{
			return;
		}

		selectedCharacter = index;

		DisableCharacterMenu();

		if (fxOnPlayerSelected)
		{
			Instantiate(fxOnPlayerSelected, characterData[selectedCharacter].selectionIconPos.position + Vector3.forward * -0.1f, Quaternion.identity);
		}

		selectedSkin = SaveManager.GetSavedData().savedGameValues.GetSkinForCharacter(selectedCharacter);
		currentSkin = selectedSkin;

		// Skin data comes from the sub-type 0 prefab of the character.
		GameObject prefabChar = PlayerNetSpawner.GetPlayerTypePrefab(selectedCharacter, 0);
		if (prefabChar)
		{
			Custom2DController cTrl = prefabChar.GetComponent<Custom2DController>();
			if (cTrl)
			{
				currentCharSkinData = cTrl.allSkinData;
				// skinButton needs at least as many entries as allSkinData, or the index goes out
				// of range; only null entries are skipped.
				for (int i = 0; i < cTrl.allSkinData.Length; i++)
				{
					if (skinButton[i] != null)
					{
						skinButton[i].normal.color = cTrl.allSkinData[i].skinColor;
						skinButton[i].locked.color = cTrl.allSkinData[i].skinColor;
						skinButton[i].selected.color = cTrl.allSkinData[i].skinColor;

						// Skin 0 is always shown unlocked, and any other skin is unlocked only
						// when its buyable is owned.
						skinButton[i].normal.enabled = IsSkinUnlocked(selectedCharacter, i);
						skinButton[i].locked.enabled = !skinButton[i].normal.enabled;
						skinButton[i].selected.enabled = (i == selectedSkin);
					}
				}
			}
		}
		
		//Select the selected skin in the skin select
		EnableSkinMenu();
		// All skin buttons are reset to NotChoosed before the saved skin's button takes focus.
		foreach (SkinButtonInfo info in skinButton)
		{
			info.animator.Play("NotChoosed");
		}
		skinButton[currentSkin].button.Select();


		MasterAudio.FireCustomEvent(validationSound, transform); 
	}

	/// <summary>
	/// Disables only the Button components, so the character previews stay visible.
	/// </summary>
	void DisableCharacterMenu()
	{
		for (int i = 0; i < characterData.Length; i++)
		{
			characterData[i].button.enabled = false;
		}

		if (playerSelectionCursorAnimator)
		{
			if (!playerSelectionCursorAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				playerSelectionCursorAnimator.Play("Idle");
			}
		}
	}

	void EnableCharacterMenu()
	{
		for (int i = 0; i < characterData.Length; i++)
		{
			characterData[i].button.enabled = true;
		}
		// Focus returns to the character that was confirmed.
		characterData[selectedCharacter].button.Select();
	}

	void EnableSkinMenu()
	{
		currentSelectionState = SelectionState.Skins;

		// Only x changes; y and z keep the panel's current local values.
		skinselectionRef.transform.localPosition = new Vector3(characterData[selectedCharacter].colorChooseHorizontalOffset, skinselectionRef.transform.localPosition.y, skinselectionRef.transform.localPosition.z);

		foreach (SkinButtonInfo button in skinButton)
		{
			button.button.interactable = true;
		}

		skinselectionRef.SetActive(true);
	}

	/// <summary>
	/// Skins can leave the preview showing an unsaved hovered skin, so it is first put back to the
	/// saved one, then the panel closes and the character buttons come back.
	/// </summary>
	void DisableSkinMenu()
	{
		//Update visu
		if (selectedSkin != currentSkin)
		{
			ChangeSkin(selectedSkin, selectedCharacter, currentCharSkinData);
		}

		currentSelectionState = SelectionState.Character;

		foreach (SkinButtonInfo button in skinButton)
		{
			button.button.interactable = false;
		}

		skinselectionRef.SetActive(false);

		selectLabelLocalize.SetTerm(selectLocaTerm);

		EnableCharacterMenu();
	}

	/// <summary>
	/// Handles three cases. An unlocked hovered skin is saved, an affordable one opens a confirm
	/// window showing its cost, and otherwise the coin counter shakes with a sound.
	/// </summary>
	public void SkinSelected(int index)
	{
		if (IsSkinUnlocked(selectedCharacter, currentSkin))
		{
			SelectNewSkin(currentSkin);
		}
		else if(CanUnlockSkin(selectedCharacter, currentSkin))
		{
			// While the window is open, the skin buttons are non-interactable and menuDisable
			// blocks Update's cancel.
			confirmWndComp = InGameConfirmWindow.InstantiateConfirmWindow(confirmationWindowPrefab, menuRef.transform);
			
			if (confirmWndComp)
			{
				BuyableData buyable = GlobalParam.BuyableList.GetBuyable(BuyableList.GetBuyableSkinName(selectedCharacter, currentSkin));

				confirmWndComp.ConfirmAction += ConfirmUnlockSkin;
				confirmWndComp.CancelAction += CancelUnlockSkin;

				confirmWndComp.Init(confirmWindowSkinTitleTerm, confirmWindowSkinDescTerm, null, null, 200);

				confirmWndComp.SetDescriptionLockParameterValue("COINS_COUNT", buyable.cost.ToString());

				foreach (SkinButtonInfo info in skinButton)
				{
					info.button.interactable = false;
				}
				menuDisable = true;
			}
		}
		else
		{
			coinInfoAnimator.Play(coinInfoShakeID);
			MasterAudio.FireCustomEvent(notEnoughtMoneySound, transform);
		}
		
	}

	/// <summary>
	/// Moves the selected image from the old saved skin to the new one and writes the choice into
	/// the save. It then closes the panel, which needs no revert because selectedSkin now equals
	/// currentSkin.
	/// </summary>
	void SelectNewSkin(int newSkinIndex)
	{
		skinButton[selectedSkin].normal.enabled = true;
		skinButton[selectedSkin].selected.enabled = false;

		selectedSkin = newSkinIndex;

		skinButton[selectedSkin].normal.enabled = false;
		skinButton[selectedSkin].selected.enabled = true;

		try
		{
			SaveManager.GetSavedData().savedGameValues.selectedSkin[selectedCharacter] = selectedSkin;
		}
		catch (Exception e)
		{
			MagicDebug.DebugLogError("SkinSelector : " + e);
		}
		
		
		MasterAudio.FireCustomEvent(validationSound, transform);
		DisableSkinMenu();
	}

	/// <summary>
	/// Affordable when cost is at most the available coins. With 50 coins, for example, a 50-coin
	/// skin passes and a 51-coin skin fails.
	/// </summary>
	bool CanUnlockSkin(int characterIndex, int skinIndex)
	{
		BuyableData buyable = GlobalParam.BuyableList.GetBuyable(BuyableList.GetBuyableSkinName(characterIndex, skinIndex));

		if (buyable.cost > SaveManager.GetSavedData().savedGameValues.GetAvalaibleCoinsCount())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The purchase raises coinsSpendCount and marks the buyable unlocked, then refreshes the lock
	/// images and the counter from the save.
	/// </summary>
	void ConfirmUnlockSkin()
	{
		BuyableData buyable = GlobalParam.BuyableList.GetBuyable(BuyableList.GetBuyableSkinName(selectedCharacter, currentSkin));

		SaveManager.GetSavedData().savedGameValues.coinsSpendCount += buyable.cost;
		SaveManager.GetSavedData().BuyableSaveData.SetUnlocked(buyable.UniqueName, true);

		skinButton[currentSkin].locked.enabled = !IsSkinUnlocked(selectedCharacter, currentSkin);
		skinButton[currentSkin].normal.enabled = !skinButton[currentSkin].locked.enabled;

		UpdateCollectibleInfoText();
		// This must run before SelectNewSkin; called after, it would make the skin buttons
		// interactable again once DisableSkinMenu had turned them off.
		ReinitAfterConfirmWindow();

		SelectNewSkin(currentSkin);

		MasterAudio.FireCustomEvent(unlockNewSkinSound, transform);

		SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.AllSkins);
    }

	void CancelUnlockSkin()
	{
		ReinitAfterConfirmWindow();
	}

	/// <summary>
	/// Restores the skin buttons and input, and detaches both handlers from this window so each one
	/// fires at most once for it.
	/// </summary>
	void ReinitAfterConfirmWindow()
	{
		foreach (SkinButtonInfo info in skinButton)
		{
			info.button.interactable = true;
		}

		confirmWndComp.ConfirmAction -= ConfirmUnlockSkin;
		confirmWndComp.CancelAction -= CancelUnlockSkin;

		menuDisable = false;
	}

	/// <summary>
	/// Hover handler: the preview shows the hovered skin even when it is locked. The label switches
	/// to the unlock term and shows the price, or to the select term with the price hidden.
	/// </summary>
	public void SkinChanged(int index)
    {
		if (skinButton[index].animator)
		{
			skinButton[index].animator.Play("Choosed");

		}

		currentSkin = index;
		ChangeSkin(currentSkin, selectedCharacter, currentCharSkinData);

		MasterAudio.FireCustomEvent(switchSkinSound, transform);

		if (IsSkinUnlocked(selectedCharacter, currentSkin))
		{
			selectLabelLocalize.SetTerm(selectLocaTerm);
			skinPriceRef.SetActive(false);
		}
		else
		{
			selectLabelLocalize.SetTerm(unlockLocaTerm);

			BuyableData buyable = GlobalParam.BuyableList.GetBuyable(BuyableList.GetBuyableSkinName(selectedCharacter, currentSkin));
			skinPriceText.text = buyable.cost.ToString();

			skinPriceRef.SetActive(true);
		}
	}

	/// <summary>
	/// Only the animation is reset; currentSkin keeps the last hovered index.
	/// </summary>
	public void UnSelectSkin(int index)
	{
		if (skinButton[index].animator)
		{
			skinButton[index].animator.Play("NotChoosed");
		}
	}

	/// <summary>
	/// Skin 0 is free for every character; other skins are looked up by their buyable name.
	/// </summary>
	bool IsSkinUnlocked(int characterIndex, int skinIndex)
	{
		return (skinIndex == 0 || SaveManager.GetSavedData().buyableSaveData.IsUnlocked(BuyableList.GetBuyableSkinName(characterIndex, skinIndex)));
	}
    
	/// <summary>
	/// Fills each slot's characterPrefab, which ChangeSkin later uses to find the preview.
	/// </summary>
	public void SpawnPrevisualizationCharacters()
    {
        for (int i = 0; i < characterData.Length; i++)
        {
			characterData[i].characterPrefab = SpawnPrevisualisationPlayer(i);
		}
    }

	/// <summary>
	/// Spawns the graphic-only prefab under the slot. If the character has none, it returns an
	/// empty GameObject, so characterPrefab is still set and ChangeSkin finds no animator on it.
	/// </summary>
	public GameObject SpawnPrevisualisationPlayer(int playerIndex, Transform parent = null)
    {
        GameObject graphicPlayerPrefabRef = null;
		GameObject charGO = null;

        GameObject playerPref = PlayerNetSpawner.GetPlayerTypePrefab(playerIndex, 0); 
		SkinData[] skinData = new SkinData[0];
        
		if (playerPref)
		{
			Custom2DController cc = playerPref.GetComponent<Custom2DController>();
			if (cc)
			{
				graphicPlayerPrefabRef = cc.onlyGraphicPrefab;
				skinData = cc.allSkinData;
			}
			
		}

		if (graphicPlayerPrefabRef)
			{
				charGO = GameObject.Instantiate(graphicPlayerPrefabRef, characterData[playerIndex].slotPosition);
				int skinID = SaveManager.GetSavedData().savedGameValues.GetSkinForCharacter(playerIndex);

				// Deferred because ChangeSkin reads characterData[playerIndex].characterPrefab,
				// which is assigned only after this method returns.
				MagicUtility.RunAfter(this, () => {
					ChangeSkin(skinID, playerIndex, skinData);
				}, 0.1f);

				MeshRenderer rendChar = charGO.GetComponent<MeshRenderer>();
				// The renderer stays hidden for the same 0.1 s, so the preview appears once the
				// saved skin has been applied.
				if (rendChar)
				{
					rendChar.enabled = false;
					MagicUtility.RunAfter(this, () => {
						rendChar.enabled = true;
					}, 0.1f);
				}

				charGO.transform.localPosition = Vector3.zero;

				charGO.layer = LayerMask.NameToLayer("Default");

				// Child subtype uses the cartoon offset and scale; both branches push the preview
				// to z -0.5.
				if (PlayerNetSpawner.MyInstance.currentPlayersPrefabs[playerIndex].overridePlayerSubTypeIndex == PlayerSubType.Child)
				{
					charGO.transform.localPosition = new Vector3(characterData[playerIndex].cartoonBaseOffset.x, characterData[playerIndex].cartoonBaseOffset.y, -0.5f);
					charGO.transform.localScale = new Vector3(characterData[playerIndex].cartoonScaleFactor, characterData[playerIndex].cartoonScaleFactor, characterData[playerIndex].cartoonScaleFactor);
				}
				else
				{
					charGO.transform.localPosition = new Vector3(0f, 0f, -0.5f);
					charGO.transform.localScale = new Vector3(characterData[playerIndex].normalScaleFactor, characterData[playerIndex].normalScaleFactor, characterData[playerIndex].normalScaleFactor);
				}
			}
			else
			{
				charGO = new GameObject();
			}
		return charGO;
    }

    /// <summary>
    /// A null skin list does nothing, and ids outside the list are ignored. The new animation
    /// system swaps the material from LoadedSkins, and otherwise the Spine skeleton skin is set by
    /// name.
    /// </summary>
    public void ChangeSkin(int id, int characterIndex, SkinData[] skindata)
    {
		if(skindata == null)
		{
			return;
		}

		if (GlobalGameParam.singleton.newAnimSystem)
		{
			CustomAnimator cAnimator = characterData[characterIndex].characterPrefab.GetComponent<CustomAnimator>();
			if (cAnimator && id >= 0 && id < skindata.Length)
			{
				Material tmpMat = LoadedSkins.GetSkin(skindata[id], false);
				if (tmpMat)
				{
					cAnimator.MeshRenderer.material = tmpMat;
				}
			}
		}
		else
		{
			try
			{
				SkeletonAnimator spineScript = characterData[characterIndex].characterPrefab.GetComponent<SkeletonAnimator>();
				if (spineScript != null)
				{
					if (spineScript.skeleton != null && id >= 0 && id < skindata.Length)
					{
						spineScript.skeleton.SetSkin(skindata[id].Name);
					}
				}
			}
			catch (Exception e)
			{
				// Spine errors are logged so a bad skin name leaves the previous look instead of
				// stopping the menu.
				MagicDebug.DebugLogError(e.Message);
			}
		}

	}
	
	/// <summary>
	/// Shows the available coin count from the save; called at Init, after purchases and after the
	/// debug cheat.
	/// </summary>
	public void UpdateCollectibleInfoText()
	{
		coinCollectibleText.text = SaveManager.GetSavedData().savedGameValues.GetAvalaibleCoinsCount().ToString();
	}
}
