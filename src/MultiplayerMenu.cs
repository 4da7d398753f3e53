/*
 * Menu with one button per player for deactivating joined controllers. Update enables a button
 * only for an activated, spawned, non-AI hardware slot other than index 0. ButtonDone frees the
 * chosen slot, refreshes the buttons and moves selection to the first button that is still
 * interactable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MultiplayerMenu : MonoBehaviour
{
	public Button[] playersButton;

	private List<int> indexToActivate;

	public void Update()
	{
		// Each hardware index is used directly as a button index, so playersButton needs an entry
		// for every index that appears.
		foreach (HardwareControllerAndInfo item in PlayerNetSpawner.hardwareController)
		{
			if (item.activated && item.spawnedPlayer != null && item.index != 0 && !item.isAI)
			{
				playersButton[item.index].interactable = true;
			}
			else
			{
				playersButton[item.index].interactable = false;
			}
		}
	}

	public void ButtonDone(int index)
	{
		// Nothing happens when one or no hardware slot is active.
		if (PlayerNetSpawner.ActiveHardwareCount <= 1)
		{
			return;
		}
		if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvpSpawning())
		{
			PlayerUI.GetPlayerUI().SetPlayerNotPreChoosed(index, index);
		}
		else
		{
			PlayerUI.GetPlayerUI().SetPlayerNotPreChoosed(PlayerNetSpawner.hardwareController[index].playerprefabIndex, index);
		}
		PlayerNetSpawner.DesactivateHardware(index);
		// Called directly so the freed slot's button is disabled before a new selection is chosen.
		Update();
		EventSystem.current.SetSelectedGameObject(null);
		Button button = playersButton.Where((Button ButtonDone) => ButtonDone.interactable).FirstOrDefault();
		if (button != null)
		{
			EventSystem.current.SetSelectedGameObject(button.gameObject);
		}
	}
}
