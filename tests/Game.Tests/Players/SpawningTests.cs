using Magic.Helpers;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Players
{
    // Job 10: spawning at the checkpoint after loading, co-op join and leave, hero change.
    public class SpawningTests
    {
        readonly ITestOutputHelper output;
        public SpawningTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void EndOfLoadingSpawnsPlayerOneAtTheCheckpoint()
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
            Custom2DController p = PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            output.WriteLine("OUT spawned " + p + " first " + PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned + " pos " + (p ? p.transform.position.ToString() : ""));
        }
    }
}
