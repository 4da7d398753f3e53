/*
 * Moves a physics-driven enemy through a cycle of target points and, at each reached point, may
 * fire projectiles and then wait. FixedUpdateState reads the override list when it has entries,
 * else allTargets, and pushes the rigidbody toward the current point. Shoot only starts the shoot
 * animation and timer; projectiles appear either when a SpawnProjectile message arrives or when
 * the timer passes timeBetweenStartShootAndSpawnProjectile, whichever is first, and the shared
 * projectileSpawned flag keeps it to one spawn per shot. Null targets are removed from the list in
 * use at run time. The projectile bundles are also listed as bundle references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;
using Magic.Helpers;

[System.Serializable]
public class BomberChargeState : State, IBundleReferences
{
    [Header("General")]
    public float speed = 50f;

    [Header("Projectile")]
    public ProjectileData[] allSpawnedProjectiles;
    /// <summary>
    /// Seconds the shooting phase lasts; during it the enemy neither moves nor advances targets.
    /// </summary>
    public float shootTime = 3f;
    /// <summary>
    /// Fallback spawn delay within the shooting phase; with 1.5 and shootTime 3, projectiles appear
    /// about halfway through unless a message spawns them sooner.
    /// </summary>
    public float timeBetweenStartShootAndSpawnProjectile = 1.5f;

    public TargetAndBehavior[] allTargets;
    /// <summary>
    /// Unparented on Enter so its world position no longer follows its former parent.
    /// </summary>
    public Transform targetHolder;
    /// <summary>
    /// When true, facing while travelling follows the closest spawned player instead of the current
    /// target.
    /// </summary>
    public bool uturnToPlayers;

    /// <summary>
    /// Builds a fresh list each call, one bundle per non-null projectile entry.
    /// </summary>
    public override List<BundleReference> BundleReferences
    {
        get
        {
            List<BundleReference> returnValue = new List<BundleReference>();

            for(int i = 0; i < allSpawnedProjectiles.Length; i++)
            {
                if(allSpawnedProjectiles[i] != null)
                {
                    returnValue.Add(allSpawnedProjectiles[i].projectileBundle);
                }
            }

            return returnValue;
        }
    }

    [Header("Anims")]
    public string normalAnim;
    public string shootAnim;

    private CustomLightController controller;

    private bool shooting;
    private bool projectileSpawned;

    /// <summary>
    /// Index into whichever target array is in use; it wraps with modulo after each reached target.
    /// </summary>
    private int currentTargetIndex;

    private float timeSinceShooting;

    /// <summary>
    /// Seconds left of the last target's waitTime; counted down each fixed step while not shooting,
    /// and movement resumes once it is zero or below.
    /// </summary>
    private float nextPossibleMove;
    /// <summary>
    /// Reach radius, compared as squared distance: within 1.5 units means under 2.25.
    /// </summary>
    private const float distToTargetShoot = 1.5f;

    [Serializable]
    public class TargetAndBehavior
    {
        public Transform target;
        public float waitTime;
        public bool shoot = true;
    }

    /// <summary>
    /// When non-empty it replaces allTargets; Init sets it to an empty array so FixedUpdateState
    /// can read its Length.
    /// </summary>
    public TargetAndBehavior[] allTargetsOverride { get; set; }

    [Serializable]
    public class ProjectileData
    {
        public BundleReference projectileBundle = new BundleReference();
        public Transform spawnPoint;
        public Vector3 spawnRot;
        public Vector3 targetDirection;
        public float distance;
        public bool setZToZero;
        public bool flipDependingOnDirection;
        /// <summary>
        /// Makes the projectile fly toward the closest player and, if set on any entry, makes the
        /// enemy face that player before shooting.
        /// </summary>
        public bool aimNearestPlayer;

        public GameObject ProjectilePrefab
        {
            get
            {
                // Returns null while the bundle is not set up, so callers must handle a missing
                // prefab.
                if(projectileBundle.IsSetup)
                {
                    return projectileBundle.Prefab;
                }
                else
                {
                    return null;
                }

            }
        }
    }

    public override void Init()
    {
        allTargetsOverride = new TargetAndBehavior[0];
        controller = (StateMachine as CustomStateMachine).controllerLight;
        base.Init();
    }

    public override void Enter()
    {
        controller.AnimatorPlay(normalAnim);
        currentTargetIndex = 0;
        shooting = false;
        projectileSpawned = false;
        nextPossibleMove = 0;

        if (targetHolder)
        {
            targetHolder.parent = null;
        }

        base.Enter();
    }

    public override void FixedUpdateState()
    {
        // Picked every step, so an override assigned during the state takes effect at once.
        TargetAndBehavior[] allTargetsToUse = allTargetsOverride.Length > 0 ? allTargetsOverride : allTargets;

        // An out-of-range index is reset and the step skipped; with an empty array this repeats
        // every step and the enemy stays put.
        if(currentTargetIndex < 0 || currentTargetIndex >= allTargetsToUse.Length)
        {
            currentTargetIndex = 0;

            return;
        }

        if (!shooting)
        {
            if (nextPossibleMove <= 0)
            {
                if (allTargetsToUse[currentTargetIndex] != null &&
                    allTargetsToUse[currentTargetIndex].target != null)
                {
                    if(Mathf.Abs(((Vector2)allTargetsToUse[currentTargetIndex].target.transform.position - (Vector2)controller.GetPosition()).sqrMagnitude) <
                        distToTargetShoot * distToTargetShoot)
                    {
                        // If any projectile aims at a player, a shot waits until the sprite faces
                        // the closest player and no "Uturn" animation is active; the index only
                        // advances once the shot fires, so this may take several steps.
                        bool aimNearPlayer = allSpawnedProjectiles.AnyCustom(p => p.aimNearestPlayer);

                        if (aimNearPlayer)
                        {
                            if(allTargetsToUse[currentTargetIndex].shoot)
                            {
                                Vector3 closestPlayerPos = GetClosestPlayerPosition(controller.GetPosition());

                                if (controller.GetSpriteDirection() != Mathf.Sign((closestPlayerPos - controller.transform.position).x))
                                {
                                    controller.MeshDirectionChoose(closestPlayerPos);
                                }
                                else if(controller.IsAnimatorStateWithTagActive("Uturn") == false)
                                {
                                    Shoot();

                                    nextPossibleMove = allTargetsToUse[currentTargetIndex].waitTime;
                                    // E.g. with 3 targets, index 2 wraps to 0.
                                    currentTargetIndex = (currentTargetIndex + 1) % allTargetsToUse.Length;
                                }
                            }
                            else
                            {
                                // A target marked not to shoot still imposes its wait before the
                                // next target.
                                nextPossibleMove = allTargetsToUse[currentTargetIndex].waitTime;
                                currentTargetIndex = (currentTargetIndex + 1) % allTargetsToUse.Length;
                            }
                        }
                        else
                        {
                            if(allTargetsToUse[currentTargetIndex].shoot)
                            {
                                Shoot();
                            }

                            nextPossibleMove = allTargetsToUse[currentTargetIndex].waitTime;
                            currentTargetIndex = (currentTargetIndex + 1) % allTargetsToUse.Length;
                        }

                        // No force is applied on the step the target is handled.
                        return;
                    }

                    Vector2 dir = allTargetsToUse[currentTargetIndex].target.transform.position - controller.GetPosition();

                    if (uturnToPlayers)
                    {
                        var player = VelveTec.TordeLinGeometry.GetClosestController(PlayerNetSpawner.SpawnedPlayers,
                            controller.GetPosition());

                        if (player)
                        {
                            controller.MeshDirectionChoose(player.GetPosition());
                        }
                    }
                    else
                    {
                        controller.MeshDirectionChoose(allTargetsToUse[currentTargetIndex].target.transform.position);
                    }

                    // Force of size speed is added every fixed step toward the target, so the push
                    // keeps building until the target is reached.
                    controller.AddForceToRigidBody(dir.normalized * speed);
                }
                else
                {
                    // A null entry or a null target is dropped from the array in use, which is
                    // stored back into the field it came from, and the cycle restarts at 0.
                    MagicUtility.RemoveAt(ref allTargetsToUse, currentTargetIndex);
                    if (allTargetsOverride.Length > 0)
                    {
                        allTargetsOverride = allTargetsToUse;
                    }
                    else
                    {
                        allTargets = allTargetsToUse;
                    }
                    currentTargetIndex = 0;
                }
            }
            else
            {
                nextPossibleMove -= Time.fixedDeltaTime;
            }
        }
        else
        {
            // The flag is cleared on the first step after the timer passes shootTime.
            if(timeSinceShooting > shootTime)
            {
                shooting = false;
            }
            else
            {
                timeSinceShooting += Time.fixedDeltaTime;

                // E.g. with 1.5 the spawn happens on the first fixed step after 1.5 seconds of
                // shooting, unless a message already spawned.
                if (projectileSpawned == false &&
                   timeSinceShooting > timeBetweenStartShootAndSpawnProjectile)
                {
                    projectileSpawned = true;

                    for (int i = 0; i < allSpawnedProjectiles.Length; i++)
                    {
                        EffectiveSpawnProjectile(i);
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

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        // Unboxing throws if enumValue is not an EnemyStateMachineMessage.
        EnemyStateMachineMessage enemyMessage = (EnemyStateMachineMessage)enumValue;

        switch (enemyMessage)
        {
            case EnemyStateMachineMessage.SpawnProjectile:

                // Shares the flag with the timed spawn, so whichever comes first spawns and the
                // other does nothing for this shot.
                if (projectileSpawned == false)
                {
                    projectileSpawned = true;

                    for (int i = 0; i < allSpawnedProjectiles.Length; i++)
                    {
                        EffectiveSpawnProjectile(i);
                    }
                }

                break;
        }
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override bool TransitionOverride(string tag)
    {
        return base.TransitionOverride(string.Empty);
    }

    private void Shoot()
    {
        controller.AnimatorPlay(shootAnim);

        // Starts the shooting phase; projectiles are not spawned here.
        timeSinceShooting = 0;
        projectileSpawned = false;
        shooting = true;
    }

    private void EffectiveSpawnProjectile(int index)
    {
        // Invalid indexes and entries without a set-up bundle or spawn point are skipped silently.
        if (index < 0 || index >= allSpawnedProjectiles.Length ||
            allSpawnedProjectiles[index] == null || !allSpawnedProjectiles[index].projectileBundle.IsSetup ||
            allSpawnedProjectiles[index].spawnPoint == null)
        {
            return;
        }

        Vector3 spawnPos = allSpawnedProjectiles[index].spawnPoint.transform.position;

        // With a customAnimator, the position of the "Bone_Projectile" bone, taken from graphics
        // local space, replaces the spawn point.
        if (controller.customAnimator)
        {
            CustomAnimator.CustomBoneFloat projectileBone = controller.customAnimator.GetBoneData("Bone_Projectile");

            spawnPos = controller.graphics.transform.TransformPoint(new Vector3(projectileBone.x, projectileBone.y, 0));
        }

        Quaternion spawnRotation = Quaternion.Euler(allSpawnedProjectiles[index].spawnRot);

        // Default aim is targetDirection scaled by distance, with z dropped; e.g. (1,0,0) and 5
        // give (5,0).
        Vector2 direction = allSpawnedProjectiles[index].targetDirection * allSpawnedProjectiles[index].distance;

        if (allSpawnedProjectiles[index].aimNearestPlayer)
        {
            Vector3 closestPlayer = GetClosestPlayerPosition(controller.GetPosition());

            // GetClosestPlayerPosition returns the enemy's own position when no player is closer,
            // so the default aim is kept then.
            if (closestPlayer != controller.GetPosition())
            {
                direction = (closestPlayer - controller.GetPosition()).normalized * allSpawnedProjectiles[index].distance;
            }
        }

        // Facing left mirrors x; e.g. (5,0) becomes (-5,0).
        if (allSpawnedProjectiles[index].flipDependingOnDirection && 
            controller.GetSpriteDirection() < 0)
        {
            direction.x *= -1;
        }

        Vector2 target = (Vector2)spawnPos + direction;

        GameObject projectile = null;

        projectile = PrefabPool.Instantiate(allSpawnedProjectiles[index].ProjectilePrefab,
            spawnPos, spawnRotation);

        if (projectile != null)
        {
            Projectile projectileScript = projectile.GetComponent<Projectile>();
            if (projectileScript)
            {
                TrajectoryParam trajectoryParam = new TrajectoryParam();

                trajectoryParam.target = target;
                trajectoryParam.baseTrajectory = trajectoryParam.target - spawnPos;
                trajectoryParam.setZToZero = allSpawnedProjectiles[index].setZToZero;
                trajectoryParam.overrideTarget = false;
                trajectoryParam.initialForceFactor = 1;

                if (allSpawnedProjectiles[index].flipDependingOnDirection)
                {
                    if (projectileScript.projectileType == Projectile.ProjectileMovementType.NeedTarget ||
                        projectileScript.projectileType == Projectile.ProjectileMovementType.InitialForce)
                    {
                        // For target-driven or initial-force projectiles, the x scale sign is
                        // flipped to match the side the target is on.
                        if (Mathf.Sign(target.x - projectile.transform.position.x) != Mathf.Sign(projectile.transform.localScale.x))
                        {
                            projectile.transform.localScale = new Vector3(
                                -1 * projectile.transform.localScale.x,
                                projectile.transform.localScale.y, projectile.transform.localScale.z);
                        }
                    }
                }

                projectileScript.InitTrajectoryParam(trajectoryParam);
            }
        }
    }

    /// <summary>
    /// Returns the closest spawned player by 2D distance, using a player's underworldSoul position
    /// when it has one; with no players it returns the enemy's own position.
    /// </summary>
    public Vector3 GetClosestPlayerPosition(Vector3 position)
    {
        float sqrMinDist = float.MaxValue;
        Vector3 closestPlayerPos = controller.GetPosition();

        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            Vector2 playerPos = PlayerNetSpawner.SpawnedPlayers[i].GetTransformPosition();

            if (PlayerNetSpawner.SpawnedPlayers[i].GetIsPlayer())
            {
                if (PlayerNetSpawner.SpawnedPlayers[i].PlayerController.underworldSoul)
                {
                    playerPos = PlayerNetSpawner.SpawnedPlayers[i].PlayerController.underworldSoul.transform.position;
                }
            }

            float sqrDist = (playerPos - (Vector2)position).sqrMagnitude;

            if (sqrDist < sqrMinDist)
            {
                sqrMinDist = sqrDist;
                closestPlayerPos = playerPos;
            }
        }

        return closestPlayerPos;
    }
}
