/*
 * Controls options page. Start spawns the input-info prefab for the running platform, and OnEnable
 * shows the multiplayer section only in game mode 0 on a game map. When that section is hidden,
 * the confirm button is hidden on selection, and any modification shows it again.
 */
using System;
using UnityEngine;
using Magic.Helpers;

public class OptionControlsMenu : OptionGlobalSubMenu
{
	[Serializable]
	public class InputInfoForPlatform
	{
		public RuntimePlatform platform;

		public GameObject inputInfoPrefab;

		public float yOffset;
	}

	public GameObject inputInfoContainer;

	public InputInfoForPlatform[] inputInfoByPlatforms;

	public GameObject multiplayerMenuContainer;

	public GameObject confirmInfoButton;

	public void Start()
	{
		// Every entry whose platform matches spawns its prefab, each at its own vertical offset.
		foreach (InputInfoForPlatform inputInfoForPlatform in inputInfoByPlatforms)
		{
			if (Application.platform == inputInfoForPlatform.platform)
			{
				GameObject inputInfo = UnityEngine.Object.Instantiate(inputInfoForPlatform.inputInfoPrefab, inputInfoContainer.transform);
				inputInfo.transform.localPosition = new Vector3(0f, inputInfoForPlatform.yOffset, 0f);
			}
		}
	}

	public override void SelectFirstItem()
	{
		base.SelectFirstItem();
		if (!multiplayerMenuContainer.GetActive())
		{
			confirmInfoButton.SetActive(false);
		}
	}

	public override void ApplyModification()
	{
		confirmInfoButton.SetActive(true);
	}

	public void OnEnable()
	{
		// Any game mode other than 0, or any map type other than GameMap, hides the multiplayer
		// section.
		if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() != 0 || CustomSceneManager.currentMapType != CustomSceneManager.MapType.GameMap)
		{
			multiplayerMenuContainer.SetActive(false);
		}
		else
		{
			multiplayerMenuContainer.SetActive(true);
		}
	}
}
