/*
 * Opens the player UI's option menu through its menuManager when Open is called.
 */
using UnityEngine;

public class OpenOptionMenu : MonoBehaviour
{
	public void Open()
	{
		PlayerUI playerUI = PlayerUI.GetPlayerUI();
		playerUI.menuManager.ShowMenu(playerUI.optionMenu);
	}
}
