/*
 * Special rule that sets the player UI's alwaysHideUI flag while the rule is applied and clears it
 * when the rule is disabled.
 */
using UnityEngine;

public class AlwaysHideUISpecialRule : SpecialRules.SpecialRule
{
    //BL_AlwaysHideUISpecialRule
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        PlayerUI.GetPlayerUI().alwaysHideUI = true;
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        PlayerUI.GetPlayerUI().alwaysHideUI = false;
    }

    public override void OnUpdate()
    {
    }
    //BL_EndTemplate
}
