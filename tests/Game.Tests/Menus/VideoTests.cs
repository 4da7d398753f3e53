using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 5: the intro video (once, remembered in the save) and the attract video when the menu is idle.
    public class VideoTests
    {
        // The attract video as its prefab holds it: PlayVideoWhenIdle with its black screen and subtitles.
        static PlayVideoWhenIdle VideoObject(GameObject go, float idleTime)
        {
            PlayVideoWhenIdle video = go.AddComponent<PlayVideoWhenIdle>();
            LoadingWorld.FillSerialized(video, 0);
            // The idle time and fade are set after FillSerialized, so these values override
            // whatever it filled.
            video.idleTime = idleTime;
            video.fadeDuration = 0.2f;
            video.blackScreen = LoadingWorld.Child<RawImage>(go, "Black");
            video.subtitleAnimator = LoadingWorld.Child<Animator>(go, "Subtitles");
            video.subtitleAnimator.gameObject.SetActive(false);
            return video;
        }

        [Fact]
        public void IntroPlaysOnceThenTheMapSelectorOpens()
        {
            LoadingWorld.Reset();
            GameModeMenu menu = null;
            LoadVideoAndPlayIfNeeded intro = null;
            EngineHost.RegisterScene(LoadingWorld.Menu, () =>
            {
                GameObject canvas = new GameObject("MenuCanvas");
                canvas.SetActive(false);
                menu = LoadingWorld.Child<GameModeMenu>(canvas, "GameModeMenu");
                menu.cameraTarget = LoadingWorld.Child<CameraTargetEditor>(canvas, "CameraTarget");
                menu.gameModeMenuObject = MenuWorld.AddMenu(canvas.transform, "GameModeButtons", "Adventure");
                menu.gameModeMenuObject.SetActive(true);
                intro = LoadingWorld.Child<LoadVideoAndPlayIfNeeded>(canvas, "Intro");
                intro.toLoadIfAlreadyDisplayed = menu;
                GameObject prefab = EngineHost.CreatePrefab("IntroVideo");
                // An idle time of 0 lets the intro start without waiting. ShowMenuAtEnd is turned
                // off on the intro.
                VideoObject(prefab, 0f).ShowMenuAtEnd = false;
                intro.prefab = prefab;
                canvas.SetActive(true);
            });
            LoadingWorld.Build(LoadingWorld.Menu);
            LoadingWorld.AddAdditionalMenu<AdditionalMenuUI>(AdditionalMenuData.AdditionalMenuType.MapSelector);
            EngineHost.StepSeconds(6f);
            Assert.False(SaveManager.GetSavedData().savedGameValues.alreadyDisplayedIntroVideo);

            intro.WaitForLoadedThenDisplayThenLoadMapSelector();
            bool played = false;
            // The loop is capped at 300 frames, so a selector that never opens fails the asserts
            // instead of hanging. played is OR-ed across frames because isVideoPlaying is only
            // true partway through.
            for (int i = 0; i < 300 && !LoadingWorld.UI.IsInAdditionalMenu; i++)
            {
                EngineHost.Step();
                played |= PlayVideoWhenIdle.singleton && PlayVideoWhenIdle.singleton.isVideoPlaying;
            }
            Assert.True(played);
            Assert.True(SaveManager.GetSavedData().savedGameValues.alreadyDisplayedIntroVideo);
            Assert.True(LoadingWorld.UI.IsInAdditionalMenu);

            // The second time, the save remembers the intro: the selector opens straight away.
            LoadingWorld.UI.DisableAdditionalMenu(false);
            EngineHost.Step(2);
            // The playing flag is cleared by hand, so the assert below shows the second call did
            // not start the video again.
            PlayVideoWhenIdle.singleton.isVideoPlaying = false;
            intro.WaitForLoadedThenDisplayThenLoadMapSelector();
            EngineHost.Step(3);
            Assert.True(LoadingWorld.UI.IsInAdditionalMenu);
            Assert.False(PlayVideoWhenIdle.singleton.isVideoPlaying);
        }

        [Fact]
        public void IdleMenuPlaysTheAttractVideoAndInputPutsItOff()
        {
            LoadingWorld.Reset();
            GameObject buttons = null;
            EngineHost.RegisterScene(LoadingWorld.Menu, () =>
            {
                buttons = MenuWorld.AddMenu(new GameObject("MenuCanvas").transform, "GameModeButtons", "Adventure");
            });
            LoadingWorld.Build(LoadingWorld.Menu);
            EngineHost.StepSeconds(6f);
            LoadingWorld.UI.menuManager.ShowMenu(buttons);
            // The menu's idle video, counting from its start.
            PlayVideoWhenIdle video = VideoObject(new GameObject("AttractVideo"), 2f);
            // The press comes 1.5 seconds in and restarts the idle count. Only 1.5 seconds pass
            // after it, less than the 2-second idle time, so no video plays even though 3 seconds
            // have passed in all.
            EngineHost.StepSeconds(1.5f);
            MenuWorld.Press("Jump");
            EngineHost.StepSeconds(1.5f);
            Assert.False(video.isVideoPlaying);
            Assert.True(buttons.activeSelf);

            bool hidMenu = false;
            // The loop runs until the video object deactivates itself. hidMenu records any frame
            // where the video plays while the buttons are hidden.
            for (int i = 0; i < 300 && video.gameObject.activeSelf; i++)
            {
                EngineHost.Step();
                hidMenu |= video.isVideoPlaying && !buttons.activeSelf;
            }
            Assert.True(hidMenu);
            Assert.False(video.gameObject.activeSelf);
            Assert.True(buttons.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
