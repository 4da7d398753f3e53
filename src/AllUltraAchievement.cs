/*
 * Completes when exactly powerUpNeed spawned players are in a power-up at once.
 */
using UnityEngine;

class AllUltraAchievement : Achievement { 
    public int powerUpNeed = 4;
    public override bool CheckIsCompleted()
    {
        bool result = false;
        int count = 0;
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerNetSpawner.SpawnedPlayers[i] != null)
                if (PlayerNetSpawner.SpawnedPlayers[i].IsInPowerUp())
                    count++;
           
        }
        // Exact match: with the default 4, three or five powered-up players both return false.
        if(count == powerUpNeed)
        {
            result = true;
        }
        return result;

    }
}
