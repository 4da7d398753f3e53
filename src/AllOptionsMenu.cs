/*
 * Options screen that, when shown, selects the first active object from firstSelectedObjets and
 * adds its cancel handler to the player UI's cancel override, then removes that handler when
 * hidden. Update records each frame whether the control mapper is open, so a cancel press that
 * closes the mapper does not also leave this menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AllOptionsMenu : MonoBehaviour
{
	public GameObject[] firstSelectedObjets;

	private bool lastFrameControllerMapperOpen;

	private void OnEnable()
	{
		GameObject firstActiveObject = firstSelectedObjets.Where((GameObject go) => go.activeSelf).FirstOrDefault();
		if (firstActiveObject)
		{
			// Clearing the selection first makes the next call register as a new selection even if
			// the object was already selected.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(firstActiveObject);
		}
		PlayerUI playerUI = PlayerUI.GetPlayerUI();
		playerUI.OverrideOnCancelInMenu = (System.Action)System.Delegate.Combine(playerUI.OverrideOnCancelInMenu, new System.Action(CancelButtonPressed));
	}

	private void OnDisable()
	{
		PlayerUI playerUI = PlayerUI.GetPlayerUI();
		// Remove works with a fresh delegate because delegates compare equal by target and method,
		// so this takes out the one added in OnEnable.
		playerUI.OverrideOnCancelInMenu = (System.Action)System.Delegate.Remove(playerUI.OverrideOnCancelInMenu, new System.Action(CancelButtonPressed));
	}

	public void Update()
	{
		// CancelButtonPressed also checks this flag, so a cancel is ignored if the mapper was open
		// when Update last ran, even if it now reports closed.
		lastFrameControllerMapperOpen = PlayerUI.GetPlayerUI().controlMapper != null && PlayerUI.GetPlayerUI().controlMapper.isOpen;
	}

	public void CancelButtonPressed()
	{
		if ((PlayerUI.GetPlayerUI().controlMapper == null || !PlayerUI.GetPlayerUI().controlMapper.isOpen) && !lastFrameControllerMapperOpen)
		{
			// Outside a game map, cancel returns to the previous menu and resumes; in game it goes
			// back to the pause menu, which keeps the game paused.
			if (CustomSceneManager.currentMapType != CustomSceneManager.MapType.GameMap)
			{
				PlayerUI.GetPlayerUI().menuManager.ShowLastMenu();
				PauseManager.ResumeGame(true);
			}
			else
			{
				PlayerUI.GetPlayerUI().menuManager.ShowMenu(PlayerUI.GetPlayerUI().pauseMenu);
			}
		}
	}
}
