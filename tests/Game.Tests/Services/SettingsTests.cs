/*
 * Tests of how SettingsLoader reads a Settings.ini XML, checked on GlobalSettingsInfo, on a level
 * descriptor, on the start's audio mixer and on a menu toggle. Each test first calls
 * ServicesWorld.Reset, which gives it a fresh persistent data folder. WithSettingsFile then writes
 * the file into a StreamingAssets folder inside it and points EngineHost at that folder only while
 * the body runs. Most tests call SettingsLoader.LoadSettings directly; the volume test runs the
 * game's start from its first scene instead.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Services
{
    // Job 2: SettingsLoader reads StreamingAssets/Settings.ini (XML) into GlobalSettingsInfo; with no
    // file, the code's defaults.
    public class SettingsTests
    {
        /// <summary>
        /// Fills the Demo, Levels, Misc and Sound sections with values that differ from the
        /// defaults that WithoutSettingsIniTheDefaultsApply checks. The second PVPLevel has no
        /// Index, and the SFX volume "loud" is not a number.
        /// </summary>
        const string FullFile =
            "<Settings>" +
            "<Demo><Enabled>true</Enabled><StartLevel DisplayName=\"UI/Levels/First\">Level1</StartLevel>" +
            "<PVPLevel Index=\"2\"/><PVPLevel/></Demo>" +
            "<Levels><SceneOverride Name=\"Level1\"><NextLevel>Level3</NextLevel></SceneOverride></Levels>" +
            "<Misc><GodModeEnabled>true</GodModeEnabled><PvPEnabled>false</PvPEnabled><OnlineEnabled>false</OnlineEnabled>" +
            "<AnalyticsEnabled>false</AnalyticsEnabled><FpsCap>Cap30</FpsCap><Loading>Parallel</Loading>" +
            "<Quality>HalfRes</Quality><GraphToggle>BlurOnly</GraphToggle><SkipLoadFxes>true</SkipLoadFxes>" +
            "<Language>French</Language></Misc>" +
            "<Sound><Music>-20.5</Music><SFX>loud</SFX></Sound>" +
            "</Settings>";

        // Runs `body` with the StreamingAssets folder of the test holding `settings` (none when null).
        static void WithSettingsFile(string settings, Action body)
        {
            // The previous path is kept so the finally block can restore it even when the body
            // throws; otherwise later tests would read this test's folder.
            string saved = EngineHost.StreamingAssetsPath;
            // The folder sits under persistentDataPath, which TestWorld.Reset sets to a new temp
            // folder each time, so the folder belongs to one test only; callers must reset before
            // calling this.
            EngineHost.StreamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            Directory.CreateDirectory(EngineHost.StreamingAssetsPath);
            try
            {
                // With null no file is written, but the folder still exists, so the loader meets a
                // missing file rather than a missing folder.
                if (settings != null)
                {
                    File.WriteAllText(Path.Combine(EngineHost.StreamingAssetsPath, SettingsLoader.filePath), settings);
                }
                body();
            }
            finally
            {
                // The written file is left in place; only the path goes back, since the folder is
                // not reused after the next reset.
                EngineHost.StreamingAssetsPath = saved;
            }
        }

        [Fact]
        public void SettingsIniSetsTheBuildSwitches()
        {
            ServicesWorld.Reset();
            // The descriptor is registered under the name "Level1", so that the SceneOverride
            // Name="Level1" entry finds it and the test can read the override on the descriptor
            // itself.
            LevelDescriptor descriptor = ScriptableObject.CreateInstance<LevelDescriptor>();
            GlobalParam.LevelDescriptorList.levels.Add(new DescriptorLinker("Level1") { descriptor = descriptor });

            WithSettingsFile(FullFile, SettingsLoader.LoadSettings);

            GlobalSettingsInfo s = GlobalSettingsInfo.singleton;
            Assert.True(s.demoMode);
            // The StartLevel element gives one entry: its text becomes levelToLoad, its
            // DisplayName attribute becomes displayName, and useTerm is set along with it.
            Assert.Single(s.demoFirstLevel);
            Assert.Equal("Level1", s.demoFirstLevel[0].levelToLoad);
            Assert.Equal("UI/Levels/First", s.demoFirstLevel[0].displayName);
            Assert.True(s.demoFirstLevel[0].useTerm);
            // PVPLevel entries are read in file order: Index="2" gives 2, and the entry with no
            // Index gives -1.
            Assert.Equal(new[] { 2, -1 }, s.demoPvPLevelIndex.ToArray());
            Assert.True(descriptor.overrideNextLevel);
            Assert.Equal("Level3", descriptor.forcedNextLevel);
            Assert.True(s.godModeEnabled);
            Assert.False(s.pvpEnabled);
            Assert.False(s.onlineEnabled);
            Assert.False(s.analyticsEnabled);
            Assert.Equal(FpsCap.Cap30, s.fpsCap);
            Assert.Equal(LoadingType.Parallel, s.parallelLoading);
            Assert.Equal(TextureQuality.HalfRes, s.textureQuality);
            Assert.Equal(Magic.Visual.ArtSettingManager.eQualitySetting.BlurOnly, s.artQualitySetting);
            Assert.True(s.skipLoadFxes);
            // The file has no SkipLoadEnnemies element, so the flag keeps its false value while
            // skipLoadFxes turns on.
            Assert.False(s.skipLoadEnnemies);
            Assert.Equal("French", s.startLanguage);
        }

        [Fact]
        public void SettingsIniVolumesReachTheMixerOfTheStart()
        {
            ServicesWorld.Reset();
            // Here the loader is not called directly; the game starts from its first scene and
            // runs for 3 seconds of engine time, long enough to load both the saved options and
            // this file.
            WithSettingsFile("<Settings><Demo/><Levels/><Misc/><Sound><Music>-20.5</Music><SFX>loud</SFX></Sound></Settings>", () =>
            {
                Scenes.Register();
                EngineHost.Start(typeof(ScenesLoader).Assembly, Scenes.First);
                EngineHost.StepSeconds(3f);
            });

            // <Sound> children are mixer volumes, set after the saved options' (-1); an unparsable one is skipped.
            UnityEngine.Audio.AudioMixer mixer = GlobalAudioManager.singleton.audioMixer;
            float music, sfx;
            mixer.GetFloat("Music", out music);
            mixer.GetFloat("SFX", out sfx);
            Assert.Equal(-20.5f, music);
            Assert.Equal(-1f, sfx);
        }

        [Fact]
        public void WithoutSettingsIniTheDefaultsApply()
        {
            ServicesWorld.Reset();
            // Each switch is first set to the opposite of its default, so the assertions show that
            // the loader wrote the defaults and did not just leave the values alone.
            GlobalSettingsInfo s = GlobalSettingsInfo.singleton;
            s.godModeEnabled = true;
            s.pvpEnabled = false;
            s.analyticsEnabled = false;
            s.fpsCap = FpsCap.None;
            s.parallelLoading = LoadingType.Synchronous;

            WithSettingsFile(null, SettingsLoader.LoadSettings);

            Assert.False(s.godModeEnabled);
            Assert.True(s.pvpEnabled);
            Assert.True(s.onlineEnabled);
            Assert.True(s.analyticsEnabled);
            Assert.Equal(FpsCap.Cap60, s.fpsCap);
            Assert.Equal(LoadingType.Coroutine, s.parallelLoading);
            Assert.False(s.demoMode);
        }

        /// <summary>
        /// Both rows send GodModeEnabled "yes". The first row checks that valid enum names are
        /// parsed; the second sends an empty cap and an unknown loading name.
        /// </summary>
        [Theory]
        [InlineData("Cap60", FpsCap.Cap60, "Synchronous", LoadingType.Synchronous)]
        [InlineData("", FpsCap.None, "Fast", LoadingType.Coroutine)]   // unknown values: no cap, coroutine loading
        public void UnknownValuesFallBackAsTheCodeSays(string fpsCap, FpsCap expectedCap, string loading, LoadingType expectedLoading)
        {
            ServicesWorld.Reset();
            string file = "<Settings><Demo/><Levels/><Misc><FpsCap>" + fpsCap + "</FpsCap><Loading>" + loading +
                          "</Loading><GodModeEnabled>yes</GodModeEnabled></Misc></Settings>";

            WithSettingsFile(file, SettingsLoader.LoadSettings);

            Assert.Equal(expectedCap, GlobalSettingsInfo.singleton.fpsCap);
            Assert.Equal(expectedLoading, GlobalSettingsInfo.singleton.parallelLoading);
            Assert.False(GlobalSettingsInfo.singleton.godModeEnabled);   // only "true" turns it on
        }

        [Theory]
        [InlineData("true", true)]
        [InlineData("false", false)]
        public void ThePvPSwitchShowsOrHidesTheMenuEntry(string pvpEnabled, bool shown)
        {
            ServicesWorld.Reset();
            WithSettingsFile("<Settings><Demo/><Levels/><Misc><PvPEnabled>" + pvpEnabled + "</PvPEnabled></Misc></Settings>",
                SettingsLoader.LoadSettings);
            GameObject pvpButton = new GameObject("PvPButton");
            GameObject menu = new GameObject("GameModeMenu");
            // The menu stays inactive until the toggle's fields are set, so the toggle's start-up
            // code runs only when SetActive(true) is called, with its configuration in place.
            menu.SetActive(false);
            ToggleWithSettings toggle = menu.AddComponent<ToggleWithSettings>();
            toggle.target = pvpButton;
            // The toggle is set to test the PvP switch: the target is shown when the switch
            // matches the wanted state true, and inverted otherwise. So "true" shows the button
            // and "false" hides it.
            toggle.settingsToTest = ToggleWithSettings.ToggleCheck.Pvp;
            toggle.wantedState = true;
            toggle.stateIfSettingsMatch = true;
            toggle.invertIfSettingDontMatch = true;

            menu.SetActive(true);
            // One step lets the activated menu apply the toggle before the button is read.
            EngineHost.Step();

            Assert.Equal(shown, pvpButton.activeSelf);
        }
    }
}
