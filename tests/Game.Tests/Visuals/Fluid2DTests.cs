using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: when every scene is loaded the art setting manager turns the main camera's Fluid2D on
    // or off as the level's art settings ask; on, it builds its simulation cameras and screen for
    // its quality, and off it takes them down again.
    public class Fluid2DTests
    {
        [Fact]
        public void FluidSimulationIsBuiltAsTheLevelAsksAndRemovedWhenOff()
        {
            TestWorld.Reset();
            var rig = new ArtRig();
            rig.Start();
            // The scene's camera holds the simulation, switched off until a level asks for it.
            var fluid = rig.Main.gameObject.AddComponent<Fluid2D>();
            fluid.enabled = false;
            fluid.toFollow = rig.Main.transform;
            fluid.quality = Fluid2D.eQuality.medium;
            fluid.simulationRenderingResolution = 6;
            fluid.simulationSubstract = 1;
            fluid.velocityNoise = new Texture2D(64, 32);
            ArtSettingManager.ArtsettingScene.enableFluidSimulation = true;

            Magic.Helpers.EventManager.SendMessage(CustomMessage.AllScenesLoaded);
            Assert.True(fluid.enabled);
            Transform screen = rig.Main.transform.Find("_SimulationScreen");
            Assert.NotNull(screen);
            // Medium quality: the ground eraser and the additive layer, no front layer.
            Assert.NotNull(screen.Find("_Add"));
            Assert.Null(screen.Find("_FrontBlend"));
            Assert.NotNull(rig.Main.transform.Find("_ColliderCam"));
            Camera velocity = rig.Main.transform.Find("_VelocityCam").GetComponent<Camera>();
            // Medium quality simulates a power of two below the rendering: 64 x 32 for 128 x 64,
            // the velocity captured at twice that and the dye drawn at four times the rendering.
            Assert.Equal(128, velocity.targetTexture.width);
            Assert.Equal(64, velocity.targetTexture.height);
            Assert.Equal(512, fluid.GetFluid_Blend_Tex().width);

            ArtSettingManager.ArtsettingScene.enableFluidSimulation = false;
            Magic.Helpers.EventManager.SendMessage(CustomMessage.AllScenesLoaded);
            EngineHost.Step();
            Assert.False(fluid.enabled);
            Assert.Null(rig.Main.transform.Find("_SimulationScreen"));
            Assert.Null(rig.Main.transform.Find("_VelocityCam"));
        }
    }
}
