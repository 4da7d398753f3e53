/*
 * Editing hooks for the block-player rule and its removal counterpart; both GUI methods are empty,
 * so nothing is drawn or changed.
 */
using UnityEngine;

public class BlockPlayerRuleParametersEditing : SpecialRules.SpecialRuleEditing
{
    //BL_BlockPlayerRuleParametersEditing
    public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
    {
    }
    //BL_EndTemplate
}

public class RemoveBlockPlayerRuleParametersEditing : SpecialRules.SpecialRuleEditing
{
    //BL_RemoveBlockPlayerRuleParametersEditing
    public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
    {
    }
    //BL_EndTemplate
}
