/*
 * Special rule that forces one player subtype on every player's prefab set, then respawns living
 * players and refreshes portraits. The first float parameter picks the subtype, wrapped by each
 * set's prefab count. Disabling the rule resets every set to Normal and skips the respawn while a
 * scene is pre-loading.
 */
using Magic.Helpers;
using UnityEngine;

public class PlayerSubtypeRule : SpecialRules.SpecialRule
{
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        if (parameters.floatValues != null && parameters.floatValues.Length >= 1)
        {
            for (int i = 0; i < parameters.floatValues.Length; i++)
            {
                foreach (PlayerAndPrefabs play in PlayerNetSpawner.MyInstance.currentPlayersPrefabs)
                {
                    // The float is truncated to an int before the modulo. For example, a value of
                    // 5.0 with 3 prefabs gives subtype index 2.
                    play.overridePlayerSubTypeIndex = (PlayerSubType)((int)parameters.floatValues[0] % play.prefabs.Length);
                }
            }
        }

        // Runs even with no float values, so players are then respawned with their current
        // subtype.
        PlayerNetSpawner.RespawnAllAlivePlayers();
        PlayerNetSpawner.UpdateAllPlayerPortraits();
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        foreach (PlayerAndPrefabs play in PlayerNetSpawner.MyInstance.currentPlayersPrefabs)
        {
            play.overridePlayerSubTypeIndex = PlayerSubType.Normal;
        }

        if (!CustomSceneManager.inPreSceneLoading)
            PlayerNetSpawner.RespawnAllAlivePlayers();

        PlayerNetSpawner.UpdateAllPlayerPortraits();
    }

    public override void OnUpdate()
    {
    }
}
