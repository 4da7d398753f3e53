/*
 * Completes when every non-null saved scene rank is 0 and there are at least as many of them as
 * Level-type descriptors.
 */
using UnityEngine;

class GameRankAchievement : Achievement
{

    public override bool CheckIsCompleted()
    {
        bool result = false;
        int count = 0;
        for (int i = 0; i < SaveManager.GetSavedData().savedGameValues.rankPerScene.Count; i++)
        {
            if(SaveManager.GetSavedData().savedGameValues.rankPerScene[i] != null)
            {
                if(SaveManager.GetSavedData().savedGameValues.rankPerScene[i].rank == 0)
                {
                    count++;
                }else
                {
                    // Any non-null scene with another rank ends the check at once with false.
                    return result;
                }
            }
        }
        // For example, 5 Level descriptors and 5 saved rank-0 scenes pass; 4 such scenes do not.
        if(count >= GetLevelNumber())
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Counts descriptors whose type is Level, skipping null entries and other level types.
    /// </summary>
    int GetLevelNumber()
    {
        int result = 0;
        for (int i = 0; i < GlobalParam.LevelDescriptorList.levels.Count; i++)
        {
            if (GlobalParam.LevelDescriptorList != null &&
                    GlobalParam.LevelDescriptorList.levels[i] != null && GlobalParam.LevelDescriptorList.levels[i].descriptor != null &&
                    GlobalParam.LevelDescriptorList.levels[i].descriptor.levelType == LevelDescriptor.LevelType.Level)
            {
                result++;
            }
        }
        return result;
    }
}
