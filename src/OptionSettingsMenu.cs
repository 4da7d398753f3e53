using UnityEngine;
using UnityEngine.UI;
using Magic.Helpers;

public class OptionSettingsMenu : OptionGlobalSubMenu
{
	private OptionMenu[] optionsMenu;

	[Header("Exception")]
	public GameObject[] objectToDisableOnPlatform;

	public RuntimePlatform[] platforms;

	public Selectable alternativeFirstSelectedItem;

	private void Awake()
	{
		optionsMenu = GetComponentsInChildren<OptionMenu>();
		DisableObjectDependingOnPlatform();
	}

	private void OnEnable()
	{
		DisableObjectDependingOnPlatform();
	}

	private void DisableObjectDependingOnPlatform()
	{
		// On the listed platforms these entries are hidden and navigation starts at the other item
		// instead, since the default first item may be hidden.
		if (MagicLinq.ContainsCustom(platforms, Application.platform))
		{
			GameObject[] array = objectToDisableOnPlatform;
			foreach (GameObject gameObject in array)
			{
				gameObject.SetActive(false);
			}
			firstSelectedItem = alternativeFirstSelectedItem;
			return;
		}
		GameObject[] array2 = objectToDisableOnPlatform;
		foreach (GameObject gameObject2 in array2)
		{
			gameObject2.SetActive(true);
		}
	}

	public override void ApplyModification()
	{
		OptionMenu[] array = optionsMenu;
		foreach (OptionMenu optionMenu in array)
		{
			// Options hidden for this platform are neither applied nor saved.
			if (optionMenu.gameObject.activeInHierarchy)
			{
				optionMenu.ApplyAllChanges();
			}
		}
		SaveManager.SaveNormalSave();
	}

	public override void ReinitModification()
	{
		OptionMenu[] array = optionsMenu;
		foreach (OptionMenu optionMenu in array)
		{
			if (optionMenu.gameObject.activeSelf)
			{
				optionMenu.OnEnable();
			}
		}
	}
}
