using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Enemies
{
    public class SpawnerActivableTests : EnemyTestsBase
    {
        // A repeating enemy spawner, switched on by the level (Activate), keeps its quantity of
        // enemies in the fight: they come out of it one after the other and walk out toward its
        // target, and no more come while both stand; when one is killed (its death unspawns
        // it), another takes its place.
        [Fact]
        public void RepeatingSpawnerKeepsItsQuantityOfEnemiesInTheFight()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController prefab = EnemyBuilder.GroundEnemyPrefab("Grunt");
            GameObject target = new GameObject("spawnTarget");
            target.transform.position = new Vector3(6f, 0f, 0f);

            GameObject hole = new GameObject("hole");
            hole.SetActive(false);
            EnemySpawnerActivable spawner = EnemyBuilder.Add<EnemySpawnerActivable>(hole);
            spawner.repeat = true;
            spawner.quantityToSpawn = 2;
            spawner.timeBetweenSpawn.rangeStart = 0.2f;
            spawner.timeBetweenSpawn.rangeEnd = 0.2f;
            spawner.spawningSpeed.rangeStart = 5f;
            spawner.spawningSpeed.rangeEnd = 5f;
            spawner.minDistance = 2f;
            spawner.target = target.transform;
            ObjectSpawnerActivable.ToSpawn grunts = EnemyBuilder.Filled(new ObjectSpawnerActivable.ToSpawn());
            grunts.prefab = prefab.gameObject;
            grunts.quantity = 2;
            spawner.toSpawn = new List<ObjectSpawnerActivable.ToSpawn> { grunts };
            hole.SetActive(true);
            EngineHost.StepSeconds(0.5f);
            Assert.Empty(Alive());

            spawner.Activate();
            EngineHost.StepSeconds(1f);
            AI2DController[] first = Alive();
            Assert.Equal(2, first.Length);
            Assert.All(first, e => Assert.True(e.transform.position.x > 1.5f, "walked out toward the target"));

            EngineHost.StepSeconds(1f);
            Assert.Equal(2, Alive().Length);

            first[0].HealthManager.ApplyDamage(100f, null);
            EngineHost.StepSeconds(1f);
            AI2DController[] now = Alive();
            Assert.Equal(2, now.Length);
            Assert.Contains(first[1], now);
            Assert.DoesNotContain(first[0], now);
        }

        // A repeating object spawner (no enemies, nothing unspawns them) replaces an object it
        // spawned once that object is destroyed, and stays on.
        [Fact]
        public void RepeatingObjectSpawnerReplacesADestroyedObject()
        {
            TestWorld.Reset();
            GameObject crate = EngineHost.CreatePrefab("Crate");
            ObjectSpawnerActivable spawner = EnemyBuilder.Add<ObjectSpawnerActivable>(new GameObject("crates"));
            spawner.repeat = true;
            spawner.quantityToSpawn = 2;
            spawner.timeBetweenSpawn.rangeStart = 0.2f;
            spawner.timeBetweenSpawn.rangeEnd = 0.2f;
            ObjectSpawnerActivable.ToSpawn crates = EnemyBuilder.Filled(new ObjectSpawnerActivable.ToSpawn());
            crates.prefab = crate;
            crates.quantity = 2;
            spawner.toSpawn = new List<ObjectSpawnerActivable.ToSpawn> { crates };
            List<GameObject> spawned = new List<GameObject>();
            spawner.SpawnEvent += spawned.Add;
            EngineHost.Step();

            spawner.Activate();
            EngineHost.StepSeconds(1f);
            Assert.Equal(2, spawned.Count);

            Object.Destroy(spawned[0]);
            EngineHost.StepSeconds(1f);
            Assert.Equal(3, spawned.Count);
            Assert.True(spawner.activated);
        }

        private static AI2DController[] Alive()
        {
            return System.Array.FindAll(Object.FindObjectsOfType<AI2DController>(), e => !e.IsDead);
        }
    }
}
