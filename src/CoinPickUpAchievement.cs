/*
 * Completes once the saved coin count reaches NumberOfCoinCollected.
 */
using UnityEngine;

public class CoinPickUpAchievement : Achievement
{
    public int NumberOfCoinCollected;

    public override bool CheckIsCompleted()
    {
        bool result = false;
        if (SaveManager.GetSavedData().savedGameValues.coinsCount >= NumberOfCoinCollected)
        {
            result = true;
        }
        return result;
    }

	public override int GetProgression() {
		// Progression also counts spent coins, unlike completion: 30 held plus 20 spent against
		// 100 gives 50 percent.
		int count = SaveManager.GetSavedData().savedGameValues.coinsCount + SaveManager.GetSavedData().savedGameValues.coinsSpendCount;
		return (count * 100) / NumberOfCoinCollected;
	}
}
