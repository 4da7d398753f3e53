/*
 * Runs an enemy attack that throws a projectile toward the closest player, vanishes, reappears at
 * a chosen spot and recalls the projectile. The projectile is spawned in Enter or, when the attack
 * waits for an animation event, in ReceiveMessage. Each UpdateState then swaps animations and
 * advances the teleport sequence, and the state ends once the enemy is back and the projectile is
 * gone. The flags projectileSpawned, teleported and teleportedBack record progress, and
 * CanExitState, Exit and the delayed callbacks read them to decide what still needs undoing. The
 * projectile calls back into this state when it reaches its owner or loses it.
 */
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using VelveTec;
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class ShootThenTeleportState : State, IFxReferences
{
    /// <summary>
    /// Pairs a clip with its replacement; OverrideAnims skips entries where either clip is missing.
    /// </summary>
    [System.Serializable]
    public class OverrideAnim
    {
        public AnimationClip animToOverride;
        public AnimationClip newAnim;
    }
    #region Parameters (public)
    public bool canTeleportBackToFightZone;

    [Header("Teleport")]
    public float timeBetweenTeleportInAndOut = 1.5f;
    public float timeBetweenAttackAndTeleport = 0.5f;
    public Vector2 goBackOffset;

    [Header("Attack")]
    public EnemyAttackSetType attackSet = EnemyAttackSetType.Distance;
    public int attackIndex = 0;

    [Header("Projectile behavior")]
    public float projectileDistance = 20;
    public float speedRatioFirstThrow = 1;
    public AnimationCurve speedFirstThrow;
    public float timeFirstThrow = -1;
    public float speedRatioGetBack = 1; // Magnitude of the movement
    public AnimationCurve speedGetBack; // Ponderation of the speed over time
    public float timeGetBack = -1;

    public string playOnTeleport = "Spawning";
    public string playOnTeleportBack = "Spawning";
    [Header("Animations overrides")]
    public OverrideAnim[] overrideAnimsToApplyOnShoot;
    public OverrideAnim[] overrideAnimsToApplyOnGetBack;
    public AnimatorOverrideController overrideControllerOnShoot;
    public AnimatorOverrideController overrideControllerOnGetBack;

    [Header("Fxs")]
    [FxName]
    public string fxOnProjectileGetBack;
    [FxName]
    public string fxOnTeleport;
    #endregion Parameters (public)

    #region Parameters (private)
    AI2DController controller;
    PhysicObjectMoveTo spawnedProjectile;
    bool projectileSpawned;
    bool teleported;
    bool teleportedBack;
    float timeSinceTeleported;
    Vector2 positionBeforeTeleport;
    bool animOverride;
    #endregion Parameters (private)
    /// <summary>
    /// Builds a new list on every read with both effect names.
    /// </summary>
    public override List<string> FxReferences => new List<string> { fxOnProjectileGetBack, fxOnTeleport };
    public override void Init()
    {
        controller = StateMachine.controllerAI;

        base.Init();
    }

    public override void Enter()
    {
        controller.FightE.ChooseAttack(attackIndex, (int)attackSet);
        controller.AnimatorPlay("Attack");
        projectileSpawned = false;
        spawnedProjectile = null;
        animOverride = false;

        teleported = false;
        teleportedBack = false;
        timeSinceTeleported = 0;

        controller.ResetTarget();

        // Attacks that wait for the SpawnProjectile animation event skip this and spawn in
        // ReceiveMessage instead.
        if (controller.FightE.CurrentAttack is EnemyAttack eAttack && !(eAttack.waitEventForSpawnProjectile))
        {
            SpawnProjectileAndInit();
        }
        
        base.Enter();
    }

    public override void UpdateState()
    {

        OverrideAnimsIfNeeded();
        TeleportIfNeeded();

        // An unset or inactive projectile counts as gone. On an online peer that does not own the
        // enemy no projectile is stored, so that peer leaves as soon as it teleports back.
        if (teleportedBack && (!spawnedProjectile || !spawnedProjectile.gameObject.activeInHierarchy))
        {
            controller.stateMachine.TransitionTo("AfterAttack");
            return;
        }

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
      
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        // Leaving before the teleport began still calls the projectile back, so it is not left
        // flying.
        if (!teleported && projectileSpawned)
        {
            GoBackToOwner();
        }

        if(animOverride)
        {
            animOverride = false;
            OverrideAnims(overrideAnimsToApplyOnGetBack, overrideControllerOnGetBack);
        }
        // canBeHit was cleared when the teleport started and is restored whatever point the
        // sequence reached; an enemy leaving while hidden is shown again.
        controller.canBeHit = true;
        if(teleported && !teleportedBack)
        {
            controller.ShowAll();
        }

        base.Exit();
    }

    /// <summary>
    /// Applies the shoot overrides once the animator reaches "Attack". While no projectile exists,
    /// it replays "Attack" whenever the animator leaves it, so the enemy holds its attack pose
    /// until the spawn.
    /// </summary>
    void OverrideAnimsIfNeeded()
    {
        var isNamedAttack = controller.CurrentStateInfo.IsName("Attack");
        if (!animOverride && isNamedAttack)
        {
            animOverride = true;

            OverrideAnims(overrideAnimsToApplyOnShoot, overrideControllerOnShoot);
        }

        if (!isNamedAttack && !projectileSpawned)
        {
            controller.AnimatorPlay("Attack");
        }
    }

    /// <summary>
    /// With no players the state jumps to "AfterAttack" and nothing spawns. Otherwise
    /// projectileSpawned is set on every peer, but the projectile is created and sent on its first
    /// leg only offline or on the owning peer.
    /// </summary>
    void SpawnProjectileAndInit()
    {
        var players = new List<Custom2DController>();
        controller.GetplayersList(ref players);

        if (players.Count > 0)
        {
            projectileSpawned = true;
            if ((!PlayerNetSpawner.isOnline) || controller.MyPhotonView.isMine)
            {
                var projectile = controller.FightE.SpawnProjectile(0, Vector2.zero);

                spawnedProjectile = projectile.GetComponent<PhysicObjectMoveTo>();
                if (spawnedProjectile)
                {
                    var target = TordeLinGeometry.GetClosestController(players, controller.transform.position).GetRigidPosition() + Vector2.up * controller.FightE.upOffsetForProjectileTarget;
                    var direction = target - controller.GetRigidPosition();
                    var objective = new PhysicObjectMoveTo.Objective();
                    // Aims a fixed distance along the line to the target rather than at the target
                    // itself: from (0, 0) toward a target at (3, 4) with projectileDistance 20,
                    // the point is (12, 16).
                    objective.targetAbsolute = controller.GetRigidPosition() + direction.normalized * projectileDistance;
                    objective.speedRatio = speedRatioFirstThrow;
                    objective.toPerformOnReach = null;
                    objective.speedCurve = speedFirstThrow;
                    objective.time = timeFirstThrow;
                    spawnedProjectile.AddObjective(objective);

                    // Attack choice stays off until OnProjectileGetBack turns it back on.
                    controller.FightE.CanChooseToAttack = false;
                }
            }
        }
        else
        {
            controller.stateMachine.TransitionTo("AfterAttack");
            return;
        }
    }


    /// <summary>
    /// Replaces each valid clip pair, then swaps the whole runtime controller when one is given;
    /// does nothing without an Animator.
    /// </summary>
    void OverrideAnims(OverrideAnim[] toApply, AnimatorOverrideController newAnim)
    {
        if (controller.Animator)
        {
            for (int i = 0; i < toApply.Length; i++)
            {
                if (toApply[i] != null && toApply[i].animToOverride && toApply[i].newAnim)
                {
                    controller.OverrideAnimation(toApply[i].animToOverride, toApply[i].newAnim);
                }
            }
            if (newAnim)
            {
                controller.Animator.runtimeAnimatorController = newAnim;
            }
        }
    }

    /// <summary>
    /// Queues a return leg that follows the owner's transform at goBackOffset; reaching it runs
    /// OnProjectileGetBack, and losing the target runs DestroyProjectile.
    /// </summary>
    void GoBackToOwner()
    {
        if (spawnedProjectile)
        {
            var objective = new PhysicObjectMoveTo.Objective();
            objective.target = controller.transform;
            objective.offset = goBackOffset;
            objective.speedRatio = speedRatioGetBack;
            objective.toPerformOnReach = OnProjectileGetBack;
            objective.toPerformOnTargetLost = DestroyProjectile;
            objective.time = timeGetBack;
            objective.speedCurve = speedGetBack;
            spawnedProjectile.AddObjective(objective);
        }
    }

    /// <summary>
    /// The sequence starts when the animator leaves "Attack" after a projectile exists: the enemy
    /// becomes unhittable and OnTeleport runs timeBetweenAttackAndTeleport later. The reappearance
    /// timer counts from that frame, not from OnTeleport, so with the defaults the enemy hides at
    /// 0.5 s and teleports back once 1.5 s have passed.
    /// </summary>
    void TeleportIfNeeded()
    {
        if (!teleported)
        {
            if (projectileSpawned)
            {
                var isNamedAttack = controller.CurrentStateInfo.IsName("Attack");
                if (!isNamedAttack)
                {
                    controller.AnimatorPlay(playOnTeleport);
                    controller.canBeHit = false;
                    teleported = true;
                    controller.RunAfter(() => OnTeleport(), timeBetweenAttackAndTeleport);
                }
            }
        }
        else if (!teleportedBack)
        {
            if (timeSinceTeleported > timeBetweenTeleportInAndOut)
            {
                teleportedBack = true;
                GoBackToOwner();
                TeleportBack();
            }
            else
            {
                timeSinceTeleported += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Records where the enemy stood, hides it and its shadow, and makes it hittable again while
    /// hidden.
    /// </summary>
    void OnTeleport()
    {
        positionBeforeTeleport = controller.GetRigidPosition();
        FxSpawner.SpawnFx(fxOnTeleport, controller, true);
        controller.HideAll();
        controller.ForceShadowHidden(true);
        controller.canBeHit = true;

    }

    /// <summary>
    /// Gathers destinations from enabled fight zones with a non-zero position (when
    /// canTeleportBackToFightZone is set) and from every target object. If none exist it falls back
    /// to the position before the teleport, then picks one entry at random.
    /// </summary>
    void TeleportBack()
    {
        var availablesPositions = new List<Vector2>();

        if (canTeleportBackToFightZone)
        {
            var fightZones = SingletonMagic<EnemiesManager>.singleton.GetFightZonePerCategory(controller.FightE.enemySizeType);
            for (int i = 0; i < fightZones.Length; i++)
            {
                if (fightZones[i].enabled && fightZones[i].position != Vector2.zero)
                {
                    availablesPositions.Add(fightZones[i].position);
                }
            }
        }

        var allTargetObjects = TargetObjectsManager.singleton.GetAllTargets();
        for (int i = 0; i < allTargetObjects.Count; i++)
        {
            availablesPositions.Add(allTargetObjects[i].position);
        }

        if (availablesPositions.Count <= 0)
        {
            availablesPositions.Add(positionBeforeTeleport);
        }

        if (availablesPositions.Count > 1)
        {
            // Check if we have some teleportations orientated to the same side than the target
            var destinationOnSameSide = new List<Vector2>();
            var players = new List<Custom2DController>();
            controller.GetplayersList(ref players);
            if (players.Count > 0)
            {
                var target = TordeLinGeometry.GetClosestController(players, controller.transform.position);
                if (target != null)
                {
                    // With several candidates, those on the side opposite the closest player's
                    // sprite direction are kept if any exist. For a player with sprite direction 1
                    // at x = 5, candidates with x < 5 are kept; Mathf.Sign returns 1 for zero, so
                    // a candidate at x = 5 is kept only when the direction is -1.
                    var targetDir = -target.GetSpriteDirection();

                    for (int i = 0; i < availablesPositions.Count; i++)
                    {
                        if (Mathf.Sign(availablesPositions[i].x - target.GetTransformPosition().x) == targetDir)
                        {
                            destinationOnSameSide.Add(availablesPositions[i]);
                        }
                    }
                }
            }

            if (destinationOnSameSide.Count > 0) //If list not empty, only keep them
            {
                availablesPositions = destinationOnSameSide;
            }
        }
        // The integer Random.Range excludes its upper bound, so any index from 0 to Count - 1 can
        // be picked.
        var random = Random.Range(0, availablesPositions.Count);
        var nextPosition = availablesPositions[random];
        controller.SetPosition(nextPosition);
        positionBeforeTeleport = controller.GetRigidPosition();
        FxSpawner.SpawnFx(fxOnTeleport, controller, true);
        // The enemy stays hidden for 0.25 s after being moved, then OnTeleportBack shows it.
        controller.RunAfter(() => OnTeleportBack(), 0.25f);
    }

    void OnTeleportBack()
    {
        controller.ShowAll();
        controller.AnimatorPlay(playOnTeleportBack);
        controller.ForceShadowHidden(false);
    }

    /// <summary>
    /// Effects, animation restore and attack re-enable happen only if the owner is still active and
    /// alive; the projectile goes back to the pool either way.
    /// </summary>
    void OnProjectileGetBack()
    {
        if (spawnedProjectile)
        {
            if (controller && controller.gameObject.activeInHierarchy && !controller.IsDead)
            {
                FxSpawner.SpawnFx(fxOnProjectileGetBack, controller, true);
                animOverride = false;
                OverrideAnims(overrideAnimsToApplyOnGetBack, overrideControllerOnGetBack);
                controller.FightE.CanChooseToAttack = true;
                if (controller.stateMachine.IsStateActive("Attack"))
                {
                    controller.stateMachine.TransitionTo("AfterAttack");
                }
            }
            PrefabPool.Release(spawnedProjectile.gameObject);
        }
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
        // Handles only SpawnProjectile, and only for attacks that wait for that event.
        switch ((EnemyStateMachineMessage)enumValue)
        {
            case EnemyStateMachineMessage.SpawnProjectile:
                {
                    if (controller.FightE.CurrentAttack is EnemyAttack eAttack && eAttack.waitEventForSpawnProjectile)
                    {
                        SpawnProjectileAndInit();
                    }
                }
                break;
        }
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    // Used to override a transition for one frame (For example to go to "AfterHit" intead Stun once)
    public override bool TransitionOverride(string tag)
    {

        return base.TransitionOverride(string.Empty);
    }

    public override bool CanExitState(string tag)
    {
        if (tag == "Stun")
        {
            return false;
        }

        // On "Dead" the projectile is released before the checks below, even when the exit is then
        // refused.
        if(tag == "Dead")
        {
            DestroyProjectile();
        }

        // No tag can end the state while the enemy is hidden between teleporting out and back.
        if (teleported && !teleportedBack)
        {
            return false;
        }
        return base.CanExitState(tag);
    }

    /// <summary>
    /// Spawns the return effect at the projectile's position and releases the projectile to the
    /// pool; does nothing if no projectile is stored.
    /// </summary>
    void DestroyProjectile()
    {
        if (spawnedProjectile)
        {
            FxSpawner.SpawnFx(fxOnProjectileGetBack, spawnedProjectile.transform.position, new Quaternion(), true);
            PrefabPool.Release(spawnedProjectile.gameObject);
        }
    }
}
