/*
 * While the SoulMode rule is active, moves each spawned player's underworld soul onto this object
 * every frame. It also places the player below the soul by elasticJumpAnchorDistance. While this
 * component is enabled, it keeps the CanSpawnInTheAir rule on.
 */
using UnityEngine;

public class SetSoulPosOn : MonoBehaviour
{
    private void Update()
    {
        if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode)){
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i].PlayerController && PlayerNetSpawner.SpawnedPlayers[i].PlayerController.underworldSoul)
                {
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.underworldSoul.transform.position = transform.position;
                    // For example, with this object at (0,5) and an anchor distance of 2, the
                    // player is placed at (0,3).
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.SetTransformPosition(transform.position + Vector3.down * UnderworldSoulParam.singleton.elasticJumpAnchorDistance);
                }
            }
        }
    }

    public void OnEnable() => SingletonNoEdit<SpecialRules>.singleton.EnableNewRule(SpecialRules.RuleType.CanSpawnInTheAir, null, null);
    public void OnDisable()
    {
        SingletonNoEdit<SpecialRules>.singleton.DisableRule(SpecialRules.RuleType.CanSpawnInTheAir, null);
    }
}
