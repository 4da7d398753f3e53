/*
 * Editing hook for a special rule whose OnGUIEditing draws no controls.
 */
using UnityEngine;
using Magic.Helpers;

public class PlayerSubtypeEditing : SpecialRules.SpecialRuleEditing
{
    public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
    {
    }
}
