/*
 * Demo component that assigns term names to a LocalizedString and logs it, relying on that type's
 * conversions from string and back to string.
 */
using UnityEngine;
using I2.Loc;
using Magic.Helpers;

namespace I2.Loc
{
	public class Example_LocalizedString : MonoBehaviour 
	{
		public LocalizedString _MyLocalizedString;
		public string _NormalString;
		
		[TermsPopup]
		public string _StringWithTermPopup;
		

		void Start () 
		{
			_MyLocalizedString = "Term1";
			MagicDebug.DebugLog(_MyLocalizedString);
			
			_MyLocalizedString = "Term2";
			string OtherTranslationLanguage = _MyLocalizedString;
			MagicDebug.DebugLog(OtherTranslationLanguage);
		}
	}
}
