/*
 * Keeps one menu GameObject shown at a time and keeps the EventSystem selection inside it.
 * ShowMenu records the previous menu for ShowLastMenu, hides the current one along with the
 * filter's art settings, activates the new one and picks a button. Each frame, Update restores the
 * last valid selection when the current one is lost or inactive.
 */
using System.Linq;

using Magic.Helpers;
using Magic.Visual;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
	#region vars

	public GameObject currentMenu;

	public DirectArtSetting menuFilter;

	GameObject lastSelected;
	GameObject lastMenu;

	#endregion

	#region methods

	public void ShowMenu(GameObject menu)
	{
		if (currentMenu != menu)
		{
			// Re-showing the current menu leaves lastMenu untouched, so ShowLastMenu still goes
			// back one step.
			lastMenu = currentMenu;
		}
		HideCurrentMenu();
		menu.SetActive(true);
		currentMenu = menu;
		if (menuFilter)
		{
			menuFilter.enabled = true;
		}
		SelectButton();
	}

	public void ShowLastMenu()
	{
		ShowMenu(lastMenu);
	}

	public void Update()
	{
		if (!EventSystem.current)
		{
			return;
		}

		if (currentMenu == null)
		{
			lastSelected = null;
			return;
		}

		GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
		if (currentSelected == null || !currentSelected.activeSelf || !currentSelected.activeInHierarchy)
		{
			SelectButton(lastSelected);
		}
		else
		{
			lastSelected = currentSelected;
		}

	}

	public void HideCurrentMenu()
	{
		if (currentMenu == null)
		{
			return;
		}

		if (menuFilter)
		{
			foreach (ArtSetting a in menuFilter.directArtSetting)
			{
				SingletonMagic<ArtSettingManager>.singleton.RemoveEffectOfArtSetting(a);
			}
			menuFilter.enabled = false;
		}

		currentMenu.SetActive(false);
		currentMenu = null;
		lastSelected = null;
		EventSystem.current.SetSelectedGameObject(null);
	}

	void SelectButton(GameObject button = null)
	{
		if (currentMenu == null)
		{
			return;
		}

		// Without a usable button, it keeps the EventSystem selection if that is a Selectable
		// inside the current menu, else falls back to the first Selectable under the menu.
		if (button == null || !button.activeSelf || !button.activeInHierarchy)
		{
			Selectable[] allButton = currentMenu.GetComponentsInChildren<Selectable>();
			Selectable firstButton = allButton.FirstOrDefault();
			Selectable eventSystemSelect = EventSystem.current.currentSelectedGameObject ? EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() : null;

			if (eventSystemSelect == null || !allButton.ContainsCustom(eventSystemSelect))
			{
				button = firstButton != null ? firstButton.gameObject : null;
			}
		}

		if (button != null)
		{
			// Clearing first forces a fresh select even when the same object is chosen again,
			// since EventSystem ignores setting the object that is already selected.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(button);
		}
	}
	#endregion
}
