using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 24: a capture-the-flag match: PvpSystem starts the map's mode, each flag brought home
    // scores for the carrier's team (the map's ScoreCaptureTheFlag action), and the first team to
    // the winning score ends the match on the results screen.
    public class CaptureTheFlagTests
    {
        [Fact]
        public void FirstTeamToTheWinningScoreEndsTheMatchAndIsNamed()
        {
            LoadingWorld.Reset();
            // The game's four heroes, the first two playable.
            LoadingWorld.Heroes = new[] { Players.PlayerBuilder.PlayerPrefab(0), Players.PlayerBuilder.PlayerPrefab(1), EngineHost.CreatePrefab("Hero2"), EngineHost.CreatePrefab("Hero3") };
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            MenuWorld.RegisterArena("FlagArena", GlobalGameplayManager.GameMode.CaptureTheFlag, MenuWorld.Countdown(), system => MenuWorld.AddSpawnPoints(2));
            LoadingWorld.Build(LoadingWorld.Menu);
            GlobalGameplayManager gameplay = SingletonMagic<GlobalGameplayManager>.singleton;
            gameplay.captureTheFlagBehavior = LoadingWorld.Child<CaptureTheFlagBehavior>(gameplay.gameObject, "CaptureTheFlagBehavior");
            gameplay.captureTheFlagBehavior.enabled = false;
            gameplay.captureTheFlagBehavior.maxGameDuration = 180f;   // as the match options leave it
            EngineHost.StepSeconds(6f);
            PlayerUI ui = LoadingWorld.UI;
            MenuWorld.AddPvpEndOfGame(ui);

            // Two local players with their heroes on two teams.
            MenuWorld.ChooseLocalHeroes(2);
            HardwareControllerAndInfo second = PlayerNetSpawner.hardwareController[1];
            gameplay.ChangeGameMode(GlobalGameplayManager.GameMode.CaptureTheFlag);
            CustomSceneManager.CompleteLoadScene("FlagArena", false);
            EngineHost.StepSeconds(8f);
            Assert.True(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
            Assert.Equal(GlobalGameplayManager.GameMode.CaptureTheFlag, gameplay.GetCurrentGameMode());

            // Player 2's hero brings the flag home three times.
            GameObject hero = second.spawnedPlayer.gameObject;
            for (int i = 0; i < 3; i++)
            {
                Assert.False(ui.pvpData.pvp_EndOfGame.activeSelf);
                new GameObject("FlagZone").AddComponent<PlayMakerFSM>().Fsm.AddState("Score", new ScoreCaptureTheFlag { target = new HutongGames.PlayMaker.FsmGameObject { Value = hero } });
                EngineHost.Step(3);
            }
            EngineHost.StepSeconds(8f);
            Assert.True(ui.pvpData.pvp_EndOfGame.activeSelf);
            Assert.Contains("Team 1", ui.pvpData.pvp_WinnerName.text);
            Assert.DoesNotContain("Team 0", ui.pvpData.pvp_WinnerName.text);
        }
    }
}
