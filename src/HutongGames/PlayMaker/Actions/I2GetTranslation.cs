/*
 * PlayMaker action that translates one term on state entry and writes the resulting text into an
 * FSM string variable.
 */
using UnityEngine;
using I2.Loc;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("I2 Localization")]
	[Tooltip("Set the localization CurrentLanguage ")]
	public class I2GetTranslation : FsmStateAction
	{
        public I2.Loc.LanguageSource mSource = null;

        public I2LocPlayMaker_SelectionMode SelectionMode = I2LocPlayMaker_SelectionMode.Selection;

		[Tooltip("The Term to Translate")]
		public FsmString term;

		[Tooltip("The resulting translation")]
		public FsmString translation;

		public override void Reset ()
		{
			term = null;
			translation = null;
		}

		public override void OnEnter()
		{
            // With no mSource assigned, the term is looked up through LocalizationManager;
            // otherwise the assigned LanguageSource does the lookup.
            string result = mSource == null ? LocalizationManager.GetTermTranslation(term.Value) : mSource.GetTermTranslation(term.Value);

			if (!translation.IsNone)
				translation.Value = result;
			
			Finish();
		}
	}
}
