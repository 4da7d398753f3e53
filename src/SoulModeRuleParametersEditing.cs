/*
 * Gives the soul mode rule an editor class that edits none of its parameters.
 */
using UnityEngine;

public class SoulModeRuleParametersEditing : SpecialRules.SpecialRuleEditing
{
    public SoulModeRuleParametersEditing()
    {

    }

    public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
    {
    }
}
