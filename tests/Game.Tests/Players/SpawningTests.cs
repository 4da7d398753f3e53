/*
 * Tests for how PlayerNetSpawner spawns heroes, lets a second pad join, and handles leaving or
 * switching hero. Every test first builds the same two-hero map, then sends EndOfLoading and runs
 * two seconds so pad 0's hero spawns. Only after that are pad inputs fed through ReInput's host
 * presses. The asserts read the spawner's static state: hardwareController per pad,
 * availablePlayers per hero, and SpawnedPlayers.
 */
using Magic.Helpers;
using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 10: spawning at the checkpoint after loading, and a second pad joining.
    public class SpawningTests
    {
        /// <summary>
        /// Resets the world, then builds two hero prefabs (0 and 1), a level holding both, ground
        /// at height 0, a camera rig and a checkpoint. The spawn test expects pad 0's hero to land
        /// within half a unit of x = 5, which is this checkpoint. The map is marked as a game map
        /// before the two settling frames run.
        /// </summary>
        static void TwoHeroMap()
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
        }

        /// <summary>
        /// Replays the join sequence from the first test. Jump activates pad 1 and MenuValidate
        /// takes the hero offered. The final second lets the spawn finish. It only works after
        /// EndOfLoading has spawned pad 0, because hero 1 must be the one left free.
        /// </summary>
        static void SecondPadJoins()
        {
            ReInput.HostPress(1, "Jump");
            EngineHost.Step(2);
            ReInput.HostRelease(1, "Jump");
            EngineHost.StepSeconds(0.5f);
            ReInput.HostPress(1, "MenuValidate");
            EngineHost.Step(2);
            ReInput.HostRelease(1, "MenuValidate");
            EngineHost.StepSeconds(1f);
        }

        [Fact]
        public void EndOfLoadingSpawnsPlayerOneAtTheCheckpointAndASecondPadJoinsWithTheOtherHero()
        {
            TwoHeroMap();
            // Nothing spawns before the loading-end message, so pad 0 has no hero yet.
            Assert.Null(PlayerNetSpawner.hardwareController[0].spawnedPlayer);

            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            Custom2DController one = PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.NotNull(one);
            Assert.True(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
            // The range around x = 5 leaves room for the hero to settle after two seconds.
            Assert.InRange(one.transform.position.x, 4.5f, 5.5f);
            Assert.Equal(0, one.UniquePlayerPrefabID);
            Assert.False(PlayerNetSpawner.hardwareController[1].activated);

            // Pad 2 presses join, then validates the hero offered (the one not taken).
            ReInput.HostPress(1, "Jump");
            EngineHost.Step(2);
            ReInput.HostRelease(1, "Jump");
            EngineHost.StepSeconds(0.5f);
            // After Jump the pad counts as activated, but it has no hero until MenuValidate.
            Assert.True(PlayerNetSpawner.hardwareController[1].activated);
            ReInput.HostPress(1, "MenuValidate");
            EngineHost.Step(2);
            ReInput.HostRelease(1, "MenuValidate");
            EngineHost.StepSeconds(1f);
            Custom2DController two = PlayerNetSpawner.hardwareController[1].spawnedPlayer;
            Assert.NotNull(two);
            // Hero 0 is taken, so pad 1 gets hero 1, and its input id matches the pad index.
            Assert.Equal(1, two.UniquePlayerPrefabID);
            Assert.Equal(1, two.playerIdInputs);
            Assert.Equal(2, PlayerNetSpawner.SpawnedPlayers.Count);
        }

        [Fact]
        public void HoldingChangePlayerTwoSecondsLeavesTheGameAndFreesTheHero()
        {
            TwoHeroMap();
            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            SecondPadJoins();
            Assert.NotNull(PlayerNetSpawner.hardwareController[1].spawnedPlayer);

            // Held past one second the pad is still in. After 2.5 seconds of holding it has left,
            // so the leave threshold lies between the two.
            ReInput.HostPress(1, "Change Player");
            EngineHost.StepSeconds(1f);
            Assert.True(PlayerNetSpawner.hardwareController[1].activated, "still in after one second");
            EngineHost.StepSeconds(1.5f);
            ReInput.HostRelease(1, "Change Player");
            EngineHost.StepSeconds(0.5f);
            Assert.False(PlayerNetSpawner.hardwareController[1].activated);
            Assert.Null(PlayerNetSpawner.hardwareController[1].spawnedPlayer);
            Assert.Single(PlayerNetSpawner.SpawnedPlayers);
            // Leaving gives hero 1 back to the pool, while pad 0 stays active.
            Assert.True(PlayerNetSpawner.availablePlayers[1].Available);
            Assert.True(PlayerNetSpawner.hardwareController[0].activated);
        }

        [Fact]
        public void ChangePlayerPressThenJumpSwitchesToTheFreeHero()
        {
            TwoHeroMap();
            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            Custom2DController before = PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.Equal(0, before.UniquePlayerPrefabID);

            // A short three-frame press enters the ChangePlayer state instead of leaving. Jump
            // then switches pad 0 from hero 0 to the free hero 1, which swaps their availability.
            ReInput.HostPress(0, "Change Player");
            EngineHost.Step(3);
            ReInput.HostRelease(0, "Change Player");
            EngineHost.StepSeconds(0.3f);
            Assert.True(before.stateMachine.IsStateActive("ChangePlayer"));
            ReInput.HostPress(0, "Jump");
            EngineHost.Step(2);
            ReInput.HostRelease(0, "Jump");
            EngineHost.StepSeconds(1.5f);

            Custom2DController after = PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.NotNull(after);
            Assert.Equal(1, after.UniquePlayerPrefabID);
            Assert.False(after.IsDead);
            Assert.True(PlayerNetSpawner.availablePlayers[0].Available);
            Assert.False(PlayerNetSpawner.availablePlayers[1].Available);
        }

        [Fact]
        public void AnObjectTaggedPlayerWithoutAControllerLeavesThePlayerListWhole()
        {
            TwoHeroMap();
            // An extra object with the Player tag but no controller must not change the count:
            // both heroes are still expected in SpawnedPlayers.
            new GameObject("PlayerTaggedProp").tag = "Player";
            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            SecondPadJoins();
            Assert.Equal(2, PlayerNetSpawner.SpawnedPlayers.Count);
            Assert.NotNull(PlayerNetSpawner.hardwareController[1].spawnedPlayer);
        }
    }
}
