/*
 * Builds a hero that can transform, with the pig state machine and its IN and OUT transition
 * types, and drives the form change through the PowerUp input. The test checks which controller is
 * in use at each point: the hero before, the pig while transformed, and the hero again once the
 * form ends. It also checks that the pig moves with the move axis.
 */
using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 13: a second animal form: holding PowerUp turns the hero into the big pig (its own state
    // machine, BigPig IN and OUT transitions) until the form's power runs out.
    public class BigPigTests
    {
        [Fact]
        public void HoldingPowerUpTransformsIntoTheBigPigAndBack()
        {
            TestWorld.Reset();
            // The pig type goes in with each transition type paired to its Transformation_Type;
            // the test then expects the pig controller at index 1 of the manager's list.
            GameObject hero = PlayerBuilder.TransformingHeroPrefab(typeof(PlayerStateMachine_BigPig),
                Transformation_Type.BigPig_IN, typeof(TransformationTransitionBigPig_IN),
                Transformation_Type.BigPig_OUT, typeof(TransformationTransitionBigPig_OUT));
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            Level.LevelScene.CameraRig();
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            TransformationManager tm = pc.transformationManager;
            PlayerControllerCustom pig = tm.Controllers[1];
            Assert.IsType<PlayerStateMachine_BigPig>(pig.stateMachine);

            // Power is filled to its maximum first, so the one-second hold of PowerUp can start
            // the transformation.
            pc.FightP.CurrentPowerUpRessource = pc.FightP.maxPowerUpRessource;
            ReInput.HostPress(0, "PowerUp");
            EngineHost.StepSeconds(1f);
            ReInput.HostRelease(0, "PowerUp");
            Assert.True(tm.IsTransformed);
            // Only one of the two controllers is in use at a time, which is why the hero's
            // controller reads false here.
            Assert.True(pig.isControllerInUse);
            Assert.False(pc.isControllerInUse);
            Assert.True(pig.stateMachine.IsStateActive("NormalMovement"));

            // The pig rolls with the move axis.
            float x = pig.transform.position.x;
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(0.5f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            Assert.True(pig.transform.position.x > x + 1f, "pig at " + pig.transform.position);

            // Three more seconds with no input are expected to end the form, so control goes back
            // to the hero's controller and the pig's is freed.
            EngineHost.StepSeconds(3f);
            Assert.False(tm.IsTransformed);
            Assert.True(pc.isControllerInUse);
            Assert.False(pig.isControllerInUse);
        }
    }
}
