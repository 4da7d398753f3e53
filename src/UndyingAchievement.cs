/*
 * Completes when at least one hardware player exists and no controller has lost a life on the
 * current map.
 */
using UnityEngine;

public class UndyingAchievement : Achievement
{
    public override bool CheckIsCompleted()
    {
        int result = 0;
        if(PlayerNetSpawner.GetHardWarePlayerCount() == 0)
        {
            return false;
        }
        Magic.Helpers.MagicDebug.DebugLogError("player count : "+PlayerNetSpawner.GetHardWarePlayerCount());
        // Sums LivesLost over the four hardware controller slots, skipping empty ones; any total
        // above zero fails.
        for (int i = 0; i < 4; i++)
        {
            if(PlayerNetSpawner.hardwareController[i] != null)
            {
                result += PlayerNetSpawner.hardwareController[i].perMapStatistics.LivesLost;
                Magic.Helpers.MagicDebug.DebugLogError("controller : " + result);
            }
            
        }
        if (result > 0)
        {
            return false;
        }
        return true;
    }
}
