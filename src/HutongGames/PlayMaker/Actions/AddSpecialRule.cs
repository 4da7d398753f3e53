/*
 * Enables a special rule on the gameplay manager once player loading has finished. OnEnter clears
 * a done flag, and OnUpdate polls each frame until loading is done, then makes the single
 * EnableNewRule call and finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Add a special Rule that will be executed until removed (or until a map change).
	/// </summary>
	[ActionCategory("Magic/GameModes")]
	[Tooltip ("Add a special Rule that will be executed until removed (or until a map change).")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class AddSpecialRule : FsmStateAction
	{
		[Tooltip("The new rule")]
		[ObjectType(typeof(SpecialRules.RuleType))]
		public FsmEnum newRule;
        [SerializeField]
		public FsmGameObject target;
        [SerializeField]
        public SpecialRules.SpecialRuleParameters ruleParameters = default(SpecialRules.SpecialRuleParameters);

		/// <summary>
		/// Makes OnUpdate enable the rule at most once per state entry; OnEnter resets it, so
		/// re-entering the state enables the rule again.
		/// </summary>
		private bool done;

        public override void OnEnter()
		{
			done = false;
			base.OnEnter();
		}
		
		public override void OnUpdate()
		{
			if (!done && PlayerNetSpawner.MyInstance.loadingFinished) 
			{
				if (SingletonMagic<GlobalGameplayManager>.singleton && SingletonMagic<GlobalGameplayManager>.singleton.specialRules)
				{
					
					// An unset or empty target variable is passed as null.
					SingletonMagic<GlobalGameplayManager>.singleton.specialRules.EnableNewRule(
						(SpecialRules.RuleType) newRule.Value, 
						ruleParameters,
						target != null && !target.IsNone && target.Value != null ? target.Value : null
						);
				}
				// Set even when the manager or its rules are missing, so in that case the rule is
				// skipped rather than retried.
				done = true;
				Finish();
			}
		}
	}
}
