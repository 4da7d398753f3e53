/*
 * Base behaviour for an options sub-menu. Subclasses override ApplyModification and
 * ReinitModification to commit or revert their settings, and they clear canCancel while a modal
 * step is open. While inSubMenu is set, Update watches the EventSystem selection and plays the
 * MasterAudio switch sound each time it moves, but not for the first selection after entering.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class OptionGlobalSubMenu : MonoBehaviour
{
	public Selectable firstSelectedItem;

	public bool needConfirmation;

	protected bool canCancel = true;

	protected GameObject lastSelectedButton;

	public bool inSubMenu;

	public bool CanCancel
	{
		get
		{
			return canCancel;
		}
	}

	public virtual void ApplyModification()
	{
	}

	public virtual void ReinitModification()
	{
	}

	public virtual bool NeedConfirmationToApply()
	{
		return needConfirmation;
	}

	public virtual void SelectFirstItem()
	{
		// The Unity bool test also rejects a destroyed Selectable, not just a null reference.
		if (firstSelectedItem && firstSelectedItem.IsInteractable())
		{
			EventSystem.current.SetSelectedGameObject(firstSelectedItem.gameObject);
			// Calling OnSelect directly shows the selected visuals even though no pointer or
			// navigation event occurred.
			firstSelectedItem.OnSelect(null);
		}
	}

	public void OnSelectSubMenu()
	{
		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchLightSoundEvent);
	}

	public void OnValidate()
	{
		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateLightSoundEvent);
	}

	public void OnCancel()
	{
		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelLightSoundEvent);
	}

	public void Update()
	{
		if (inSubMenu)
		{
			if (lastSelectedButton != EventSystem.current.currentSelectedGameObject)
			{
				// A null value means the menu has just been entered, so that first selection stays
				// silent.
				if (lastSelectedButton != null)
				{
					MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchLightSoundEvent);
				}
				lastSelectedButton = EventSystem.current.currentSelectedGameObject;
			}
		}
		else
		{
			// Clearing it here keeps the first selection silent on every re-entry.
			lastSelectedButton = null;
		}
	}
}
