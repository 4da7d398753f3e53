/*
 * Runs a spit attack. The tail appears far above and to one side of a randomly chosen spawn point,
 * slides in toward it, throws poison enemies toward random spots between two targets, then leaves.
 * Entry teleports and aims the body, and fixed updates move it in until it is within one unit,
 * then start the spit animations. In loop mode, fixed updates spawn batches on a timer until the
 * total is reached and then start the exit animation; otherwise a single SpawnProjectile message
 * throws the whole count at once. UpdateState waits for a ReturnOutOfScreen-tagged animation to
 * start and finish, then goes to AfterAttack.
 */
using System;
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using Rewired;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[Serializable]
public class SpitPoison : State
{
    private const float DIST_FROM_TARGET = 200;

    public GameObject prefabEnemy;
    public Transform[] positionsToSpawnEnemies;
    public int numberOfPoisonToSpawn = 30;
    [DisableOnCondition("loopSpit", true)]
    public float timeBetweenEachSpawn = 1;
    [DisableOnCondition("loopSpit", true)]
    public float sameTimesEnemies = 10;

    public bool loopSpit;
    public Transform leftSpawningTarget;
    public Transform rightSpawningTarget;

    public Transform center;
 
    private EnemyGroundStateMachine_Boss_Centipede_Tail tailStatemachine;
 
    private AI2DController controller;
    private float tailSize;

    private Vector3 upPosition;
    private bool outOfScreenAnimStarted;
    private bool outOfScreenStarted;
    
    bool reachedTarget;
    private int spawnedEnemies;
    private float timeSinceLastEnemySpawned;
    public Transform speedCheckBone;
    private Spine.Bone spawningBone;
    private Transform positionToSpawn;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail) StateMachine;

        if (controller.Skeleton)
        {
            spawningBone = controller.Skeleton.skeleton.FindBone("SpawnFX");
        }

        base.Init();
    }

    public override void Enter()
    {
        timeSinceLastEnemySpawned = 0;
        spawnedEnemies = 0;
        reachedTarget = false;
        outOfScreenStarted = false;
        outOfScreenAnimStarted = false;

        tailSize = tailStatemachine.tailSize;

        controller.AnimatorCrossFade("BossArrive_Spit", 0f);
        int randomSpot = Random.Range(0, positionsToSpawnEnemies.Length);

        positionToSpawn = positionsToSpawnEnemies[randomSpot];

        // Picks the horizontal side away from center. With the spawn point at x 0 and center at x
        // 10, the sign is +1 and gives Vector3.left, so the body starts 200 units left of the
        // spawn point and 200 up.
        Vector3 side = Mathf.Sign((center.position - positionToSpawn.position).x) * Vector3.left;
        
        upPosition = positionToSpawn.position + Vector3.up * DIST_FROM_TARGET + side * DIST_FROM_TARGET;
        StateMachine.transform.position = upPosition;
        
        Vector3 dir = positionToSpawn.position - StateMachine.transform.position;
        // Rotates about z so the body's x axis points at the spawn point.
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        StateMachine.transform.rotation = rotation;

        base.Enter();
    }

    public override void UpdateState()
    {
        if (outOfScreenStarted)
        {
            // The two flags make the transition wait for the exit animation to begin before its
            // absence counts as finished. Checking for absence alone would succeed before the
            // cross-fade reaches that state.
            if (!outOfScreenAnimStarted)
            {
                if (controller.IsAnimatorStateWithTagActive("ReturnOutOfScreen")) outOfScreenAnimStarted = true;
            }
            else
            {
                if (!controller.IsAnimatorStateWithTagActive("ReturnOutOfScreen"))
                {
                    StateMachine.TransitionTo("AfterAttack");
                }
            }
        }
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        Vector3 target = positionToSpawn.position;
        
        if (!reachedTarget)
        {
            Vector3 dir = positionToSpawn.position - StateMachine.transform.position;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            StateMachine.transform.rotation = rotation;
            
            float slerpSpeed = 2;

            Vector3 newDir = upPosition - target;

            // Stops short of the spawn point by three quarters of the tail length, back along the
            // line toward the entry position.
            Vector3 targetPos = target + newDir.normalized * tailSize * 0.75f;
            
            // Lerping by fixedDeltaTime*2 closes a fixed share of the remaining gap each step, 4%
            // at a 0.02 s step. The body slows as it nears, so the 1 unit threshold is what ends
            // the approach.
            Vector3 lerpedPos = Vector3.Lerp(StateMachine.transform.position, targetPos, Time.fixedDeltaTime * slerpSpeed);
            StateMachine.transform.position = new Vector3(lerpedPos.x, lerpedPos.y, 0);

            float distThresh = 1f;   
            bool timeIsFinished = Vector2.Distance(StateMachine.transform.position, targetPos) < distThresh;
            if (timeIsFinished)
            {
                reachedTarget = true;
                controller.AnimatorCrossFade("SpitPoison", 0.1f);
                tailStatemachine.hundredEyesAnimator.CrossFade("Spawn Enemies", 0.15f);
            }
        }
        else
        {
            if (!outOfScreenAnimStarted && !outOfScreenStarted)
            {
                // The count is checked only between batches, so the total can overshoot: a target
                // of 30 with batches of 7 stops at 35.
                if (spawnedEnemies >= numberOfPoisonToSpawn)
                {
                    outOfScreenStarted = true;
                    controller.AnimatorCrossFade("ReturnOutOfScreen", 0.1f);
                }
                else
                {
                    if (loopSpit)
                    {
                        timeSinceLastEnemySpawned += Time.fixedDeltaTime;
                        if (timeSinceLastEnemySpawned >= timeBetweenEachSpawn)
                        {
                            timeSinceLastEnemySpawned = 0;
                            // i is compared with a float, so a value such as 2.5 spawns 3 enemies
                            // per batch.
                            for (int i = 0; i < sameTimesEnemies; i++)
                            {
                                Vector3 landingTarget = new Vector3(Random.Range(leftSpawningTarget.position.x, rightSpawningTarget.position.x), leftSpawningTarget.position.y, 0);

                                // The spawn point is the SpawnFX bone's skeleton coordinates
                                // mapped through the graphics transform, moved 0.1 along z.
                                GameObject enemy = EnemiesManager.SpawnEnemy(prefabEnemy, controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY)) + Vector3.forward * 0.1f);
                                // The impulse is the offset to the landing point times a random
                                // 0.5 to 2, so farther targets get stronger throws.
                                enemy.GetComponent<Rigidbody2D>().AddForce((landingTarget - enemy.transform.position) * Random.Range(0.5f, 2), ForceMode2D.Impulse);
                                spawnedEnemies++;
                            }
                        }
                    }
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
        switch (message)
        {
            case EnemyStateMachineMessage.SpawnProjectile:
            {
                // Used only when loopSpit is off. The exit flag is set here without starting the
                // exit animation, so UpdateState waits for the animator itself to reach a
                // ReturnOutOfScreen-tagged state.
                if (!loopSpit)
                {
                    for (int i = 0; i < numberOfPoisonToSpawn; i++)
                    {
                        Vector3 target = new Vector3(Random.Range(leftSpawningTarget.position.x, rightSpawningTarget.position.x), leftSpawningTarget.position.y, 0);

                        GameObject enemy = EnemiesManager.SpawnEnemy(prefabEnemy, controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY)) + Vector3.forward * 0.1f);
                        enemy.GetComponent<Rigidbody2D>().AddForce((target - enemy.transform.position) * Random.Range(0.5f, 2), ForceMode2D.Impulse);
                    }
                    outOfScreenStarted = true;
                }

                break;
            }
           
        }
    }

   
    
    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
