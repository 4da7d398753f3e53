/*
 * Keeps a serializable unlock flag for each buyable, keyed by the buyable's unique name. The
 * constructor seeds one locked entry for every buyable in GlobalParam.BuyableList. IsUnlocked
 * looks the name up through that list and reports true when the matching entry is flagged or the
 * buyable costs zero. SetUnlocked flags the entry, adding one if it is missing, and can run a
 * normal save afterward.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Token: 0x020003EE RID: 1006
[Serializable]
public class BuyableSaveData
{
	// Token: 0x06001BB7 RID: 7095 RVA: 0x000CA7D0 File Offset: 0x000C89D0
	public BuyableSaveData()
	{
	   
			// With no buyable list loaded, buyablesActivated stays the empty list from its field
			// initializer.
			if (GlobalParam.BuyableList == null)
			{
				return;
			}
			this.buyablesActivated = new List<BuyableSaveData.BuyableItem>();
			using (IEnumerator<BuyableDataDirectory> enumerator = ((IEnumerable<BuyableDataDirectory>)GlobalParam.BuyableList.AllBuyableData).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					foreach (BuyableData buyableData in enumerator.Current.buyables)
					{
						this.buyablesActivated.Add(new BuyableSaveData.BuyableItem
						{
							unlock = false,
							buyableName = buyableData.UniqueName
						});
					}
				}
			}
			
	}

	// Token: 0x06001BB8 RID: 7096 RVA: 0x000CA8C4 File Offset: 0x000C8AC4
	public bool IsUnlocked(string name)
	{
		bool result = false;
		BuyableData buyable = GlobalParam.BuyableList.GetBuyable(name);
		// A zero-cost buyable counts as unlocked only when an entry with its unique name exists;
		// an unknown name gives false.
		if (buyable != null && this.buyablesActivated.AnyCustom((BuyableSaveData.BuyableItem act) => act.buyableName == buyable.UniqueName && (act.unlock || buyable.cost == 0)))
		{
			result = true;
		}
		return result;
	}

	// Token: 0x06001BB9 RID: 7097 RVA: 0x000CA8F4 File Offset: 0x000C8AF4
	public void SetUnlocked(string name, bool hardSaveAfter = false)
	{
		bool flag = this.IsUnlocked(name);
		if (!flag)
		{
			BuyableData buyable = GlobalParam.BuyableList.GetBuyable(name);
			if (buyable != null)
			{
				// Entries are matched by the buyable's UniqueName, whatever name was passed, and
				// null entries are skipped.
				BuyableSaveData.BuyableItem buyableItem = (from colAct in this.buyablesActivated
				where colAct != null && colAct.buyableName == buyable.UniqueName
				select colAct).FirstOrDefault<BuyableSaveData.BuyableItem>();
				if (buyableItem != null)
				{
					buyableItem.unlock = true;
				}
				else
				{
					this.buyablesActivated.Add(new BuyableSaveData.BuyableItem
					{
						unlock = true,
						buyableName = buyable.UniqueName
					});
				}
				// Saving happens only after a real change, because an already unlocked or unknown
				// name never reaches this step.
				if (hardSaveAfter)
				{
					SaveManager.SaveNormalSave();
				}
			}
		}
	}

	// Token: 0x04001F97 RID: 8087
	public List<BuyableSaveData.BuyableItem> buyablesActivated = new List<BuyableSaveData.BuyableItem>();

	// Token: 0x020003EF RID: 1007
	[Serializable]
	public class BuyableItem
	{
		// Token: 0x04001F98 RID: 8088
		public bool unlock;

		// Token: 0x04001F99 RID: 8089
		public string buyableName;
	}
}
