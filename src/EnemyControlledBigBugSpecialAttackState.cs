/*
 * Runs a chargeable projectile attack for a big bug that a player can control. On Enter the bug
 * stops moving and starts the "EnterLoopAttack" animation, with the throw strength starting at
 * minRatio. While the special-attack input is held, the strength grows toward maxRatio. Releasing
 * the input triggers EffectivePerformSpecialAttack; online, the owner also sends an RPC to the
 * other clients. A SpawnProjectile message from the animation then launches projectiles from the
 * configured bones. Each bone fires in its own coroutine, with an impulse scaled by the charge.
 * The state ends on "AfterAttack" once the tagged "Attack" animation has started and then
 * finished.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;
using static Magic.Helpers.MagicLinq;
using Magic.Helpers;
using Spine.Unity;


[Serializable]
public class EnemyControlledBigBugSpecialAttackState : Magic.StateMachine.State
{
    public float minRatio = 0.5f;
    public float maxRatio = 2f;

    public BundleReference ProjectileToSpawn;
    public float timeToSetToZeroZ=1;
    public EnemyBigBugSpecialAttackState.BoneToSpawnAndTrajectory[] bonesToSpawnOn;
    public float timeBetweenSpawn=.1f;

    AI2DController controller;
    bool attackAnimStarted = false;
    float normalXMovementRatio, normalYMovementRatio;

    /// <summary>
    /// Lets Enter set up the references itself when it runs before Init.
    /// </summary>
    bool initDone;

    /// <summary>
    /// Charge multiplier for the projectile impulse, kept between minRatio and maxRatio while
    /// charging.
    /// </summary>
    float currentRatio;
    public override void Init()
    {
        InitValues();
        base.Init();
    }
    private void InitValues()
    {
        initDone = true;
        controller = StateMachine.controllerAI;
        GetAllBones();
    }

    private void GetAllBones()
    {
        // Bones are resolved by name only when the controller has a skeleton.
        if (controller.Skeleton)
        {
            for (int i = 0; i < bonesToSpawnOn.Length; i++)
            {
                bonesToSpawnOn[i].bone = controller.GetBone(bonesToSpawnOn[i].boneName);
            }
        }


    }
    public override void Enter()
    {
        if (!initDone)
            InitValues();

        attackAnimStarted = false;
        currentRatio = minRatio;

        normalXMovementRatio = controller.CurrentXAnimMovementRatio;
        normalYMovementRatio = controller.CurrentYAnimMovementRatio;
        controller.ResetTarget();
        controller.CanChooseToMove = false;
        controller.DesiredSpeedX = 0;

        controller.AnimatorCrossFade("EnterLoopAttack", .1f);
        startedThrowing = false;
        base.Enter();

    }

    /// <summary>
    /// Set once the throw is released, so both the release and the Exit fallback happen at most
    /// once per entry.
    /// </summary>
    bool startedThrowing;

    public void EffectivePerformSpecialAttack()
    {
        startedThrowing = true;
        controller.FightE.ChooseSpecialAttack(-1);

        // Jumps straight to the exit animation, with no crossfade.
        controller.Animator.Play("ExitLoopAttack");
    }
    public void SpawnProjectiles()
    {
        if (ProjectileToSpawn.Prefab)
            for (int i = 0; i < bonesToSpawnOn.Length; i++)
            {
                // In PvP modes, only bones flagged spawnInPvp fire.
                if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() || bonesToSpawnOn[i].spawnInPvp)

                    controller.StartCoroutine(SpawnProjectileOneBone(i));
            }
    }

    IEnumerator SpawnProjectileOneBone(int i)
    {
        for (int j = 0; j < bonesToSpawnOn[i].toSpawnCount; j++)
        {
            // The bone is looked up again on each spawn, so later projectiles follow the bone as
            // the animation moves it.
            CustomAnimator.CustomBoneFloat bone = controller.GetBone(bonesToSpawnOn[i].boneName);

            Vector3 spawnPoint = controller.graphics.transform.TransformPoint(bone.x, bone.y, 0);
            GameObject spawnedProjectile = null;
            if (PlayerNetSpawner.isOnline)
            {
                // Online, only the owning client creates the projectile and passes the spawn ID
                // and its view ID as network data.
                if (controller.MyPhotonView.isMine)
                    spawnedProjectile = PrefabPool.Instantiate(ProjectileToSpawn.Prefab, spawnPoint, Quaternion.identity, false, false, false, false, null, null, string.Empty, new object[] { OnlineSpawnID.BigBugProj, controller.MyPhotonView.viewID });
            }
            else
            {
                spawnedProjectile = PrefabPool.Instantiate(ProjectileToSpawn.Prefab, spawnPoint, Quaternion.identity, false);
            }

            DamageTrigger damageT = spawnedProjectile.GetComponentInChildren<DamageTrigger>();
            if (damageT)
            {
                // A player-controlled bug in PvP hits everyone except its own root object;
                // otherwise it hits enemies. A bug run by the AI hits players.
                if (controller.gameObject.CompareTag("Player"))
                {
                    if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
                    {
                        damageT.targetType = DamageTrigger.TargetType.All;
                        damageT.ShouldNotHitRootObjects.AddUniqueList(controller.gameObject);
                        damageT.Owner = controller;
                    }
                    else
                        damageT.targetType = DamageTrigger.TargetType.Enemies;
                }
                else
                    damageT.targetType = DamageTrigger.TargetType.Players;
            }

            Rigidbody2D projectileRigid = spawnedProjectile.GetComponent<Rigidbody2D>();
            if (projectileRigid)
            {
                // The bone's direction is rotated with the body and scaled by the charge and 100.
                // Direction (1,0), no rotation and charge 1.25 give an impulse of (125,0).
                projectileRigid.AddForce(currentRatio * (StateMachine.transform.rotation * bonesToSpawnOn[i].direction) * 100, ForceMode2D.Impulse);
            }

            if (controller.UseSecondaryGround)
                controller.StartCoroutine(MagicAnimation.ChangeCoordinateTo(spawnedProjectile.transform, 0, timeToSetToZeroZ, MagicMath.Coordinate.z));

            HealthManager health = spawnedProjectile.GetComponent<HealthManager>();
            if (health)
            {
                // Each spawned projectile starts at full life.
                health.SetLifeRatioTo(1);
            }

            DestroyOnCollision DestOnCol = spawnedProjectile.GetComponent<DestroyOnCollision>();
            if (DestOnCol)
            {
                DestOnCol.excludeList.Clear();
                // Replaces the exclusion list, so the projectile is not destroyed by touching the
                // bug's own damage receiver.
                DestOnCol.excludeList.Add(controller.damageReceiverCollider.gameObject);
            }

            yield return new WaitForSeconds(timeBetweenSpawn);
        }
    }

    public override void UpdateState()
    {

        if (attackAnimStarted && controller.FightE.CurrentAttack != null)
        {
            if (controller.FightE.CurrentAttack.xMovement != null && controller.FightE.CurrentAttack.xMovement.length > 0)
            {
                // Scales the movement ratios saved on Enter by the attack's curves at the current
                // animator time.
                controller.CurrentXAnimMovementRatio = normalXMovementRatio * controller.FightE.CurrentAttack.xMovement.Evaluate(controller.GetAnimatorStateTime());
            }
            if (controller.FightE.CurrentAttack.yMovement != null && controller.FightE.CurrentAttack.yMovement.length > 0)
            {
                controller.CurrentYAnimMovementRatio = normalYMovementRatio * controller.FightE.CurrentAttack.yMovement.Evaluate(controller.GetAnimatorStateTime());
            }
        }
        base.UpdateState();
    }
    public override void FixedUpdateState()
    {

        // attackAnimStarted stops the state from leaving during the entry crossfade, before any
        // "Attack"-tagged animation is active.
        if (!attackAnimStarted && controller.IsAnimatorStateWithTagActive("Attack"))
        {
            attackAnimStarted = true;
        }
        if (attackAnimStarted && !controller.IsAnimatorStateWithTagActive("Attack"))
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }

        // Passes a mask holding only the ground layer's bit.
        controller.OnlyComputeGround(1 << controller.groundLayer);

        if (!startedThrowing)
        {
            bool onlineNotMine = PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine;
            // A remote copy counts as still charging, so it only throws when the release reaches
            // it or in Exit.
            if (onlineNotMine ||(controller.isControlled&& controller.FightE.specialAttackActions.AnyCustom((RewiredInput action) => controller.inputHandler.GetInputValue(action.inputId))))
            {
                if (controller.IsAnimatorStateWithNameActive("EnterLoopAttack"))
                {
                    // During the entry animation, the charge follows normalized time: min 0.5, max
                    // 2 and time 0.5 give 0.5 + 0.5 × 1.5 = 1.25.
                    currentRatio = minRatio + (controller.GetAnimatorStateTime() * (maxRatio - minRatio));
                }
                else if (currentRatio != maxRatio && controller.IsAnimatorStateWithNameActive("LoopAttackLoop"))
                {
                    // Once the loop animation plays, the charge is held at the maximum.
                    currentRatio = maxRatio;
                }
            }
            else
            {
                if(PlayerNetSpawner.isOnline&& controller.MyPhotonView && controller.MyPhotonView.isMine)
                    controller.MyPhotonView.RPC("BigBugSpecialAttackRPC", PhotonTargets.Others);
                EffectivePerformSpecialAttack();
            }
        }
        
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        // A remote copy that leaves without having thrown still plays the throw, so its state ends
        // matching the owner's.
        if (PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine && !startedThrowing)
        {
            EffectivePerformSpecialAttack();
        }
        // Movement ratios go back to 1, the attack collider is turned off and the AI may choose to
        // move again.
        controller.CurrentXAnimMovementRatio = 1;
        controller.CurrentYAnimMovementRatio = 1;
        controller.Fight.AttackColliderOff();
        controller.CanChooseToMove = true;

        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage e = (EnemyStateMachineMessage)enumValue;
        switch (e)
        {
            case EnemyStateMachineMessage.SpawnProjectile:
                if (!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine)
                    SpawnProjectiles();
                break;
            default:
                break;
        }
    }
    public override bool TransitionOverride(string tag)
    {
        return true;
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }
}
