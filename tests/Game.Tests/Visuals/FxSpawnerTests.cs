using System;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: FxSpawner spawns a named effect from the pool; the effect sends itself back when its
    // particles are over, and the next spawn reuses it.
    public class FxSpawnerTests
    {
        [Fact]
        public void SpawnedEffectGoesBackToThePoolAndIsReused()
        {
            TestWorld.Reset();
            using (var fx = new FxSetup())
            {
                GameObject prefab = fx.Prefab(0.5f);
                prefab.AddComponent<StopAndDestroyParticuleEmit>();
                fx.Prewarm();

                GameObject first = FxSpawner.SpawnFx(fx.Name, new Vector3(3f, 4f, 0f));
                Assert.NotNull(first);
                Assert.True(first.activeSelf);
                Assert.Equal(new Vector3(3f, 4f, 0f), first.transform.position);
                Assert.Same(ScenesLoader.fxParent.transform, first.transform.parent);

                EngineHost.StepSeconds(0.3f);
                Assert.True(first.activeSelf);
                EngineHost.StepSeconds(0.4f);
                Assert.False(first.activeSelf);

                GameObject second = FxSpawner.SpawnFx(fx.Name, new Vector3(-1f, 0f, 0f));
                Assert.Same(first, second);
                Assert.True(second.activeSelf);
                Assert.Equal(new Vector3(-1f, 0f, 0f), second.transform.position);
            }
        }

        [Fact]
        public void NoEffectForAnUnknownNameOrBeyondItsPrewarmedCopies()
        {
            TestWorld.Reset();
            using (var fx = new FxSetup())
            {
                fx.Prefab(0.5f);
                fx.Prewarm();

                Assert.Null(FxSpawner.SpawnFx("NoSuchFx", Vector3.zero));
                Assert.NotNull(FxSpawner.SpawnFx(fx.Name, Vector3.zero));
                // An effect's pool has a fixed size in a build: one copy prewarmed, one at a time.
                Assert.Null(FxSpawner.SpawnFx(fx.Name, Vector3.zero));
            }
        }
    }

    // An effect list with one entry of a name of its own, its prefab "loaded" from its bundle, and the
    // effects' parent; puts the game's statics back afterwards.
    sealed class FxSetup : IDisposable
    {
        public readonly string Name = "Fx" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly FxList previousList = GlobalParam.FxList;
        private readonly GameObject previousParent = ScenesLoader.fxParent;
        private ScenesLoader.ObjectToLoad loaded;

        public FxSetup()
        {
            var list = ScriptableObject.CreateInstance<FxList>();
            list.AllFx = new[]
            {
                new FxTab
                {
                    Name = "tests",
                    fxTab = new[] { new FxGameObject { Name = Name, bundle = new BundleReference { bundleNameShort = Name.ToLowerInvariant() } } }
                }
            };
            list.OnValidate();
            GlobalParam.FxList = list;
            ScenesLoader.fxParent = new GameObject("Fx");
        }

        // The effect's prefab: a particle system whose particles live `lifetime` seconds.
        public GameObject Prefab(float lifetime)
        {
            GameObject prefab = EngineHost.CreatePrefab(Name);
            var ps = prefab.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = ps.main;
            main.startLifetime = lifetime;
            main.loop = false;
            main.duration = lifetime;
            loaded = new ScenesLoader.ObjectToLoad { Name = Name.ToLowerInvariant(), prefab = prefab };
            ScenesLoader.CurrentlyLoadedFxes.Add(loaded);
            return prefab;
        }

        // What the loader does for each preloaded effect: one copy made and put straight back in the
        // pool (effects' pools have a fixed size, so an effect that isn't prewarmed can't spawn).
        public void Prewarm()
        {
            PrefabPool.Instantiate(loaded.prefab, new Vector3(1000f, 1000f, 1000f), ScenesLoader.fxParent.transform, true, false, true);
        }

        public void Dispose()
        {
            ScenesLoader.CurrentlyLoadedFxes.Remove(loaded);
            GlobalParam.FxList = previousList;
            ScenesLoader.fxParent = previousParent;
        }
    }
}
