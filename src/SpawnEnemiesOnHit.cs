/*
 * Spawns extra enemies around a damaged enemy in one of three modes. In Cooldown mode, each
 * received hit spawns a batch at a random whereSpawnTab transform if SpawnOnHitCooldown seconds
 * have passed since the last spawn. In AfterHitCount mode, each spawnEnemiesAfter entry fires
 * once, at its bone, when the hit count reaches its count. In LifePoint mode, Update checks every
 * frame and an entry fires once when current life drops to its count or below. Both ReceiveMessage
 * overloads route HitReceived through the same configuration guard into HandleHitReceived.
 */
using System;
using System.Collections.Generic;
using Magic.StateMachine;
using Magic.Helpers;
using VelveTec;
using UnityEngine;

[Serializable]
public class SpawnEnemiesOnHit : MonoBehaviour, IReceiveMessageFromStateMachine, IFxReferences
{
    public enum SpawnOnHitType
    {
        Cooldown,
        AfterHitCount,
        LifePoint,
    }

    [Serializable]
    public class SpawnEnemiesAfter
    {
        public int count;
        [Spine.Unity.SpineBone]
        public string whereSpawn;
        [HideInInspector]
        public bool done;
    }

    [Header("Type")]
    public SpawnOnHitType type = SpawnOnHitType.Cooldown;
    [Header("Spawn")]
    public BundleReference[] toSpawn;
    public Vector3 whereToSpawnOffset = Vector3.zero;
    public float minSpawnSpeed;
    public float maxSpawnSpeed;
    public int minCountToSpawn;
    public int maxCountToSpawn;
    [FxName] public string fxToSpawn;

    [Header("Target")]
    public float minDistance;
    [Header("CoolDown type")]
    public Transform[] whereSpawnTab;
    [Header("SpawnAfterCount/LifeCount type")]
    public SpawnEnemiesAfter[] spawnEnemiesAfter;

    public float xRandom = 1f;
    public float yRandom = 1f;
    public float SpawnOnHitCooldown = 1f;

    private Custom2DController controller;
    private HealthManager healthManager;
    /// <summary>
    /// The timer starts at 0 and only grows in Update, so a Cooldown hit within the first
    /// SpawnOnHitCooldown seconds spawns nothing.
    /// </summary>
    private float lastTimeSinceLastSpawnOnHit = 0;
    private int hitCount = 0;

    public List<string> FxReferences
    {
        get => new List<string> { fxToSpawn };
        set { }
    }

    private void Start()
    {
        this.controller = GetComponentInParent<Custom2DController>();
        this.healthManager = controller.HealthManager;
    }
    private void Update()
    {
        this.lastTimeSinceLastSpawnOnHit += Time.deltaTime;
        if (type == SpawnOnHitType.LifePoint)
        {
            foreach (var onHitRef in spawnEnemiesAfter)
            {
                if (onHitRef.done)
                {
                    continue;
                }

                // Life thresholds are checked every frame rather than on hits, so life lost by any
                // means triggers them.
                if (healthManager.CurrentLife <= onHitRef.count)
                {
                    SpawnEnemies(onHitRef);
                    onHitRef.done = true;
                }
            }
        }
    }

    public void ReceiveMessage(Enum enumValue, object value = null)
    {
        // Skips all handling when nothing can be spawned or the active mode lacks its spawn
        // locations. LifePoint is not checked here because its spawns come from Update.
        if (toSpawn == null || toSpawn.Length <= 0
            || (type == SpawnOnHitType.Cooldown && (whereSpawnTab == null || whereSpawnTab.Length <= 0))
            || (type == SpawnOnHitType.AfterHitCount && (spawnEnemiesAfter == null || spawnEnemiesAfter.Length <= 0)))
        {
            return;
        }

        EnemyStateMachineMessage message = (EnemyStateMachineMessage)enumValue;
        switch (message)
        {
            case EnemyStateMachineMessage.HitReceived:
                HandleHitReceived();
                break;
        }
    }

    public void ReceiveMessage(Enum enumValue, bool value = false)
    {
        if (toSpawn == null || toSpawn.Length <= 0
            || (type == SpawnOnHitType.Cooldown && (whereSpawnTab == null || whereSpawnTab.Length <= 0))
            || (type == SpawnOnHitType.AfterHitCount && (spawnEnemiesAfter == null || spawnEnemiesAfter.Length <= 0)))
        {
            return;
        }

        EnemyStateMachineMessage message = (EnemyStateMachineMessage)enumValue;
        switch (message)
        {
            case EnemyStateMachineMessage.HitReceived:
                HandleHitReceived();
                break;
        }
    }

    private void HandleHitReceived()
    {
        // Every hit is counted in every mode, but only AfterHitCount reads the count.
        hitCount++;
        if (type == SpawnOnHitType.Cooldown)
        {
            if (this.lastTimeSinceLastSpawnOnHit > SpawnOnHitCooldown)
            {
                SpawnEnemies();
            }
        }
        else if (type == SpawnOnHitType.AfterHitCount)
        {
            foreach (var onHitRef in spawnEnemiesAfter)
            {
                if (onHitRef.done)
                {
                    continue;
                }

                // Entries are checked in array order, and all entries whose count has been reached
                // fire on the same hit. For example, counts 3 and 5 both fire when hit 5 arrives
                // after the first was somehow skipped.
                if (onHitRef.count <= hitCount)
                {
                    SpawnEnemies(onHitRef);
                    onHitRef.done = true;
                }
            }
        }
    }

    private void SpawnEnemies(SpawnEnemiesAfter sEa = null)
    {
        // The int overload of Random.Range excludes the upper bound: min 2 and max 4 give 2 or 3
        // enemies.
        int countToSpawn = UnityEngine.Random.Range(minCountToSpawn, maxCountToSpawn);
        Vector3 whereToSpawn = Vector3.zero;
        for (int i = 0; i < countToSpawn; ++i)
        {
            // The cooldown timer is reset only when at least one enemy is spawned.
            this.lastTimeSinceLastSpawnOnHit = 0;
            GameObject prefab = toSpawn[UnityEngine.Random.Range(0, toSpawn.Length)].Prefab;
            if (sEa != null)
            {
                whereToSpawn = this.whereToSpawnOffset + controller.GetBonePosition(sEa.whereSpawn, 1);
            }
            else
            {
                whereToSpawn = this.whereToSpawnOffset + whereSpawnTab[UnityEngine.Random.Range(0, whereSpawnTab.Length)].position;
            }
            float speed = UnityEngine.Random.Range(minSpawnSpeed, maxSpawnSpeed);
            // randX falls in [-xRandom/2, xRandom/2], and randY is never below 1. With xRandom and
            // yRandom both 1, randX is within ±0.5 and randY is always exactly 1.
            float randX = UnityEngine.Random.value * xRandom - xRandom * 0.5f;
            float randY = Mathf.Max(1, UnityEngine.Random.value * yRandom);
            Vector3 randomOffset = new Vector3(randX, randY);
            // The destination lies along the random offset's direction, at a distance between
            // minDistance and the offset's length, and is nudged 0.1 toward the camera on z.
            float spawnDistance = UnityEngine.Random.Range(minDistance, randomOffset.magnitude);
            Vector3 destination = whereToSpawn + randomOffset.normalized * spawnDistance + Vector3.forward * -0.1f;

            GameObject go = EnemiesManager.SpawnEnemy(prefab, whereToSpawn, speed, destination, true);
            if(go)
            {
                AI2DController ai = go.GetComponent<AI2DController>();
                if(ai)
                {
                    ai.SpawnWithExactPosition = false;
                }
            }
        }
        // One fx is spawned per batch, at the last computed spawn point.
        FxSpawner.SpawnFx(this.fxToSpawn, whereToSpawn);
    }

    public SpawnEnemiesAfter[] GetSpawnEnemiesAfter()
    {
        return this.spawnEnemiesAfter;
    }
}
