/*
 * On OnClick, switches to the language named in Language, but only if LocalizationManager has it.
 */
using UnityEngine;

namespace I2.Loc
{
	public class dfSetLanguage : MonoBehaviour 
	{
		public string Language;

		void OnClick()
		{
			if (LocalizationManager.HasLanguage (Language))
				LocalizationManager.CurrentLanguage = Language;
		}
	}
}
