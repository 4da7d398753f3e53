/*
 * Completes whenever the gameplay manager exists and its current game mode implies PvP spawning.
 */
using UnityEngine;
class PlayPvPAchievement : Achievement {

    public override bool CheckIsCompleted()
    {
        if (SingletonMagic<GlobalGameplayManager>.singleton)
            return SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvpSpawning();
        return false;
    }
}
