/*
 * Completes when any non-null spawned player's state machine has the "Control" state active.
 */
using UnityEngine;

public class ControlFreakAchievement : Achievement
{
    public override bool CheckIsCompleted()
    {
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if(PlayerNetSpawner.SpawnedPlayers[i] != null)
                if(PlayerNetSpawner.SpawnedPlayers[i].stateMachine.IsStateActive("Control"))
                    return true;
        }
        return false;
    }
}
