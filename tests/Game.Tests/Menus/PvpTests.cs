using TMPro;
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 24: a local versus match: PvpSystem starts the mode in its map, PvPBehavior gives each
    // player its lives, and when one team has none left the match ends on the results screen.
    // The players' spawning and deaths are stood in for (the spawned heroes are the Players part's).
    public class PvpTests
    {
        [Fact]
        public void MatchEndsWhenOneTeamIsOutOfLivesAndNamesTheWinner()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            GameObject countdown = EngineHost.CreatePrefab("Countdown321");
            countdown.AddComponent<Animator>();
            countdown.AddComponent<CanvasGroup>();
            EngineHost.RegisterScene("Arena", () =>
            {
                GameObject go = new GameObject("PvpSystem");
                go.SetActive(false);
                PvpSystem system = go.AddComponent<PvpSystem>();
                LoadingWorld.FillSerialized(system, 0);
                system.mapGameMode = GlobalGameplayManager.GameMode.PvP;
                system.countdownBundle = new BundleReference { prefab = countdown };
                go.SetActive(true);
            });
            LoadingWorld.BootTo(LoadingWorld.Menu);
            PlayerUI ui = LoadingWorld.UI;
            ui.pvpData.pvp_EndOfGame = MenuWorld.AddMenu(ui.transform, "PvpEndOfGame", "PlayAgain");
            ui.pvpData.pvp_WinnerName = LoadingWorld.Child<TextMeshProUGUI>(ui.pvpData.pvp_EndOfGame, "Winner");
            GlobalGameplayManager gameplay = SingletonMagic<GlobalGameplayManager>.singleton;
            gameplay.pvpBehavior.slowMotionDuration = 1f;

            // Two local players on two teams, as the player chooser leaves them.
            HardwareControllerAndInfo second = PlayerNetSpawner.hardwareController[1];
            second.SetActive(true);
            second.pvpData.team = 1;
            PlayerNetSpawner.hardwareController[0].pvpData.team = 0;
            gameplay.ChangeGameMode(GlobalGameplayManager.GameMode.PvP);
            CustomSceneManager.CompleteLoadScene("Arena", false);
            EngineHost.StepSeconds(6f);
            Assert.Equal(GlobalGameplayManager.GameMode.PvP, gameplay.GetCurrentGameMode());
            Assert.Equal(3, PlayerNetSpawner.hardwareController[0].pvpData.lives);
            Assert.Equal(3, second.pvpData.lives);
            Assert.False(ui.pvpData.pvp_EndOfGame.activeSelf);

            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;   // the heroes are in
            second.pvpData.lives = 0;                                        // team 1 lost its last life
            EngineHost.StepSeconds(8f);
            Assert.True(ui.pvpData.pvp_EndOfGame.activeSelf);
            Assert.Contains("Team 0", ui.pvpData.pvp_WinnerName.text);
            Assert.DoesNotContain("Team 1", ui.pvpData.pvp_WinnerName.text);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
