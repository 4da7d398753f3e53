/*
 * Completes when some configured world has enough scenes in a row, in saved order, ranked at
 * rankMaxNeed. Each UnlockableRank pairs a world id with the number of such scenes needed, and
 * worlds are tried in list order until one succeeds.
 */
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class UnlockableRank
{
    public int worldId;
    public int numberRankNeed;
}
public class WorldRankAchievement : Achievement 
{
    public List<UnlockableRank> worldRank;
    /// <summary>
    /// Running count shared with CheckRankMaxNumber; reset at each world entry and on a miss.
    /// </summary>
    int rankMaxCount;

    public AdventureEndOfLevel.Rank rankMaxNeed;
    
    public override bool CheckIsCompleted()
    {
        bool result = false;
        for (int i = 0; i < worldRank.Count; i++)
        {
            rankMaxCount = 0;
            for (int j = 0; j < SaveManager.GetSavedData().savedGameValues.rankPerScene.Count; j++)
            {
                SceneRank rank = SaveManager.GetSavedData().savedGameValues.rankPerScene[j];
                if(rank != null && rank.WorldId == worldRank[i].worldId)
                {
                    if(rank.rank == (int)rankMaxNeed)
                    {
                        rankMaxCount++;
                        // Checked after each match: needing 3 for world 1 with its scenes saved as
                        // max, max, max succeeds on the third; max, other, max fails that world.
                        result = CheckRankMaxNumber(worldRank[i]);
                        if(result == true)
                        {
                            return result;
                        }
                    }else
                    {
                        // A scene of that world with another rank resets the count and moves on to
                        // the next world entry.
                        rankMaxCount = 0;
                        break;
                    }
                }
            }
        }

        return result;
    }

    bool CheckRankMaxNumber(UnlockableRank achievementRank)
    {
        // Compares the count reached so far; with numberRankNeed 0, one matching scene is still
        // required, since this runs only after a match.
        if(rankMaxCount >= achievementRank.numberRankNeed)
        {
            return true;
        }
        return false;
    }

    public override int GetProgression()
    {
        return base.GetProgression();
    }

   
}
