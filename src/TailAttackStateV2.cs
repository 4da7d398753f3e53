/*
 * Plays the tail attack chosen by the AttackStateParam from the transition, then moves to
 * AfterAttack once no Attack-tagged animator state is active. While the attack collider is on, it
 * pulses the FX trigger collider at most once per shakeCamCD. It activates the rock spawner once
 * per entry: 2 rocks in AfterAttack_Idle or 4 late in MegaAttack. Exit resets the movement ratios
 * and turns off both colliders.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class TailAttackStateV2 : State
{
    public Collider2D spawnFxOnTrigger;
    public enum AttackType
    {
        Left,
        center,
        right
    }

    [Serializable]
    public class AttackTypeAndZone
    {
        public AttackType type;
        public Collider2D zone;
    }

    public float shakeCamCD = 0.5f;

    [Header("SpawnGameObjectRandomActivable")]
    public SpawnGameObjectRandomActivable rockToSpawnActivable;

    bool startedAttackAnim;
    AI2DController controller;
    float timeSinceLastShakeCam;

    bool spawnedRocks;
    /// <summary>
    /// Kept from the last transition; Enter reads its attackIndex, so GetTransitionParam must run
    /// first.
    /// </summary>
    AttackStateParam attackParam;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();

    }
    public override void Enter()
    {
        timeSinceLastShakeCam = 0f;
        startedAttackAnim = false;
        spawnedRocks = false;
        controller.Fight.HitSomethingThisAttack = false;
        controller.Animator.SetFloat("AttackIndex", attackParam.attackIndex);
        controller.AnimatorCrossFade("Attack", 0.3f);
        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // Waiting for the tag first keeps the end check below from firing before the cross-fade
        // lands.
        if (!startedAttackAnim && controller.IsAnimatorStateWithTagActive("Attack"))
        {
            startedAttackAnim = true;
        }

        // Enables the trigger for one physics step per cooldown window; on every other step it is
        // off.
        if (startedAttackAnim && timeSinceLastShakeCam > shakeCamCD && controller.Fight.attackColliders.attackCol.enabled)
        {
            timeSinceLastShakeCam = 0f;
            spawnFxOnTrigger.enabled = true;
        }
        else
        {
            spawnFxOnTrigger.enabled = false;
        }
        // Inside FixedUpdateState, Time.deltaTime returns the fixed step.
        timeSinceLastShakeCam += Time.deltaTime;


        if (startedAttackAnim && !controller.IsAnimatorStateWithTagActive("Attack"))
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }

        if (startedAttackAnim && !spawnedRocks && rockToSpawnActivable != null && controller.IsAnimatorStateWithNameActive("AfterAttack_Idle"))
        {
            spawnedRocks = true;
            rockToSpawnActivable.toSpawnCount = 2;
            rockToSpawnActivable.Activate();
        }

        // Past 0.65 of the MegaAttack state's time; spawnedRocks lets only one of the two rock
        // branches fire per entry.
        if (startedAttackAnim && !spawnedRocks && rockToSpawnActivable != null && controller.IsAnimatorStateWithNameActive("MegaAttack") && controller.GetAnimatorStateTime(false) > 0.65f)
        {
            spawnedRocks = true;
            rockToSpawnActivable.toSpawnCount = 4;
            rockToSpawnActivable.Activate();
        }

        base.FixedUpdateState();
    }

    public override void Exit()
    {
        // Restores the ratios that the grab state's fallback raises before entering Attack.
        controller.CurrentXAnimMovementRatio = 1f;
        controller.CurrentYAnimMovementRatio = 1f;
        spawnFxOnTrigger.enabled = false;
        controller.Fight.attackColliders.attackCol.enabled = false;
        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        if (param is AttackStateParam)
        {
            attackParam = (AttackStateParam)param;
        }
        base.GetTransitionParam(param);
    }

}
