/*
 * Completes when the saved wall-jump count reaches WallJumpValue.
 */
using UnityEngine;

public class WallJumpAchievement : Achievement
{
    public int WallJumpValue;

    public override bool CheckIsCompleted()
    {
        bool result = false;
        if (SaveManager.GetSavedData().savedGameValues.GetWallJumpCount >= WallJumpValue)
        {
            result = true;
        }
        return result;
    }

	public override int GetProgression() {
		// Integer percent, not capped: 25 jumps against 100 gives 25, 150 gives 150.
		return (SaveManager.GetSavedData().savedGameValues.GetWallJumpCount * 100) / WallJumpValue;
	}
}
