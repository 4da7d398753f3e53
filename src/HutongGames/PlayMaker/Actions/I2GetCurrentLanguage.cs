/*
 * PlayMaker action that, on state entry, copies I2 Localization's current language name and
 * language code into FSM string variables and then finishes at once, so it runs a single time per
 * entry.
 */
using UnityEngine;
using I2.Loc;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("I2 Localization")]
	[Tooltip("Get the localization current Language")]
	public class I2GetCurrentLanguage : FsmStateAction
	{
		[Tooltip("The LocalizationManager.CurrentLanguage")]
		[UIHint(UIHint.Variable)]
		public FsmString CurrentLanguage;

		[Tooltip("The LocalizationManager.CurrentLanguageCode")]
		[UIHint(UIHint.Variable)]
		public FsmString CurrentLanguageCode;

		public override void Reset ()
		{
			CurrentLanguage = null;
			CurrentLanguageCode = null;
		}

		public override void OnEnter()
		{
			// IsNone is true when no variable is bound in the inspector, so an unbound output is
			// skipped.
			if (!CurrentLanguage.IsNone)
				CurrentLanguage.Value = LocalizationManager.CurrentLanguage;
			
			if (!CurrentLanguageCode.IsNone)
				CurrentLanguageCode.Value = LocalizationManager.CurrentLanguageCode;
			
			Finish();
		}
	}
}
