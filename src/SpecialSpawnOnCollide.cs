/*
 * When a collider that passes the options' checks enters this trigger, spawns an effect and a
 * pooled object from a bundle reference. It makes that object's Destructible invincible for
 * noColTime seconds, pushes its rigidbody along a raycast hit normal, and releases toDestroy to
 * the pool. ObjectToSpawn initialises the bundle reference whenever it is read. Start reads it
 * once so the reference is initialised before the first hit.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class SpecialSpawnOnCollide : MonoBehaviour, IFxReferences, IBundleReferences
{
    [Header("Collision")]
    public Collider2D myCol;
    public CollisionOptions options;
    [Space]
    [Header("To Spawn")]
    [FxName]
    public string fxToSpawn;
    public BundleReference objectToSpawnRef;
    [Header("Other")]
    public GameObject toDestroy;
    public float forceOnSpawnedObject = 100f;
    public float noColTime = 1f;

    /// <summary>
    /// Kept as a field, so the delayed force uses whatever hit the latest raycast stored when it
    /// runs.
    /// </summary>
    private RaycastHit2D hit;

    public GameObject ObjectToSpawn
    {
        get
        {
            if (!objectToSpawnRef.IsSetup)
                return null;

            objectToSpawnRef.Init();
            return objectToSpawnRef.Prefab;
        }
    }

    public List<string> FxReferences
    {
        get
        {
            return new List<string> { fxToSpawn };
        }
    }

    public List<BundleReference> BundleReferences
    {
        get
        {
            return new List<BundleReference> { objectToSpawnRef };
        }
    }

    public void Start()
    {
        var spawned = ObjectToSpawn;
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (options.CheckOptions(collision))
        {
            FxSpawner.SpawnFx(fxToSpawn, transform.position, new Quaternion());
            var spawned = PrefabPool.Instantiate(ObjectToSpawn, transform.position, transform.rotation);

            if (spawned)
            {
                var dest = spawned.GetComponentInChildren<Destructible>();
                SetInvincible(dest, true);
                // Invincibility is lifted after noColTime seconds by a delayed call hosted on
                // GlobalGameplayManager.singleton.
                MagicUtility.RunAfter(GlobalGameplayManager.singleton, delegate
                {
                    SetInvincible(dest, false);
                }, noColTime);

                var rigid = spawned.GetComponentInChildren<Rigidbody2D>();
                if (rigid)
                {
                    var rot = transform.rotation;
                    // The direction comes from the z rotation and is flipped when the x scale is
                    // negative. The ray starts 10 units behind and spans 20, covering 10 on each
                    // side, against options.layers only.
                    var dir = (Vector3)(MagicGeometry.Vector2FromAngle(rot.eulerAngles.z) * Mathf.Sign(transform.localScale.x));
                    hit = Physics2D.Raycast(transform.position - 10f * dir, dir, 20f, (int)options.layers);
                    if (hit)
                        MagicUtility.RunAfterOneFixedFrame(GlobalGameplayManager.singleton, delegate
                        {
                            rigid.AddForce(hit.normal * forceOnSpawnedObject);
                        });
                }
            }
            // toDestroy is released whether or not an object was spawned.
            PrefabPool.Release(toDestroy, false);
        }
    }

    public void SetInvincible(Destructible obj, bool enabled)
    {
        if (!obj)
            return;
        obj.invincible = enabled;
    }
}
