/*
 * Drives a lava surface through an FSM whose Cooling and Heating states each run LavaActivable for
 * one second and then move on by FINISHED. The test checks the scroller's speedMultiply and the
 * mesh colour's alpha midway and at each end.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 30: the lava surface's FSM cools it to rock (its colour fades out and its flow stops over
    // the transition) and heats it back to flowing lava.
    public class LavaSurfaceTests
    {
        [Fact]
        public void FsmCoolsTheLavaToRockAndHeatsItBack()
        {
            TestWorld.Reset();
            GameObject surface = new GameObject("LavaSurface");
            // Kept inactive until the mesh, scroller and FSM states are all set, so nothing wakes
            // half built.
            surface.SetActive(false);
            surface.AddComponent<MeshRenderer>();
            Magic.Visual.MeshBuilderV3 mesh = surface.AddComponent<Magic.Visual.MeshBuilderV3>();
            Players.PlayerBuilder.FillSerialized(mesh, 0);
            mesh.myColor = new Color(1f, 0.4f, 0f, 1f);
            LavaScroller scroller = surface.AddComponent<LavaScroller>();
            PlayMakerFSM fsm = surface.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Flowing");
            // The empty FsmOwnerDefault targets the FSM's own object, which is the surface.
            fsm.Fsm.AddState("Cooling", new LavaActivable { target = new FsmOwnerDefault(), activate = false, durationTransition = 1f });
            fsm.Fsm.AddState("Rock");
            fsm.Fsm.AddState("Heating", new LavaActivable { target = new FsmOwnerDefault(), activate = true, durationTransition = 1f });
            fsm.Fsm.AddTransition("Flowing", "COOL", "Cooling");
            fsm.Fsm.AddTransition("Cooling", "FINISHED", "Rock");
            fsm.Fsm.AddTransition("Rock", "HEAT", "Heating");
            fsm.Fsm.AddTransition("Heating", "FINISHED", "Flowing");
            surface.SetActive(true);
            EngineHost.Step();

            fsm.SendEvent("COOL");
            // This is half of the 1 second transition, so the speed must lie well between 0 and 1.
            EngineHost.StepSeconds(0.5f);
            Assert.InRange(scroller.speedMultiply, 0.2f, 0.8f);     // half way
            // 0.5 plus 0.7 seconds passes the end of the transition, so FINISHED has moved the FSM
            // to Rock.
            EngineHost.StepSeconds(0.7f);
            Assert.Equal("Rock", fsm.ActiveStateName);
            Assert.Equal(0f, mesh.myColor.a);
            Assert.Equal(0f, scroller.speedMultiply);
            Assert.Equal(0.4f, mesh.myColor.g, 3);                   // only the alpha changes

            fsm.SendEvent("HEAT");
            // 1.2 seconds also outlasts heating, which puts alpha and speed back to 1.
            EngineHost.StepSeconds(1.2f);
            Assert.Equal("Flowing", fsm.ActiveStateName);
            Assert.Equal(1f, mesh.myColor.a);
            Assert.Equal(1f, scroller.speedMultiply);
        }
    }
}
