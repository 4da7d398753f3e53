using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Level
{
    // Job 29: the co-op camera frames the player and follows it along the level.
    public class PlayerCameraTests
    {
        readonly ITestOutputHelper output;
        public PlayerCameraTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void CameraFollowsThePlayerRunningRight()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            PlayerCamera camera = PlayerCamera.singleton;
            EngineHost.StepSeconds(1f);
            Vector3 start = camera.GetPosition(true);
            output.WriteLine("start cam " + start + " player " + player.transform.position);

            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(2f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.StepSeconds(1.5f);
            Vector3 end = camera.GetPosition(true);
            output.WriteLine("end cam " + end + " player " + player.transform.position);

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
            EngineHost.StepSeconds(0.5f);

            boxCamera.Activate();
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(2f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.StepSeconds(1f);
            output.WriteLine("boxed cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.True(player.transform.position.x > 15f);
            Assert.InRange(camera.GetPosition(true).x, 4f, 10.5f);

            boxCamera.Deactivate();
            EngineHost.StepSeconds(2.5f);
            output.WriteLine("free cam " + camera.GetPosition(true) + " player " + player.transform.position);
            Assert.InRange(camera.GetPosition(true).x, player.transform.position.x - 6f, player.transform.position.x + 6f);
        }
    }
}
