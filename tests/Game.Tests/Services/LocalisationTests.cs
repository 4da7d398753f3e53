/*
 * Checks how the text language is chosen and read. The start-up hook takes the system language,
 * and a loaded options save overrides it only when it holds one. Platform language codes map to
 * system and I2 languages, and three I2 PlayMaker actions in one FSM state report the current
 * language, a label's term and a term's translation.
 */
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using I2.Loc;
using UnityEngine;
using Xunit;
using static Services.ServicesWorld;

namespace Services
{
    // Job 33: the text language comes from the system language at start and from the save's options;
    // the shipped terms (src/Resources/I2Languages.json) are translated for it, and the I2 PlayMaker
    // actions read it.
    public class LocalisationTests
    {
        [Fact]
        public void TheStartLanguageAndTheSavedLanguageAreApplied()
        {
            ServicesWorld.Reset();
            AddAudioManager();
            // Set to French first, so the switch to English can only come from the start-up
            // method.
            LocalizationManager.CurrentLanguage = "French";

            // At start (a RuntimeInitializeOnLoadMethod) the system's language is taken: the player's is English.
            typeof(MiscellaneousOptions).GetMethod("SetDefaultSystemLanguage", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Assert.Equal("English", LocalizationManager.CurrentLanguage);

            // A save that has no text language yet (" ") leaves it; a saved one is applied.
            OptionsSaveValues options = new AllSavedData().optionsGameValues;
            options.LoadAllOptions();
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            options.textLanguage = "French";
            options.LoadAllOptions();
            Assert.Equal("French", LocalizationManager.CurrentLanguage);
        }

        [Theory]
        [InlineData("fr-ca\0\0", SystemLanguage.French, "French")]
        [InlineData("ZH-HANT", SystemLanguage.ChineseTraditional, "Chinese (Simplified)")]
        [InlineData("uk", SystemLanguage.English, "English")]
        public void PlatformLanguageCodesMapToI2Languages(string code, SystemLanguage system, string i2Language)
        {
            TestWorld.Reset();
            Assert.Equal(system, MiscellaneousOptions.GetSwitchSystemLanguage(code));
            Assert.Equal(i2Language, MiscellaneousOptions.SystemLanguageToI2Lang(system));
        }

        [Fact]
        public void ThePlayMakerActionsReadTheLanguageTermsAndTranslations()
        {
            ServicesWorld.Reset();
            LocalizationManager.CurrentLanguage = "French";
            GameObject label = new GameObject("Label");
            label.AddComponent<UnityEngine.UI.Text>();
            // Even with French current, this term is expected to read Deutsch, so a language-name
            // term shows the language in its own tongue.
            label.AddComponent<Localize>().Term = "Languages/German";

            PlayMakerFSM fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
            FsmString language = fsm.FsmVariables.Add(new FsmString("Language"));
            FsmString code = fsm.FsmVariables.Add(new FsmString("Code"));
            FsmString term = fsm.FsmVariables.Add(new FsmString("Term"));
            FsmString secondary = fsm.FsmVariables.Add(new FsmString("Secondary"));
            FsmString translation = fsm.FsmVariables.Add(new FsmString("Translation"));
            // All three actions share one state, and the single step below runs them and fills the
            // FSM variables.
            fsm.Fsm.AddState("Read",
                new I2GetCurrentLanguage { CurrentLanguage = language, CurrentLanguageCode = code },
                new I2GetTerm { gameObject = new FsmOwnerDefault(label), PrimaryTerm = term, SecondaryTerm = secondary },
                new I2GetTranslation { term = new FsmString { Value = "Languages/German" }, translation = translation });
            EngineHost.Step();

            Assert.Equal("French", language.Value);
            // The code is the short two-letter form of the current language.
            Assert.Equal("fr", code.Value);
            Assert.Equal("Languages/German", term.Value);
            Assert.Equal("Deutsch", translation.Value);
            Assert.Equal("Deutsch", label.GetComponent<UnityEngine.UI.Text>().text);
        }
    }
}
