/*
 * A special rule that overrides abilities. On apply, for each AbilityType index it casts
 * floatValues[i] to OverideAbilityType and passes it to GlobalAbilitySet.SetOveride. On disable it
 * calls GlobalAbilitySet.InitOverideSet.
 */
using System;

using UnityEngine;


public class OverideAbilityRule : SpecialRules.SpecialRule
{

    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        int abilityTypesCount = Enum.GetValues(typeof(AbilityType)).Length;
        // Both arrays need at least one entry per AbilityType value, or nothing is applied. Extra
        // entries are ignored, and boolValues is only checked for length.
        if (parameters.boolValues != null && parameters.boolValues.Length >= abilityTypesCount
            && parameters.floatValues != null && parameters.floatValues.Length >= abilityTypesCount)
        {
            // The count comes from AbilityType, and the values come from floatValues, cast to
            // OverideAbilityType by index.
            for(int i = 0; i < abilityTypesCount; i++)
                GlobalAbilitySet.SetOveride((AbilityType)i, (OverideAbilityType) parameters.floatValues[i]);
        }

    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameter)
    {
        GlobalAbilitySet.InitOverideSet();
    }

    public override void OnUpdate()
    {
    }
}
