/*
 * Language options page. On enable the chooser lists every language as a term key, the prefix in
 * languagesTermCategorie followed by the language name, with the current language preselected.
 * ApplyAllChanges removes the prefix again and applies and saves the language. At startup, the
 * static helpers set the I2 language from the system language, and GetSwitchSystemLanguage maps
 * locale codes to SystemLanguage values.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;

public class MiscellaneousOptions : OptionMenu
{
	public StringValueChooser myLangChooser;

	public StringValueChooser myAudioLangChooser;

	private string[] allLanguage;

	/// <summary>
	/// Added to every language name for the chooser and removed by length in ApplyAllChanges, so
	/// both sides must use the same value.
	/// </summary>
	public string languagesTermCategorie = "Languages/";

	public override void OnEnable()
	{
		base.OnEnable();
		if (myLangChooser)
		{
			myLangChooser.useTerm = true;
			allLanguage = LocalizationManager.GetAllLanguages(true).Distinct().ToArray();
			for (int i = 0; i < allLanguage.Length; i++)
			{
				allLanguage[i] = languagesTermCategorie + allLanguage[i];
				// Trailing whitespace is trimmed after the prefix is added so the entries match
				// the term keys.
				allLanguage[i] = allLanguage[i].TrimEnd();
			}
			myLangChooser.allPossibleValues = allLanguage;
			myLangChooser.SetClosestValueIndex(languagesTermCategorie + LocalizationManager.CurrentLanguage);
		}
	}

	public override void ApplyAllChanges()
	{
		if (allLanguage != null && myLangChooser != null)
		{
			// The chooser value carries the term prefix, taken off to give the language name; the
			// language is applied and saved only if HasLanguage accepts it.
			string text = myLangChooser.GetCurrentValue().Substring(languagesTermCategorie.Length);
			if (LocalizationManager.HasLanguage(text, true, true, true))
			{
				LocalizationManager.CurrentLanguage = text;
				SaveManager.GetSavedData().optionsGameValues.textLanguage = text;
			}
		}
	}

	/// <summary>
	/// Runs once at game start without needing an instance; it sets the language from
	/// Application.systemLanguage, and the English default is overwritten right away.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void SetDefaultSystemLanguage()
	{
		SystemLanguage systemLanguage = SystemLanguage.English;
		systemLanguage = Application.systemLanguage;
		string i2Language = SystemLanguageToI2Lang(systemLanguage);
		LocalizationManager.CurrentLanguage = i2Language;
	}

	/// <summary>
	/// Lowercases, trims and cuts at the first NUL: "FR-CA\0\0" becomes "fr-ca" and maps to French.
	/// Unknown codes give English.
	/// </summary>
	public static SystemLanguage GetSwitchSystemLanguage(string switchLanguage)
	{
		switchLanguage = switchLanguage.ToLower().Trim();
		if (switchLanguage.Contains("\0"))
		{
			switchLanguage = switchLanguage.Substring(0, switchLanguage.IndexOf('\0'));
		}
		SystemLanguage result = SystemLanguage.English;
		switch (switchLanguage)
		{
		case "de":
			result = SystemLanguage.German;
			break;
		case "en-gb":
			result = SystemLanguage.English;
			break;
		case "en-us":
			result = SystemLanguage.English;
			break;
		case "es":
			result = SystemLanguage.Spanish;
			break;
		case "es-419":
			result = SystemLanguage.Spanish;
			break;
		case "fr":
			result = SystemLanguage.French;
			break;
		case "fr-ca":
			result = SystemLanguage.French;
			break;
		case "it":
			result = SystemLanguage.Italian;
			break;
		case "ja":
			result = SystemLanguage.Japanese;
			break;
		case "ko":
			result = SystemLanguage.Korean;
			break;
		case "nl":
			result = SystemLanguage.Dutch;
			break;
		case "pt":
			result = SystemLanguage.Portuguese;
			break;
		case "ru":
			result = SystemLanguage.Russian;
			break;
		case "zh-cn":
			result = SystemLanguage.Chinese;
			break;
		case "zh-hans":
			result = SystemLanguage.ChineseSimplified;
			break;
		case "zh-hant":
			result = SystemLanguage.ChineseTraditional;
			break;
		case "zh-tv":
			result = SystemLanguage.Chinese;
			break;
		}
		return result;
	}

	/// <summary>
	/// All three Chinese variants map to "Chinese (Simplified)"; other languages, Dutch among them,
	/// fall back to "English".
	/// </summary>
	public static string SystemLanguageToI2Lang(SystemLanguage lang)
	{
		switch (lang)
		{
		case SystemLanguage.French:
			return "French";
		case SystemLanguage.German:
			return "German";
		case SystemLanguage.Italian:
			return "Italian";
		case SystemLanguage.Japanese:
			return "Japanese";
		case SystemLanguage.Korean:
			return "Korean";
		case SystemLanguage.Portuguese:
			return "Portuguese";
		case SystemLanguage.Russian:
			return "Russian";
		case SystemLanguage.Spanish:
			return "Spanish";
		case SystemLanguage.Chinese:
		case SystemLanguage.ChineseSimplified:
		case SystemLanguage.ChineseTraditional:
			return "Chinese (Simplified)";
		default:
			return "English";
		}
	}
}
