/*
 * Editor hook for the sound-muting rule; its GUI method draws nothing.
 */
using UnityEngine;


public class NoAnimSoundsSpecialRuleEditing : SpecialRules.SpecialRuleEditing
    {
        public override void OnGUIEditing(SpecialRules.SpecialRuleParameters parameters)
        {
        }
    }
