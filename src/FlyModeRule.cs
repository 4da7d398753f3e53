/*
 * Turns fly mode on for spawned player characters while the rule is active. Applying the rule
 * unlocks fly mode and forces each player into the "FlyMode" state. Each update re-asserts the
 * unlocked settings. Disabling the rule locks fly mode again and removes the fly-mode object. All
 * three hooks walk PlayerNetSpawner.SpawnedPlayers and skip entries that are destroyed, are not
 * players, or lack a PlayerController.
 */
using UnityEngine;
using static SpecialRules;

public class FlyModeRule : SpecialRule
{
    public FlyModeRule() : base() { }

    public override void OnApplyRule(SpecialRuleParameters parameters)
    {
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; ++i)
            if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i].GetIsPlayer())
                if (PlayerNetSpawner.SpawnedPlayers[i].PlayerController)
                {
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.MaxFlyModeTime = 0;
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.CanEnterFlyMode = true;
                    // Moves the state machine into fly mode immediately, with null as the
                    // transition argument.
                    PlayerNetSpawner.SpawnedPlayers[i].stateMachine.TransitionTo("FlyMode", null);
                }
    }

    public override void OnDisableRule(SpecialRuleParameters parameters)
    {
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; ++i)
            if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i].GetIsPlayer())
                if (PlayerNetSpawner.SpawnedPlayers[i].PlayerController)
                {
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.MaxFlyModeTime = 0;
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.CanEnterFlyMode = false;
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.UnspawnFlyModeObject();
                }
    }

    public override void OnUpdate()
    {
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; ++i)
            if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i].GetIsPlayer())
                if (PlayerNetSpawner.SpawnedPlayers[i].PlayerController)
                {
                    // Runs every update, so players added to the list after the rule was applied
                    // also get these two fields set. Unlike OnApplyRule, this does not force the
                    // FlyMode transition.
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.MaxFlyModeTime = 0;
                    PlayerNetSpawner.SpawnedPlayers[i].PlayerController.CanEnterFlyMode = true;
                }
    }

}
