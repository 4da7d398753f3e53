/*
 * Checks the activated buyables list in save data against its unlock state, both for completion
 * and for a percentage.
 */
using System.Collections.Generic;

public class AllSkinUnlockAchievement : Achievement
{
	public override bool CheckIsCompleted()
    {
		List<BuyableSaveData.BuyableItem> buyables = SaveManager.GetSavedData().buyableSaveData.buyablesActivated;
		// Starts at index 1, so the first entry never blocks completion; null entries are ignored.
		for (int i = 1; i < buyables.Count; i++) {
			if(buyables[i] != null && !SaveManager.GetSavedData().buyableSaveData.IsUnlocked(buyables[i].buyableName)) {
				return false;
			}
		}
		return true;
	}

	public override int GetProgression() {
		int count = 0;
		List<BuyableSaveData.BuyableItem> buyables = SaveManager.GetSavedData().buyableSaveData.buyablesActivated;
		for (int i = 0; i < buyables.Count; i++) {
			if (buyables[i] != null && SaveManager.GetSavedData().buyableSaveData.IsUnlocked(buyables[i].buyableName)) {
				count++;
			}
		}
		// Integer percent over all entries, the first included: 3 unlocked out of 4 gives 75.
		return (count * 100) / buyables.Count;
	}

}
