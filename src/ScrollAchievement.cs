/*
 * Compares the scrolls collected in save data against the game's total, logging both, and reports
 * progression from the save data's ratio.
 */
using UnityEngine;

class ScrollAchievement : Achievement
{

    public override bool CheckIsCompleted()
    {

		Magic.Helpers.MagicDebug.DebugLog("scroll collected : " + SaveManager.GetSavedData().collectibleSaveData.NumberOfscrollCollected());
		Magic.Helpers.MagicDebug.DebugLog("Total scroll : " + GlobalGameParam.singleton.totalScrolls);

		// Requires an exact match with totalScrolls, not a count at or above it.
		if (SaveManager.GetSavedData().collectibleSaveData.NumberOfscrollCollected() == GlobalGameParam.singleton.totalScrolls) {
			return true;
		}
		return false;
    }
    public override int GetProgression()
    {
		Magic.Helpers.MagicDebug.DebugLog("Achievement : Things are... Actually looking up  send progression");
		return SaveManager.GetSavedData().collectibleSaveData.GetNumberOfScrollCollectedRatio();
    }
}
