/*
 * Special rule that publishes a target GameObject through a static field: the apply overload
 * taking a target stores it, and disabling the rule clears it to null.
 */
using UnityEngine;

public class AspireDeadSoulSpecialRule : SpecialRules.SpecialRule
{
    //BL_AspireDeadSoulSpecialRule
    public static GameObject target;
    
  
    //Apply parameters
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters, GameObject targetP)
    {
        target = targetP;
    }

    /// <summary>
    /// This overload leaves target unchanged.
    /// </summary>
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        target = null;
    }

    /// <summary>
    /// Called every frame update
    /// </summary>
    public override void OnUpdate()
    {
    }
    //BL_EndTemplate
}
