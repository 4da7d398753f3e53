/*
 * A special rule whose apply, disable and per-frame hooks are all empty, so applying or disabling
 * it changes no state here.
 */
using UnityEngine;


public class NoRespawnSpecialRule : SpecialRules.SpecialRule
{
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
    }

    public override void OnUpdate()
    {
    }
}
