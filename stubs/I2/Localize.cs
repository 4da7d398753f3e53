// Stand-in for I2 Localization's components (I2.Loc: Localize, LanguageSource, LocalizationParamsManager...; the real library can't be had here).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace I2.Loc
{
    /// <summary>
    /// Writes the translation of its term into its target's text (Target, else the first component of
    /// its object with a writable string `text`: Text, TextMeshProUGUI, TextMesh, InputField...), when
    /// enabled, when the term changes and when the language changes. Before writing, MainTranslation
    /// holds the text and the callbacks may change it.
    /// </summary>
    public partial class Localize : MonoBehaviour
    {
        public enum TermModification
        {
            DontModify,
            ToUpper,
            ToLower,
            ToUpperFirst,
            ToTitle
        }

        internal static readonly List<Localize> ActiveComponents = new List<Localize>();

        public static string MainTranslation;
        public static string SecondaryTranslation;
        public static string CallBackTerm;
        public static string CallBackSecondaryTerm;
        public static Localize CurrentLocalizeComponent;

        public string mTerm = string.Empty;
        public string mTermSecondary = string.Empty;
        [NonSerialized]
        public string FinalTerm;
        [NonSerialized]
        public string FinalSecondaryTerm;
        public TermModification PrimaryTermModifier = TermModification.DontModify;
        public string TermPrefix;
        public string TermSuffix;
        public bool LocalizeOnAwake = true;
        public bool AlwaysForceLocalize;
        public bool AllowLocalizedParameters = true;
        public UnityEngine.Object mTarget;
        public LanguageSourceData Source;
        public EventCallback LocalizeCallBack = new EventCallback();
        public UnityEvent LocalizeEvent = new UnityEvent();

        [NonSerialized]
        private string lastLocalizedLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public string SecondaryTerm
        {
            get { return mTermSecondary; }
            set { SetTerm(null, value); }
        }

        /// <summary>The object written to: mTarget, else the first text component found on this object.</summary>
        public UnityEngine.Object Target
        {
            get
            {
                if (mTarget == null)
                {
                    mTarget = FindTextComponent();
                }
                return mTarget;
            }
            set { mTarget = value; }
        }

        private void Awake()
        {
            if (LocalizeOnAwake)
            {
                OnLocalize();
            }
        }

        private void OnEnable()
        {
            if (!ActiveComponents.Contains(this))
            {
                ActiveComponents.Add(this);
            }
            OnLocalize();
        }

        private void OnDisable()
        {
            ActiveComponents.Remove(this);
        }

        private void OnDestroy()
        {
            ActiveComponents.Remove(this);
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary))
            {
                FinalTerm = mTerm = primary;
            }
            OnLocalize(true);
        }

        public void SetTerm(string primary, string secondary)
        {
            if (!string.IsNullOrEmpty(primary))
            {
                FinalTerm = mTerm = primary;
            }
            mTermSecondary = FinalSecondaryTerm = secondary;
            OnLocalize(true);
        }

        public void GetFinalTerms(out string primaryTerm, out string secondaryTerm)
        {
            primaryTerm = string.IsNullOrEmpty(mTerm) ? GetMainTargetsText() : mTerm;
            secondaryTerm = mTermSecondary;
            FinalTerm = primaryTerm;
            FinalSecondaryTerm = secondaryTerm;
        }

        /// <summary>Translates the term for the current language and writes it to the target (skipped when already done, unless forced).</summary>
        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || gameObject == null || !gameObject.activeInHierarchy))
            {
                return;
            }
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && !AlwaysForceLocalize && lastLocalizedLanguage == language)
            {
                return;
            }
            lastLocalizedLanguage = language;

            string primary;
            string secondary;
            GetFinalTerms(out primary, out secondary);
            if (string.IsNullOrEmpty(primary) && string.IsNullOrEmpty(secondary))
            {
                return;
            }
            CallBackTerm = primary;
            CallBackSecondaryTerm = secondary;
            string lookupTerm = (TermPrefix ?? string.Empty) + primary + (TermSuffix ?? string.Empty);
            bool found = TryTranslate(lookupTerm, out MainTranslation);
            if (!found && lookupTerm != primary)
            {
                found = TryTranslate(primary, out MainTranslation);
            }
            // SecondaryTranslation is only stored here and nothing reads it afterwards, unlike
            // I2's Localize, which uses the secondary translation to set the target's font or
            // material.
            if (!TryTranslate(secondary, out SecondaryTranslation))
            {
                SecondaryTranslation = null;
            }
            if (!found)
            {
                return;
            }
            MainTranslation = ApplyModifier(MainTranslation, PrimaryTermModifier);
            if (AllowLocalizedParameters)
            {
                LocalizationManager.ApplyLocalizationParams(ref MainTranslation, gameObject);
            }
            CurrentLocalizeComponent = this;
            LocalizeCallBack.Execute(this);
            if (LocalizeEvent != null)
            {
                LocalizeEvent.Invoke();
            }
            SetTargetText(MainTranslation);
        }

        /// <summary>The text currently shown by the target.</summary>
        public string GetMainTargetsText()
        {
            UnityEngine.Object target = Target;
            PropertyInfo text = TextProperty(target);
            return text == null ? mTerm : text.GetValue(target) as string;
        }

        private bool TryTranslate(string term, out string translation)
        {
            translation = null;
            if (string.IsNullOrEmpty(term))
            {
                return false;
            }
            if (Source != null && Source.TryGetTranslation(term, out translation))
            {
                return true;
            }
            return LocalizationManager.TryGetTranslation(term, out translation);
        }

        private void SetTargetText(string text)
        {
            UnityEngine.Object target = Target;
            PropertyInfo property = TextProperty(target);
            if (property != null)
            {
                property.SetValue(target, text);
            }
        }

        private UnityEngine.Object FindTextComponent()
        {
            foreach (Component component in GetComponents<Component>())
            {
                if (component != null && component != this && TextProperty(component) != null)
                {
                    return component;
                }
            }
            return null;
        }

        private static PropertyInfo TextProperty(UnityEngine.Object target)
        {
            if (target == null)
            {
                return null;
            }
            // Only a public string property named text that can be both read and written counts as
            // a target here, unlike I2, which writes through its own target classes for each
            // supported component type.
            PropertyInfo property = target.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public, null, typeof(string), Type.EmptyTypes, null);
            return property != null && property.CanWrite && property.CanRead ? property : null;
        }

        private static string ApplyModifier(string text, TermModification modifier)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            switch (modifier)
            {
                case TermModification.ToUpper: return text.ToUpperInvariant();
                case TermModification.ToLower: return text.ToLowerInvariant();
                case TermModification.ToUpperFirst: return char.ToUpperInvariant(text[0]) + text.Substring(1);
                case TermModification.ToTitle: return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
                default: return text;
            }
        }
    }

    /// <summary>A method called by name on a target (the Localize callback).</summary>
    [Serializable]
    public partial class EventCallback
    {
        public MonoBehaviour Target;
        public string MethodName = string.Empty;

        public bool HasCallback()
        {
            return Target != null && !string.IsNullOrEmpty(MethodName);
        }

        public void Execute(UnityEngine.Object Sender = null)
        {
            if (!HasCallback())
            {
                return;
            }
            // This stub ignores Sender and calls only a method named MethodName with no parameters
            // on Target itself, by reflection, unlike I2, which sends MethodName to Target's game
            // object with Sender as the argument.
            MethodInfo method = Target.GetType().GetMethod(MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(Target, null);
            }
        }
    }

    /// <summary>A component holding a LanguageSourceData; its data is a source of LocalizationManager while enabled.</summary>
    public partial class LanguageSource : MonoBehaviour
    {
        public LanguageSourceData mSource = new LanguageSourceData();

        private void Awake()
        {
            mSource.owner = this;
            LocalizationManager.AddSource(mSource);
        }

        private void OnEnable()
        {
            mSource.owner = this;
            LocalizationManager.AddSource(mSource);
        }

        private void OnDestroy()
        {
            LocalizationManager.RemoveSource(mSource);
        }

        public string GetTermTranslation(string term)
        {
            return mSource.GetTranslation(term);
        }
    }

    /// <summary>Parameter values ({[NAME]} in translations) for the Localize of its object and its children.</summary>
    public partial class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        [SerializeField]
        public List<ParamValue> _Params = new List<ParamValue>();
        public bool _IsGlobalManager;

        public string GetParameterValue(string ParamName)
        {
            foreach (ParamValue param in _Params)
            {
                if (param.Name == ParamName)
                {
                    return param.Value;
                }
            }
            return null;
        }

        /// <summary>Sets the value and, when localize, re-localizes the Localize of this object.</summary>
        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            bool found = false;
            for (int i = 0; i < _Params.Count; i++)
            {
                if (_Params[i].Name == ParamName)
                {
                    ParamValue value = _Params[i];
                    value.Value = ParamValue;
                    _Params[i] = value;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                _Params.Add(new ParamValue { Name = ParamName, Value = ParamValue });
            }
            if (localize)
            {
                OnLocalize();
            }
        }

        public void OnLocalize()
        {
            Localize localize = GetComponent<Localize>();
            if (localize != null)
            {
                localize.OnLocalize(true);
            }
        }

        public virtual void OnEnable()
        {
            if (_IsGlobalManager && !LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public virtual void OnDisable()
        {
            if (_IsGlobalManager)
            {
                LocalizationManager.ParamManagers.Remove(this);
            }
        }
    }

    /// <summary>Base of a component answering global parameters while enabled.</summary>
    public partial class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public virtual void OnEnable()
        {
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public virtual void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        public virtual string GetParameterValue(string ParamName)
        {
            return null;
        }
    }

    /// <summary>A term that converts to its translation (and from a term string).</summary>
    [Serializable]
    public partial struct LocalizedString
    {
        public string mTerm;
        public bool mRTL_IgnoreArabicFix;
        public int mRTL_MaxLineLength;
        public bool mRTL_ConvertNumbers;
        public bool m_DontLocalizeParameters;

        public static implicit operator string(LocalizedString s)
        {
            return s.ToString();
        }

        public static implicit operator LocalizedString(string term)
        {
            return new LocalizedString { mTerm = term };
        }

        public override string ToString()
        {
            string translation = LocalizationManager.GetTranslation(mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers, true);
            if (!m_DontLocalizeParameters)
            {
                LocalizationManager.ApplyLocalizationParams(ref translation);
            }
            return translation;
        }
    }

    /// <summary>Inspector popup listing the terms.</summary>
    public partial class TermsPopup : PropertyAttribute
    {
        public string Filter { get; private set; }

        public TermsPopup(string filter = null)
        {
            Filter = filter;
        }
    }

    public partial interface IResourceManager_Bundles
    {
        T LoadFromBundle<T>(string path) where T : UnityEngine.Object;
    }

    /// <summary>I2's asset lookup: registered bundle managers are asked first, then Resources.</summary>
    public partial class ResourceManager
    {
        private static ResourceManager instance;

        public List<IResourceManager_Bundles> mBundleManagers = new List<IResourceManager_Bundles>();

        /// <summary>
        /// This ResourceManager is a plain object created with new on first use and has no method
        /// that loads assets, unlike I2's, which is a MonoBehaviour whose pInstance finds or
        /// creates a game object holding it.
        /// </summary>
        public static ResourceManager pInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ResourceManager();
                }
                return instance;
            }
        }
    }

    /// <summary>How I2's PlayMaker actions choose their source.</summary>
    public enum I2LocPlayMaker_SelectionMode
    {
        Selection,
        Variable
    }
}
