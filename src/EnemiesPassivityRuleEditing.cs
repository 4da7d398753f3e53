/*
 * Supplies the editing hook for this rule with an empty OnGUIEditing that draws nothing.
 */
using UnityEngine;
using static SpecialRules;

public class EnemiesPassivityRuleEditing : SpecialRuleEditing 
{
    public override void OnGUIEditing(SpecialRuleParameters parameters)
    {

    }

}
