using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 12: the PowerUp button with a full power bar starts the hero's normal power-up move
    // (PlayerState_PowerUp, Classic): it costs its power, swings the hitbox and ends with its clip.
    public class PowerUpTests
    {
        [Fact]
        public void PowerUpButtonSpendsPowerHitsTheEnemyAndEndsWithTheClip()
        {
            TestWorld.Reset();
            AI2DController enemy;
            PlayerControllerCustom pc = PlayerBuilder.HeroBeforeEnemy(out enemy);
            pc.FightP.powerUpUseRessource = 60f;
            pc.FightP.CurrentPowerUpRessource = 100f;
            PlayerState_PowerUp state = ((PlayerStateMachine)pc.stateMachine).powerUp;
            state.damages = 5f;

            ReInput.HostPress(0, "PowerUp");
            EngineHost.Step(2);
            ReInput.HostRelease(0, "PowerUp");
            Assert.True(pc.stateMachine.IsStateActive("PowerUp"));
            Assert.Equal(40f, pc.FightP.CurrentPowerUpRessource, 3);
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(5f, enemy.HealthManager.CurrentLife);

            EngineHost.StepSeconds(1f);
            Assert.True(pc.stateMachine.IsStateActive("NormalMovement"));
            Assert.True(pc.EnableInputs);
            Assert.False(pc.stateMachine.IsStateActive("PowerUp"));

            // With 40 left and 60 needed, the button does nothing.
            ReInput.HostPress(0, "PowerUp");
            EngineHost.Step(2);
            ReInput.HostRelease(0, "PowerUp");
            Assert.False(pc.stateMachine.IsStateActive("PowerUp"));
            Assert.Equal(40f, pc.FightP.CurrentPowerUpRessource, 3);
        }
    }
}
