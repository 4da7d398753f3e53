/*
 * Declares a SpecialRule whose four overrides all have empty bodies, so applying, disabling or
 * updating it has no effect.
 */
using UnityEngine;
using static SpecialRules;



public class DeadSoulBreakSpecialRule : SpecialRule
{
    public override void OnApplyRule(SpecialRuleParameters parameters, GameObject targetP)
    {


    }


    public override void OnApplyRule(SpecialRuleParameters parameters)
    {

    }

    public override void OnDisableRule(SpecialRuleParameters parameters)
    {

    }

    public override void OnUpdate()
    {

    }

}
