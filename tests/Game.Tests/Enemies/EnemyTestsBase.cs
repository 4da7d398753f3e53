/*
 * Snapshots PlayerNetSpawner's static state when each test instance is built and writes it back in
 * Dispose, then removes the enemy tests' leftovers from the loaded effects list and the prefab
 * pool. xUnit builds a fresh instance of the test class for every test and disposes it afterwards,
 * so these field initializers run just before each test and Dispose runs just after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Enemies
{
    // Around each enemy test: the game's statics that these tests' scenes change are put back as
    // they were before it, so tests of other folders run the same whether or not these ran first.
    public abstract class EnemyTestsBase : IDisposable
    {
        /// <summary>
        /// Only the array reference is saved, so Dispose puts back the same array object, not a
        /// copy of its contents.
        /// </summary>
        private readonly HardwareControllerAndInfo[] hardware = PlayerNetSpawner.hardwareController;
        private readonly PlayerNetSpawner spawner = PlayerNetSpawner.MyInstanceOnlyGet;
        private readonly bool online = PlayerNetSpawner.isOnline;
        private readonly GameObject animatorsHandler = PlayerNetSpawner.disabledAnimatorsHandler;
        /// <summary>
        /// These lists are copied, so a test that adds to or clears the live lists leaves the saved
        /// entries as they were.
        /// </summary>
        private readonly List<Custom2DController> spawned = new List<Custom2DController>(PlayerNetSpawner.SpawnedPlayers);
        private readonly List<Custom2DController> empty = new List<Custom2DController>(PlayerNetSpawner.EmptyControlledControllers);
        private readonly List<Custom2DController> waiting = new List<Custom2DController>(PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers);

        public void Dispose()
        {
            PlayerNetSpawner.hardwareController = hardware;
            PlayerNetSpawner.MyInstance = spawner;
            PlayerNetSpawner.isOnline = online;
            PlayerNetSpawner.disabledAnimatorsHandler = animatorsHandler;
            PlayerNetSpawner.SpawnedPlayers = spawned;
            PlayerNetSpawner.EmptyControlledControllers = empty;
            PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers = waiting;
            // The effects list may be unset, so it is checked first, and only entries named
            // lumecheckpoint are dropped.
            if (ScenesLoader.CurrentlyLoadedFxes != null)
            {
                ScenesLoader.CurrentlyLoadedFxes.RemoveAll(o => o.Name == "lumecheckpoint");
            }
            // Each name is removed from the shared pool, so the next test that asks the pool for
            // it does not get this test's entries.
            PrefabPool.GetInstance().Remove("LumeCheckpoint");
            PrefabPool.GetInstance().Remove("Grunt");
            PrefabPool.GetInstance().Remove("Shot");
            PrefabPool.GetInstance().Remove("Egg");
            PrefabPool.GetInstance().Remove("LavaMonster");
        }
    }
}
