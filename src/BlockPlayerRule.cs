/*
 * Special rule that blocks characters according to the first four bool parameters and unblocks all
 * of them when disabled; both paths then rebuild the locked and available player lists.
 */
using UnityEngine;

public class BlockPlayerRule : SpecialRules.SpecialRule
{
    //BL_BlockPlayerRule
    //Apply parameters
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        //Index of bool value to block character
        if (parameters.boolValues != null && parameters.boolValues.Length >= 4)
        {
            // The order is index 0 monkey, 1 shifu, 2 kihong, 3 sandmonk; with fewer than four
            // values nothing is changed or rebuilt.
            PlayerNetSpawner.MyInstance.runtimePlayerBlocked.monkey = parameters.boolValues[0];
            PlayerNetSpawner.MyInstance.runtimePlayerBlocked.shifu = parameters.boolValues[1];
            PlayerNetSpawner.MyInstance.runtimePlayerBlocked.kihong = parameters.boolValues[2];
            PlayerNetSpawner.MyInstance.runtimePlayerBlocked.sandmonk = parameters.boolValues[3];

            // The flags are written before the rebuild so it sees the new blocking.
            PlayerNetSpawner.ResetLockedAndAvailablePlayers(true);
        }
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        //Init to default value
        PlayerNetSpawner.MyInstance.runtimePlayerBlocked = new RuntimePlayerBlocked()
        {
            monkey = false,
            kihong = false,
            sandmonk = false,
            shifu = false
        };
        // The rebuild takes the first bool parameter when one exists, and false otherwise.
        if (parameters != null && parameters.boolValues != null && parameters.boolValues.Length > 0)
        {
            
            PlayerNetSpawner.ResetLockedAndAvailablePlayers(parameters.boolValues[0]);
        }
        else
        {
            PlayerNetSpawner.ResetLockedAndAvailablePlayers(false);
        }
    }

    /// <summary>
    /// Called every frame update
    /// </summary>
    public override void OnUpdate()
    {
    }
    //BL_EndTemplate
}
