/*
 * Shows the permanent Adventure bonuses for three types: life, power and attack. Each type's
 * earned bonus icons are colored and its collected quarter pieces are shown. On enable, it selects
 * the first active entry, hooks the cancel input to return to the pause menu, and refreshes the
 * unlock state from the global bonus data. The three selection handlers move a selector and swap
 * the localized title and description.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using I2.Loc;
using Magic.Helpers;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class PermanentAdventureBonusesMenu : MonoBehaviour
{
	[Serializable]
	public class PerBonusData
	{
		public Transform selectorPos;

		public GameObject[] allEffectiveBonuses;

		public GameObject[] allQuarters;

		public Color unlockedColor = Color.red;
	}

	[Header("Links - General")]
	public GameObject[] firstSelectedObjets;

	public GameObject selector;

	public Localize title;

	public Localize desc;

	[Header("Link - Bonuses")]
	public PerBonusData lifeBonus;

	public PerBonusData powerBonus;

	public PerBonusData attackBonus;

	[Header("Texts")]
	[I2Term]
	public string lifeBonusTitleTerm;

	[I2Term]
	public string lifeBonusDescTerm;

	[I2Term]
	public string powerBonusTitleTerm;

	[I2Term]
	public string powerBonusDescTerm;

	[I2Term]
	public string attackBonusTitleTerm;

	[I2Term]
	public string attackBonusDescTerm;

	[Header("Lock/Unlock")]
	public Color lockedBonusColor = Color.grey;

	private void OnEnable()
	{
		// Picks the first entry whose own active flag is set; if none is active, the selection is
		// left unchanged.
		GameObject firstActive = firstSelectedObjets.Where((GameObject go) => go.activeSelf).FirstOrDefault();
		if (firstActive)
		{
			// Clearing first makes the reselect go through when the same object is already
			// selected.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(firstActive);
		}
		PlayerUI pUI = PlayerUI.GetPlayerUI();
		pUI.OverrideOnCancelInMenu = (Action)Delegate.Combine(pUI.OverrideOnCancelInMenu, new Action(CancelButtonPressed));
		RefreshAllGetBonuses();
	}

	private void OnDisable()
	{
		PlayerUI pUI = PlayerUI.GetPlayerUI();
		pUI.OverrideOnCancelInMenu = (Action)Delegate.Remove(pUI.OverrideOnCancelInMenu, new Action(CancelButtonPressed));
	}

	public void CancelButtonPressed()
	{
		// Cancel always returns to the pause menu from here.
		PlayerUI.GetPlayerUI().menuManager.ShowMenu(PlayerUI.GetPlayerUI().pauseMenu);
	}

	public void OnSelectLifeBonuses()
	{
		// Each step is skipped when its reference is unset, so a partly wired layout still works.
		if (selector && lifeBonus.selectorPos)
		{
			selector.transform.position = lifeBonus.selectorPos.position;
		}
		if (title)
		{
			title.SetTerm(lifeBonusTitleTerm);
		}
		if (desc)
		{
			desc.SetTerm(lifeBonusDescTerm);
		}
	}

	public void OnSelectPowerBonuses()
	{
		if (selector && powerBonus.selectorPos)
		{
			selector.transform.position = powerBonus.selectorPos.position;
		}
		if (title)
		{
			title.SetTerm(powerBonusTitleTerm);
		}
		if (desc)
		{
			desc.SetTerm(powerBonusDescTerm);
		}
	}

	public void OnSelectAttackBonuses()
	{
		if (selector && attackBonus.selectorPos)
		{
			selector.transform.position = attackBonus.selectorPos.position;
		}
		if (title)
		{
			title.SetTerm(attackBonusTitleTerm);
		}
		if (desc)
		{
			desc.SetTerm(attackBonusDescTerm);
		}
	}

	public void RefreshAllGetBonuses()
	{
		// Unlock state is refreshed before counts are read, so the icons reflect the current data
		// on every enable.
		GlobalParam.UnlockableList.RefreshUnlocked();
		RefreshSpecificBonusType(PermanentAdventureBonuses.PermanentAdventureBonusType.Life, lifeBonus);
		RefreshSpecificBonusType(PermanentAdventureBonuses.PermanentAdventureBonusType.PowerUp, powerBonus);
		RefreshSpecificBonusType(PermanentAdventureBonuses.PermanentAdventureBonusType.Attack, attackBonus);
	}

	private void RefreshSpecificBonusType(PermanentAdventureBonuses.PermanentAdventureBonusType type, PerBonusData data)
	{
		int unlockedBonusOfTypeCount = GlobalParam.PermanentAdventureBonuses.GetUnlockedBonusOfTypeCount(type);
		int unlockedCollectibleOfTypeCount = GlobalParam.PermanentAdventureBonuses.GetUnlockedCollectibleOfTypeCount(type);
		// Only the remainder of collectibles counts toward the next bonus: 6 collectibles show 2
		// quarters, and 4 show none.
		int quarterCount = unlockedCollectibleOfTypeCount % 4;
		int startIndex = 0;
		bool anyUnlocked = false;
		for (int i = 0; i < unlockedBonusOfTypeCount && i < data.allEffectiveBonuses.Length; i++)
		{
			SetBonusLocked(data.allEffectiveBonuses[i], data.unlockedColor, false);
			startIndex = i;
			anyUnlocked = true;
		}
		// This start index equals the number colored, capped by the array length. For example, 2
		// unlocked of 5 icons colors indices 0 and 1, then greys indices 2 to 4.
		startIndex = ((!anyUnlocked) ? 0 : (startIndex + 1));
		for (int j = startIndex; j < data.allEffectiveBonuses.Count(); j++)
		{
			// The color passed here is ignored, because locked defaults to true and
			// lockedBonusColor is used.
			SetBonusLocked(data.allEffectiveBonuses[j], Color.grey);
		}
		startIndex = 0;
		anyUnlocked = false;
		for (int k = 0; k < quarterCount && k < data.allQuarters.Length; k++)
		{
			SetQuarterLocked(data.allQuarters[k], false);
			startIndex = k;
			anyUnlocked = true;
		}
		startIndex = ((!anyUnlocked) ? 0 : (startIndex + 1));
		for (int l = startIndex; l < data.allQuarters.Count(); l++)
		{
			SetQuarterLocked(data.allQuarters[l]);
		}
	}

	public void SetQuarterLocked(GameObject quarter, bool locked = true)
	{
		// A quarter is shown when unlocked and hidden when locked.
		quarter.SetActive(!locked);
	}

	public void SetBonusLocked(GameObject bonus, Color desiredColor, bool locked = true)
	{
		// Objects without an Image are left untouched.
		Image bonusImage = bonus.GetComponent<Image>();
		if (bonusImage)
		{
			bonusImage.color = ((!locked) ? desiredColor : lockedBonusColor);
		}
	}
}
