/*
 * Drives the level's player camera through a simulated engine. Each test resets the shared test
 * world, builds a level with one player at (0, 0.05) and advances time with EngineHost. Input for
 * player 0 goes in through ReInput's host axis calls, and the camera is read back with
 * GetPosition(true). The tests cover plain following, a box camera that holds the camera inside a
 * trigger box, an influence zone that pulls it towards a target, a fight zoom on an effect
 * handler, and a lock that takes the camera away from the player. Every test starts with
 * TestWorld.Reset because PlayerCamera.singleton, FightZoom.singleton and the influence list are
 * statics.
 */
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Level
{
    // Job 29: the co-op camera frames the player and follows it along the level.
    public class PlayerCameraTests
    {
        /// <summary>
        /// xUnit's per-test log; the positions written to it show up with a failing assertion.
        /// </summary>
        readonly ITestOutputHelper output;
        public PlayerCameraTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void CameraFollowsThePlayerRunningRight()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            // A second of settling lets the camera reach its resting place on the player before
            // the start position is taken, so the later shift measures following only.
            EngineHost.StepSeconds(1f);
            Vector3 start = camera.GetPosition(true);
            output.WriteLine("start cam " + start + " player " + player.transform.position);

            // Full right input for 2 s, then released, with 1.5 s more so the camera can catch up
            // after the player stops.
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(2f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.StepSeconds(1.5f);
            Vector3 end = camera.GetPosition(true);
            output.WriteLine("end cam " + end + " player " + player.transform.position);

            // The run must carry the player past x = 5. The camera must have moved more than 3
            // units and must end within 6 units of the player, a band that leaves room for the
            // camera's lag.
            Assert.True(player.transform.position.x > 5f);
            Assert.True(end.x - start.x > 3f);
            Assert.InRange(end.x, player.transform.position.x - 6f, player.transform.position.x + 6f);
        }

        [Fact]
        public void ActiveBoxCameraKeepsTheCameraInItsBoxUntilDeactivated()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            GameObject boxGo = new GameObject("ArenaBox");
            boxGo.transform.position = new Vector3(5f, 0f, 0f);
            BoxCollider2D box = boxGo.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(10f, 10f);                 // x 0 .. 10
            BoxCamera boxCamera = boxGo.AddComponent<BoxCamera>();
            // The step lets the new box components run their start-up frames before Activate is
            // called.
            EngineHost.StepSeconds(0.5f);

            boxCamera.Activate();
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(2f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.StepSeconds(1f);
            output.WriteLine("boxed cam " + camera.GetPosition(true) + " player " + player.transform.position);
            // After 3 s the player is past x = 15, far outside the box, yet the camera x must stay
            // between 4 and 10.5, which allows half a unit beyond the box's right edge at x = 10.
            Assert.True(player.transform.position.x > 15f);
            Assert.InRange(camera.GetPosition(true).x, 4f, 10.5f);

            // Once the box is deactivated, 2.5 s must be enough for the camera to travel back to
            // the player, who is still far right of the box.
            boxCamera.Deactivate();
            EngineHost.StepSeconds(2.5f);
            output.WriteLine("free cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).x, player.transform.position.x - 6f, player.transform.position.x + 6f);
        }

        [Fact]
        public void InfluenceZonePullsTheCameraTowardsItsTargetWhileThePlayerIsInside()
        {
            TestWorld.Reset();
            InfluenceCameraTrigger.currentMapInfluences.Clear();   // a game static that outlives a map
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            GameObject zoneGo = new GameObject("LookAtTheGate");
            // The object stays inactive while its trigger, target and type are set, so its
            // enable-time code sees the full setup when SetActive(true) runs below.
            zoneGo.SetActive(false);
            BoxCollider2D zone = zoneGo.AddComponent<BoxCollider2D>();
            zone.isTrigger = true;
            zone.size = new Vector2(10f, 10f);                 // x -5 .. 5
            InfluenceCameraTrigger influence = zoneGo.AddComponent<InfluenceCameraTrigger>();
            influence.target = new GameObject("Gate").transform;
            influence.target.position = new Vector3(12f, 0f, 0f);
            influence.influenceType = InfluenceCameraTrigger.InfluenceType.medium;
            zoneGo.SetActive(true);

            EngineHost.StepSeconds(3f);                        // medium: weight 5 after 2 s
            output.WriteLine("influenced cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).x, 8f, 11f);   // (0 + 5 * 12) / 6 = 10

            // x = -20 lies outside the zone's x -5 .. 5. The camera must come back to the player
            // and the influence count must drop to 0, so the influence has been removed and not
            // just outweighed.
            player.transform.position = new Vector3(-20f, 0.05f, 0f);   // leaves the zone
            EngineHost.StepSeconds(3f);
            output.WriteLine("released cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).x, -22f, -18f);
            Assert.Equal(0, camera.InfluencesCount());
        }

        // A timed zoom ends by itself; a zoom without end (the boss's finishing blow) is stopped.
        [Theory]
        [InlineData(1f)]
        [InlineData(float.PositiveInfinity)]
        public void FightZoomZoomsOnTheFightThenEasesBack(float duration)
        {
            TestWorld.Reset();
            LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.3f);
            // The handler's local position carries the zoom offset; zero means no zoom, which the
            // last assertion checks.
            Transform handler = FightZoom.singleton.fightCameraEffectHandler.transform;
            Transform boss = new GameObject("Boss").transform;
            boss.position = new Vector3(4f, 2f, 0f);

            // After 0.8 s the handler must be past z = -4 and past x = 2, that is, moved towards
            // the boss at x = 4.
            FightZoom.PerformZoom(boss, Vector3.zero, 5f, -6f, duration);
            EngineHost.StepSeconds(0.8f);
            Assert.True(handler.localPosition.z < -4f);            // zoomed in on the boss
            Assert.True(handler.localPosition.x > 2f);

            // The 1 s zoom ends by itself, while the infinite one ends only on StopZoom; in both
            // cases the handler must be back at zero 2.5 s later.
            if (float.IsPositiveInfinity(duration))
            {
                FightZoom.StopZoom();
            }
            EngineHost.StepSeconds(2.5f);
            Assert.Equal(Vector3.zero, handler.localPosition);
        }

        [Fact]
        public void LockCameraMovesTheCameraToItsTargetAndUnlockGivesItBackToThePlayers()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            EngineHost.StepSeconds(0.5f);
            Transform lookout = new GameObject("Lookout").transform;
            // The lookout takes the camera's own z, so the lock target differs from the camera
            // only across the level.
            lookout.position = new Vector3(15f, 0f, camera.transform.position.z);
            LockCameraActivable lockCamera = new GameObject("LockOnLookout").AddComponent<LockCameraActivable>();
            lockCamera.target = lookout;
            // With both times at 1 s, the camera must be within half a unit of x = 15 1.5 s after
            // Activate, with movement behaviour off, and must stay there a further second.
            lockCamera.timeToLock = 1f;
            lockCamera.timeToUnLock = 1f;

            lockCamera.Activate();
            EngineHost.StepSeconds(1.5f);
            output.WriteLine("locked cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).x, 14.5f, 15.5f);
            Assert.False(camera.EnabledMovementBehavior);
            EngineHost.StepSeconds(1f);                        // stays locked
            Assert.InRange(camera.GetPosition(true).x, 14.5f, 15.5f);

            // After Deactivate and 2.5 s, movement behaviour must be on again and the camera
            // within one unit of the player, who has stayed at x = 0.
            lockCamera.Deactivate();
            EngineHost.StepSeconds(2.5f);
            output.WriteLine("unlocked cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.True(camera.EnabledMovementBehavior);
            Assert.InRange(camera.GetPosition(true).x, -1f, 1f);
        }
    }
}
