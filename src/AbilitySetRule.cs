using UnityEngine;

/// <summary>
/// Overrides the global ability set. The rule's bools are read in AbilityType order, so index i
/// enables or disables (AbilityType)i.
/// </summary>
public class AbilitySetRule : SpecialRules.SpecialRule
{
    //BL_AbilitySetRule
    //Apply parameters
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        //Change ability set for all players
        int enumTotalAbilities = System.Enum.GetValues(typeof(AbilityType)).Length;
        // Nothing changes unless there is at least one bool per AbilityType value.
        if (parameters.boolValues != null && parameters.boolValues.Length >= enumTotalAbilities)
        {
            for (int i = 0; i < parameters.boolValues.Length; i++)
            {
                GlobalAbilitySet.EnableAbility((AbilityType)i, parameters.boolValues[i]);
            }
        }
    }

    /// <summary>
    /// Disabling does not restore the state from before the rule. It re-initialises the whole
    /// ability set.
    /// </summary>
    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        //Init to default value
        GlobalAbilitySet.InitAbilitySet();
    }

    /// <summary>
    /// Called every frame update
    /// </summary>
    public override void OnUpdate() { }

    //BL_EndTemplate
}
