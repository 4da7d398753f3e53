/*
 * Completes when any non-null spawned player is in a power-up while grounded.
 */
using UnityEngine;

public class ActivatePowerAchievement : Achievement
{
    public override bool CheckIsCompleted()
    {
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if(PlayerNetSpawner.SpawnedPlayers[i] != null)
                if (PlayerNetSpawner.SpawnedPlayers[i].IsInPowerUp() && PlayerNetSpawner.SpawnedPlayers[i].GetIsGrounded())
                    return true;
        }
        return false;

    }
}
