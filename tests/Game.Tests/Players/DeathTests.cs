/*
 * Covers three outcomes of dying on a game map: activating and saving a checkpoint by running into
 * it, reloading from the last checkpoint when the only hero dies, and reviving a dead hero by
 * standing a teammate near its soul. Each test builds a level with ground, a camera rig and
 * checkpoint 0 at x=5, and sets the map type to GameMap. It then sends EndOfLoading and waits 2 s,
 * after which the spawner has placed the heroes and the save records checkpoint 0. Heroes are read
 * from the spawner's hardware slots rather than built directly.
 */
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
            // The second argument places the checkpoint along the ground: 0 at x=5 here, and 1 at
            // x=12 below, which is why the run must pass x=12.
            PlayerBuilder.CheckPoint(0, 5f);
            CheckPoint next = PlayerBuilder.CheckPoint(1, 12f);
            next.autoUnlocked = true;
            // The map type is set to GameMap before the loading message is sent.
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
            EngineHost.Step(2);
            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            // Only checkpoint 0 is saved at this point; the next one is still inactive.
            Assert.Equal(0, SaveManager.GetSavedData().savedGameValues.checkPointID);
            Assert.False(next.Activated);

            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(1.5f);
            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            // 1.5 s of running right has to carry the hero past x=12.
            Assert.True(PlayerNetSpawner.hardwareController[0].spawnedPlayer.transform.position.x > 12f);
            Assert.True(next.Activated);
            Assert.Equal(1, SaveManager.GetSavedData().savedGameValues.checkPointID);
            // The newly activated checkpoint becomes the one that a reload would use.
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
            // The hero here comes from the spawner after EndOfLoading, so it is read from slot 0
            // and cast to the player controller type.
            PlayerControllerCustom pc = (PlayerControllerCustom)PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.Equal(0, SaveManager.GetSavedData().savedGameValues.checkPointID);

            // A hit larger than the life left kills.
            Assert.False(pc.HealthManager.EffectiveApplyDamage(pc.HealthManager.CurrentLife + 1f, null));
            EngineHost.Step(2);
            Assert.True(pc.IsDead);
            Assert.True(pc.stateMachine.IsStateActive("Dead"));
            // Life is set to 0 exactly, not left negative by the oversized hit.
            Assert.Equal(0f, pc.HealthManager.CurrentLife);
            Assert.Contains(pc, PlayerNetSpawner.DeadPlayers);

            // The only hero is dead and no other can be chosen: after the delay the map reloads from
            // its last checkpoint, which starts the players' spawning over.
            EngineHost.StepSeconds(1f);
            // One second after the death the reload has not started yet, so the spawner still
            // reports its first players as spawned.
            Assert.True(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
            EngineHost.StepSeconds(3.5f);
            // By 4.5 s after the death the flag has been cleared, which marks the spawning
            // starting over, and the dead list has been emptied.
            Assert.False(PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned);
            Assert.Empty(PlayerNetSpawner.DeadPlayers);
        }

        [Fact]
        public void TeammateStayingNearTheDeadSoulRevivesTheHero()
        {
            // Two hero prefabs on pads 0 and 1; DeadSoulLoaded prepares the soul that the death
            // will leave behind.
            TestWorld.Reset();
            GameObject first = PlayerBuilder.PlayerPrefab(0);
            GameObject second = PlayerBuilder.PlayerPrefab(1);
            PlayerBuilder.Level(first, second);
            PlayerBuilder.Ground(0f);
            PlayerBuilder.DeadSoulLoaded();
            Level.LevelScene.CameraRig();
            PlayerBuilder.CheckPoint(0, 5f);
            CustomSceneManager.currentMapType = CustomSceneManager.MapType.GameMap;
            EngineHost.Step(2);
            EventManager.SendMessage(null, CustomMessage.EndOfLoading);
            EngineHost.StepSeconds(2f);
            // Pad 1 presses Jump and then MenuValidate; after these steps both hardware slots hold
            // a spawned hero, and the test reads them into one and two.
            Rewired.ReInput.HostPress(1, "Jump");
            EngineHost.Step(2);
            Rewired.ReInput.HostRelease(1, "Jump");
            EngineHost.StepSeconds(0.5f);
            Rewired.ReInput.HostPress(1, "MenuValidate");
            EngineHost.Step(2);
            Rewired.ReInput.HostRelease(1, "MenuValidate");
            EngineHost.StepSeconds(1f);
            PlayerControllerCustom one = (PlayerControllerCustom)PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            PlayerControllerCustom two = (PlayerControllerCustom)PlayerNetSpawner.hardwareController[1].spawnedPlayer;

            // Player one dies away from player two: a soul is left where it fell.
            one.transform.position = new Vector3(15f, 0f, 0f);
            // One is moved to x=15 first, so its soul lands far from two; the range check that
            // follows allows 2 either way.
            EngineHost.Step(2);
            one.HealthManager.EffectiveApplyDamage(one.HealthManager.CurrentLife + 1f, null);
            EngineHost.StepSeconds(1f);
            Assert.Single(PlayerNetSpawner.DeadSouls);
            DeadSoul soul = PlayerNetSpawner.DeadSouls[0];
            Assert.Same(one, soul.deadController);
            Assert.InRange(soul.transform.position.x, 13f, 17f);
            Assert.True(one.IsDead);

            // Player two runs to the soul and stays by it.
            Rewired.ReInput.HostSetAxis(1, "Move Horizontal", 1f);
            // Up to 180 frames of running right, stopping once two is within 1 of the soul's x.
            for (int i = 0; i < 180 && two.transform.position.x < soul.transform.position.x - 1f; i++)
            {
                EngineHost.Step(1);
            }
            Rewired.ReInput.HostSetAxis(1, "Move Horizontal", 0f);
            EngineHost.StepSeconds(1.5f);
            Assert.True(PlayerNetSpawner.hardwareController[0].spawnedPlayer.IsDead, "not before timeBeforeRez");
            // 4.5 s in all near the soul is enough for the revive, while 1.5 s was not.
            EngineHost.StepSeconds(3f);
            // The hero is read from slot 0 again, so the test does not depend on the revived hero
            // being the same object as one.
            Custom2DController revived = PlayerNetSpawner.hardwareController[0].spawnedPlayer;
            Assert.Empty(PlayerNetSpawner.DeadSouls);
            Assert.False(revived.IsDead);
            Assert.True(revived.HealthManager.CurrentLife > 0f);
            Assert.DoesNotContain(one, PlayerNetSpawner.DeadPlayers);
        }
    }
}
