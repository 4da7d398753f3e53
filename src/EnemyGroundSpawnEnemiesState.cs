/*
 * Spawns batches of enemies: Init sizes a runtime array to the inspector list, Enter fills it with
 * a rolled count and spawn interval per entry, and each fixed step advances every entry's timer
 * and spawns at spawningTarget. The state moves to AfterAttack once every count is reached or the
 * Spawn-tagged animation has played and ended.
 */
using Magic.Helpers;
using Magic.StateMachine;
using System;
using UnityEngine;

/// <summary>
/// Runtime counters for one entry of enemiesToSpawn, rebuilt on every Enter.
/// </summary>
public class EnemyToSpawn
{
    public int currentSpawnedEnemies;
    public int enemiesToSpawnTotal;
    public float timeSinceLastSpawn;
    public float timeBetweenEachEnemiesSpawn;
    public GameObject gameObject;
}

[Serializable]
public class EnemyGroundSpawnEnemies : State
{
    [Header("EnemyGroundSpawn")]
    public EnemyToSpawnPublic[] enemiesToSpawn;
    public Transform spawningTarget;
    private EnemyToSpawn[] enemiesToSpawnPrivate;
    private AI2DController controller;
    private BoxCollider2D attackColliderComponent;
    private bool startedSpawningAnim;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        // Array length is fixed here and Enter indexes it by the inspector list, so that list must
        // not change size afterwards.
        enemiesToSpawnPrivate = new EnemyToSpawn[enemiesToSpawn.Length];
        base.Init();
    }

    public override void Enter()
    {
        startedSpawningAnim = false;
        controller.Animator.SetBool("SpawnEnemies", true);
        controller.ResetTarget();

        for(int i = 0; i < enemiesToSpawn.Length; i++)
        {
            enemiesToSpawnPrivate[i] = new EnemyToSpawn();
            enemiesToSpawnPrivate[i].currentSpawnedEnemies = 0;
            enemiesToSpawnPrivate[i].timeSinceLastSpawn = 0;
            // Integer Random.Range excludes its upper bound, so the +1 makes the maximum
            // reachable: min 2 and max 4 give 2, 3 or 4.
            enemiesToSpawnPrivate[i].enemiesToSpawnTotal = UnityEngine.Random.Range(enemiesToSpawn[i].minimumEnemiesSpawned, enemiesToSpawn[i].maximumEnemiesSpawned + 1);

            enemiesToSpawnPrivate[i].gameObject = enemiesToSpawn[i].gameObject.Prefab;
            enemiesToSpawnPrivate[i].timeBetweenEachEnemiesSpawn = enemiesToSpawn[i].timeBetweenEachEnemiesSpawn;
        }
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        bool everyEnemySpawned = true;
        foreach (EnemyToSpawn enemyToSpawn in enemiesToSpawnPrivate)
        {
            if (enemyToSpawn.currentSpawnedEnemies >= enemyToSpawn.enemiesToSpawnTotal)
                continue;
            // The timer starts at 0 and does not advance on a spawn step, so each enemy appears
            // only after one full interval; with an interval of 0 one enemy spawns every fixed
            // step.
            if (enemyToSpawn.timeSinceLastSpawn >= enemyToSpawn.timeBetweenEachEnemiesSpawn)
            {
                enemyToSpawn.timeSinceLastSpawn = 0;
                EnemiesManager.SpawnEnemy(enemyToSpawn.gameObject, spawningTarget.position, 0f);
                enemyToSpawn.currentSpawnedEnemies++;
            }
            else
            {
                enemyToSpawn.timeSinceLastSpawn += Time.fixedDeltaTime;
            }
            // Checked after spawning, so an entry that just reached its total no longer holds the
            // state.
            if (enemyToSpawn.currentSpawnedEnemies < enemyToSpawn.enemiesToSpawnTotal)
                everyEnemySpawned = false;
        }
        if (!startedSpawningAnim && controller.IsAnimatorStateWithTagActive("Spawn"))
            startedSpawningAnim = true;
        // Either condition ends the state, so a short Spawn animation can stop spawning before
        // every count is reached.
        if (everyEnemySpawned || (startedSpawningAnim && !controller.IsAnimatorStateWithTagActive("Spawn")))
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.Animator.SetBool("SpawnEnemies", false);
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
    }

    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
