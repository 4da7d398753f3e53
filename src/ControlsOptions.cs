/*
 * Options page for the vibration setting: on enable the toggle shows the saved value, and
 * ApplyAllChanges writes the toggle back into the saved options when they exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsOptions : OptionMenu
{
	public Toggle vibrationToggle;

	public override void OnEnable()
	{
		base.OnEnable();
		if (vibrationToggle)
		{
			vibrationToggle.isOn = SaveManager.GetSavedData().optionsGameValues.vibration;
		}
	}

	public override void ApplyAllChanges()
	{
		if (SaveManager.GetSavedData().optionsGameValues != null)
		{
			SaveManager.GetSavedData().optionsGameValues.vibration = vibrationToggle.isOn;
		}
	}
}
