using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Players
{
    // Job 16: death, dead souls, revive and checkpoints.
    public class DeathTests
    {
        readonly ITestOutputHelper output;
        public DeathTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void LifeReachingZeroEntersTheDeadState()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            Level.LevelScene.CameraRig();
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            output.WriteLine("OUT life " + pc.HealthManager.CurrentLife + " max " + pc.HealthManager.maxLife);
            bool alive = pc.HealthManager.EffectiveApplyDamage(pc.HealthManager.CurrentLife + 1f, null);
            EngineHost.Step(2);
            output.WriteLine("OUT alive " + alive + " dead " + pc.IsDead + " state " + pc.stateMachine.IsStateActive("Dead") + " deadlist " + PlayerNetSpawner.DeadPlayers.Count);
            EngineHost.StepSeconds(3f);
            output.WriteLine("OUT souls " + PlayerNetSpawner.DeadSouls.Count);
        }
    }
}
