/*
 * Keeps one shared team attack meter for multiplayer. Each hit a player deals or takes adds the
 * damage amount times a factor, and the sum is clamped to the range 0 to maxTeamAttackResources.
 * The factor comes from the serialized per-player-count table, picked by
 * PlayerNetSpawner.ActiveHardwareCount; any count other than 2, 3 or 4 uses the one-player factor.
 * Every method is static and works through the singleton, so the instance must exist before any
 * call. ResetRessources zeroes the meter, and the damage methods do not call
 * ShouldUpdateMultiPowerup themselves.
 */
using System;
using UnityEngine;

public class MultiplayerSpecialBehaviors : SingletonNoEdit<MultiplayerSpecialBehaviors>
{
    [Header("Team Attack")]
    public float maxTeamAttackResources = 100;
    /// <summary>
    /// Written by ResetRessources and the two damage methods, and the damage methods clamp again on
    /// every write.
    /// </summary>
    public float currentTeamAttackResource;

    // Value is going to be clamped between 0 and maxTeamAttackResource

    public TeamAttackResourcePerPlayerCount teamAttackResourcePerPlayerCount;
    /// <summary>
    /// With the defaults, fewer players means a bigger share per hit: a 10-damage hit dealt adds 5
    /// with one player but only 1 with four.
    /// </summary>
    [Serializable]
    public class TeamAttackResourcePerPlayerCount
    {
        [Header("Player Hit")]
        public float playerHit_OnePlayer = 0.5f;
        public float playerHit_TwoPlayers = 0.2f;
        public float playerHit_TreePlayers = 0.15f;
        public float playerHit_FourPlayers = 0.1f;
        /// <summary>
        /// With the defaults, taking damage counts double what dealing it does at every player
        /// count (1 vs 0.5, 0.4 vs 0.2, 0.3 vs 0.15, 0.2 vs 0.1).
        /// </summary>
        [Header("Player Is Hit")]
        public float playerIsHit_OnePlayer = 1;
        public float playerIsHit_TwoPlayers= 0.4f;
        public float playerIsHit_TreePlayers = 0.3f;
        public float playerIsHit_FourPlayers = 0.2f;
    }
    void Update()
    {
    }

    #region public methods

    /// <summary>
    /// Zero is the lower clamp bound, so no clamp is needed here.
    /// </summary>
    public static void ResetRessources()
    {
        singleton.currentTeamAttackResource = 0;
    }

    /// <summary>
    /// Adventure (co-op) mode only, with at least one active device, and only after the first players
    /// have spawned.
    /// </summary>
    public static bool ShouldUpdateMultiPowerup()
    {
        return SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentGameMode() == GlobalGameplayManager.GameMode.Adventure
            && PlayerNetSpawner.ActiveHardwareCount > 0
            && PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned;
    }
    
    /// <summary>
    /// Adds attackValue times the dealt-damage factor for the current device count, then clamps.
    /// Example: meter 98, max 100, two players, attackValue 20 gives 98 + 0.2 × 20 = 102, clamped
    /// to 100. A negative attackValue lowers the meter, with a floor of 0.
    /// </summary>
    public static void PlayerDealDamages(float attackValue)
    {
        // The device count is read on every call, so the factor follows players joining or leaving
        // between hits.
        switch (PlayerNetSpawner.ActiveHardwareCount)
        {
            case 1:
            // A count of zero, or more than four, falls through to the one-player factor.
            default:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount.playerHit_OnePlayer *
                        attackValue,
                        0, singleton.maxTeamAttackResources);
                break;
            case 2:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount.playerHit_TwoPlayers *
                        attackValue,
                        0, singleton.maxTeamAttackResources);
                break;
            case 3:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount
                            .playerHit_TreePlayers *
                        attackValue, 0, singleton.maxTeamAttackResources);
                break;
            case 4:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount
                            .playerHit_FourPlayers *
                        attackValue,
                        0, singleton.maxTeamAttackResources);
                break;
        }
    }

    /// <summary>
    /// Same scheme with the received-damage factors. Example: one player, meter 0, attackValue 15
    /// gives 0 + 1 × 15 = 15.
    /// </summary>
    public static void PlayerReceivedDamages(float attackValue)
    {
        switch (PlayerNetSpawner.ActiveHardwareCount)
        {
            case 1:
            default:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount.playerIsHit_OnePlayer *
                        attackValue,
                        0, singleton.maxTeamAttackResources);
                break;
            case 2:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount.playerIsHit_TwoPlayers *
                        attackValue,
                        0, singleton.maxTeamAttackResources);
                break;
            case 3:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount
                            .playerIsHit_TreePlayers *
                        attackValue,
                        0, singleton.maxTeamAttackResources);
                break;
            case 4:
                singleton.currentTeamAttackResource =
                    Mathf.Clamp(
                        singleton.currentTeamAttackResource +
                        singleton.teamAttackResourcePerPlayerCount
                            .playerIsHit_FourPlayers *
                        attackValue,
                        0, singleton.maxTeamAttackResources);
                break;
        }
    }

    #endregion
}
