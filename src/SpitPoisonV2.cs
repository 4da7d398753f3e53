/*
 * Spits poison projectiles outward from the skeleton bone named SpawnFX while the spit animation
 * plays. Once that animation has started and ended, the state moves to AfterAttack. Each
 * projectile gets a random-strength impulse along the line from tailFirstBone through the spawn
 * point. A SpawnProjectile message either spits the full count at once or, in delayed mode, arms
 * batched spitting in FixedUpdateState.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using Spine;
using UnityEngine;

[Serializable]
public class SpitPoisonV2 : State
{
    public GameObject prefabEnemy;
    public bool delayedSpit;
    /// <summary>
    /// Sets the spit direction: projectiles fly away from this transform, through the spawn bone.
    /// </summary>
    public Transform tailFirstBone;
    public int numberOfPoisonToSpawn = 30;
    [DisableOnCondition("delayedSpit", true)]
    public float timeBetweenEachSpawn = 1f;
    [DisableOnCondition("delayedSpit", true)]
    public float sameTimesEnemies = 10;

    AI2DController controller;
    public string spitAnimName = "SpitPoison";
    bool spitAnimStarted;
    int spawnedEnemies;
    float timeSinceLastEnemySpawned;
    Bone spawningBone;

    public float distanceSpawn = 50f;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        if (controller.Skeleton)
        {
            // spawningBone stays null without a skeleton, and both spit paths read it.
            spawningBone = controller.Skeleton.skeleton.FindBone("SpawnFX");
        }
        base.Init();
    }

    public override void Enter()
    {
        timeSinceLastEnemySpawned = 0f;
        spawnedEnemies = 0;
        spitAnimStarted = false;
        startSpitting = false;
        controller.AnimatorCrossFade(spitAnimName, 0.2f);
        base.Enter();
    }

    public override void UpdateState()
    {
        if (!spitAnimStarted)
        {
            if (controller.IsAnimatorStateWithNameActive(spitAnimName))
            {
                spitAnimStarted = true;
            }
        }
        else
        {
            if (!controller.IsAnimatorStateWithNameActive(spitAnimName))
            {
                StateMachine.TransitionTo("AfterAttack");
            }
        }

        base.UpdateState();
    }

    bool startSpitting;
    public override void FixedUpdateState()
    {
        // Batches run every timeBetweenEachSpawn seconds; the count is checked before each batch,
        // so a batch can carry spawnedEnemies past numberOfPoisonToSpawn.
        if (spitAnimStarted && delayedSpit && startSpitting && spawnedEnemies < numberOfPoisonToSpawn)
        {
            timeSinceLastEnemySpawned += Time.fixedDeltaTime;
            if (timeSinceLastEnemySpawned >= timeBetweenEachSpawn)
            {
                timeSinceLastEnemySpawned = 0f;
                for (int i = 0; i < sameTimesEnemies; i++)
                {
                    Vector3 spawnPos = controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY, 0f)) + Vector3.forward * 0.1f;
                    // The target lies distanceSpawn units beyond the spawn point, on the line from
                    // tailFirstBone.
                    Vector3 dir = spawnPos - tailFirstBone.position;
                    Vector3 trgt = spawnPos + dir.normalized * distanceSpawn;
                    GameObject spawned = EnemiesManager.SpawnEnemy(prefabEnemy, spawnPos, 0f, null, true);
                    // If the projectile sits at spawnPos, the force vector has length
                    // distanceSpawn, so with 50 the impulse magnitude ranges from 25 to 100.
                    spawned.GetComponent<Rigidbody2D>().AddForce((trgt - spawned.transform.position) * UnityEngine.Random.Range(.5f, 2f), ForceMode2D.Impulse);
                    spawnedEnemies++;
                }
            }
        }
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage message = (EnemyStateMachineMessage)enumValue;
        if (message == EnemyStateMachineMessage.SpawnProjectile)
        {
            if (!delayedSpit)
            {
                // Immediate mode spits the whole count from one message and leaves spawnedEnemies
                // untouched.
                for (int i = 0; i < numberOfPoisonToSpawn; i++)
                {
                    Vector3 spawnPos = controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY, 0f)) + Vector3.forward * 0.1f;
                    Vector3 dir = spawnPos - tailFirstBone.position;
                    Vector3 trgt = spawnPos + dir.normalized * distanceSpawn;
                    GameObject spawned = EnemiesManager.SpawnEnemy(prefabEnemy, spawnPos, 0f, null, true);
                    spawned.GetComponent<Rigidbody2D>().AddForce((trgt - spawned.transform.position) * UnityEngine.Random.Range(.5f, 2f), ForceMode2D.Impulse);
                }
            }
            else
            {
                startSpitting = true;
            }
        }
    }

    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
