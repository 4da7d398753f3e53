/*
 * Completes when any spawned player's controller reports a gliding distance above distanceToReach.
 */
using UnityEngine;

public class MaxGlidingDistanceAchievement : Achievement
{
    public int distanceToReach;

    public override bool CheckIsCompleted()
    {
        bool result = false;
        if(PlayerNetSpawner.SpawnedPlayers.Count > 0 )
        {
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                // Strictly greater: a distance equal to distanceToReach does not count.
                if(PlayerNetSpawner.SpawnedPlayers[i].Custom2DController.GetGlidingDistance() > distanceToReach)
                {
                    result = true;
                }
            }
        }
        return result;
    }
}
