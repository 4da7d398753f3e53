using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: a character effect that releases itself at the end of its animation and particles
    // (CharacterFX's FXOptionReleaseAfterAnimationOrEmitter) waits for its animator's state to end,
    // not for its looping particles, then goes back to the pool.
    public class FxReleaseTests
    {
        [Fact]
        public void CharacterEffectIsReleasedWhenItsAnimationEnds()
        {
            TestWorld.Reset();
            using (var fx = new FxSetup())
            {
                GameObject prefab = fx.Prefab(10f);
                ParticleSystem.MainModule main = prefab.GetComponent<ParticleSystem>().main;
                main.loop = true;
                var controller = new RuntimeAnimatorController();
                controller.AddState("Idle");
                controller.AddState("Burst", 1f, false);
                prefab.AddComponent<Animator>().runtimeAnimatorController = controller;
                Scene.AddCharacterFx(prefab).animationToPlay = "Burst";
                fx.Prewarm();
                var light = Scene.CharacterWithFx(Vector3.zero, "Dust", fx.Name);

                GameObject spawned = FxSpawner.SpawnFx("Dust", light);
                Assert.NotNull(spawned);
                EngineHost.StepSeconds(0.7f);
                Assert.True(spawned.activeSelf);
                Assert.True(spawned.GetComponent<CharacterFX>().isActive);
                EngineHost.StepSeconds(0.6f);
                Assert.False(spawned.activeSelf);
                Assert.False(spawned.GetComponent<CharacterFX>().isActive);
                Assert.Same(spawned, FxSpawner.SpawnFx("Dust", light));
            }
        }
    }
}
