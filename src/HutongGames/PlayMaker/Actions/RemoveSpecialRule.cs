/*
 * Asks the special-rules component of the global gameplay manager to disable one rule type, with
 * the configured parameters, then finishes on the same frame. When the manager singleton or its
 * specialRules reference is missing, the call is skipped.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    
	/// <summary>
	/// Disable special rule.
	/// </summary>
    [ActionCategory ("Magic/GameModes")]
    [Tooltip("Remove special Rule. No affect if there is no rule of this type currently running")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class RemoveSpecialRule : FsmStateAction
    {
        [Tooltip("The rule to remove")]
        [ObjectType(typeof(SpecialRules.RuleType))]
        public FsmEnum ruleType;

        [SerializeField]
        public SpecialRules.SpecialRuleParameters ruleParameters;

		/// <summary>
		/// Execut on enter
		/// </summary>
        public override void OnEnter()
        {
            if (SingletonMagic<GlobalGameplayManager>.singleton && SingletonMagic<GlobalGameplayManager>.singleton.specialRules )
            { 
                // ruleType is an FsmEnum, so its Value is cast back to SpecialRules.RuleType
                // before it is passed along.
                SingletonMagic<GlobalGameplayManager>.singleton.specialRules.DisableRule((SpecialRules.RuleType)ruleType.Value, ruleParameters);
            }

		    Finish();
        }
    }
}
