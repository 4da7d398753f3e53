/*
 * Plays the spawn animation and moves to AfterAttack once that animation has started and then
 * stopped. In delayed mode, a SpawnProjectile message arms a timer in FixedUpdateState. Every
 * timeBetweenEachSpawn seconds, that timer advances spawnedEnemies by a batch of sameTimesEnemies
 * until it reaches numberToSpawn. Enter resets all of this on each entry.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class SpawnEnemiesTailV2 : State
{
    public GameObject prefabEnemy;
    public bool delayed;
    public Transform tailFirstBone;
    public int numberToSpawn = 30;
    [DisableOnCondition("delayed", true)]
    public float timeBetweenEachSpawn = 1f;
    [DisableOnCondition("delayed", true)]
    public float sameTimesEnemies = 10;

    AI2DController controller;
    public string animName = "SpawnEnemies";
    bool spawnAnimStarted;
    int spawnedEnemies;
    float timeSinceLastEnemySpawned;

    public float speed = 10;
    public float distanceSpawn = 50f;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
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
        // spawnAnimStarted prevents the transition from firing in the frames before the cross-fade
        // reaches the named state.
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

        base.UpdateState();
    }

    bool startSpawning;
    public override void FixedUpdateState()
    {
        // The cap is checked before each batch, not within it, so 30 with batches of 10 runs three
        // batches, while 25 would still end at 30.
        if (spawnAnimStarted && delayed && startSpawning && spawnedEnemies < numberToSpawn)
        {
            timeSinceLastEnemySpawned += Time.fixedDeltaTime;
            if (timeSinceLastEnemySpawned >= timeBetweenEachSpawn)
            {
                timeSinceLastEnemySpawned = 0f;
                // sameTimesEnemies is a float, so a value of 2.5 gives three iterations.
                for (int i = 0; i < sameTimesEnemies; i++)
                {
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
            // Non-delayed mode ignores the message.
            if (delayed)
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
