/*
 * Builds the settings page by hand from its four option sections under an OptionSettingsMenu,
 * changes every control, applies, and checks the screen, the audio mixer, the current language and
 * the save file on disk. A second test writes options into the loaded save and into PlayerPrefs,
 * calls GameOption.LoadAllOptions, and checks the resolution and which players own the keyboard.
 */
using System.IO;
using System.Runtime.Serialization;
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using static Services.ServicesWorld;

namespace Services
{
    // Job 7: the option pages apply their changes and write them to the save; GameOption.LoadAllOptions
    // applies the saved ones.
    public class OptionsTests
    {
        /// <summary>
        /// Volume sliders run from -80 to 0; a value of -40 is later expected back unchanged from
        /// both the mixer and the save.
        /// </summary>
        static Slider VolumeSlider(OptionMenu page, string name)
        {
            Slider slider = Child<Slider>(page.gameObject, name);
            slider.minValue = -80f;
            slider.maxValue = 0f;
            return slider;
        }

        /// <summary>
        /// The chooser shows its value through a Text with a Localize on the same object, which is
        /// where the shown language name is read.
        /// </summary>
        static StringValueChooser Chooser(OptionMenu page, string name)
        {
            StringValueChooser chooser = Child<StringValueChooser>(page.gameObject, name);
            chooser.textHandler = Child<Text>(chooser.gameObject, "Label");
            chooser.localizeTextHandler = chooser.textHandler.gameObject.AddComponent<Localize>();
            return chooser;
        }

        [Fact]
        public void TheSettingsPageAppliesEveryChangeAndSavesIt()
        {
            ServicesWorld.Reset();
            StartSaveManager();
            AudioMixer mixer = GlobalAudioManager.singleton.audioMixer;

            // The options page as the menu prefab holds it.
            GameObject root = new GameObject("OptionSettings");
            // The root is inactive until every section's fields are set, then activated and
            // stepped so the page opens with its references in place.
            root.SetActive(false);
            GraphicOptions graphics = Child<GraphicOptions>(root, "Graphics");
            graphics.myResChooser = Chooser(graphics, "Resolution");
            graphics.fullScreenToggle = Child<Toggle>(graphics.gameObject, "FullScreen");
            SoundOptions sound = Child<SoundOptions>(root, "Sound");
            sound.musicSlider = VolumeSlider(sound, "Music");
            sound.sfxSlider = VolumeSlider(sound, "SFX");
            ControlsOptions controls = Child<ControlsOptions>(root, "Controls");
            controls.vibrationToggle = Child<Toggle>(controls.gameObject, "Vibration");
            MiscellaneousOptions language = Child<MiscellaneousOptions>(root, "Language");
            language.myLangChooser = Chooser(language, "TextLanguage");
            OptionSettingsMenu menu = root.AddComponent<OptionSettingsMenu>();
            // Empty arrays, so no object is hidden on any platform.
            menu.objectToDisableOnPlatform = new GameObject[0];
            menu.platforms = new RuntimePlatform[0];
            root.SetActive(true);
            EngineHost.Step();

            // Opening the page shows the current values; the languages are the shipped ones.
            Assert.Equal("1920x1080", graphics.myResChooser.GetCurrentValue());
            Assert.True(controls.vibrationToggle.isOn);
            Assert.Equal(new[] { "Languages/English", "Languages/French", "Languages/German", "Languages/Italian", "Languages/Japanese",
                "Languages/Korean", "Languages/Portuguese", "Languages/Russian", "Languages/Spanish", "Languages/Chinese (Simplified)" },
                language.myLangChooser.allPossibleValues);
            Assert.Equal("Languages/English", language.myLangChooser.GetCurrentValue());
            Assert.Equal("English", language.myLangChooser.textHandler.text);

            // One step back from 1920x1080 in the chooser gives 1600x900, the size expected after
            // applying.
            graphics.myResChooser.SetPreviousValue();
            graphics.fullScreenToggle.isOn = false;
            sound.musicSlider.value = -40f;
            sound.sfxSlider.value = -78f;   // under a tenth of the range: muted
            controls.vibrationToggle.isOn = false;
            // The next value after English in the list is French.
            language.myLangChooser.SetNextValue();
            // Two steps follow the apply before anything is read, so changes made over later
            // frames have run.
            menu.ApplyModification();
            EngineHost.Step(2);

            Assert.Equal(1600, Screen.width);
            Assert.Equal(900, Screen.height);
            Assert.False(Screen.fullScreen);
            float music, sfx;
            mixer.GetFloat("Music", out music);
            mixer.GetFloat("SFX", out sfx);
            Assert.Equal(-40f, music);
            // -78 is 2 above the -80 floor, under the 8 that a tenth of the 80-wide range allows,
            // so both the mixer and the save get -120 instead of -78.
            Assert.Equal(-120f, sfx);
            Assert.Equal("French", LocalizationManager.CurrentLanguage);
            // The shown name switches to the language's own name.
            Assert.Equal("Fran\u00e7ais", language.myLangChooser.textHandler.text);
            using (FileStream file = File.OpenRead(SavePath()))
            {
                // The save is read straight from disk with DataContractSerializer, so this checks
                // what was written rather than the copy in memory.
                OptionsSaveValues saved = ((AllSavedData)new DataContractSerializer(typeof(AllSavedData)).ReadObject(file)).optionsGameValues;
                Assert.Equal(1600, saved.resolutionW);
                Assert.Equal(900, saved.resolutionH);
                Assert.False(saved.fullScreen);
                Assert.Equal(-40f, saved.musicVolume);
                Assert.Equal(-120f, saved.SFXVolume);
                Assert.False(saved.vibration);
                Assert.Equal("French", saved.textLanguage);
            }
        }

        [Fact]
        public void LoadAllOptionsAppliesTheSavedResolutionAndKeyboardOwners()
        {
            ServicesWorld.Reset();
            // The values go into the in-memory save that LoadAllOptions reads from.
            OptionsSaveValues options = SaveManager.GetSavedData().optionsGameValues;
            options.resolutionW = 1280;
            options.resolutionH = 720;
            options.fullScreen = false;
            // keyboardPlayerN stands for Rewired player N-1: 1 gives it the keyboard and 0 takes
            // it away, as the three asserts below expect.
            PlayerPrefs.SetInt("keyboardPlayer1", 0);
            PlayerPrefs.SetInt("keyboardPlayer2", 1);

            GameOption.LoadAllOptions();

            Assert.Equal(1280, Screen.width);
            Assert.Equal(720, Screen.height);
            Assert.False(Screen.fullScreen);
            Assert.False(ReInput.players.GetPlayer(0).controllers.hasKeyboard);
            Assert.True(ReInput.players.GetPlayer(1).controllers.hasKeyboard);
            Assert.False(ReInput.players.GetPlayer(2).controllers.hasKeyboard);   // nothing stored: left as it was

            // No saved resolution (0) keeps the current one.
            options.resolutionW = 0;
            // The resolution set here is expected to survive the load, since the saved width is
            // now 0.
            Screen.SetResolution(1600, 900, true);
            GameOption.LoadAllOptions();
            Assert.Equal(1600, Screen.width);
        }
    }
}
