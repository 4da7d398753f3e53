// Stand-in for I2 Localization's term store and lookup (I2.Loc: LocalizationManager, LanguageSourceData, LanguageSourceAsset; the real library can't be had here).
//
// On first use, as I2 does, the global source is loaded: the LanguageSourceAsset "I2Languages" of
// Resources (src/Resources/I2Languages.json, the languages and their "Languages/<name>" terms).
// Code adds other sources:
//
//     var source = new LanguageSourceData();
//     source.AddLanguage("English", "en");
//     source.AddLanguage("French", "fr");
//     source.AddTerm("Menu/Play").Languages = new[] { "Play", "Jouer" };   // one entry per language, in order
//     LocalizationManager.AddSource(source);       // or a LanguageSource component (adds its mSource when enabled)
//     LocalizationManager.CurrentLanguage = "French";   // re-localizes every enabled Localize
//     LocalizationManager.GetTranslation("Menu/Play");  // "Jouer"
//
// A term is looked up in the sources in order, for the current language; translations may hold
// parameters written {[NAME]}, filled from LocalizationParamsManager components and the global
// parameter providers (RegisterGlobalParameters) when the caller asks for parameters.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public enum eTermType
    {
        Text,
        Font,
        Texture,
        AudioClip,
        GameObject,
        Sprite,
        Material,
        Child,
        Mesh,
        TextMeshPFont,
        Object,
        Video
    }

    [Serializable]
    public partial class LanguageData
    {
        public string Name;
        public string Code;
        public byte Flags;

        public bool IsEnabled()
        {
            return (Flags & 1) == 0;
        }

    }

    [Serializable]
    public partial class TermData
    {
        public string Term = string.Empty;
        public eTermType TermType = eTermType.Text;
        public string[] Languages = new string[0];
        public byte[] Flags = new byte[0];

        public string GetTranslation(int idx)
        {
            return idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
        }

    }

    /// <summary>Languages and terms (each term holds one translation per language, in the languages' order).</summary>
    [Serializable]
    public partial class LanguageSourceData
    {
        public List<TermData> mTerms = new List<TermData>();
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public bool CaseInsensitiveTerms;

        [NonSerialized]
        public LanguageSource owner;

        private Dictionary<string, TermData> mDictionary;

        public int GetLanguageIndex(string language, bool allowDiscartingRegion = true, bool skipDisabled = true)
        {
            for (int i = 0; i < mLanguages.Count; i++)
            {
                if ((!skipDisabled || mLanguages[i].IsEnabled()) && string.Compare(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            if (allowDiscartingRegion && language != null)
            {
                string bare = LocalizationManager.GetLanguageWithoutRegion(language);
                for (int i = 0; i < mLanguages.Count; i++)
                {
                    if ((!skipDisabled || mLanguages[i].IsEnabled()) && string.Compare(LocalizationManager.GetLanguageWithoutRegion(mLanguages[i].Name), bare, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public int GetLanguageIndexFromCode(string code, bool exactMatch = true)
        {
            for (int i = 0; i < mLanguages.Count; i++)
            {
                if (string.Compare(mLanguages[i].Code, code, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            if (!exactMatch && code != null)
            {
                for (int i = 0; i < mLanguages.Count; i++)
                {
                    string other = mLanguages[i].Code;
                    if (other != null && other.Length >= 2 && code.Length >= 2 && string.Compare(other, 0, code, 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public List<string> GetLanguages(bool skipDisabled = true)
        {
            List<string> names = new List<string>();
            foreach (LanguageData language in mLanguages)
            {
                if (!skipDisabled || language.IsEnabled())
                {
                    names.Add(language.Name);
                }
            }
            return names;
        }

        /// <summary>Adds a language (no change when one of that name exists); every term gets an empty slot for it.</summary>
        public void AddLanguage(string languageName, string languageCode)
        {
            if (GetLanguageIndex(languageName, false, false) >= 0)
            {
                return;
            }
            mLanguages.Add(new LanguageData { Name = languageName, Code = languageCode });
            int count = mLanguages.Count;
            // This stub grows only each term's Languages array to the new language count. I2 also
            // grows each term's Flags array, so here Flags can end up shorter than Languages after
            // a language is added.
            foreach (TermData term in mTerms)
            {
                if (term.Languages.Length < count)
                {
                    Array.Resize(ref term.Languages, count);
                }
            }
        }

        /// <summary>Adds a term (or answers the existing one) with a slot per language.</summary>
        public TermData AddTerm(string term, eTermType termType = eTermType.Text)
        {
            TermData data = GetTermData(term);
            if (data != null)
            {
                return data;
            }
            data = new TermData { Term = term, TermType = termType, Languages = new string[mLanguages.Count], Flags = new byte[mLanguages.Count] };
            mTerms.Add(data);
            mDictionary = null;
            return data;
        }

        public void UpdateDictionary(bool force = false)
        {
            if (!force && mDictionary != null && mDictionary.Count == mTerms.Count)
            {
                return;
            }
            mDictionary = new Dictionary<string, TermData>(CaseInsensitiveTerms ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            foreach (TermData term in mTerms)
            {
                if (!string.IsNullOrEmpty(term.Term))
                {
                    mDictionary[term.Term] = term;
                }
            }
        }

        public TermData GetTermData(string term, bool allowCategoryMistmatch = false)
        {
            if (string.IsNullOrEmpty(term))
            {
                return null;
            }
            // allowCategoryMistmatch is ignored in this stub, so only the exact term (or a
            // case-insensitive match when CaseInsensitiveTerms is set) is found. In I2, passing
            // true also lets a term match by its key without the category, when exactly one term
            // has that key.
            UpdateDictionary();
            TermData data;
            return mDictionary.TryGetValue(term, out data) ? data : null;
        }

        /// <summary>The term's translation in the language (default: the current one); false when the term or its translation is missing.</summary>
        public bool TryGetTranslation(string term, out string translation, string overrideLanguage = null)
        {
            translation = null;
            TermData data = GetTermData(term);
            if (data == null)
            {
                return false;
            }
            string language = overrideLanguage ?? LocalizationManager.CurrentLanguage;
            int index = GetLanguageIndex(language, true, false);
            if (index < 0)
            {
                return false;
            }
            translation = data.GetTranslation(index);
            if (string.IsNullOrEmpty(translation))
            {
                translation = null;
                return false;
            }
            return true;
        }

        public string GetTranslation(string term, string overrideLanguage = null)
        {
            string translation;
            return TryGetTranslation(term, out translation, overrideLanguage) ? translation : null;
        }
    }

    /// <summary>A source kept as an asset; I2's global one is "I2Languages" in Resources.</summary>
    public partial class LanguageSourceAsset : ScriptableObject
    {
        public LanguageSourceData mSource = new LanguageSourceData();
    }

    public partial interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public delegate void OnLocalizeCallback();

    /// <summary>The language in use and the lookup of terms through the loaded sources.</summary>
    public static partial class LocalizationManager
    {
        private static string currentLanguage;
        private static string currentLanguageCode;

        private static readonly List<LanguageSourceData> sources = new List<LanguageSourceData>();

        /// <summary>The loaded sources; while there is none, the global source is loaded from Resources first.</summary>
        public static List<LanguageSourceData> Sources
        {
            get
            {
                LanguageSourceAsset global = sources.Count == 0 ? Resources.Load<LanguageSourceAsset>("I2Languages") : null;
                if (global != null)
                {
                    sources.Add(global.mSource);
                }
                return sources;
            }
        }
        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>The current language; before one is set, the first language of the sources ("" when there is none). Setting an unknown language is ignored.</summary>
        public static string CurrentLanguage
        {
            get
            {
                if (string.IsNullOrEmpty(currentLanguage))
                {
                    SelectStartupLanguage();
                }
                return currentLanguage ?? string.Empty;
            }
            set
            {
                string supported = GetSupportedLanguage(value);
                if (!string.IsNullOrEmpty(supported) && currentLanguage != supported)
                {
                    SetLanguageAndCode(supported, GetLanguageCode(supported));
                }
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                if (string.IsNullOrEmpty(currentLanguage))
                {
                    SelectStartupLanguage();
                }
                return currentLanguageCode ?? string.Empty;
            }
            set
            {
                if (currentLanguageCode == value)
                {
                    return;
                }
                string language = GetLanguageFromCode(value);
                if (!string.IsNullOrEmpty(language))
                {
                    SetLanguageAndCode(language, value);
                }
            }
        }

        public static bool IsRight2Left { get; set; }

        public static void SetLanguageAndCode(string languageName, string languageCode, bool rememberLanguage = true, bool force = false)
        {
            // rememberLanguage is ignored in this stub, which only sets the language and
            // re-localizes. With rememberLanguage true, I2 also saves the chosen language so that
            // it is selected again on the next start.
            if (currentLanguage == languageName && currentLanguageCode == languageCode && !force)
            {
                return;
            }
            currentLanguage = languageName;
            currentLanguageCode = languageCode;
            IsRight2Left = IsRTL(languageCode);
            LocalizeAll(force);
        }

        /// <summary>
        /// At start-up this stub simply takes the first enabled language of the first source that
        /// has one, in source order. I2 first tries the saved language choice and then the device's
        /// language before falling back to the sources' first language.
        /// </summary>
        private static void SelectStartupLanguage()
        {
            foreach (LanguageSourceData source in Sources)
            {
                foreach (LanguageData language in source.mLanguages)
                {
                    if (language.IsEnabled())
                    {
                        currentLanguage = language.Name;
                        currentLanguageCode = language.Code;
                        IsRight2Left = IsRTL(language.Code);
                        return;
                    }
                }
            }
        }

        public static bool IsRTL(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            string prefix = code.Length >= 2 ? code.Substring(0, 2).ToLowerInvariant() : code;
            return prefix == "ar" || prefix == "he" || prefix == "fa" || prefix == "ur" || prefix == "ps" || prefix == "yi";
        }

        public static void AddSource(LanguageSourceData source)
        {
            if (source != null && !Sources.Contains(source))
            {
                Sources.Add(source);
            }
        }

        public static void RemoveSource(LanguageSourceData source)
        {
            Sources.Remove(source);
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            foreach (LanguageSourceData source in Sources)
            {
                if (source.GetLanguageIndex(Language, false, SkipDisabled) >= 0)
                {
                    return true;
                }
            }
            if (AllowDiscartingRegion)
            {
                foreach (LanguageSourceData source in Sources)
                {
                    if (source.GetLanguageIndex(Language, true, SkipDisabled) >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The language of the sources matching Language (exactly, else without its region), or null.</summary>
        public static string GetSupportedLanguage(string Language, bool ignoreDisabled = false)
        {
            if (string.IsNullOrEmpty(Language))
            {
                return null;
            }
            foreach (bool discardRegion in new[] { false, true })
            {
                foreach (LanguageSourceData source in Sources)
                {
                    int index = source.GetLanguageIndex(Language, discardRegion, !ignoreDisabled);
                    if (index >= 0)
                    {
                        return source.mLanguages[index].Name;
                    }
                }
            }
            return null;
        }

        public static string GetLanguageCode(string Language)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.GetLanguageIndex(Language, true, false);
                if (index >= 0)
                {
                    return source.mLanguages[index].Code;
                }
            }
            return string.Empty;
        }

        public static string GetLanguageFromCode(string Code, bool exactMatch = true)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.GetLanguageIndexFromCode(Code, exactMatch);
                if (index >= 0)
                {
                    return source.mLanguages[index].Name;
                }
            }
            return null;
        }

        public static string GetLanguageWithoutRegion(string language)
        {
            if (language == null)
            {
                return null;
            }
            // This stub cuts the region only at '(' or '['. I2 also cuts at '/', '\\', ',' and
            // '{', so a name such as "English/US" keeps its suffix here and will not match
            // "English" without the region.
            int open = language.IndexOfAny(new[] { '(', '[' });
            return open < 0 ? language : language.Substring(0, open).Trim();
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            List<string> languages = new List<string>();
            foreach (LanguageSourceData source in Sources)
            {
                foreach (string language in source.GetLanguages(SkipDisabled))
                {
                    if (!languages.Contains(language))
                    {
                        languages.Add(language);
                    }
                }
            }
            return languages;
        }

        /// <summary>The translation of Term in the current (or given) language, looked up in the sources in order; false when none has it.</summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term))
            {
                return false;
            }
            // FixForRTL, maxLineLengthForRTL and ignoreRTLnumbers are ignored in this stub, so
            // right-to-left translations come back unchanged. I2 reshapes and reorders such text
            // when FixForRTL is true and the current language is right-to-left.
            foreach (LanguageSourceData source in Sources)
            {
                if (source.TryGetTranslation(Term, out Translation, overrideLanguage))
                {
                    if (applyParameters)
                    {
                        ApplyLocalizationParams(ref Translation, localParametersRoot);
                    }
                    return true;
                }
            }
            return false;
        }

        public static bool TryGetTermTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            return TryGetTranslation(Term, out Translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
        }

        /// <summary>The translation, or null when no source has one.</summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            string translation;
            TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
            return translation;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
        }

        /// <summary>Replaces each {[NAME]} with the value of a parameter manager on localParametersRoot (or its parents), else of a global one.</summary>
        public static void ApplyLocalizationParams(ref string translation, GameObject localParametersRoot = null)
        {
            if (string.IsNullOrEmpty(translation) || translation.IndexOf("{[", StringComparison.Ordinal) < 0)
            {
                return;
            }
            List<ILocalizationParamsManager> local = new List<ILocalizationParamsManager>();
            if (localParametersRoot != null)
            {
                local.AddRange(localParametersRoot.GetComponentsInParent<LocalizationParamsManager>());
            }
            StringBuilder result = new StringBuilder();
            int index = 0;
            while (index < translation.Length)
            {
                int start = translation.IndexOf("{[", index, StringComparison.Ordinal);
                int end = start < 0 ? -1 : translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
                if (start < 0 || end < 0)
                {
                    result.Append(translation, index, translation.Length - index);
                    break;
                }
                result.Append(translation, index, start - index);
                string name = translation.Substring(start + 2, end - start - 2);
                string value = GetParameterValue(name, local);
                result.Append(value ?? translation.Substring(start, end + 2 - start));
                index = end + 2;
            }
            translation = result.ToString();
        }

        private static string GetParameterValue(string name, List<ILocalizationParamsManager> local)
        {
            foreach (ILocalizationParamsManager manager in local)
            {
                string value = manager.GetParameterValue(name);
                if (value != null)
                {
                    return value;
                }
            }
            foreach (ILocalizationParamsManager manager in ParamManagers)
            {
                string value = manager.GetParameterValue(name);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>Re-localizes every enabled Localize, then raises OnLocalizeEvent.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize localize in Localize.ActiveComponents.ToArray())
            {
                if (localize != null)
                {
                    localize.OnLocalize(Force);
                }
            }
            if (OnLocalizeEvent != null)
            {
                OnLocalizeEvent();
            }
        }
    }

    /// <summary>Generated accessor of terms (I2 writes one per project).</summary>
    public static partial class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term, LocalizationManager.IsRight2Left, 0, true, true);
        }
    }
}
