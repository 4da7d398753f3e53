using Magic.Helpers;
using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 10: spawning at the checkpoint after loading, and a second pad joining.
    public class SpawningTests
    {
        [Fact]
        public void EndOfLoadingSpawnsPlayerOneAtTheCheckpointAndASecondPadJoinsWithTheOtherHero()
        {
            TestWorld.Reset();
            GameObject first = PlayerBuilder.PlayerPrefab(0);
            GameObject second = PlayerBuilder.PlayerPrefab(1);
            PlayerBuilder.Level(first, second);
            PlayerBuilder.Ground(0f);
            Level.LevelScene.CameraRig();
            PlayerBuilder.CheckPoint(0, 5f);
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
            EngineHost.Step(2);
            Assert.Null(PlayerNetSpawner.hardwareController[0].spawnedPlayer);

            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            Custom2DController one = PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.NotNull(one);
            Assert.True(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
            Assert.InRange(one.transform.position.x, 4.5f, 5.5f);
            Assert.Equal(0, one.UniquePlayerPrefabID);
            Assert.False(PlayerNetSpawner.hardwareController[1].activated);

            // Pad 2 presses join, then validates the hero offered (the one not taken).
            ReInput.HostPress(1, "Jump");
            EngineHost.Step(2);
            ReInput.HostRelease(1, "Jump");
            EngineHost.StepSeconds(0.5f);
            Assert.True(PlayerNetSpawner.hardwareController[1].activated);
            ReInput.HostPress(1, "MenuValidate");
            EngineHost.Step(2);
            ReInput.HostRelease(1, "MenuValidate");
            EngineHost.StepSeconds(1f);
            Custom2DController two = PlayerNetSpawner.hardwareController[1].spawnedPlayer;
            Assert.NotNull(two);
            Assert.Equal(1, two.UniquePlayerPrefabID);
            Assert.Equal(1, two.playerIdInputs);
            Assert.Equal(2, PlayerNetSpawner.SpawnedPlayers.Count);
        }
    }
}
