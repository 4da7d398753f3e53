/*
 * Builds a small scene with MenuWorld (a TimeManager, an event system and the player HUD), steps
 * the engine with EngineHost, and checks PauseManager's flags and Time.timeScale. Pausing is
 * driven by the Start button, direct PauseManager calls, a PauseGameActivable and PlayMaker
 * actions; slow motion and level time scales are checked against pausing and resetting.
 */
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 28: pause and time control.
    public class PauseTests
    {
        [Fact]
        public void StartButtonPausesTheGameMapAndCancelResumesIt()
        {
            // Reset first, since the pause flags and Time.timeScale are static and would otherwise
            // carry over from an earlier test.
            MenuWorld.Reset();
            new GameObject("TimeManager").AddComponent<TimeManager>();
            MenuWorld.AddEventSystem();
            PlayerUI ui = MenuWorld.AddPlayerUI();
            // Start pauses only on a game map; StartButtonDoesNotPauseOutsideAGameMap checks the
            // other case.
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
            EngineHost.Step();

            MenuWorld.Press("Start");
            Assert.True(PauseManager.IsTimePaused);
            Assert.True(PlayerUI.IsPauseMenuShown);
            Assert.True(ui.pauseMenu.activeSelf);
            // With the scale at 0, half a second of real frames adds nothing to Time.time.
            float before = Time.time;
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(before, Time.time);

            MenuWorld.Press("MenuCancel");
            // Cancel from the pause menu resumes fully: the pause flag clears, the menu hides and
            // the scale goes back to 1.
            Assert.False(PauseManager.IsPaused);
            Assert.False(ui.pauseMenu.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void CancelInTheOptionsOpenedFromPauseGoesBackToThePauseMenuStillPaused()
        {
            MenuWorld.Reset();
            new GameObject("TimeManager").AddComponent<TimeManager>();
            MenuWorld.AddEventSystem();
            PlayerUI ui = MenuWorld.AddPlayerUI();
            GameObject options = MenuWorld.AddMenu(ui.transform, "Options", "Video");
            options.AddComponent<AllOptionsMenu>().firstSelectedObjets = new GameObject[0];
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
            EngineHost.Step();
            MenuWorld.Press("Start");
            // Options opened on top of the pause menu, so cancel should step back to the pause
            // menu rather than resume.
            ui.menuManager.ShowMenu(options);
            EngineHost.Step();

            MenuWorld.Press("MenuCancel");
            Assert.True(ui.pauseMenu.activeSelf);
            Assert.True(PauseManager.IsTimePaused);
        }

        [Fact]
        public void StartButtonDoesNotPauseOutsideAGameMap()
        {
            // No TimeManager and no game map type set here, so Start has nothing to pause.
            MenuWorld.Reset();
            MenuWorld.AddEventSystem();
            MenuWorld.AddPlayerUI();
            EngineHost.Step();

            MenuWorld.Press("Start");
            Assert.False(PauseManager.IsPaused);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void SlowMotionSlowsTimeThenEnds()
        {
            MenuWorld.Reset();
            new GameObject("TimeManager").AddComponent<TimeManager>();
            EngineHost.Step();

            // Quarter speed for 0.25 s of scaled time.
            TimeManager.SlowMotion(0.25f, 0.25f);
            EngineHost.Step();
            Assert.Equal(0.25f, Time.timeScale);
            // 0.25 s of scaled time at a quarter speed lasts about one real second.
            EngineHost.StepSeconds(0.8f);
            Assert.Equal(0.25f, Time.timeScale);
            // After 0.8 s real (0.2 s scaled), slow motion still holds; 0.4 s more brings it to
            // 0.3 s scaled, past 0.25, so the scale is back to 1.
            EngineHost.StepSeconds(0.4f);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void PausingDuringSlowMotionResumesAtNormalSpeed()
        {
            MenuWorld.Reset();
            new GameObject("TimeManager").AddComponent<TimeManager>();
            EngineHost.Step();
            // Half speed for 5 s, so slow motion is still running when the pause comes.
            TimeManager.SlowMotion(0.5f, 5f);
            EngineHost.Step();

            PauseManager.PauseGame();
            EngineHost.Step();
            Assert.Equal(0f, Time.timeScale);
            // Resuming gives 1, not the 0.5 of the unfinished slow motion.
            PauseManager.ResumeGame();
            EngineHost.Step();
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void PauseIsRefusedWhileALevelIsStillLoading()
        {
            MenuWorld.Reset();
            GameObject loader = new GameObject("ScenesLoader");
            // Kept inactive so Awake does not run on AddComponent; it is called by hand so the
            // loader exists with loaded still false.
            loader.SetActive(false);
            ScenesLoader scenesLoader = loader.AddComponent<ScenesLoader>();
            scenesLoader.Awake();

            PauseManager.PauseGame();
            Assert.False(PauseManager.IsPaused);
            // Once the level counts as loaded, the same call pauses.
            scenesLoader.loaded = true;
            PauseManager.PauseGame();
            Assert.True(PauseManager.IsTimePaused);
            Object.DestroyImmediate(loader);
        }

        [Fact]
        public void LevelScriptingPausesThroughTheActivableAndResumesThroughTheAction()
        {
            MenuWorld.Reset();
            new GameObject("TimeManager").AddComponent<TimeManager>();
            MenuWorld.AddEventSystem();
            MenuWorld.AddPlayerUI();
            PauseGameActivable pause = new GameObject("PauseZone").AddComponent<PauseGameActivable>();
            // OnlyPauseGame stops time without showing the pause menu, as the asserts after
            // Activate show.
            pause.type = PauseGameActivable.PauseType.OnlyPauseGame;
            EngineHost.Step();

            pause.Activate();
            EngineHost.Step();
            Assert.True(PauseManager.IsTimePaused);
            Assert.False(PlayerUI.IsPauseMenuShown);

            var fsm = new GameObject("Resume").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Unpause", new HutongGames.PlayMaker.Actions.PauseGame { type = HutongGames.PlayMaker.Actions.PauseGame.PauseType.Unpause });
            // Two frames give the new FSM time to enter its state and run the Unpause action.
            EngineHost.Step(2);
            Assert.False(PauseManager.IsPaused);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void LevelDesignTimeScaleIsKeptAndClampedUntilReset()
        {
            MenuWorld.Reset();
            new GameObject("TimeManager").AddComponent<TimeManager>();
            EngineHost.Step();
            var fsm = new GameObject("SlowZone").AddComponent<PlayMakerFSM>();
            var scale = fsm.FsmVariables.Add(new HutongGames.PlayMaker.FsmFloat("Scale") { Value = 5f });
            fsm.Fsm.AddState("Set", new HutongGames.PlayMaker.Actions.SetTime { newTimeScale = scale });
            // The FSM asks for 5; the manager caps it, so 2 is expected.
            EngineHost.Step(3);
            // The level's ratio is kept (the manager doesn't put time back) and clamped to 2.
            Assert.Equal(2f, Time.timeScale);
            // Only an explicit reset brings the scale back to 1.
            TimeManager.ResetTimeScale();
            EngineHost.Step();
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
