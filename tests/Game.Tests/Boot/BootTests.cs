/*
 * Drives the engine host through the boot, starting from the first registered scene, stepping
 * frames or simulated seconds, and then checks which scenes are loaded, the loader's flags, the
 * loading screen, the time scale and the messages sent. BootToMenu is the shared path: it resets
 * the world, hooks log and event listeners, registers scenes, starts the engine and runs eight
 * seconds. The other tests take that same path by hand, in the same order, so they can step in
 * partway: to lengthen the logo's wait, to press title input, or to load a scene while the logo
 * holds time at zero.
 */
using System.Collections.Generic;
using System.Reflection;
using Magic.Helpers;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Boot
{
    // Job 1: the boot, from the [RuntimeInitializeOnLoadMethod] methods and the Splash scene to
    // the menu scene, with the scenes the start builds (run/Scenes.cs).
    public class BootTests
    {
        // Starts the game as the start does and runs frames until the menu is loaded; the
        // messages the boot sent are returned in order, the exceptions logged are added to
        // `exceptions`.
        static List<CustomMessage> BootToMenu(List<string> exceptions = null)
        {
            // The loader, UI and scene state are static singletons shared by every test, so the
            // world is reset before anything is hooked or loaded.
            TestWorld.Reset();
            // Only Exception-type log entries are kept, and only when the caller passed a list;
            // warnings and errors are ignored.
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception && exceptions != null)
                {
                    exceptions.Add(text);
                }
            };
            List<CustomMessage> sent = new List<CustomMessage>();
            // Each listener ignores its payload and appends its own message tag, so `sent` records
            // which of the two messages arrived and in what order.
            System.Action<object> allLoaded = p => sent.Add(CustomMessage.AllScenesLoaded);
            System.Action<object> endOfLoading = p => sent.Add(CustomMessage.EndOfLoading);
            // Registered before the engine starts, because both messages are sent during the boot
            // itself.
            EventManager.AddListener(CustomMessage.AllScenesLoaded, allLoaded);
            EventManager.AddListener(CustomMessage.EndOfLoading, endOfLoading);
            try
            {
                Scenes.Register();
                // Register runs first so the scene list that Start boots from is already in place.
                EngineHost.Start(typeof(ScenesLoader).Assembly, Scenes.First);
                // Eight simulated seconds are enough for the default logo and the menu load; the
                // logo-wait test below uses this same span to show a longer wait is not yet over.
                EngineHost.StepSeconds(8f);
            }
            finally
            {
                // Removed in finally, so the listeners stop adding to the list even if the boot
                // throws.
                EventManager.RemoveListener(CustomMessage.AllScenesLoaded, allLoaded);
                EventManager.RemoveListener(CustomMessage.EndOfLoading, endOfLoading);
            }
            return sent;
        }

        [Fact]
        public void BootLoadsTheMenuSceneBehindTheLoadingScreen()
        {
            List<string> exceptions = new List<string>();
            List<CustomMessage> sent = BootToMenu(exceptions);

            Assert.Empty(exceptions);
            ScenesLoader loader = ScenesLoader.singleton;
            Assert.True(loader.IsStudioLogoDone);
            Assert.True(loader.loaded);
            Assert.True(SceneManager.GetSceneByName("Empty").isLoaded);
            Assert.True(SceneManager.GetSceneByName(loader.mainMenuSceneName).isLoaded);
            Assert.NotNull(Object.FindObjectOfType<GameModeMenu>());
            Assert.True(PlayerUI.GetPlayerUI().loadingScreen.isHiden);
            Assert.Equal(1f, Time.timeScale);
            // Exactly these two messages, each once, with AllScenesLoaded before EndOfLoading.
            Assert.Equal(new[] { CustomMessage.AllScenesLoaded, CustomMessage.EndOfLoading }, sent);
            Assert.Equal(CustomSceneManager.MapType.MainMenu, CustomSceneManager.GetMapType(loader.mainMenuSceneName));
        }

        [Fact]
        public void MenuSceneWaitsForTheStudioLogoToEnd()
        {
            TestWorld.Reset();
            Scenes.Register();
            EngineHost.Start(typeof(ScenesLoader).Assembly, Scenes.First);
            // Steps up to 60 frames until the loader exists, so the logo's idle time can be set
            // before the eight-second run below.
            for (int i = 0; i < 60 && ScenesLoader.singleton == null; i++)
            {
                EngineHost.Step();
            }
            // The logo waits ten seconds before its video, as if the scene said so.
            Object.FindObjectOfType<PlayStudioVideo>(true).idleTime = 10f;
            string menu = ScenesLoader.singleton.mainMenuSceneName;

            // After 8 s the 10 s idle wait is not over: only the Empty scene is in, and the menu
            // is held back.
            EngineHost.StepSeconds(8f);
            Assert.False(ScenesLoader.singleton.IsStudioLogoDone);
            Assert.True(SceneManager.GetSceneByName("Empty").isLoaded);
            Assert.False(SceneManager.GetSceneByName(menu).isLoaded);
            Assert.False(ScenesLoader.singleton.loaded);

            // The total of 18 s passes the 10 s wait, so the logo ends and the menu loads with the
            // loading screen hidden.
            EngineHost.StepSeconds(10f);
            Assert.True(ScenesLoader.singleton.IsStudioLogoDone);
            Assert.True(SceneManager.GetSceneByName(menu).isLoaded);
            Assert.True(PlayerUI.GetPlayerUI().loadingScreen.isHiden);
        }

        [Fact]
        public void TitlePressIsConsumedAndTheMenuStaysClosedWithoutAValidSteamClient()
        {
            BootToMenu();
            MainMenu title = Object.FindObjectOfType<MainMenu>();
            GameObject buttons = Object.FindObjectOfType<GameModeMenu>(true).gameModeMenuObject;
            Assert.False(buttons.activeSelf);
            // Precondition: the platform start check fails in the test world, which is the case
            // this test covers.
            Assert.False(PlatformManager.Current.IsStartOK());

            // Each press and each release gets two frames to be seen.
            ReInput.HostPress(0, "MenuValidate");
            EngineHost.Step(2);
            ReInput.HostRelease(0, "MenuValidate");
            EngineHost.Step(2);

            // The private field is read by reflection, so this name string must match the field in
            // MainMenu; true shows that the title press was taken.
            FieldInfo firstInputDone = typeof(MainMenu).GetField("firstInputDone", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True((bool)firstInputDone.GetValue(title));
            Assert.False(buttons.activeSelf);

            // A later input with a different action still leaves the buttons closed.
            ReInput.HostPress(0, "Jump");
            EngineHost.Step(2);
            ReInput.HostRelease(0, "Jump");
            Assert.False(buttons.activeSelf);
        }

        // A scene load that begins while the logo holds the game frozen (its black screen fading
        // in) ends the logo: time runs again, players may spawn and the loaded scene comes in.
        [Fact]
        public void SceneLoadDuringTheStudioLogoEndsIt()
        {
            TestWorld.Reset();
            Scenes.Register();
            EngineHost.Start(typeof(ScenesLoader).Assembly, Scenes.First);
            // Steps up to 600 frames until the loader exists and the logo has frozen time.
            for (int i = 0; i < 600 && (ScenesLoader.singleton == null || Time.timeScale != 0f); i++)
            {
                EngineHost.Step();
            }
            // Shows that the loop stopped on the freeze and not on the frame cap.
            Assert.Equal(0f, Time.timeScale);
            string menu = ScenesLoader.singleton.mainMenuSceneName;

            // The load begins while the time scale is still zero.
            CustomSceneManager.CompleteLoadScene(menu);
            EngineHost.StepSeconds(8f);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(PlayerNetSpawner.canSpawnPlayer);
            Assert.True(ScenesLoader.singleton.IsStudioLogoDone);
            Assert.True(SceneManager.GetSceneByName(menu).isLoaded);
            // The true flag includes inactive objects, so null means no logo object remains.
            Assert.Null(Object.FindObjectOfType<PlayStudioVideo>(true));
        }
    }
}
