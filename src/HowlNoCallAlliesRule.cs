using UnityEngine;

/// <summary>
/// A rule with no behaviour of its own. Its effects, if any, come from code that checks for it.
/// </summary>
public class HowlNoCallAlliesRule : SpecialRules.SpecialRule
{
    //BL_HowlNoCallAlliesRule
    //Apply parameters
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
       
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
    }

    /// <summary>
    /// Called every frame update
    /// </summary>
    public override void OnUpdate()
    {
    }
    //BL_EndTemplate
}
