/*
 * Checks that a level exit with triggerEndOfLevelStats shows the score menu with the run's
 * statistics while the current level stays loaded. The next level loads only after MenuValidate is
 * pressed. The statistics manager, end-of-level stats and score menu are built by hand under a
 * root marked DontDestroyOnLoad, so they outlive both level loads.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 22: end-of-level statistics and scoring.
    public class EndOfLevelTests
    {
        /// <summary>
        /// Builds an inactive row holding a Text for one statistic and returns that Text.
        /// </summary>
        static Text AddStat(GameObject parent, string name)
        {
            GameObject row = new GameObject(name + "Row");
            row.transform.SetParent(parent.transform);
            row.SetActive(false);
            return LoadingWorld.Child<Text>(row, name);
        }

        [Fact]
        public void LevelExitShowsThePlayersScoreThenLoadsTheNextLevelOnValidate()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            EngineHost.RegisterScene("Level8", () => new GameObject("Level8Content"));
            EngineHost.RegisterScene("Level9", () => new GameObject("Level9Content"));
            LoadingWorld.BootTo(LoadingWorld.Menu);
            GameObject managers = new GameObject("EndOfLevelManagers");
            // DontDestroyOnLoad keeps these managers alive when Level8 and then Level9 replace the
            // loaded scene.
            Object.DontDestroyOnLoad(managers);
            LoadingWorld.Child<StatisticsManager>(managers, "StatisticsManager");
            EndOfLevelStats stats = LoadingWorld.Child<EndOfLevelStats>(managers, "EndOfLevelStats");
            EndOfLevelScoreMenu ui = LoadingWorld.Child<EndOfLevelScoreMenu>(managers, "EndOfLevelScoreMenu");
            ui.fadeAnimator = ui.gameObject.AddComponent<Animator>();
            ui.totalScore = LoadingWorld.Child<Text>(ui.gameObject, "Total");
            ui.soloOnly = new GameObject("SoloOnly");
            ui.soloOnly.transform.SetParent(ui.transform);
            ui.onlyOnePlayer.kills = AddStat(ui.soloOnly, "Kills");
            ui.onlyOnePlayer.deaths = AddStat(ui.soloOnly, "Deaths");
            // The menu starts hidden, so its activation below comes from the exit.
            ui.gameObject.SetActive(false);
            stats.endOfLevelUI = ui;
            CustomSceneManager.CompleteLoadScene("Level8");
            EngineHost.StepSeconds(6f);

            // What the player did in the level: 3 kills, 4 coins, one life lost.
            var hardware = PlayerNetSpawner.ActiveHardwareController[0];
            for (int i = 0; i < 3; i++)
            {
                hardware.perMapStatistics.EnemyKilled();
            }
            hardware.perMapStatistics.CoinCollected(4);
            hardware.perMapStatistics.LifeLost();
            LoadSceneActivable exit = new GameObject("LevelExit").AddComponent<LoadSceneActivable>();
            exit.toLoad = "Level9";
            exit.triggerEndOfLevelStats = true;

            exit.Activate();
            // After 1.5 s the menu is up and Level8 is still loaded; nothing moves on without
            // input.
            EngineHost.StepSeconds(1.5f);
            Assert.True(ui.gameObject.activeSelf);
            Assert.True(ui.soloOnly.activeSelf);
            // 3 kills x 1 + 4 coins x 0.25 - 1 death x 5 is below zero: the score stays at 0.
            Assert.Equal("0", ui.totalScore.text);
            Assert.Equal("3", ui.onlyOnePlayer.kills.text);
            // Deaths are shown as a penalty: one lost life at 5 points each.
            Assert.Equal("- 5", ui.onlyOnePlayer.deaths.text);
            Assert.NotNull(GameObject.Find("Level8Content"));

            EngineHost.StepSeconds(1.5f);
            MenuWorld.Press("MenuValidate");
            // Seven seconds cover the load of Level9, after which the score menu is hidden again.
            EngineHost.StepSeconds(7f);
            Assert.NotNull(GameObject.Find("Level9Content"));
            Assert.False(ui.gameObject.activeSelf);
        }
    }
}
