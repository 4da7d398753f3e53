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
    }
}
