/*
 * Special rule with empty apply, disable and per-frame hooks, so applying or removing it changes
 * no state here.
 */
using UnityEngine;

public class CanSpawnInTheAirSpecialRule : SpecialRules.SpecialRule
{
    //BL_CanSpawnInTheAirSpecialRule
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
    }

    public override void OnUpdate()
    {
    }
    //BL_EndTemplate
}
