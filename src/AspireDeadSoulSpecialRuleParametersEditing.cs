/*
 * Editing hook for this rule's parameters; its GUI method is empty, so nothing is drawn.
 */
using UnityEngine;

public class AspireDeadSoulSpecialRuleParametersEditing : SpecialRules.SpecialRuleEditing
{
    //BL_AspireDeadSoulSpecialRuleParametersEditing
    public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
    {
    }
    //BL_EndTemplate
}
