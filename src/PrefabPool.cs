/*
 * Pools prefab instances, keyed by prefab name. Offline, released instances are deactivated and
 * pushed on a stack, then reactivated by the next Instantiate of the same prefab. A PooledObject
 * component on each clone remembers its prefab and its IPooled and TrailRenderer children, which
 * get OnInstantiate and OnRelease calls and trail clears. Online, prefabs with a PhotonView are
 * tracked by view id: the owning client reuses its own released instances and raises event 18 so
 * other clients activate their copy of that view id through OnReceiveRaiseEvent. Clear drops the
 * non-persistent pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

public static class PrefabPool
{
    /// <summary>
    /// Added to every pooled clone. Its model field is the prefab whose name keys the pool that
    /// Release returns the instance to.
    /// </summary>
    class PooledObject : MonoBehaviour
    {
        public PhotonView myPhotonview;
        public GameObject model;
        public List<IPooled> allIPooled = new List<IPooled>();
        public List<TrailRenderer> allTrail = new List<TrailRenderer>();

        /// <summary>
        /// Used for disableAfterSpawn when release is not instant: the object is handed back to the
        /// pool 0.1 s after spawning.
        /// </summary>
        public System.Collections.IEnumerator DisableOnStart()
        {
            yield return new WaitForSeconds(0.1f);
            PrefabPool.Release(this.gameObject);
        }
    }

    /// <summary>
    /// available holds released offline instances (last in, first out) and inUse holds the active
    /// ones. onlineAvailable holds this client's released networked instances by view id, and
    /// otherOnlineAvailable holds those owned by other clients, waiting for their owner's event.
    /// Persistent pools survive Clear.
    /// </summary>
    public class Pool
    {
        public bool isNetworked;
        public bool isPersistent;
        public readonly Stack<GameObject> available = new Stack<GameObject>();
        public readonly List<GameObject> inUse = new List<GameObject>();
        public readonly Dictionary<int, GameObject> onlineAvailable = new Dictionary<int, GameObject>();
        public readonly Dictionary<int, GameObject> otherOnlineAvailable = new Dictionary<int, GameObject>();
    }

    /// <summary>
    /// Keyed by prefab name, so different prefabs that share a name share one pool.
    /// </summary>
    static readonly Dictionary<string, Pool> instances = new Dictionary<string, Pool>();

    public static Dictionary<string, Pool> GetInstance()
    {
        return instances;
    }

    /// <summary>
    /// Check if one more instance is already available to view availability before instantiating
    /// </summary>
    public static bool IsGameObjectPooled(GameObject model)
    {
        // Only the offline stack is counted, so networked instances waiting in the online
        // dictionaries, or an unknown prefab, give false.
        if (!model || model == null || model == null)
            return false;

        Pool p;
        if (!instances.TryGetValue(model.name, out p))
            return false;

        if (p.available.Count() > 0)
            return true;
        return false;
    }

    /// <summary>
    /// Instantiate a new object from the specified model. An object may be returned from the
    /// internal pool if one is available or a new copy will be created otherwise.
    /// </summary>
    public static GameObject Instantiate(GameObject model, Transform parent = null, bool disableAfterSpawn = false,
                                         bool isPersistent = false, bool instantDisable = false, bool fixedSizePool = false,
                                         GameObject preferedGameObject = null, object[] additionalParams = null)
    {
        return Instantiate(model, Vector3.zero, parent, disableAfterSpawn, isPersistent, instantDisable, fixedSizePool,
                           preferedGameObject, additionalParams);
    }

    /// <summary>
    /// Instantiate a new object from the specified model at the specified <see cref="Transform">Transform's</see>
    /// position and rotation. An object may be returned from the internal pool if one is available or a new copy
    /// will be created otherwise.
    /// </summary>
    public static GameObject Instantiate(GameObject model, Vector3 offset, Transform parent = null, bool disableAfterSpawn = false,
                                         bool isPersistent = false, bool instantDisable = false, bool fixedSizePool = false,
                                         GameObject preferedGameObject = null, object[] additionalParams = null)
    {
        // With a parent, offset is relative to the parent's position; without one, it is a world
        // position. The rotation is identity in both cases.
        if (parent == null)
            return InstantiateAtPos(model, offset, Quaternion.identity, parent, disableAfterSpawn, isPersistent, instantDisable, fixedSizePool, preferedGameObject, string.Empty, additionalParams);
        else
            return InstantiateAtPos(model, parent.position + offset, Quaternion.identity, parent, disableAfterSpawn, isPersistent, instantDisable, fixedSizePool, preferedGameObject, string.Empty, additionalParams);
    }

    /// <summary>
    /// Instantiate a new object from the specified model at the specified <see cref="Transform">Transform's</see>
    /// position and rotation. An object may be returned from the internal pool if one is available or a new copy
    /// will be created otherwise.
    /// </summary>
    public static GameObject Instantiate(GameObject model, Vector3 position, Quaternion rotation, bool disableAfterSpawn = false,
                                         bool isPersistent = false, bool instantDisable = false, bool fixedSizePool = false,
                                         GameObject preferedGameObject = null, Transform parent = null, string nameForLog = "",
                                         object[] additionalParams = null)
    {
        return InstantiateAtPos(model, position, rotation, parent, disableAfterSpawn, isPersistent, instantDisable, fixedSizePool, preferedGameObject, nameForLog, additionalParams);
    }

    /// <summary>
    /// Steps: get or create the pool, report its size to the build tools when a scene is loaded,
    /// send networked prefabs down the online path, and otherwise pop or create a clone, place it,
    /// activate it and notify its components.
    /// </summary>
    static GameObject InstantiateAtPos(GameObject model, Vector3 position, Quaternion rotation, Transform parent = null, bool disableAfterSpawn = false,
                                       bool isPersistent = false, bool instantDisable = false, bool fixedSizePool = false,
                                       GameObject preferedGameObject = null, string nameForLog = "", object[] additionalParams = null)
    {
        if (!model || model == null || model == null)
            return null;

        //check if existing pool otherwise creat a new one
        Pool p;
        if (!instances.TryGetValue(model.name, out p))
        {
            p = new Pool();
            // Persistence is fixed by the first call for a name; later values are ignored.
            p.isPersistent = isPersistent;
            instances[model.name] = p;
        }

        if(ScenesLoader.GetIsLoaded())
        {
            if (string.IsNullOrEmpty(nameForLog))
                nameForLog = model.name;

            // Reports the in-use count plus the one about to spawn, under nameForLog or the prefab
            // name.
            buildTools.ChangePoolMaxSize(nameForLog, p.inUse.Count + 1);
        }

        if (PlayerNetSpawner.isOnline)
        {
            // Once a networked spawn is seen, the pool stays networked. Parent, fixedSizePool and
            // preferedGameObject are not used on this path.
            if (p.isNetworked || model.GetComponent<PhotonView>() != null)
            {
                p.isNetworked = true;
                return InstantiateOnline(model, p, position, rotation, disableAfterSpawn, true, additionalParams);
            }
        }

        if (GlobalParam.GlobalEditorParam.desactivateAllPooling)
        {
            // The plain copy has no PooledObject, so Release later destroys it instead of pooling
            // it.
            return UnityEngine.Object.Instantiate(model, position, rotation, parent);
        }
        else
        {
            GameObject clone = null;
            PooledObject po = null;

            if (p.available.Count == 0)
            {
                // Outside the editor, a fixed-size pool refuses to grow and returns null; in the
                // editor it grows anyway.
                if (fixedSizePool && !Application.isEditor)
                {
                    MagicDebug.DebugLogError("Can't spawn additionnal in the pool for " + model.name + " as its size is fixed");
                    return null;
                }
                clone = ForceInstantiate(model, p, out po, parent);
            }
            else
            {
                // Lets a caller reclaim a specific released instance. If that instance is not in
                // the stack, the top one is used instead.
                if(preferedGameObject)
                {
                    if (p.available.Contains(preferedGameObject))
                    {
                        clone = preferedGameObject;
                        // Taken out of the stack too, so that a later Pop can't hand it out twice.
                        GameObject[] others = p.available.Where(o => o != clone).Reverse().ToArray();
                        // Where enumerates the stack from top to bottom, so reversing before
                        // pushing keeps the original order. Example: top-to-bottom C, B, A with B
                        // preferred gives A, C; pushing them leaves C on top again.
                        p.available.Clear();
                        foreach (GameObject o in others)
                            p.available.Push(o);
                        clone.transform.SetParent(parent);
                    }
                    else
                    {
                        clone = p.available.Pop();
                        clone.transform.SetParent(parent);
                    }
                }
                else
                {
                    clone = p.available.Pop();
                    if (clone)
                        clone.transform.SetParent(parent);
                }

                // First try and find a valid instance (ie. not destroyed)
                if (clone == null)
                {
					if(fixedSizePool && !Application.isEditor)
					{
                        MagicDebug.DebugLogError("Can't spawn additionnal in the pool for " + model.name + " as its size is fixed");
                        return null;
					}
                    MagicDebug.DebugLogWarning("instance null in pool for model :" + model);
                    // A destroyed instance popped from the stack is dropped rather than put back,
                    // and a fresh clone replaces it.
                    clone = ForceInstantiate(model, p, out po, parent);
                }
                else
                {
                    // Instances from the stack already carry PooledObject, because
                    // ForceInstantiate added it.
                    po = clone.GetComponent<PooledObject>();
                }
            }

            clone.transform.position = position;
            clone.transform.rotation = rotation;
            // Release only takes back instances it can remove from inUse, so the clone must be
            // listed here.
            p.inUse.Add(clone);
            clone.SetActive(true);
            if (po)
            {
                for (int i = 0; i < po.allIPooled.Count; i++)
                {
                    po.allIPooled[i].OnInstantiate();
                }
                OnInstantiateSpecialCases(po);
            }
            if (disableAfterSpawn)
            {
                // With instantDisable the clone is released at once; otherwise it is released 0.1
                // s later by coroutine.
                WaitAndDisableAfterSpawn(model, clone, instantDisable, po);
            }

            return clone;
        }
    }

    /// <summary>
    /// With no released instance of its own, spawns through the network manager with option bits 1,
    /// plus 2 when disableAfterSpawn, and returns that object. Otherwise it reuses one of this
    /// client's released instances and sends event 18 with the prefab name, view id, position,
    /// rotation and extra parameters, which OnReceiveRaiseEvent reads.
    /// </summary>
    static GameObject InstantiateOnline(GameObject model, Pool pool, Vector3 position, Quaternion rotation, bool disableAfterSpawn, bool instantDisable = false, object[] additionalParams = null)
    {
        if (pool.onlineAvailable.Count == 0)
        {
            MagicDebug.DebugLog("Instantiate not in pool : " + model.name);

            byte option = 0;
            option |= 1; //Spawn on all client for the first time only

            //Send a 2 if disable after spawn

            if (disableAfterSpawn)
                option |= 2;

            GameObject clone = CustomNetworkManager.InstantiateOnNetwork(model, position, rotation, additionalParams, option);
            return clone;
        }

        // Any released instance will do, so whichever entry the dictionary enumerates first is
        // taken.
        KeyValuePair<int, GameObject> keyPair = pool.onlineAvailable.First();
        PhotonView pv = keyPair.Value.GetComponent<PhotonView>();
        PooledObject po = keyPair.Value.GetComponent<PooledObject>();

        pool.onlineAvailable.Remove(keyPair.Key);

        if (pv.owner != PhotonNetwork.player)
        {
            MagicDebug.DebugLogError("SHOULD NOT HAPPEN : TransferOwnership " + model.name + "    " + StackTraceUtility.ExtractStackTrace());
            pv.TransferOwnership(PhotonNetwork.player);
        }

        ExitGames.Client.Photon.Hashtable evData = new ExitGames.Client.Photon.Hashtable();
        evData[(byte)0] = model.name;
        evData[(byte)1] = keyPair.Key;
        evData[(byte)2] = position;
        evData[(byte)3] = rotation;
        evData[(byte)4] = additionalParams;

        // Sent reliably to every other client. This client activates its copy right after.
        PhotonNetwork.RaiseEvent(18, evData, true, new RaiseEventOptions { Receivers = ReceiverGroup.Others });
        pool.inUse.Add(keyPair.Value);
        ActivateInstance(keyPair.Value, position, rotation, po);

        GameObject instance = keyPair.Value;
        var views = instance.GetComponentsInChildren<PhotonView>();
        // Writes the data to the first PhotonView found in the hierarchy, as the receiver does.
        views[0].instantiationData = additionalParams;

        if (disableAfterSpawn)
        {
            WaitAndDisableAfterSpawn(model, instance, instantDisable, po);
        }

        //Set the data for player spawn, like setting up the objectManager
        //Usefull when instantiating personnal thing
        GetOnlineSpawnData getData = instance.GetComponent<GetOnlineSpawnData>();
        if(getData)
        {
            getData.SetData();
        }

        return instance;
    }

    /// <summary>
    /// Shared by the owner path and the event receiver. Places and activates the instance, then
    /// notifies IPooled components and clears trails. pooledObj must be non-null.
    /// </summary>
    static void ActivateInstance(GameObject instance, Vector3 position, Quaternion rotation, PooledObject pooledObj)
    {
        instance.transform.position = position;
        instance.transform.rotation = rotation;
        instance.SetActive(true);

        for (int j = 0; j < pooledObj.allIPooled.Count; j++)
        {
            pooledObj.allIPooled[j].OnInstantiate();
        }
        OnInstantiateSpecialCases(pooledObj);
    }

    /// <summary>
    /// Only enabled trails are cleared, which removes the points left from the instance's previous
    /// use.
    /// </summary>
    static void OnInstantiateSpecialCases(PooledObject instance)
    {
        for (int j = 0; j < instance.allTrail.Count; j++)
        {
            if (instance.allTrail[j].enabled)
            {
                instance.allTrail[j].Clear();
            }
        }
    }

    /// <summary>
    /// With instant set, the instance goes straight back to the pool; otherwise the PooledObject's
    /// coroutine releases it after 0.1 s.
    /// </summary>
    static void WaitAndDisableAfterSpawn(GameObject model, GameObject instance, bool instant, PooledObject pooledObject)
    {
        Pool p;
        if (!instances.TryGetValue(model.name, out p))
        {
            p = new Pool();
            instances[model.name] = p;
        }

        if (!instant)
        {
            pooledObject.StartCoroutine(pooledObject.DisableOnStart());
        }
        else
        {
            Release(pooledObject.gameObject, false);
        }
    }

    /// <summary>
    /// Creates a fresh clone and caches its IPooled and TrailRenderer children once, so later reuse
    /// needs no search. The name gets the in-use count plus one: with two Bullet instances active,
    /// the new one is Bullet3.
    /// </summary>
    static GameObject ForceInstantiate(GameObject model, Pool pool, out PooledObject poolObj, Transform parent = null)
    {
        GameObject clone;
        clone = UnityEngine.Object.Instantiate(model, parent);

        poolObj = clone.GetOrAddComponent<PooledObject>();
        poolObj.model = model;
        clone.GetComponentsInChildren<IPooled>(poolObj.allIPooled);
        clone.GetComponentsInChildren<TrailRenderer>(poolObj.allTrail);
        clone.name = model.name + (pool.inUse.Count + 1);

        return clone;
    }


    /// <summary>
    /// Add an instantiated gameObject this gameObject to the specified pool.
    /// </summary>
    public static void NetworkAddToPool(GameObject model, GameObject instance, bool disableAfter)
    {
        // Registers a networked instance created outside InstantiateAtPos so Release can pool it
        // later. A pool created here is marked networked.
        Pool p;
        if (!instances.TryGetValue(model.name, out p))
        {
            p = new Pool();
            instances[model.name] = p;
            p.isNetworked = true;
        }

        PooledObject po = instance.GetOrAddComponent<PooledObject>();
        instance.GetComponentsInChildren<IPooled>(po.allIPooled);
        instance.GetComponentsInChildren<TrailRenderer>(po.allTrail);
        OnInstantiateSpecialCases(po);

        // Release files the instance by this view's id and ownership, so it must be set before any
        // release.
        po.myPhotonview = po.GetComponent<PhotonView>();
        po.model = model;
        instance.name = model.name + po.myPhotonview.viewID;

        for (int j = 0; j < po.allIPooled.Count; j++)
        {
            po.allIPooled[j].OnInstantiate();
        }
        p.inUse.Add(instance);

        // The instance is then released at once and waits in an online dictionary by view id.
        if (disableAfter)
            WaitAndDisableAfterSpawn(model, instance, true, po);
    }

    /// <summary>
    /// Return an instance to the pool for reuse
    /// </summary>
    public static void Release(GameObject instance, bool forceDestroy = false)
    {
        // Objects without PooledObject, or with forceDestroy, are destroyed. Otherwise the
        // instance goes back only if its pool exists and it is listed in inUse, so a second
        // release of the same instance does nothing.
        if (!instance)
            return;

        PooledObject po = instance.GetComponent<PooledObject>();
        if (po == null || forceDestroy)
        {
            instances.Remove(instance.name);
            instance.Destroy(false);
        }
        else
        {
            Pool p;

            if (po && instances.TryGetValue(po.model.name, out p) && p.inUse.Remove(instance))
            {
                // Online networked instances are filed by view id: this client's own wait for
                // reuse here, and others' wait for their owner's event 18.
                if (PlayerNetSpawner.isOnline && p.isNetworked)
                {
                    if (po.myPhotonview.isMine)
                        p.onlineAvailable.Add(po.myPhotonview.viewID, instance);
                    else
                        p.otherOnlineAvailable.Add(po.myPhotonview.viewID, instance);
                }
                else
                {
                    p.available.Push(instance);
                }

                // OnRelease runs while the object is still active; it is deactivated afterwards.
                for (int i = 0; i < po.allIPooled.Count; i++)
                {
                    po.allIPooled[i].OnRelease();
                }
                instance.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clear prefab pool
    /// </summary>
    public static void Clear()
    {
        // Keys are collected first because removing entries while enumerating a Dictionary throws.
        // Instances in the dropped pools are neither destroyed nor deactivated here.
        List<string> toRemove = new List<string>();
        foreach (KeyValuePair<string, Pool> keyPair in instances)
        {
            if (!keyPair.Value.isPersistent)
                toRemove.Add(keyPair.Key);
        }

        foreach (string index in toRemove)
        {
            instances.Remove(index);
        }
    }

    //Called on event managed by customNetworkManager
    public static void OnReceiveRaiseEvent(byte eventcode, object content, int senderid)
    {
        // 18 is the code InstantiateOnline sends.
        if (eventcode != 18)
            return;

        ExitGames.Client.Photon.Hashtable data = content as ExitGames.Client.Photon.Hashtable;

        // Payloads without the expected types are logged and dropped before any cast.
        if (data == null || !(data[(byte)0] is string) || !(data[(byte)1] is int)
            || !(data[(byte)2] is Vector3) || !(data[(byte)3] is Quaternion))
        {
            MagicDebug.DebugLogError("PrefabPool: invalid pool event data");
            return;
        }

        int viewID = (int)data[(byte)1];

        GameObject model;
        // The prefab name is looked up in the network manager's prefab table, not in the pool
        // table.
        if (!CustomNetworkManager.allRuntimeInstantiablesPrefabs.TryGetValue((string)data[(byte)0], out model) || model == null)
        {
            MagicDebug.DebugLogError("PrefabPool: unknown prefab in pool event");
            return;
        }

        Pool p;
        if (!instances.TryGetValue(model.name, out p))
        {
            MagicDebug.DebugLogError("PrefabPool Desync: A pool should never be created from here");
            p = new Pool();
            instances[model.name] = p;
        }

        GameObject instance;
        // Only an instance this client already holds released under that view id can be activated;
        // otherwise the event is logged and dropped.
        if (p.otherOnlineAvailable.TryGetValue((int)data[(byte)1], out instance))
        {
            p.inUse.Add(instance);
            p.otherOnlineAvailable.Remove((int)data[(byte)1]);
            ActivateInstance(instance, (Vector3)data[(byte)2], (Quaternion)data[(byte)3], instance.GetComponent<PooledObject>());

            object[] instantiationData = null;
            // Key 4 is optional; when it is missing or not an object array, the instantiation data
            // is null.
            if (data.ContainsKey((byte)4))
            {
                instantiationData = data[(byte)4] as object[];
            }
            var views = instance.GetComponentsInChildren<PhotonView>();
            views[0].instantiationData = instantiationData;

            GetOnlineSpawnData getData = instance.GetComponent<GetOnlineSpawnData>();
            if (getData)
            {
                getData.SetData();
            }
        }
        else
        {
            MagicDebug.DebugLogError("Can't find the specified objet in the pool");
        }
    }

    /// <summary>
    /// Gives false for a prefab name that has no pool.
    /// </summary>
    public static bool IsForPersistentPool(GameObject model)
    {
        Pool p;
        if (!instances.TryGetValue(model.name, out p))
            return false;

        return p.isPersistent;
    }

    /// <summary>
    /// Implemented by components on pooled prefabs. OnInstantiate runs each time an instance is
    /// handed out, after activation, and also in NetworkAddToPool; OnRelease runs when it returns.
    /// </summary>
    public interface IPooled
    {
        void OnInstantiate();
        void OnRelease();
    }
}
