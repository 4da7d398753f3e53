/*
 * Switches to the next available language every three seconds, with the first switch three seconds
 * after Start.
 */
using UnityEngine;
using System.Collections.Generic;

namespace I2.Loc
{
	public class ToggleLanguage : MonoBehaviour 
	{
		void Start()
		{
			// Invoke finds the method by its name string, so renaming test breaks the timer.
			Invoke("test", 3 );
		}
		void test()
		{
			List<string> Languages = LocalizationManager.GetAllLanguages();

			// Example: with English, French and Spanish and French current, index 1 becomes 2
			// (Spanish), and Spanish wraps to 0; an unknown current language starts again at 0.
			int LanguageIdx = Languages.IndexOf( LocalizationManager.CurrentLanguage );
			if (LanguageIdx<0)
				LanguageIdx = 0;
			else
				LanguageIdx = (LanguageIdx+1)%Languages.Count;
			// An empty language list gives index 0 and Count 0, so nothing is set.
			if (LanguageIdx < Languages.Count)
				LocalizationManager.CurrentLanguage = Languages[LanguageIdx];
			
			Invoke("test", 3 );
		}
	}
}
