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
            CharacterFXManager previous = GlobalParam.CharacterFXManager;
            using (var fx = new FxSetup())
            {
                try
                {
                    GameObject prefab = fx.Prefab(10f);
                    ParticleSystem.MainModule main = prefab.GetComponent<ParticleSystem>().main;
                    main.loop = true;
                    var controller = new RuntimeAnimatorController();
                    controller.AddState("Idle");
                    controller.AddState("Burst", 1f, false);
                    prefab.AddComponent<Animator>().runtimeAnimatorController = controller;
                    var characterFx = prefab.AddComponent<CharacterFX>();
                    characterFx.animationToPlay = "Burst";
                    characterFx.scales = new SerializableStringFloatDictionary();
                    characterFx.boneNames = new SerializableStringDictionary();
                    fx.Prewarm();
                    var table = ScriptableObject.CreateInstance<CharacterFXManager>();
                    GlobalParam.CharacterFXManager = table;
                    table.OnValidate();
                    table.characterTypes[CharacterFXManager.defaultCharacterType].eventPrefabNames["Dust"] = fx.Name;

                    var hero = new GameObject("hero");
                    hero.SetActive(false);
                    var graphics = new GameObject("graphics");
                    graphics.transform.SetParent(hero.transform, false);
                    var light = hero.AddComponent<CustomLightController>();
                    light.graphics = graphics;
                    hero.AddComponent<FXEmitter>().characterType = CharacterFXManager.defaultCharacterType;
                    hero.SetActive(true);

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
                finally
                {
                    GlobalParam.CharacterFXManager = previous;
                }
            }
        }
    }
}
