/*
 * Spawns lava monsters from the skeleton bone named SpawnEnemy, sending them toward random points
 * between two scene markers. A spawn animation plays alongside and ends the state with a move to
 * AfterAttack. Without delay, one SpawnEnemy message spawns numberToSpawn at once; with delay, the
 * message only arms timed batches in FixedUpdateState. Every spawned object goes into
 * lavaMonsters, which UpdateState prunes of destroyed entries each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.StateMachine;
using Spine;
using UnityEngine;

[Serializable]
public class SpawnLavaMonstersTailV2 : State
{
    public GameObject prefabEnemy;
    public bool delayed;

    public Transform leftSpawningTarget;
    public Transform rightSpawningTarget;

    public int numberToSpawn = 30;
    [DisableOnCondition("delayed", true)]
    public float timeBetweenEachSpawn = 1f;
    [DisableOnCondition("delayed", true)]
    public float sameTimesEnemies = 10;

    /// <summary>
    /// Created in Init and not serialized, so it holds only monsters spawned since this state was
    /// initialized.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public List<GameObject> lavaMonsters;
    AI2DController controller;
    public string animName = "SpawnLavaMonsters";
    bool spawnAnimStarted;
    int spawnedEnemies;
    float timeSinceLastEnemySpawned;
    Bone spawningBone;

    public float speed = 10;
    public int maxLavaMonsterCountInMap = 15;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        lavaMonsters = new List<GameObject>();
        // spawningBone stays null without a skeleton, and both spawn paths read it.
        if (controller.Skeleton)
        {
            spawningBone = controller.Skeleton.skeleton.FindBone("SpawnEnemy");
        }
        base.Init();
    }

    public override void Enter()
    {
        timeSinceLastEnemySpawned = 0f;
        spawnedEnemies = 0;
        spawnAnimStarted = false;
        startSpawning = false;
        controller.AnimatorCrossFade(animName, 0.2f);
        base.Enter();
    }

    public override void UpdateState()
    {
        if (!spawnAnimStarted)
        {
            if (controller.IsAnimatorStateWithNameActive(animName))
            {
                spawnAnimStarted = true;
            }
        }
        else
        {
            if (!controller.IsAnimatorStateWithNameActive(animName))
            {
                StateMachine.TransitionTo("AfterAttack");
            }
        }

        // Unity's overloaded equality makes destroyed GameObjects compare equal to null, so this
        // drops monsters that no longer exist; a new list is built every frame.
        lavaMonsters = lavaMonsters.Where(lav => lav != null).ToList();

        base.UpdateState();
    }

    bool startSpawning;
    public override void FixedUpdateState()
    {
        // The cap is checked per batch: with numberToSpawn 25 and batches of 10, three batches
        // give 30 monsters.
        if (spawnAnimStarted && delayed && startSpawning && spawnedEnemies < numberToSpawn)
        {
            timeSinceLastEnemySpawned += Time.fixedDeltaTime;
            if (timeSinceLastEnemySpawned >= timeBetweenEachSpawn)
            {
                timeSinceLastEnemySpawned = 0f;
                for (int i = 0; i < sameTimesEnemies; i++)
                {
                    // x is random between the two markers, y comes from the left marker only, and
                    // z is 0.
                    Vector3 targetPos = new Vector3(
                             UnityEngine.Random.Range(leftSpawningTarget.position.x, rightSpawningTarget.position.x),
                             leftSpawningTarget.position.y,
                             0f);
                    // The bone's world coordinates are in skeleton space, so they pass through the
                    // graphics transform to give a scene position.
                    GameObject spawned = EnemiesManager.SpawnEnemy(prefabEnemy, controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY, 0f)), speed, targetPos, false);
                    lavaMonsters.Add(spawned);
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
        if (message == EnemyStateMachineMessage.SpawnEnemy)
        {
            if (!delayed)
            {
                for (int i = 0; i < numberToSpawn; i++)
                {
                    Vector3 targetPos = new Vector3(
                             UnityEngine.Random.Range(leftSpawningTarget.position.x, rightSpawningTarget.position.x),
                             leftSpawningTarget.position.y,
                             0f);
                    // Unlike the delayed path, adds 0.1 on z and passes true as the last argument.
                    GameObject spawned = EnemiesManager.SpawnEnemy(prefabEnemy, controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY, 0f)) + Vector3.forward * 0.1f, speed, targetPos, true);
                    lavaMonsters.Add(spawned);
                }
            }
            else
            {
                startSpawning = true;
            }
        }
    }

    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
