/*
 * Special rule that respawns the team when every spawned player is dead. Each frame, once the
 * first players have spawned and spawning is allowed outside cinematics and pause, it checks that
 * no spawned player is alive and that at least one unlocked player still has life left. If so, it
 * blocks spawning, moves the camera to the respawn position, fires the respawn-path callback after
 * 0.4 s and allows spawning again after TIME_REPOP. While the reset is flagged, it ends as soon as
 * any spawned player is alive.
 */
using Magic.Helpers;
using UnityEngine;

public class AutoResetSpecialRule : SpecialRules.SpecialRule
{
    //BL_AutoResetSpecialRule
    bool isDoingReset = false;
    /// <summary>
    /// Seconds used both for the camera move and as the delay before spawning is allowed again.
    /// </summary>
    const float TIME_REPOP = 1.0f;

    //Apply parameters
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        isDoingReset = false;
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        // If the rule is removed mid-reset, spawning is re-enabled here so it is not left blocked,
        // unless a cinematic is running.
        if (isDoingReset && !CinematicManager.isInCinematic)
        {
            PlayerNetSpawner.canSpawnPlayer = true;
        }

        isDoingReset = false;
    }

    /// <summary>
    /// Called every frame update
    /// </summary>
    public override void OnUpdate()
    {
        if (isDoingReset)
        {
            bool allDead = false;

            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                // In this branch allDead is set true as soon as one spawned player is alive, and
                // that ends the reset.
                if (PlayerNetSpawner.SpawnedPlayers[i] && !PlayerNetSpawner.SpawnedPlayers[i].IsDead)
                {
                    allDead = true;
                    break;
                }
            }

            if (allDead)
            {
                PlayerNetSpawner.canSpawnPlayer = true;
                isDoingReset = false;
            }
        }
        else
        {
            //[Interconnect]
            if (PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned && PlayerNetSpawner.canSpawnPlayer && !CinematicManager.isInCinematic && !PauseManager.IsPaused)
            {
                bool allDead = true;

                for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
                {
                    if (PlayerNetSpawner.SpawnedPlayers[i] && !PlayerNetSpawner.SpawnedPlayers[i].IsDead)
                    {
                        allDead = false;
                        break;
                    }
                }

                if (allDead)
                {
                    int playerCount = 0;
                    for (int i = 0; i < PlayerNetSpawner.availablePlayers.Length; i++)
                    {
                        // Only unlocked players with a positive last life ratio count; with none,
                        // no reset starts.
                        if (PlayerNetSpawner.availablePlayers[i].spawningInfo.lastLifeRatio > 0 && !PlayerNetSpawner.availablePlayers[i].locked)
                        {
                            playerCount++;
                        }
                    }

                    if (playerCount > 0)
                    {
                        isDoingReset = true;
                        PlayerNetSpawner.canSpawnPlayer = false;
                        PlayerNetSpawner.MoveCameraToGoodPlace(PlayerNetSpawner.GetRespawnPosition(PlayerCamera.singleton.GetCameraCompPosition()), true, TIME_REPOP, true);
                        MagicUtility.RunAfter(SingletonMagic<GlobalGameplayManager>.singleton, delegate() {

                            if (PlayerNetSpawner.OnPlayerRespawnToRespawnPath != null)
                            {
                                PlayerNetSpawner.OnPlayerRespawnToRespawnPath();
                            }
                        }, 0.4f);
                        MagicUtility.RunAfter(SingletonMagic<GlobalGameplayManager>.singleton, delegate () {
                       
                            if (!CinematicManager.isInCinematic)
                            {
                                PlayerNetSpawner.canSpawnPlayer = true;
                            }
                        }, TIME_REPOP);
                    }
                }
            }
        }

       

    }
    //BL_EndTemplate
}
