/*
 * Settings page that groups its child OptionMenu components. Awake caches them; ApplyModification
 * commits every active one and writes the normal save, and ReinitModification re-runs their
 * OnEnable to reload values. On the listed platforms the listed objects are hidden and focus
 * starts on the alternative item.
 */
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
		if (MagicLinq.ContainsCustom(platforms, Application.platform))
		{
			foreach (GameObject platformObject in objectToDisableOnPlatform)
			{
				platformObject.SetActive(false);
			}
			// The swap happens only on the listed platforms; on other platforms firstSelectedItem
			// keeps its current value.
			firstSelectedItem = alternativeFirstSelectedItem;
			return;
		}
		foreach (GameObject platformObject in objectToDisableOnPlatform)
		{
			platformObject.SetActive(true);
		}
	}

	public override void ApplyModification()
	{
		foreach (OptionMenu optionMenu in optionsMenu)
		{
			// Applies only menus visible in the hierarchy, while ReinitModification checks just
			// each menu's own active flag.
			if (optionMenu.gameObject.activeInHierarchy)
			{
				optionMenu.ApplyAllChanges();
			}
		}
		SaveManager.SaveNormalSave();
	}

	public override void ReinitModification()
	{
		foreach (OptionMenu optionMenu in optionsMenu)
		{
			if (optionMenu.gameObject.activeSelf)
			{
				optionMenu.OnEnable();
			}
		}
	}
}
