/*
 * Special rule whose apply, disable and per-frame hooks are all empty, so applying or removing it
 * changes no state here.
 */
using UnityEngine;

public class AlwaysFadeToBlackOnReviveSpecialRule : SpecialRules.SpecialRule
{
    //BL_AlwaysFadeToBlackOnReviveSpecialRule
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
