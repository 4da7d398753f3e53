using UnityEngine;

/// <summary>
/// This class gives the Editing menu to create, validate and edit the custom action
/// </summary>
public class AbilitySetRuleEditing : SpecialRules.SpecialRuleEditing
{
    //BL_AbilitySetRuleEditing
    public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
    {
    }
    //BL_EndTemplate
}
