/*
 * Turns a target object on or off, or sets whether its Button can be clicked, based on one global
 * setting or on whether this is a debug or editor build. It runs on Start and on every enable. On
 * a match the target gets stateIfSettingsMatch; on a mismatch it gets the opposite only when
 * invertIfSettingDontMatch is set, and is otherwise left as it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleWithSettings : MonoBehaviour
{
	public enum ToggleCheck
	{
		Demo,
		Pvp,
		Online,
		Debug
	}

	public GameObject target;

	[Space]
	public ToggleCheck settingsToTest;

	public bool wantedState;

	[Space]
	public bool stateIfSettingsMatch;

	public bool invertIfSettingDontMatch;

	private void Start()
	{
		ProcessTogle();
	}

	private void OnEnable()
	{
		ProcessTogle();
	}

	private void ProcessTogle()
	{
		if (target == null)
		{
			return;
		}
		switch (settingsToTest)
		{
		case ToggleCheck.Demo:
			if (wantedState == GlobalParam.GlobalSettingsInfo.demoMode)
			{
				target.SetActive(stateIfSettingsMatch);
			}
			else if (invertIfSettingDontMatch)
			{
				target.SetActive(!stateIfSettingsMatch);
			}
			break;
		case ToggleCheck.Pvp:
			if (wantedState == GlobalParam.GlobalSettingsInfo.pvpEnabled)
			{
				target.SetActive(stateIfSettingsMatch);
			}
			else if (invertIfSettingDontMatch)
			{
				target.SetActive(!stateIfSettingsMatch);
			}
			break;
		case ToggleCheck.Online:
			if (wantedState == GlobalParam.GlobalSettingsInfo.onlineEnabled)
			{
				// On a match, a Button on the target is disabled for clicks rather than hidden;
				// the mismatch branch always uses SetActive.
				Button onlineButton = target.GetComponent<Button>();
				if (onlineButton != null)
				{
					onlineButton.interactable = stateIfSettingsMatch;
				}
				else
				{
					target.SetActive(stateIfSettingsMatch);
				}
			}
			else if (invertIfSettingDontMatch)
			{
				target.SetActive(!stateIfSettingsMatch);
			}
			break;
		case ToggleCheck.Debug:
			// wantedState plays no part here; only the build type is checked.
			if (Debug.isDebugBuild || Application.isEditor)
			{
				Button debugButton = target.GetComponent<Button>();
				if (debugButton != null)
				{
					debugButton.interactable = stateIfSettingsMatch;
				}
				else
				{
					target.SetActive(stateIfSettingsMatch);
				}
			}
			else if (invertIfSettingDontMatch)
			{
				target.SetActive(!stateIfSettingsMatch);
			}
			break;
		}
	}
}
