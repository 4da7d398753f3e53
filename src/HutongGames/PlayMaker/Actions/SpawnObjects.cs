/*
 * Spawns a fixed total of prefab instances at a target position, one per randomly timed tick,
 * picking among entries in proportion to how many of each remain. OnEnter resolves each entry's
 * prefab, loading it from an asset bundle by name when none is assigned. OnUpdate spawns through
 * Spawn, GetRandomInstance and GetInstance, records each instance, optionally stores it and sends
 * onSpawn. It finishes once the total is reached, resetting the counts. Subclasses can change the
 * total, lava-monster handling, prefab lookup and instancing.
 */
using Magic;
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Spawning")]
	[Tooltip("Spawn prefabs")]
	[HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	[UnityEngine.ExecuteInEditMode]
	public class SpawnObjects : FsmStateAction
	{
		/// <summary>
		/// One spawn entry: quantity is the planned count, needToBeSpawned the count still left in
		/// the current run.
		/// </summary>
		[Serializable]
		public class ToSpawn
		{
			public int quantity = 1;

			public int needToBeSpawned;

			public AssetBundleCustomManager.AssetBundleType bundleType;
            [Tooltip("If false, will get the bundle in the gpe list")]

            public int initialQuantity { get; set; }

            public FsmVar prefab = new FsmVar(typeof(GameObject));
			public FsmVar assetBundle = new FsmVar(typeof(string));
            

            /// <summary>
            /// The FsmVar references are shared with the clone, not copied; needToBeSpawned and
            /// initialQuantity start at their defaults.
            /// </summary>
            public ToSpawn Clone()
			{
				return new ToSpawn()
				{
					prefab = this.prefab,
					quantity = this.quantity,
					assetBundle = this.assetBundle,
					bundleType = this.bundleType
				};
			}

			public bool SetAssetBundle(bool forceUpdate = false)
			{
				if (Application.isPlaying)
				{
					return false;
				}
				return false;
			}
		}

		[RequiredField]
		public FsmOwnerDefault spawnPosition;

		public FsmEvent onSpawn;

		[UIHint(UIHint.Variable)]
		public FsmGameObject storeSpawned;

		public ToSpawn[] toSpawn = new ToSpawn[0];

		public MinMaxRange timeBetweenSpawn = new MinMaxRange();

        public FsmInt valueChanger;

        public bool spawnEvenIfNotVisible;

		protected float lastSpawnTime;

		protected float nextSpawnTime;

		/// <summary>
		/// Sum of all entry quantities, e.g. entries of 2 and 3 give 5.
		/// </summary>
		public virtual int quantityToSpawn
		{
			get
			{
				int toReturn = 0;
				for (int i = 0; i < toSpawn.Length; i++)
				{
					toReturn += toSpawn[i].quantity;
				}

				return toReturn;
			}
		}

		protected readonly List<GameObject> spawned = new List<GameObject>();

		/// <summary>
		/// Refills each entry's remaining count from its quantity; null entries are skipped.
		/// </summary>
		public override void Awake()
		{
			foreach (var item in toSpawn)
			{
				if (item != null)
					item.needToBeSpawned = item.quantity;
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();
			GetObjectToSpawn();
		}

		public override void Reset()
		{
			base.Reset();
			spawned.Clear();
			Awake();
		}

		public override void OnUpdate()
		{
			// Once the total is reached, the spawned list and remaining counts are reset before
			// finishing, so re-entering the state starts a new full run.
			if (spawned.Count >= quantityToSpawn)
			{
				spawned.Clear();
				Awake();
				Finish();
				return;
			}

			// nextSpawnTime is an interval, not a timestamp: both start at 0, so the first tick
			// spawns right away, then each wait is drawn from timeBetweenSpawn.
			if (Time.time - lastSpawnTime >= nextSpawnTime)
			{
				
				// With the base SpawnLavaMonster returning false, this is always true; an override
				// that returns true while the lava enemy cap is reached skips the normal spawn for
				// this tick.
				if (EnemiesManager.singleton.GetAllLavaEnemiesCount() < GlobalGameParam.singleton.maxLavaMonsterCount || !SpawnLavaMonster())
				{
					// Compares squared distances to avoid a square root, e.g. a range of 10 tests
					// against 100; the Vector3 difference is read as a Vector2, so z is ignored.
					bool rightConditionInCam =  spawnEvenIfNotVisible || (Vector2.SqrMagnitude(PlayerCamera.singleton.cameraComp.transform.position - Fsm.GameObject.transform.position) < GlobalGameParam.singleton.distanceFromCamSpawnerActive * GlobalGameParam.singleton.distanceFromCamSpawnerActive);
					
					if (rightConditionInCam)
					{
						var instance = Spawn();
						if (instance != null)
						{
							if (!storeSpawned.IsNone)
							{
								storeSpawned.Value = instance;
							}

							if (onSpawn != null)
							{
								Fsm.Event(onSpawn);
							}
						}
					}
				}

				// The timer restarts even when nothing was spawned, so a skipped attempt still
				// waits a full interval.
				lastSpawnTime = Time.time;
				nextSpawnTime = timeBetweenSpawn.GetRandomValue();
			}
		}

		public virtual bool SpawnLavaMonster()
		{
			return false;
		}

		public virtual void GetObjectToSpawn()
		{
			//we have to put all gameobject in the ToSpawn because of the list that cannot be put in ToSpawn at edit-time:
			foreach (var item in toSpawn)
			{
				if (item == null || String.IsNullOrEmpty(item.assetBundle.stringValue) && (item.prefab == null || item.prefab.gameObjectValue == null))
				{
					MagicDebug.DebugLogError("Item null gameobject and empty assetbundle name : " + item, Owner);
				}
				else if (item != null && !String.IsNullOrEmpty(item.assetBundle.stringValue))
				{
					if (item.prefab == null || item.prefab.gameObjectValue == null)
					{
						// The SpawnEnemies subclass loads from the Enemy bundle type regardless of
						// the entry's bundleType.
						if (this is SpawnEnemies)
						{
							item.prefab.gameObjectValue = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Enemy, item.assetBundle.stringValue);
						}
						else if (this != null)
						{
							//set bundle type to Gpe because spawner fsm bundle type is set to BadType
							//all spawners have to be set to GPE/PROP/LEVEL
							if (item.bundleType == AssetBundleCustomManager.AssetBundleType.BadType)
							{
								MagicDebug.DebugLogError("Wrong bundle type in your SpawnObjects FSM, please run Magic->BuildDebug->ScanSpawners on your scene and rebuild it");
								item.prefab.gameObjectValue = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Gpe, item.assetBundle.stringValue);
							}
							else
							{
								item.prefab.gameObjectValue = ScenesLoader.GetPrefab(item.bundleType, item.assetBundle.stringValue);
							}
						}
					}
				}						
			}
		}

		/// <summary>
		/// Lists each non-empty asset bundle name in entry order; duplicates are kept.
		/// </summary>
		public virtual List<string> GetAssetBundleNamesToLoad()
		{
			List<string> toReturn = new List<string>();

			for (int i = 0; i < toSpawn.Length; i++)
			{
				if (toSpawn[i] != null && toSpawn[i].assetBundle.stringValue != string.Empty)
				{
					toReturn.Add(toSpawn[i].assetBundle.stringValue);
				}
			}

			return toReturn;
		}

		protected virtual GameObject Spawn()
		{
			GameObject instance = GetRandomInstance(toSpawn);
			if (instance == null)
			{
				return null;
			}

			// Only non-null instances are counted toward the total checked in OnUpdate.
			spawned.Add(instance);


			OnSpawn(instance);

			return instance;
		}

		protected GameObject GetRandomInstance(ToSpawn[] spawnList)
		{
			//in this function, the prefab is already good
			if (spawnList == null || spawnList.Length == 0)
			{
				return null;
			}

			GameObject target = Fsm.GetOwnerDefaultTarget(spawnPosition);
			if (target != null)
			{
				// Weighted pick over remaining counts: with 2 and 3 left and nothing spawned,
				// selected is 0 to 4. With selected 3, the first entry is passed (0+2 is not above
				// 3, so i becomes 2) and the second is taken (2+3 > 3).
				int selected = UnityEngine.Random.Range(0, quantityToSpawn - spawned.Count);

				int i = 0;
				foreach (ToSpawn realSpawned in spawnList)
				{
					if (realSpawned.needToBeSpawned > 0 && i + realSpawned.needToBeSpawned > selected)
					{
						realSpawned.needToBeSpawned--;
						GameObject prefabToSpawn = realSpawned.prefab.gameObjectValue;
                        // Falls back to the raw value of the named FsmGameObject variable the
                        // FsmVar is bound to.
                        if (prefabToSpawn == null && realSpawned.prefab.NamedVarType == typeof(FsmGameObject))
                        {
                            prefabToSpawn = realSpawned.prefab.NamedVar.RawValue as GameObject;
                        }
						GameObject instance = GetInstance(prefabToSpawn, target.transform.position);
						return instance;
					}

					i += realSpawned.needToBeSpawned;
				}
			}
			else
			{
				MagicDebug.DebugLogError("spawnPosition is null");
			}

			return null;
		}

		protected virtual GameObject GetInstance(GameObject prefab, Vector3 target)
		{
			if (prefab == null)
			{
				MagicDebug.DebugLogError("SpawnObjects: prefab is null (" + Fsm.GameObjectName + "/" + Fsm.Name + ").");
				return null;
			}
			
			// Instances come from PrefabPool, placed at the spawn target's position with no
			// rotation.
			GameObject instance = PrefabPool.Instantiate(prefab, target, Quaternion.identity);
			return instance;
		}

		/// <summary>
		/// Raises SpawnEvent for subscribers; with none, the event is null and nothing happens.
		/// </summary>
		protected void OnSpawn(GameObject instance)
		{
			if (this.SpawnEvent != null)
			{
				this.SpawnEvent(instance);
			}
		}

		public event System.Action<GameObject> SpawnEvent;
			
	}
}
