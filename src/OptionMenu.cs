/*
 * Base class for option pages: OnEnable and ApplyAllChanges are empty virtual hooks for
 * subclasses. SelectFirstObject waits 0.015 seconds, then selects the first non-null, active entry
 * of focusOnEnable. OnChangeToggle plays a sound only for interactable toggles.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionMenu : MonoBehaviour
{
	public GameObject[] focusOnEnable;

	public virtual void OnEnable()
	{
	}

	public void SelectFirstObject()
	{
		MagicUtility.RunAfter(this, delegate
		{
			EffectiveSelectFirstObject();
		}, 0.015f, true);
	}

	public void OnChangeToggle(Toggle toggle)
	{
		if (toggle.IsInteractable())
		{
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateLightSoundEvent);
		}
	}

	private void EffectiveSelectFirstObject()
	{
		if (focusOnEnable != null && !EventSystem.current.alreadySelecting)
		{
			// Clearing the selection first makes the selection change again even when the same
			// object is chosen; if no entry qualifies, nothing stays selected.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(focusOnEnable.Where((GameObject toFocus) => toFocus != null && toFocus.activeInHierarchy).FirstOrDefault(), new BaseEventData(EventSystem.current));
		}
	}

	public virtual void ApplyAllChanges()
	{
	}
}
