using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Level
{
    // Job 29: camera rails. While a rail is on, the camera's target is the players' centre projected
    // on the rail's line (an EdgeCollider2D); off, the camera frames the players again.
    public class CameraRailTests
    {
        readonly ITestOutputHelper output;
        public CameraRailTests(ITestOutputHelper output) { this.output = output; }

        static EdgeCollider2D Rail(string name, float height)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            EdgeCollider2D line = go.AddComponent<EdgeCollider2D>();
            line.isTrigger = true;
            line.points = new Vector2[] { new Vector2(-50f, height), new Vector2(0f, height), new Vector2(50f, height) };
            return line;
        }

        [Fact]
        public void RailActivableHoldsTheCameraOnItsLineUntilDeactivated()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            camera.minimumYFromCenter = 0.1f;            // the level camera's tuning: a low safe zone
            EdgeCollider2D line = Rail("Rail", 12f);
            RailCamera rail = line.gameObject.AddComponent<RailCamera>();
            line.gameObject.SetActive(true);
            EngineHost.StepSeconds(0.5f);
            float free = camera.GetPosition(true).y;

            rail.Activate();
            EngineHost.StepSeconds(3f);
            output.WriteLine("free y " + free + " rail cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).y, 11f, 13f);

            rail.Deactivate();
            EngineHost.StepSeconds(3f);
            output.WriteLine("released cam " + camera.GetPosition(true));
            Assert.InRange(camera.GetPosition(true).y, free - 1f, free + 3f);   // back to its safe zone's edge
        }

        [Fact]
        public void FollowRailStateBlendsTheCameraOntoTheRailAndOffWhenLeft()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            camera.minimumYFromCenter = 0.1f;            // the level camera's tuning: a low safe zone
            EdgeCollider2D line = Rail("RailFsm", 12f);
            line.gameObject.SetActive(true);
            EngineHost.StepSeconds(0.5f);
            float free = camera.GetPosition(true).y;

            PlayMakerFSM fsm = line.gameObject.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("OnRail", new FollowRail { railObject = new HutongGames.PlayMaker.FsmOwnerDefault(), followType = FollowRail.FollowType.projectX });
            fsm.Fsm.AddTransition("Idle", "RAIL", "OnRail");
            fsm.Fsm.AddTransition("OnRail", "FREE", "Idle");
            EngineHost.Step();

            fsm.SendEvent("RAIL");
            EngineHost.StepSeconds(4f);                  // 12 units off: a 5 + 4 s blend, most of it done
            output.WriteLine("free y " + free + " rail cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).y, 7f, 13f);

            fsm.SendEvent("FREE");
            EngineHost.StepSeconds(3f);
            output.WriteLine("released cam " + camera.GetPosition(true));
            Assert.InRange(camera.GetPosition(true).y, free - 1f, free + 3f);   // back to its safe zone's edge
            Assert.Equal(0, camera.InfluencesCount());
        }
    

        // Where the rail doubles back over the players, the camera keeps to the stretch it is on
        // (the angle weight) rather than jump to the other stretch that the players come nearer to.
        [Fact]
        public void RailDoublingBackKeepsTheCameraOnItsStretch()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            camera.minimumYFromCenter = 0.1f;
            Players.PlayerBuilder.Ground(15f, 6f);       // a ledge above the player
            GameObject go = new GameObject("ZRail");
            go.SetActive(false);
            EdgeCollider2D line = go.AddComponent<EdgeCollider2D>();
            line.isTrigger = true;
            // Above x = 0: the upper stretch at y 16.4, the lower one (back to the left) at y 10.
            line.points = new Vector2[] { new Vector2(-50f, 20f), new Vector2(-40f, 20f), new Vector2(50f, 12f), new Vector2(-50f, 8f) };
            RailCamera rail = go.AddComponent<RailCamera>();
            rail.angleWeight = 100f;
            rail.usePlayerWeightFromCameraPath = false;
            go.SetActive(true);
            EngineHost.StepSeconds(0.3f);
            rail.Activate();
            EngineHost.StepSeconds(2f);
            output.WriteLine("lower stretch cam " + camera.GetPosition(true));
            Assert.InRange(camera.GetPosition(true).y, 9f, 11f);

            player.transform.position = new Vector3(0f, 15.05f, 0f);   // onto the ledge, nearer the upper stretch
            EngineHost.StepSeconds(2f);
            output.WriteLine("from the ledge cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).y, 9f, 11f);
        }
    }
}
