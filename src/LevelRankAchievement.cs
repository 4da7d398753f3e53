/*
 * Completes as soon as any non-null saved scene rank equals 0, stopping at the first match; an
 * empty list gives false.
 */
using UnityEngine;

class LevelRankAchievement : Achievement
{

    public override bool CheckIsCompleted()
    {
        bool result = false;
        for (int i = 0; i < SaveManager.GetSavedData().savedGameValues.rankPerScene.Count; i++)
        {
            if (SaveManager.GetSavedData().savedGameValues.rankPerScene[i] != null)
            {
                if (SaveManager.GetSavedData().savedGameValues.rankPerScene[i].rank == 0)
                {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

   
}
