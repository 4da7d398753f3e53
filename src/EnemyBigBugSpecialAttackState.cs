/*
 * Runs a charged projectile attack. Enter stops movement and plays the charge-in animation.
 * FixedUpdateState then grows a force ratio while a controlled character holds a special input or
 * an NPC's random charge time lasts, and releases by choosing the attack and playing the exit
 * animation. A SpawnProjectile message starts one coroutine per eligible bone; each spawns that
 * bone's projectiles at intervals and launches them scaled by the ratio. Once the attack-tagged
 * animation has started and then ends, the machine moves to AfterAttack, and Exit restores
 * movement.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[System.Serializable]
public class EnemyBigBugSpecialAttackState : State
{
    public BundleReference ProjectileToSpawn;
    /// <summary>
    /// minRatio and maxRatio bound the charge ratio that multiplies projectile force.
    /// </summary>
    public float minRatio = 0.5f;
    public float maxRatio = 2f;
    public float maxRandomTimeChargeForNPC = 1f;
    public float minRandomTimeChargeForNPC = .25f;
    /// <summary>
    /// Seconds taken to slide a projectile's z to 0 when fired from secondary ground.
    /// </summary>
    public float timeToSetToZeroZ = 1;
    public float maxSpeedRatio = 1.25f;
    public float minSpeedRatio = .75f;
    /// <summary>
    /// Cached into a WaitForSeconds during init, so changing it afterwards has no effect.
    /// </summary>
    public float timeBetweenSpawn = .1f;
    public BoneToSpawnAndTrajectory[] bonesToSpawnOn;
    
    AI2DController controller;
    bool attackAnimStarted;
    float normalXMovementRatio;
    float normalYMovementRatio;
    bool initDone;
    float currentRatio;
    bool startedThrowing;
    float randCharge;
    WaitForSeconds wait;

    [System.Serializable]
    public struct BoneToSpawnAndTrajectory
    {
        public string boneName;
        public Vector2 direction;
        public int toSpawnCount;
        public bool spawnInPvp;
        /// <summary>
        /// Filled by GetAllBones; spawning looks the bone up again by name instead of reading this.
        /// </summary>
        [HideInInspector] public CustomAnimator.CustomBoneFloat bone;
    }

    public override void Init()
    {
        InitValues();
		
        base.Init();
    }

    void InitValues()
    {
        // Marks init so Enter does not repeat it.
        initDone = true;
        controller = StateMachine.controllerAI;
        wait = new WaitForSeconds(timeBetweenSpawn);
        GetAllBones();
    }

    void GetAllBones()
    {
        // Without a skeleton no bone is resolved and each bone field keeps its default.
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
        {
            InitValues();
        }
        attackAnimStarted = false;
        // Every charge starts from minRatio.
        currentRatio = minRatio;
        
        // The current movement ratios are saved so UpdateState can scale them. Exit resets them to
        // 1, not to these saved values.
        normalXMovementRatio = controller.CurrentXAnimMovementRatio;
        normalYMovementRatio = controller.CurrentYAnimMovementRatio;
        
        controller.ResetTarget();
        controller.CanChooseToMove = false;
        controller.DesiredSpeedX = 0;
        controller.AnimatorCrossFade("EnterLoopAttack", .1f);

        startedThrowing = false;

        // A value of -1 marks a controlled character, whose input decides the charge. An NPC gets
        // a charge time between 0.25 and 1 second by default.
        randCharge = controller.isControlled ? -1 : Random.Range(minRandomTimeChargeForNPC, maxRandomTimeChargeForNPC);
        base.Enter();
    }

    void EffectivePerformSpecialAttack()
    {
        // Setting this flag ends charge evaluation, so the release happens only once per entry.
        startedThrowing = true;
        controller.FightE.ChooseSpecialAttack();
        controller.Animator.Play("ExitLoopAttack");
    }

    public void SpawnProjectiles()
    {
        if (ProjectileToSpawn.Prefab)
        {
            for (int i = 0; i < bonesToSpawnOn.Length; i++)
            {
                // Nothing spawns without a prefab. In a PvP mode only bones flagged spawnInPvp
                // fire; otherwise every bone fires. Each bone gets its own coroutine, so bones
                // fire in parallel.
                if (!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() || bonesToSpawnOn[i].spawnInPvp)
                {
                    controller.StartCoroutine(SpawnProjectileOneBone(i));
                }
            }
        }
    }

    IEnumerator SpawnProjectileOneBone(int i)
    {
        for (int j = 0; j < bonesToSpawnOn[i].toSpawnCount; j++)
        {
            // The bone is fetched for each projectile so the spawn point follows the animation.
            // Its x and y are turned into world space through the graphics transform at z 0.
            var bone = controller.GetBone(bonesToSpawnOn[i].boneName);
            var spawnPoint = controller.graphics.transform.TransformPoint(bone.x, bone.y, 0);
            var spawnedProjectile = PrefabPool.Instantiate(ProjectileToSpawn.Prefab, spawnPoint, Quaternion.identity, false);
            var damageT = spawnedProjectile.GetComponentInChildren<DamageTrigger>();
            if (damageT)
            {
                // A player-controlled bug in PvP hits everyone except itself and records itself as
                // owner. Outside PvP it hits enemies only. A non-player bug hits players.
                if (controller.gameObject.CompareTag("Player"))
                {
                    if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
                    {
                        damageT.targetType = DamageTrigger.TargetType.All;
                        damageT.ShouldNotHitRootObjects.AddUniqueList(controller.gameObject);
                        damageT.Owner = controller;
                    }
                    else
                    {
                        damageT.targetType = DamageTrigger.TargetType.Enemies;
                    }
                }
                else
                {
                    damageT.targetType = DamageTrigger.TargetType.Players;
                }
            }

            var DestOnCol = spawnedProjectile.GetComponent<DestroyOnCollision>();
            if (DestOnCol)
            {
                // The list is reset to hold only this character's damage receiver, so the
                // projectile is not destroyed by touching its thrower.
                DestOnCol.excludeList.Clear();
                DestOnCol.excludeList.Add(controller.damageReceiverCollider.gameObject);
            }

            var projectileRigid = spawnedProjectile.GetComponent<Rigidbody2D>();
            if (projectileRigid)
            {
                // The impulse is a random speed ratio times the charge ratio times the rotated
                // bone direction times 100. Example: speed ratio 1, charge 2 and unrotated
                // direction (1,0) give an impulse of (200,0).
                projectileRigid.AddForce(Random.Range(minSpeedRatio, maxSpeedRatio) * currentRatio * (StateMachine.transform.rotation * bonesToSpawnOn[i].direction) * 100, ForceMode2D.Impulse);
            }

            if (controller.UseSecondaryGround)
            {
                controller.StartCoroutine(
                MagicAnimation.ChangeCoordinateTo(spawnedProjectile.transform, 0, timeToSetToZeroZ, MagicMath.Coordinate.z));
            }
            // The cached wait also follows the last projectile, before the coroutine ends.
            yield return wait;
        }
    }

    public override void UpdateState()
    {
        // Once the attack animation runs, each saved movement ratio is scaled by the current
        // attack's curve, sampled at the animator state time. A null or empty curve leaves that
        // ratio untouched.
        if (attackAnimStarted && controller.FightE.CurrentAttack != null)
        {
            if (controller.FightE.CurrentAttack.xMovement != null && controller.FightE.CurrentAttack.xMovement.length > 0)
            {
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
        // Latches when an Attack-tagged animator state first appears. Only its later disappearance
        // ends this state, so nothing ends it before the tag shows up.
        if (!attackAnimStarted && controller.IsAnimatorStateWithTagActive(StateNames.Attack))
        {
            attackAnimStarted = true;
        }

        if (attackAnimStarted && !controller.IsAnimatorStateWithTagActive(StateNames.Attack))
        {
            StateMachine.TransitionTo(StateNames.AfterAttack);
            return;
        }

        // Ground is computed every step using the ground layer mask.
        controller.OnlyComputeGround(1 << controller.groundLayer);
        
        if (!startedThrowing)
        {
            // Charging lasts while a controlled character holds any special-attack input or while
            // an NPC's timer stays positive. A controlled character's -1 means only its input
            // counts.
            if ((controller.isControlled && controller.FightE.specialAttackActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId))) || randCharge > 0)
            {
                if (!controller.isControlled)
                {
                    // Inside a fixed update, Unity's Time.deltaTime returns the fixed step.
                    randCharge -= Time.deltaTime;
                }
                if (controller.IsAnimatorStateWithNameActive("EnterLoopAttack"))
                {
                    // The ratio interpolates linearly over the enter animation's state time. With
                    // the defaults 0.5 and 2, a state time of 0.5 gives 0.5 + 0.5 × 1.5 = 1.25.
                    currentRatio = minRatio + controller.GetAnimatorStateTime() * (maxRatio - minRatio);
                }
                else if (currentRatio != maxRatio && controller.IsAnimatorStateWithNameActive("LoopAttackLoop"))
                {
                    // In the loop animation the ratio is pinned to its maximum.
                    currentRatio = maxRatio;
                }
            }
            else
            {
                EffectivePerformSpecialAttack();
            }
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        // Movement ratios go back to 1, the attack collider is switched off, and movement choice
        // is re-enabled.
        controller.CurrentXAnimMovementRatio = 1f;
        controller.CurrentYAnimMovementRatio = 1f;
        controller.Fight.AttackColliderOff();
        controller.CanChooseToMove = true;
        base.Exit();
    }
	
    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
        switch ((EnemyStateMachineMessage)enumValue)
        {
            case EnemyStateMachineMessage.SpawnProjectile:
                SpawnProjectiles();
                break;
        }
    }

    public override bool TransitionOverride(string tag)
    {
        // Returns true for any tag.
        return true;
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }
}
