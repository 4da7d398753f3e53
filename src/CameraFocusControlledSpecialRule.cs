/*
 * Special rule whose apply, disable and per-frame hooks are all empty, so applying it changes no
 * state here.
 */
using UnityEngine;

public class CameraFocusControlledSpecialRule : SpecialRules.SpecialRule
{
    //BL_CameraFocusControlledSpecialRule
    //Apply parameters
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
