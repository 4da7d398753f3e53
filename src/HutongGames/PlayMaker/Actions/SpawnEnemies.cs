/*
 * Runs as a PlayMaker spawn action that extends SpawnObjects with spawn lists for two, three and
 * four players. It picks one list by a player count that is fixed the first time the state is
 * entered. Each enemy is sent from its spawn point towards a random destination on the line from
 * the spawn position to a target. On entry, prefabs missing from the player lists are resolved
 * from asset bundles by name. GetAssetBundleNamesToLoad reports every bundle that the base list
 * and all three player lists need.
 */
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Spawning")]
    [Tooltip("Spawn enemies")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SpawnEnemies : SpawnObjects
    {
        /// <summary>
        /// Holds a component reference with parallel arrays of property names and values, and is
        /// passed unchanged to EnemiesManager.SpawnEnemy.
        /// </summary>
        [Serializable]
        public class EnemyModifiers
        {
            public FsmObject component;
            public string[] propertyNames = new string[0];
            public FsmVar[] propertyValues = new FsmVar[0];
            public EnemyModifiers()
            {
            }
            /// <summary>
            /// The copy only carries over the component's ObjectType into a new FsmObject. The name
            /// array is copied element by element, and each value becomes a new FsmVar, so the copy
            /// shares no arrays with the source.
            /// </summary>
            public EnemyModifiers(EnemyModifiers emod)
            {
                this.component = new FsmObject();
                this.component.ObjectType = emod.component.ObjectType;
                this.propertyNames = new string[emod.propertyNames.Length];
                for (int i = 0; i < emod.propertyNames.Length; i++)
                {
                    this.propertyNames[i] = emod.propertyNames[i];
                }
                this.propertyValues = new FsmVar[emod.propertyValues.Length];
                for (int j = 0; j < emod.propertyValues.Length; j++)
                {
                    this.propertyValues[j] = new FsmVar(emod.propertyValues[j]);
                }
            }
        }
        /// <summary>
        /// Lower bound of the random travel distance from the spawn position towards the target;
        /// the upper bound is the full distance.
        /// </summary>
        public float minimumDistance;
        public MinMaxRange spawningSpeed = new MinMaxRange();
        [RequiredField]
        public FsmOwnerDefault spawnTarget;
        public EnemyModifiers modifiers = new EnemyModifiers();
        public bool spawnWithoutColliders;
        public ToSpawn[] twoPlayers = new ToSpawn[0];
        public ToSpawn[] threePlayers = new ToSpawn[0];
        public ToSpawn[] fourPlayers = new ToSpawn[0];
        /// <summary>
        /// Upper limit on the player count used to choose a list. With the default of 1, the count
        /// is at most 1, so the base toSpawn list is used.
        /// </summary>
        public int managedPlayers = 1;

        [UnityEngine.Header("Modifiers")]
        [UIHint(UIHint.Variable)]
        public FsmObject modifiedComponent;
        /// <summary>
        /// Stays 0 until the first OnEnter, then keeps its value for the rest of this action's
        /// life.
        /// </summary>
        int playerCount;

        public EnemiesPropertiesPreset preset;
        public bool skipSpawningState;
        public bool spawnFx = false;

        /// <summary>
        /// Adds up quantity over the non-null entries of the list chosen by the player count. For
        /// example, entries of 2, null and 3 give 5.
        /// </summary>
        public override int quantityToSpawn
        {
            get
            {
                ToSpawn[] toSpawnList = GetSpawnList();

                int spawnQuantity = 0;
                for (int i = 0; i < toSpawnList.Length; i++)
                {
                    if (toSpawnList[i] != null)
                    {
                        spawnQuantity += toSpawnList[i].quantity;
                    }
                }

                return spawnQuantity;
            }
        }

        /// <summary>
        /// Resets the remaining-to-spawn count of every entry in the three player lists to its full
        /// quantity.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            foreach (ToSpawn toSpawn in this.twoPlayers)
            {
                toSpawn.needToBeSpawned = toSpawn.quantity;
            }

            foreach (ToSpawn toSpawn in this.threePlayers)
            {
                toSpawn.needToBeSpawned = toSpawn.quantity;
            }

            foreach (ToSpawn toSpawn in this.fourPlayers)
            {
                toSpawn.needToBeSpawned = toSpawn.quantity;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Prefabs are resolved for all three player lists before the player count is known, so
            // each one is ready whichever list is chosen.
            GetEnemiesToSpawnMultiPlayer();

            if (this.playerCount == 0)
            {
                // The count is taken from the hardware and capped by managedPlayers. For example,
                // 3 devices with managedPlayers 4 gives 3 and selects threePlayers.
                this.playerCount = PlayerNetSpawner.GetHardWarePlayerCount();
                this.playerCount = Mathf.Min(this.playerCount, this.managedPlayers);
            }
        }

        public void GetEnemiesToSpawnMultiPlayer()
        {
            foreach (ToSpawn toSpawn in this.twoPlayers)
            {
                // Entries with an empty bundle name are skipped. Entries that already have a
                // prefab keep it, and only missing ones are fetched by name as Enemy bundles.
                if (toSpawn != null && toSpawn.assetBundle.stringValue != string.Empty)
                {
                    if (toSpawn.prefab == null || toSpawn.prefab.gameObjectValue == null)
                        toSpawn.prefab.gameObjectValue = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Enemy, toSpawn.assetBundle.stringValue);
                }
            }

            foreach (ToSpawn toSpawn in this.threePlayers)
            {
                if (toSpawn != null && toSpawn.assetBundle.stringValue != string.Empty)
                {
                    if (toSpawn.prefab == null || toSpawn.prefab.gameObjectValue == null)
                        toSpawn.prefab.gameObjectValue = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Enemy, toSpawn.assetBundle.stringValue);
                }
            }

            // This loop applies the same null and empty-name checks as the two above.
            foreach (ToSpawn toSpawn in this.fourPlayers)
            {
                if (toSpawn != null && toSpawn.assetBundle.stringValue != string.Empty)
                {
                    if (toSpawn.prefab == null || toSpawn.prefab.gameObjectValue == null)
                        toSpawn.prefab.gameObjectValue = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Enemy, toSpawn.assetBundle.stringValue);
                }
            }
        }

        /// <summary>
        /// Checks only the base toSpawn list for a prefab carrying LavaMonsterBehavior before
        /// deferring to the base class.
        /// </summary>
        public override bool SpawnLavaMonster()
        {
            for (int i = 0; i < this.toSpawn.Length; i++)
            {
                if (this.toSpawn[i] != null && this.toSpawn[i].prefab != null && this.toSpawn[i].prefab.gameObjectValue && this.toSpawn[i].prefab.gameObjectValue.GetComponent<LavaMonsterBehavior>())
                {
                    return true;
                }
            }

            return base.SpawnLavaMonster();
        }

        /// <summary>
        /// Collects the base list's bundle names, then every non-empty name from the three player
        /// lists. Distinct removes repeats, so a bundle shared by several lists is reported once.
        /// </summary>
        public override List<string> GetAssetBundleNamesToLoad()
        {
            List<string> assetBundleNameToLoad = new List<string>();
            assetBundleNameToLoad.AddRange(base.GetAssetBundleNamesToLoad());

            for (int i = 0; i < this.twoPlayers.Length; i++)
            {
                if (this.twoPlayers[i] != null && this.twoPlayers[i].assetBundle.stringValue != string.Empty)
                {
                    assetBundleNameToLoad.Add(this.twoPlayers[i].assetBundle.stringValue);
                }
            }

            for (int i = 0; i < this.threePlayers.Length; i++)
            {
                if (this.threePlayers[i] != null && this.threePlayers[i].assetBundle.stringValue != string.Empty)
                {
                    assetBundleNameToLoad.Add(this.threePlayers[i].assetBundle.stringValue);
                }
            }

            for (int i = 0; i < this.fourPlayers.Length; i++)
            {
                if (this.fourPlayers[i] != null && this.fourPlayers[i].assetBundle.stringValue != string.Empty)
                {
                    assetBundleNameToLoad.Add(this.fourPlayers[i].assetBundle.stringValue);
                }
            }

            return assetBundleNameToLoad.Distinct().ToList();
        }

        /// <summary>
        /// Picks from the list chosen by the player count, not always the base list. The result is
        /// added to spawned and passed to OnSpawn before it is returned.
        /// </summary>
        protected override GameObject Spawn()
        {
            ToSpawn[] toSpawns = GetSpawnList();

            GameObject prefab = this.GetRandomInstance(toSpawns);

            if(prefab == null)
            {
                return null;
            }

            this.spawned.Add(prefab);

            OnSpawn(prefab);

            return prefab;
        }

        protected override GameObject GetInstance(GameObject prefab, Vector3 spawnPoint)
        {
            try
            {
                Vector3 target = base.Fsm.GetOwnerDefaultTarget(this.spawnTarget).transform.position;
                GameObject owner = base.Fsm.GetOwnerDefaultTarget(this.spawnPosition);
                Vector3 ownerToTarget = (target - owner.transform.position);
                // The distance is random between minimumDistance and the full distance to the
                // target. For example, with the owner at (0,0,0), the target at (10,0,5) and
                // minimumDistance 2, it falls between 2 and about 11.18.
                float distance = UnityEngine.Random.Range(this.minimumDistance, ownerToTarget.magnitude);
                Vector3 destination = owner.transform.position + ownerToTarget.normalized * distance;
                // The destination takes the target's z. Continuing the example, a distance of 5
                // gives (4.47,0,2.24), which becomes (4.47,0,5).
                destination.z = target.z;

                float speed = this.spawningSpeed.GetRandomValue();

                GameObject enemy = EnemiesManager.SpawnEnemy(prefab, spawnPoint, speed, destination, this.spawnWithoutColliders, null, modifiers, this.skipSpawningState, this.preset);

                // The child controller is looked up only when a flip or a spawn FX is needed.
                if (enemy)
                    if (ownerToTarget.x < 0f || this.spawnFx)
                    {
                        var characterCommon = enemy.GetComponentInChildren<Custom2DController>();

                        if(characterCommon)
                        {
                            // A target to the left of the spawn position, meaning a negative x
                            // offset, triggers the flip.
                            if (ownerToTarget.x < 0f)
                                characterCommon.FlipCharacter(false);

                            if (this.spawnFx)
                                FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.spawnEnemy, characterCommon);
                        }
                    }
                    

                return enemy;
            }
            catch (Exception ex)
            {
                // Any exception in resolving targets or spawning is logged, and the method returns
                // null instead of an enemy.
                MagicDebug.DebugLogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Counts of 2, 3 and 4 select the matching list; any other count, including 0 and 1, falls
        /// back to the base toSpawn list.
        /// </summary>
        ToSpawn[] GetSpawnList()
        {
            if (this.playerCount == 2)
            {
                return this.twoPlayers;
            }
            else if (this.playerCount == 3)
            {
                return this.threePlayers;
            }
            else if (this.playerCount == 4)
            {
                return this.fourPlayers;
            }
            return this.toSpawn;
        }

        public override void OnDrawActionGizmos()
        {
            GameObject owner = base.Fsm.GetOwnerDefaultTarget(this.spawnPosition);
            GameObject target = base.Fsm.GetOwnerDefaultTarget(this.spawnTarget);

            if (owner == null || target == null)
            {
                return;
            }

            Gizmos.color = Color.green;
            Gizmos.DrawLine(owner.transform.position, target.transform.position);

            // The red segment runs from the spawn position towards the target with length
            // minimumDistance. It marks the nearest possible destination.
            Vector3 distance = (target.transform.position - owner.transform.position).normalized * this.minimumDistance;

            Gizmos.color = Color.red;
            Gizmos.DrawLine(owner.transform.position, owner.transform.position + distance);
        }
    }
}
