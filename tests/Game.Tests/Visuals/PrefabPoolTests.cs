/*
 * These tests drive PrefabPool only through Instantiate and Release and check by reference which
 * instance comes back, so each one shows how the pool's free instances are tracked. Every test
 * resets the world and builds its own prefab. The assertions cover three points: a release must
 * not put one instance back twice, a requested instance must leave the free set, and spawning must
 * raise EnemySpawned once each time. An object the pool never made is destroyed instead of kept.
 */
using System;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 35: PrefabPool hands out, takes back and reuses instances, one pool per prefab name.
    public class PrefabPoolTests
    {
        /// <summary>
        /// Eight hex characters of a new Guid make each prefab name unique, so a test never picks
        /// up free instances that an earlier test left in a pool of the same name.
        /// </summary>
        private static GameObject Model()
        {
            return EngineHost.CreatePrefab("Pooled" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        [Fact]
        public void InstanceReleasedTwiceIsHandedOutOnce()
        {
            TestWorld.Reset();
            GameObject model = Model();
            GameObject a = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
            PrefabPool.Release(a);
            // The second release of the same instance must not queue it again, and the two
            // hand-outs below check this.
            PrefabPool.Release(a);
            Assert.False(a.activeSelf);

            GameObject first = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
            GameObject second = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
            Assert.Same(a, first);
            // If a had been queued twice, second would also be a.
            Assert.NotSame(first, second);
            Assert.True(first.activeSelf && second.activeSelf);
        }

        [Fact]
        public void PreferredInstanceIsNotHandedOutAgainWhileInUse()
        {
            TestWorld.Reset();
            GameObject model = Model();
            GameObject a = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
            GameObject b = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
            PrefabPool.Release(a);
            PrefabPool.Release(b);

            // Both a and b are free here, and the preferedGameObject argument asks for a in
            // particular.
            GameObject preferred = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity, preferedGameObject: a);
            // Only b is left free, so next must be b, and third, with a and b both in use, must be
            // a new instance.
            GameObject next = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
            GameObject third = PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
            Assert.Same(a, preferred);
            Assert.Same(b, next);
            Assert.NotSame(a, third);
            Assert.NotSame(b, third);
        }

        [Fact]
        public void PooledLightSendsEnemySpawnedOncePerSpawn()
        {
            TestWorld.Reset();
            GameObject model = Model();
            GameObject graphics = new GameObject("graphics");
            graphics.transform.SetParent(model.transform, false);
            // The light controller is given a graphics child, as the effect code expects of a
            // character.
            model.AddComponent<CustomLightController>().graphics = graphics;
            int sent = 0;
            Action<object> listener = sender => sent++;
            Magic.Helpers.EventManager.AddListener(CustomMessage.EnemySpawned, listener);
            try
            {
                // The first spawn makes a new instance and the second reuses it after the release;
                // the count of 2 shows a reused light still sends EnemySpawned.
                PrefabPool.Release(PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity));
                PrefabPool.Instantiate(model, Vector3.zero, Quaternion.identity);
                Assert.Equal(2, sent);
            }
            finally
            {
                // The listener is removed in finally because EventManager is static and would
                // otherwise keep counting during later tests.
                Magic.Helpers.EventManager.RemoveListener(CustomMessage.EnemySpawned, listener);
            }
        }

        [Fact]
        public void ObjectThatWasNeverPooledIsDestroyedOnRelease()
        {
            TestWorld.Reset();
            var plain = new GameObject("plain");
            PrefabPool.Release(plain);
            // Unity destroys objects at the end of a frame, so one step is needed before the
            // check; `plain == null` uses Unity's overloaded equality, which reports a destroyed
            // object as null.
            EngineHost.Step();
            Assert.True(plain == null);
        }
    }
}
