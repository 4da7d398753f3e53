/*
 * Runs the tail's summoning attack. Enter picks one of positionsToSpawnEnemies at random, places
 * the tail 200 units up and 200 units to the side away from center, and aims it at that point.
 * FixedUpdateState eases it in until close, then starts the spawn animation. Enemies leave from
 * the SpawnFX bone toward random x positions between the two spawning targets. They come either in
 * timed bursts when loopSpawn is set, or all at once when the SpawnProjectile message arrives.
 * Both paths set outOfScreenStarted, after which UpdateState returns to "AfterAttack" once the
 * ReturnOutOfScreen animation has come and gone.
 */
using Magic.StateMachine;
using Magic.Helpers;
using UnityEngine;
using Spine;


[System.Serializable]
public class SpawnEnemiesTail : State
{
    public GameObject prefabEnemy;
    public Transform[] positionsToSpawnEnemies;

    /// <summary>
    /// In loop mode the total at which bursts stop; in single mode the size of the one wave.
    /// </summary>
    public int numberOfEnemiesToSpawn = 30;
    public bool loopSpawn = false;

    [DisableOnCondition("loopSpawn", true)]
    public float timeBetweenEachSpawn = 1;

    [DisableOnCondition("loopSpawn", true)]
    public float sameTimesEnemies = 10;

    public Transform leftSpawningTarget;
    public Transform rightSpawningTarget;

    public Transform center;

    EnemyGroundStateMachine_Boss_Centipede_Tail tailStatemachine;
    AI2DController controller;

    float tailSize;

    private const float DIST_FROM_TARGET = 200;
    Vector3 upPosition;

    bool outOfScreenAnimStarted;
    bool outOfScreenStarted;

    bool reachedTarget;

    int spawnedEnemies;
    float timeSinceLastEnemySpawned;

    Bone spawningBone;

    Transform positionToSpawn;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail)StateMachine;

        if (controller.Skeleton)
        {
            // Looked up once; spawn positions are read from this bone each time enemies are
            // spawned.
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


        // Tells the animator which mode to use before the arrival animation starts.
        controller.Animator.SetBool("SpawnLoop", loopSpawn);
        controller.AnimatorCrossFade("BossArrive_Spawn", 0);

        int randomId = Random.Range(0, positionsToSpawnEnemies.Length);
        positionToSpawn = positionsToSpawnEnemies[randomId];

        // Unit vector pointing away from center along x: with the spawn point at x 0 and center at
        // x 10 it is (-1,0,0), so the tail starts at (-200,200) relative to the point and the aim
        // angle is -45 degrees. Mathf.Sign returns 1 for 0, so a spawn point level with center
        // sends the tail to the left.
        Vector3 other = (Mathf.Sign((center.position - positionToSpawn.position).x)) * Vector3.left;

        upPosition = positionToSpawn.position + Vector3.up * DIST_FROM_TARGET + other * DIST_FROM_TARGET;

        StateMachine.transform.position = upPosition;

        Vector3 directionToSpawn = positionToSpawn.position - StateMachine.transform.position;

        float angle = Mathf.Atan2(directionToSpawn.y, directionToSpawn.x) * Mathf.Rad2Deg;

        Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        StateMachine.transform.rotation = rotation;


        base.Enter();
    }

    public override void UpdateState()
    {
        // Two stages: a ReturnOutOfScreen-tagged state must first become active and then end
        // before the transition fires.
        if (outOfScreenStarted)
        {
            if (!outOfScreenAnimStarted)
            {
                if (controller.IsAnimatorStateWithTagActive("ReturnOutOfScreen"))
                {
                    outOfScreenAnimStarted = true;
                }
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
        Vector3 targetPos = positionToSpawn.position;

        if (!reachedTarget)
        {
            // Rotation is recomputed every tick so the tail keeps pointing at the spawn point
            // while it moves.
            Vector3 dif = positionToSpawn.position - StateMachine.transform.position;

            float angle = Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;

            Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            StateMachine.transform.rotation = rotation;

            float speed = 2;

            Vector3 upPositionDif = (upPosition - targetPos);

            // Stops three quarters of a tail length short of the spawn point along the entry
            // diagonal, e.g. 22.5 units away for a 30-unit tail.
            Vector3 target = targetPos + upPositionDif.normalized * tailSize * 0.75f;

            // Each tick covers fixedDeltaTime*2 of the remaining distance (4% at 0.02 s), so the
            // approach slows near the end; z is pinned to 0.
            Vector3 desiredTarget = Vector3.Lerp(StateMachine.transform.position, target, Time.fixedDeltaTime * speed);

            StateMachine.transform.position = new Vector3(desiredTarget.x, desiredTarget.y, 0);

            float minDist = 1;

            if(Vector2.Distance(StateMachine.transform.position, target) < minDist)
            {
                reachedTarget = true;
                controller.AnimatorCrossFade("SpawnEnemies", 0.1f);

                tailStatemachine.hundredEyesAnimator.CrossFade("Spawn Enemies", 0.15f);
            }
        }
        else
        {
            // In single mode nothing happens here; that wave comes from ReceiveMessage.
            if (!outOfScreenAnimStarted && !outOfScreenStarted)
            {
                if (loopSpawn)
                {
                    // The total is checked only between bursts, so it can pass the goal: with a
                    // goal of 25 and 10 per burst, three bursts give 30.
                    if (spawnedEnemies >= numberOfEnemiesToSpawn)
                    {
                        outOfScreenStarted = true;
                        controller.AnimatorCrossFade("ReturnOutOfScreen", 0.1f);
                    }
                    else
                    {
                        timeSinceLastEnemySpawned += Time.fixedDeltaTime;
                        // The timer starts at 0 when the target is reached, so the first burst
                        // comes timeBetweenEachSpawn seconds later.
                        if (timeSinceLastEnemySpawned >= timeBetweenEachSpawn)
                        {
                            timeSinceLastEnemySpawned = 0;

                            for (int i = 0; i < sameTimesEnemies; i++)
                            {
                                Vector3 targetSpawn = new Vector3(Random.Range(leftSpawningTarget.position.x, rightSpawningTarget.position.x), leftSpawningTarget.position.y, 0);
                                // Bone coordinates are skeleton-local and are turned into world
                                // space through the graphics transform, then moved 0.1 forward in
                                // z.
                                EnemiesManager.SpawnEnemy(prefabEnemy, controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY, 0)) + Vector3.forward * 0.1f, Random.Range(40f, 60f), targetSpawn);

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

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
        // Unboxing cast: only EnemyStateMachineMessage values are accepted, and any other enum
        // type throws.
        EnemyStateMachineMessage stateMachineMessage = (EnemyStateMachineMessage)enumValue;

        switch (stateMachineMessage)
        {
            case EnemyStateMachineMessage.SpawnProjectile:

                if(!loopSpawn)
                {
                    for (int i = 0; i < numberOfEnemiesToSpawn; i++)
                    {
                        Vector3 targetSpawn = new Vector3(Random.Range(leftSpawningTarget.position.x, rightSpawningTarget.position.x), leftSpawningTarget.position.y, 0);
                        EnemiesManager.SpawnEnemy(prefabEnemy, controller.graphics.transform.TransformPoint(new Vector3(spawningBone.WorldX, spawningBone.WorldY, 0)) + Vector3.forward * 0.1f, Random.Range(40f, 60f), targetSpawn);

                    }
                    // Unlike the loop path, nothing here requests the ReturnOutOfScreen animation;
                    // UpdateState waits for the animator to reach a state with that tag.
                    outOfScreenStarted = true;
                }

                break;
        }
    }

    public override bool TransitionOverride(string tag)
    {
        // Returns true for every tag.
        return true;
    }
}
