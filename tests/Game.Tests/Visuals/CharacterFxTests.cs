using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: a character's FX event spawns its effect through its FXEmitter and the character-FX
    // table; the effect sits on the character, follows it, and goes back to the pool when its
    // particles are over.
    public class CharacterFxTests
    {
        [Fact]
        public void CharacterEffectFollowsItsCharacterAndIsReleasedWhenOver()
        {
            TestWorld.Reset();
            CharacterFXManager previous = GlobalParam.CharacterFXManager;
            using (var fx = new FxSetup())
            {
                try
                {
                    GameObject prefab = fx.Prefab(0.5f);
                    var characterFx = prefab.AddComponent<CharacterFX>();
                    characterFx.follow = true;
                    characterFx.offset = new Vector3(0f, 1f, 0f);
                    // Saved with the prefab (a saved dictionary is never null).
                    characterFx.scales = new SerializableStringFloatDictionary();
                    characterFx.boneNames = new SerializableStringDictionary();
                    fx.Prewarm();
                    var table = ScriptableObject.CreateInstance<CharacterFXManager>();
                    GlobalParam.CharacterFXManager = table;
                    table.OnValidate();
                    table.characterTypes[CharacterFXManager.defaultCharacterType].eventPrefabNames["Hit"] = fx.Name;

                    var hero = new GameObject("hero");
                    hero.SetActive(false);
                    hero.transform.position = new Vector3(5f, 2f, 0f);
                    var graphics = new GameObject("graphics");
                    graphics.transform.SetParent(hero.transform, false);
                    var controller = hero.AddComponent<CustomLightController>();
                    controller.graphics = graphics;
                    hero.AddComponent<FXEmitter>().characterType = CharacterFXManager.defaultCharacterType;
                    hero.SetActive(true);

                    GameObject spawned = FxSpawner.SpawnFx("Hit", controller);
                    Assert.NotNull(spawned);
                    Assert.Equal("hero_Hit", spawned.name);
                    Assert.True(spawned.GetComponent<CharacterFX>().isActive);
                    Assert.Equal(new Vector3(5f, 3f, 0f), spawned.transform.position);

                    hero.transform.position = new Vector3(8f, 2f, 0f);
                    EngineHost.Step(2);
                    Assert.Equal(new Vector3(8f, 3f, 0f), spawned.transform.position);

                    EngineHost.StepSeconds(1f);
                    Assert.False(spawned.activeSelf);
                    Assert.False(spawned.GetComponent<CharacterFX>().isActive);
                }
                finally
                {
                    GlobalParam.CharacterFXManager = previous;
                }
            }
        }
    }
}
