/*
 * Completes in Adventure mode when the adventure behavior's throw flag is set and at least one
 * player is spawned.
 */
using UnityEngine;

class KillCoopFriendAchievement : Achievement
{
    public override bool CheckIsCompleted()
    {
        if(SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure)
        {
            if(PlayerNetSpawner.SpawnedPlayers.Count > 0)
            {
                for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
                {
                    // The flag does not depend on the loop index, so the result rests on the flag
                    // and a non-empty spawned list.
                    if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetIsThrow == true)
                    {
                        
                        return true;
                    }
                }
            }
        }
        return false;
    }
    
}
