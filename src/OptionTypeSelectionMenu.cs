/*
 * Drives an options screen made of a list of buttons, where each button previews a settings panel
 * and can be entered to edit it. Moving the selection over a button shows that button's panel
 * dimmed. Validating makes the panel fully interactive and locks the button list. The cancel input
 * steps back out one level: from a panel to the list, or from the list to the previous menu or the
 * pause menu. Panels that need confirmation open a confirm window whose callbacks apply or revert
 * the changes. The flags inSubMenu and waitConfirmation track which level currently has the cancel
 * input.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class OptionTypeSelectionMenu : MonoBehaviour
{
	/// <summary>
	/// Pairs one list button with its settings panel, its highlight visuals and optional
	/// per-platform replacement panels.
	/// </summary>
	[Serializable]
	public class OptionSubMenu
	{
		public string name;

		public Button associatedButton;

		public GameObject associatedButtonVisual;

		public GameObject subMenu;

		public SelectHighlightElementUI selectHighlightCmpt;

		public SubMenuException[] exception;

		public bool disableOnPCOnline;

		private GameObject realSubMenu;

		public CanvasGroup subMenuCanvasGroup { get; set; }

		public OptionGlobalSubMenu subMenuComponent { get; set; }

		public GameObject SubMenu
		{
			get
			{
				// The resolved panel is cached after the first read. If both the matching
				// exception and subMenu are null, the lookup runs again on every read.
				if (realSubMenu == null)
				{
					// Takes the first exception whose platform equals the running platform, so a
					// matching entry replaces the default panel.
					SubMenuException subMenuException = exception.Where((SubMenuException e) => e.plateformException == Application.platform).FirstOrDefault();
					if (subMenuException != null)
					{
						realSubMenu = subMenuException.subMenu;
					}
					else
					{
						realSubMenu = subMenu;
					}
				}
				return realSubMenu;
			}
		}
	}

	[Serializable]
	public class SubMenuException
	{
		public RuntimePlatform plateformException;

		public GameObject subMenu;
	}

	public OptionSubMenu[] subMenuList;

	/// <summary>
	/// Alpha used for a panel that is only being previewed or has just been left; entering a panel
	/// raises it to 1.
	/// </summary>
	public float subMenuAlphaValue = 0.5f;

	/// <summary>
	/// Index into subMenuList, so the default of 1 selects the second entry when the menu opens.
	/// </summary>
	public int firstSubMenuSelected = 1;

	[Header("Background")]
	public Image backgroundImage;

    public Color pauseBackgroundColor;
    public Color mainMenuBackgroundColor;

    [Header("Confirmation Window")]
	public GameObject confirmationWindowPrefab;

	public Transform confirmWidowParent;

	public string confirmWindowSettingsTitleTerm;

	public string confirmWindowSettingsDescTerm;

	private OptionSubMenu currentSelectedSubMenu;

	private CanvasGroup canvasGroup;

	/// <summary>
	/// True while focus is inside a panel; blocks preview switching and changes what cancel does.
	/// </summary>
	private bool inSubMenu;

	/// <summary>
	/// True while a confirm window is open, so cancel input is ignored until one of its callbacks
	/// runs.
	/// </summary>
	private bool waitConfirmation;

	private InGameConfirmWindow confirmWndComp;

	private void Awake()
	{
		// The panel is resolved through SubMenu so the platform exception applies. Entries without
		// a panel keep null cached components.
		foreach (OptionSubMenu optionSubMenu in subMenuList)
		{
			if (optionSubMenu.SubMenu)
			{
				optionSubMenu.subMenuCanvasGroup = optionSubMenu.SubMenu.GetComponent<CanvasGroup>();
				optionSubMenu.subMenuComponent = optionSubMenu.SubMenu.GetComponent<OptionGlobalSubMenu>();
			}
		}
		canvasGroup = GetComponent<CanvasGroup>();
	}
    

	private void OnEnable()
	{
        foreach (OptionSubMenu option in subMenuList)
        {
            // Hides flagged buttons only when playing online on Windows; every other button is
            // re-shown on each enable.
            if (option.disableOnPCOnline && PlayerNetSpawner.isOnline && (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer))
                option.associatedButton.gameObject.SetActive(false);
            else
                option.associatedButton.gameObject.SetActive(true);

        }

        EventSystem.current.SetSelectedGameObject(subMenuList[firstSubMenuSelected].associatedButton.gameObject);
		// OnSelect(null) makes the button show its selected state immediately.
		// OnSubMenuSelected(true) then shows its panel without the switch sound.
		subMenuList[firstSubMenuSelected].associatedButton.OnSelect(null);
		OnSubMenuSelected(true);
		PlayerUI pUI = PlayerUI.GetPlayerUI();
		// Chains onto the shared cancel override. OnDisable removes it, and the removal matches
		// because delegate equality compares target and method.
		pUI.OverrideOnCancelInMenu = (Action)Delegate.Combine(pUI.OverrideOnCancelInMenu, new Action(CancelButtonPressed));
        if (CustomSceneManager.currentMapType == CustomSceneManager.MapType.MainMenu)
        {
            backgroundImage.color = mainMenuBackgroundColor;
        }
        else
        {
            backgroundImage.color = pauseBackgroundColor;
        }
    }
    

	private void OnDisable()
	{
		PlayerUI pUI = PlayerUI.GetPlayerUI();
		pUI.OverrideOnCancelInMenu = (Action)Delegate.Remove(pUI.OverrideOnCancelInMenu, new Action(CancelButtonPressed));
	}

	public void CancelButtonPressed()
	{
		if (waitConfirmation)
		{
			return;
		}
		if (inSubMenu)
		{
			// A panel can refuse cancel entirely, leaving focus inside it.
			if (currentSelectedSubMenu.subMenuComponent && !currentSelectedSubMenu.subMenuComponent.CanCancel)
			{
				return;
			}
			// Without a component, or when no confirmation is needed, changes are applied at once
			// and focus returns to the owning button.
			if (currentSelectedSubMenu.subMenuComponent == null || currentSelectedSubMenu.subMenuComponent && !currentSelectedSubMenu.subMenuComponent.NeedConfirmationToApply())
			{
				if (currentSelectedSubMenu.subMenuComponent)
				{
					currentSelectedSubMenu.subMenuComponent.ApplyModification();
				}
				currentSelectedSubMenu.subMenuCanvasGroup.alpha = subMenuAlphaValue;
				currentSelectedSubMenu.subMenuCanvasGroup.interactable = false;
				EnableSelectHighlight(true);
				// Clearing first makes the reselect go through even if the same button is still
				// recorded as selected.
				EventSystem.current.SetSelectedGameObject(null);
				EventSystem.current.SetSelectedGameObject(currentSelectedSubMenu.associatedButton.gameObject);
				currentSelectedSubMenu.associatedButton.OnSelect(null);
				if (canvasGroup)
				{
					canvasGroup.interactable = true;
				}
				if (currentSelectedSubMenu != null && currentSelectedSubMenu.subMenuComponent != null)
				{
					currentSelectedSubMenu.subMenuComponent.inSubMenu = false;
				}
				inSubMenu = false;
			}
			else if (currentSelectedSubMenu.subMenuComponent && currentSelectedSubMenu.subMenuComponent.NeedConfirmationToApply())
			{
				currentSelectedSubMenu.subMenuCanvasGroup.alpha = subMenuAlphaValue;
				currentSelectedSubMenu.subMenuCanvasGroup.interactable = false;
				// The panel is dimmed and locked before the window opens. ConfirmChangeSettings or
				// CancelChangeSettings later finishes the return to the list.
				confirmWndComp = InGameConfirmWindow.InstantiateConfirmWindow(confirmationWindowPrefab, confirmWidowParent);
				if (confirmWndComp)
				{
					InGameConfirmWindow inGameConfirmWindow = confirmWndComp;
					inGameConfirmWindow.ConfirmAction = (Action)Delegate.Combine(inGameConfirmWindow.ConfirmAction, new Action(ConfirmChangeSettings));
					InGameConfirmWindow inGameConfirmWindow2 = confirmWndComp;
					inGameConfirmWindow2.CancelAction = (Action)Delegate.Combine(inGameConfirmWindow2.CancelAction, new Action(CancelChangeSettings));
					confirmWndComp.Init(confirmWindowSettingsTitleTerm, confirmWindowSettingsDescTerm, null, null, 215);
					waitConfirmation = true;
				}
			}
			// The cancel sound plays both on a direct exit and when the confirm window opens.
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelLightSoundEvent);
		}
		else
        {
            // From the list level, the main menu goes back to the previously shown menu. In game,
            // it returns to the pause menu and re-shows the pause overlays.
            if (CustomSceneManager.currentMapType == CustomSceneManager.MapType.MainMenu)
            {
                PlayerUI.GetPlayerUI().menuManager.ShowLastMenu();
                PauseManager.ResumeGame(true);
            }
            else
            {
                PlayerUI.GetPlayerUI().menuManager.ShowMenu(PlayerUI.GetPlayerUI().pauseMenu);
                if (PlayerUI.GetPlayerUI().inputInfoMenu)
                    PlayerUI.GetPlayerUI().inputInfoMenu.SetActive(true);
                
                PlayerUI.GetPlayerUI().playerHelp.SetActive(true);
                // Collectible info is shown only in Adventure mode, but it is refreshed in every
                // mode.
                if (GlobalGameplayManager.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure)
                {
                    PlayerUI.GetPlayerUI().pauseCollectibleInfo.SetActive(true);
                }
                PlayerUI.GetPlayerUI().UpdatePauseCollectibleInfo();
            }
            MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelLightSoundEvent);
		}
	}

	private void ConfirmChangeSettings()
	{
		// Confirm-window callback: keeps the edited settings before leaving the panel.
		currentSelectedSubMenu.subMenuComponent.ApplyModification();
		EffectiveBackToSubMenuSelection();
	}

	private void CancelChangeSettings()
	{
		// Confirm-window callback: reverts the panel's edits before leaving it.
		currentSelectedSubMenu.subMenuComponent.ReinitModification();
		EffectiveBackToSubMenuSelection();
	}

	private void EffectiveBackToSubMenuSelection()
	{
		// Unsubscribes both callbacks so a later confirm window does not invoke them again. It
		// then restores list focus as the direct cancel path does.
		InGameConfirmWindow inGameConfirmWindow = confirmWndComp;
		inGameConfirmWindow.ConfirmAction = (Action)Delegate.Remove(inGameConfirmWindow.ConfirmAction, new Action(ConfirmChangeSettings));
		InGameConfirmWindow inGameConfirmWindow2 = confirmWndComp;
		inGameConfirmWindow2.CancelAction = (Action)Delegate.Remove(inGameConfirmWindow2.CancelAction, new Action(CancelChangeSettings));
		EnableSelectHighlight(true);
		EventSystem.current.SetSelectedGameObject(currentSelectedSubMenu.associatedButton.gameObject);
		currentSelectedSubMenu.associatedButton.OnSelect(null);
		if (canvasGroup)
		{
			canvasGroup.interactable = true;
		}
		if (currentSelectedSubMenu != null && currentSelectedSubMenu.subMenuComponent != null)
		{
			currentSelectedSubMenu.subMenuComponent.inSubMenu = false;
		}
		inSubMenu = false;
		// Cleared last, so cancel input is handled again only after the state has been restored.
		waitConfirmation = false;
	}

	public void OnSubMenuSelected(bool firstSel = false)
	{
		// Selection changes inside a panel must not swap the previewed panel.
		if (inSubMenu)
		{
			return;
		}
		OptionSubMenu optionSubMenu = GetOptionSubMenu(EventSystem.current.currentSelectedGameObject);
		if (optionSubMenu == null)
		{
			return;
		}
		if (currentSelectedSubMenu != null)
		{
			// The previous panel and button visual are hidden first. Reselecting the same entry
			// therefore just turns them back on.
			currentSelectedSubMenu.SubMenu.SetActive(false);
			currentSelectedSubMenu.associatedButtonVisual.SetActive(false);
		}
		optionSubMenu.SubMenu.SetActive(true);
		optionSubMenu.subMenuCanvasGroup.alpha = subMenuAlphaValue;
		optionSubMenu.associatedButtonVisual.SetActive(true);
		currentSelectedSubMenu = optionSubMenu;
		if (!firstSel)
		{
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchLightSoundEvent);
		}
	}

	public void OnSubMenuValidated()
	{
		// Acts on whichever list button is selected; if none matches, nothing happens.
		OptionSubMenu optionSubMenu = GetOptionSubMenu(EventSystem.current.currentSelectedGameObject);
		if (optionSubMenu == null)
		{
			return;
		}
		optionSubMenu.subMenuCanvasGroup.alpha = 1f;
		optionSubMenu.subMenuCanvasGroup.interactable = true;
		if (canvasGroup)
		{
			// Locking the list keeps navigation inside the entered panel.
			canvasGroup.interactable = false;
		}
		if (optionSubMenu.subMenuComponent)
		{
			optionSubMenu.subMenuComponent.SelectFirstItem();
			optionSubMenu.subMenuComponent.inSubMenu = true;
		}
		EnableSelectHighlight(false);
		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateLightSoundEvent);
		inSubMenu = true;
	}

	private OptionSubMenu GetOptionSubMenu(GameObject searchGameObject)
	{
		// Returns null when no entry's button is the given object.
		return subMenuList.FirstOrDefault((OptionSubMenu sub) => sub.associatedButton.gameObject == searchGameObject);
	}

	private void Update()
	{
	}

	private void EnableSelectHighlight(bool enabled)
	{
		// Toggles every entry's highlight; it is turned off while inside a panel and back on when
		// leaving.
		foreach (OptionSubMenu optionSubMenu in subMenuList)
		{
			if (optionSubMenu.selectHighlightCmpt)
			{
				optionSubMenu.selectHighlightCmpt.enabled = enabled;
			}
		}
	}
}
