/*
 * Glides a newly spawned flying enemy from where it appears to its spawning target, then hands
 * over to "NormalMovement". The glide is linear and lasts the distance divided by the spawning
 * speed, at most 0.5 s. While it runs, the "Colliders" child may be switched off and is switched
 * back on in Exit. A zero spawning target skips the glide.
 */
using Magic.StateMachine;
using UnityEngine;

public class EnemyFlyingSpawning : State
{
    const float MAX_SPAWN_TIME = 0.5f;

    EnemyFlyingStateMachine enemySM;
    AI2DController controller;
    GameObject enemyCollider;
    Vector3 startPosition;
    float timeToTarget, elapsedTime;

    public override void Init()
    {
        base.Init();

        enemySM = (EnemyFlyingStateMachine)StateMachine;
        controller = enemySM.controllerAI;

        //Calculate time needed to get to target
        if (controller.SpawningTarget != Vector3.zero)
        {
            float distance = Vector2.Distance((Vector2)controller.Transform.position, (Vector2)controller.SpawningTarget);
            // Example: a distance of 3 at speed 10 takes 0.3 s. A distance of 20 at speed 10 would
            // take 2 s, so it is cut to 0.5.
            timeToTarget = Mathf.Min(MAX_SPAWN_TIME, distance / controller.SpawningSpeed);
            //Store starting position
            startPosition = controller.Transform.position;
        }
    }

    /// <inheritdoc/>
    public override void Enter()
    {
        base.Enter();

        elapsedTime = 0f;
        if (controller.SpawningTarget != Vector3.zero)
        {
            // Computed again on Enter because the enemy may stand somewhere else than at Init.
            startPosition = controller.Transform.position;
            timeToTarget = Mathf.Min(MAX_SPAWN_TIME, Vector2.Distance((Vector2)startPosition, (Vector2)controller.SpawningTarget) / controller.SpawningSpeed);
        }

        // The collider child is found by name on each Enter so that Exit can switch it back on.
        enemyCollider = controller.Transform.Find("Colliders").gameObject;
        if (controller.spawnWithoutColliders) enemyCollider.SetActive(false);

        controller.AnimatorPlay("Idle");
    }

    public override void LateUpdateState()
    {
        base.LateUpdateState();

        // The check runs before the step, so the last frame of the glide runs with a ratio a
        // little over 1. Vector3.Lerp clamps that ratio to 1, leaving the enemy exactly on the
        // target.
        if (controller.SpawningTarget == Vector3.zero || controller.SpawningTarget == controller.transform.position || elapsedTime > timeToTarget)
        {
            enemySM.TransitionTo("NormalMovement");
            return;
        }

        //Increment time
        elapsedTime += Time.deltaTime;
        float ratio = elapsedTime / timeToTarget;
        controller.Transform.position = Vector3.Lerp(startPosition, controller.SpawningTarget, ratio);
    }

    /// <inheritdoc/>
    public override void Exit()
    {
        // The skeleton pose is reset and the colliders come back on whichever way the state is
        // left.
        enemySM.controller.ResetSkeletonPose();
        if (enemyCollider) enemyCollider.SetActive(true);
    }

    /// <inheritdoc/>
    public override void ReceiveMessage(System.Enum enumValue, object value = null) { }
}
