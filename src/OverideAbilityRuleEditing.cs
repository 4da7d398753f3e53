/*
 * Editor hook for the ability-override rule; its GUI method draws nothing.
 */
using UnityEngine;


public class OverideAbilityRuleEditing : SpecialRules.SpecialRuleEditing
{
    public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
    {
    }
}
