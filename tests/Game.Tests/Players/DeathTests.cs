using Magic.Helpers;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 16: death, the checkpoint reload when no hero is left, and checkpoints activated on the way.
    public class DeathTests
    {
        [Fact]
        public void RunningIntoTheNextCheckpointActivatesItAndSavesIt()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            Level.LevelScene.CameraRig();
            PlayerBuilder.CheckPoint(0, 5f);
            CheckPoint next = PlayerBuilder.CheckPoint(1, 12f);
            next.autoUnlocked = true;
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
            EngineHost.Step(2);
            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            Assert.Equal(0, SaveManager.GetSavedData().savedGameValues.checkPointID);
            Assert.False(next.Activated);

            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(1.5f);
            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            Assert.True(PlayerNetSpawner.hardwareController[0].spawnedPlayer.transform.position.x > 12f);
            Assert.True(next.Activated);
            Assert.Equal(1, SaveManager.GetSavedData().savedGameValues.checkPointID);
            Assert.Same(next, CheckPoint.GetLastCheckPoint());
        }

        [Fact]
        public void LifeReachingZeroEntersTheDeadStateAndWithNoHeroLeftTheCheckpointReloads()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            Level.LevelScene.CameraRig();
            PlayerBuilder.CheckPoint(0, 5f);
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
            EngineHost.Step(2);
            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            PlayerControllerCustom pc = (PlayerControllerCustom)PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.Equal(0, SaveManager.GetSavedData().savedGameValues.checkPointID);

            // A hit larger than the life left kills.
            Assert.False(pc.HealthManager.EffectiveApplyDamage(pc.HealthManager.CurrentLife + 1f, null));
            EngineHost.Step(2);
            Assert.True(pc.IsDead);
            Assert.True(pc.stateMachine.IsStateActive("Dead"));
            Assert.Equal(0f, pc.HealthManager.CurrentLife);
            Assert.Contains(pc, PlayerNetSpawner.DeadPlayers);

            // The only hero is dead and no other can be chosen: after the delay the map reloads from
            // its last checkpoint, which starts the players' spawning over.
            EngineHost.StepSeconds(1f);
            Assert.True(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
            EngineHost.StepSeconds(3.5f);
            Assert.False(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
            Assert.Empty(PlayerNetSpawner.DeadPlayers);
        }
    }
}
