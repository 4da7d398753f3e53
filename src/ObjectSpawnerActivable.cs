/*
 * Spawns instances of configured prefabs at this object's position, one at a time at random
 * intervals, until a total count is reached. Activate resets each entry's remaining count from its
 * quantity, and Update spawns whenever the random delay has passed and fewer than quantityToSpawn
 * instances exist. Entries are picked at random, weighted by how many of each are still owed. In
 * repeat mode, destroyed instances are dropped from the list and their slot is given back to their
 * entry, so the population refills. SetEnemiesToLoad and GetEnemiesToSpawn swap prefab references
 * for asset-bundle names and back, so prefabs can be loaded by name.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

[AddComponentMenu("Activable/ObjectSpawnerActivable")]
public class ObjectSpawnerActivable : Activable {
    [Space]
    [MinMaxRange(0f, 5f)]
    public MinMaxRange timeBetweenSpawn;
    public bool        repeat;

    [HideInInspector]
    public List<ToSpawn> toSpawn;
    [HideInInspector]
    public int quantityToSpawn;

    /// <summary>
    /// Live instances; its count is compared with the spawn quantity.
    /// </summary>
    protected readonly List<GameObject>                   spawned      = new List<GameObject>();
    /// <summary>
    /// Maps each instance to the entry it came from; only filled in repeat mode, so destroyed
    /// instances can return their slot.
    /// </summary>
    protected readonly Dictionary<GameObject, ToSpawn> linkToPrefab = new Dictionary<GameObject, ToSpawn>();

    protected float lastSpawnTime;
    /// <summary>
    /// Random delay in seconds before the next spawn, measured from lastSpawnTime.
    /// </summary>
    protected float nextSpawnTime;

    public event Action<GameObject> SpawnEvent;

    public bool activated { get; protected set; }

    public override void Activate()
    {
        if (!enabled)
        {
            return;
        }

        activated = true;
        spawned.Clear();
        linkToPrefab.Clear();
        // Restarts each entry's remaining count, so every activation spawns the full configured
        // set again.
        foreach (var sp in toSpawn)
        {
            sp.needToBeSpawned = sp.quantity;
        }
    }

    public override void Deactivate() { activated = false; }

    public virtual void OnDisable() { Deactivate(); }

    public virtual void Update() { OnUpdate(quantityToSpawn); }

    protected void OnUpdate(int quantity)
    {
        if (repeat)
        {
            spawned.RemoveAll(go =>
            {
                // Unity's == reports destroyed objects as null, so this keeps only instances that
                // are still alive.
                if (go != null)
                {
                    return false;
                }

                ToSpawn entry;
                // ReferenceEquals checks for a real C# null, so a destroyed object can still be
                // used as the dictionary key to find its entry and give back one spawn.
                if (!ReferenceEquals(go, null) && linkToPrefab.TryGetValue(go, out entry))
                {
                    entry.needToBeSpawned++;
                    linkToPrefab.Remove(go);
                }

                return true;
            });
        }
        else if (spawned.Count >= quantity)
        {
            Deactivate();
        }

        // Time.time is scaled, so spawning pauses with the game clock.
        if (activated 
            && (Time.time - lastSpawnTime >= nextSpawnTime)
            && spawned.Count < quantity)
        {
            Spawn();
            lastSpawnTime = Time.time;
            // Chosen from timeBetweenSpawn, which the inspector limits to 0–5 seconds.
            nextSpawnTime = timeBetweenSpawn.GetRandomValue();
        }
    }

    public virtual List<PooledObjectInfo> SetEnemiesToLoad()
    {
        MagicDebug.DebugLog(gameObject.name + "##base.SetEnnemitoLoad start :" + toSpawn.Count);
        List<PooledObjectInfo> result = new List<PooledObjectInfo>() ;
        foreach (var sp in toSpawn)
        {
            if (sp != null)
            {
                MagicDebug.DebugLog("Set ennemy : item not null");
                // Only prefabs with a CustomAnimator somewhere in their hierarchy become loadable
                // entries; the others keep their prefab reference.
                if (sp.prefab != null && sp.prefab.GetComponentInChildren<CustomAnimator>())
                {
                    string pName = sp.prefab.name.ToLower();

                    MagicDebug.DebugLog("Set ennemy : prefab = " + sp.prefab + " ; assetbundleName= " + pName);
                    result.Add(new PooledObjectInfo(pName, PoolPrewarmer.GetPrewarmNumber(sp.prefab)));
                    // The lowercased name is stored so GetEnemiesToSpawn can reload this prefab,
                    // and the direct reference is cleared.
                    sp.assetBundleName = pName;
                    sp.prefab          = null;
                    MagicDebug.DebugLog(">>>>>>>>>>>>>>>>>>Set prefab to null!!! = " + sp.prefab + " ; assetbundleName= " + pName);
                }
                else
                {
                    MagicDebug.DebugLog("Set ennemy : prefab null for " + gameObject.name);
                }
            }
            else
            {
                MagicDebug.DebugLog(gameObject.name + "##base.SetEnnemitoLoad : item null!");
            }
        }

        MagicDebug.DebugLog(gameObject.name + "##base.SetEnnemitoLoad end :" + result.Count);

        return result;
    }

    public virtual void GetEnemiesToSpawn()
    {
        foreach (var sp in toSpawn)
        {
            if (sp == null)
            {
                MagicDebug.DebugLog(name + " null item to spawn", gameObject);
            }
            else if (sp.assetBundleName == string.Empty)
            {
                MagicDebug.DebugLog(name + " item with void assetbundle name", gameObject);
            }

            // Loads only entries that have a name and no prefab, so entries that still hold a
            // prefab are left untouched.
            if (sp != null && sp.assetBundleName != string.Empty && sp.prefab == null)
            {
                sp.prefab = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Enemy,
                                                   sp.assetBundleName);
            }
        }
    }

    protected virtual void Spawn()
    {
        var instance = GetRandomInstance(transform.position, quantityToSpawn, toSpawn);
        if (instance == null)
        {
            // Stops spawning when no entry could be picked or the list is empty.
            activated = false;
            return;
        }

        spawned.Add(instance);
        OnSpawn(instance);
    }

    protected GameObject GetRandomInstance(Vector3 spawnTarget, int  quantity,
                                                   List<ToSpawn>    spawnList)
    {
        if (spawnList == null || spawnList.Count == 0)
        {
            return null;
        }

        // Slots left before the total is reached; this is the range the random roll is drawn from.
        var canSpawn = (quantity) - spawned.Count;
        MagicDebug.DebugLog("try to get random instance from a list of " + spawnList.Count + " ; max proba : " +
                            canSpawn);
        // Integer Random.Range excludes its upper bound, so rand runs from 0 to canSpawn − 1.
        var  rand          = UnityEngine.Random.Range(0, canSpawn);
        var getMaxPossibleToSpawn = 0;
        foreach (var sp in spawnList)
        {
            // Weighted pick over running totals. Example: remaining counts [2, 3] with 5 slots
            // left give rand 0–4; 0–1 selects the first entry and 2–4 the second.
            if (sp.needToBeSpawned > 0 && getMaxPossibleToSpawn + sp.needToBeSpawned > rand)
            {
                sp.needToBeSpawned--;
                var r = GetInstance(sp.prefab, spawnTarget);
                if(repeat)
                {
                    if (r != null)
                    {
                        linkToPrefab[r] = sp;
                    }
                    else
                    {
                        MagicDebug.DebugLogError("Random instance returned null instance for object : "+gameObject.name);
                    }
                }

                return r;
            }

            getMaxPossibleToSpawn += sp.needToBeSpawned;
        }

        // Also reached when rand is at least the sum of all remaining counts.
        return null;
    }

    protected virtual GameObject GetInstance(GameObject prefab, Vector3 target)
    {
        MagicDebug.DebugLog("try to spawn, prefab null? "+ (prefab == null));
        // Instantiated with no rotation; subclasses can override this to supply instances another
        // way.
        return Instantiate(prefab, target, Quaternion.identity);
    }

    protected void OnSpawn(GameObject instance)
    {
        if (SpawnEvent != null)
        {
            SpawnEvent(instance);
        }
    }

    [Serializable]
    public class ToSpawn
    {
        public GameObject prefab;
        public int      quantity;
        /// <summary>
        /// Runtime counter that Activate fills from quantity and each spawn lowers by one.
        /// </summary>
        public int      needToBeSpawned;

        public string assetBundleName;
    }

    public virtual void Start() { GetEnemiesToSpawn(); }
}
