/*
 * Plays one tail attack and its side effects, then returns to AfterAttack. Enter resets its flags,
 * switches the attack collider off and fires PerformAttack on both the controller's animator and
 * the hundred-eyes animator. Fixed updates wait for an Attack-tagged animation, pulse an effect
 * trigger while the attack collider is on, spawn rocks once per attack, and leave once the Attack
 * tag is gone. Exit resets the animation movement ratios to 1 and switches the colliders off.
 */
using System;
using Magic.Helpers;
using Magic.StateMachine;
using Spine.Unity;
using UnityEngine;

[Serializable]
public class TailAttackState : State
{
    public enum AttackFrom {Left, Up, Down, Right}
    
    public Collider2D spawnFxOnTrigger;
    public float shakeCamCD = 0.5f;
    public SpawnGameObjectRandomActivable rockToSpawnActivable;

    private EnemyGroundStateMachine_Boss_Centipede_Tail enemyStatemachine;

    bool startedAttackAnim;
    private AI2DController controller;

    private float timeSinceLastShakeCam;

    private bool spawnedRocks;
    
    public override void Init()
    {
        enemyStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail) StateMachine;
        controller = StateMachine.controllerAI;

        base.Init();
    }

    public override void Enter()
    {
        timeSinceLastShakeCam = 0;
        startedAttackAnim = false;
        spawnedRocks = false;
        controller.Fight.AttackColliderOn(false, false);
        controller.Fight.HitSomethingThisAttack = false;
        controller.Animator.SetTrigger("PerformAttack");
        enemyStatemachine.hundredEyesAnimator.SetTrigger("PerformAttack");

        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        if (!startedAttackAnim && controller.IsAnimatorStateWithTagActive("Attack"))
        {
            startedAttackAnim = true;
        }

        // The trigger stays on for a single fixed step at a time, and at most once per shakeCamCD
        // seconds. With 0.5, it fires at most twice a second while the attack collider is enabled.
        if (startedAttackAnim && timeSinceLastShakeCam > shakeCamCD && controller.Fight.attackColliders.attackCol.enabled)
        {
            timeSinceLastShakeCam = 0;
            spawnFxOnTrigger.enabled = true;
        }
        else
        {
            spawnFxOnTrigger.enabled = false;
        }

        // Inside FixedUpdate, Time.deltaTime returns the fixed step length.
        timeSinceLastShakeCam += Time.deltaTime;

        if (startedAttackAnim && !controller.IsAnimatorStateWithTagActive("Attack"))
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }

        // spawnedRocks lets only one of these two branches run per attack: 2 rocks in
        // AfterAttack_Idle, or 4 once MegaAttack passes a state time of 0.65.
        if (startedAttackAnim && !spawnedRocks && controller.IsAnimatorStateWithNameActive("AfterAttack_Idle"))
        {
            spawnedRocks = true;
            rockToSpawnActivable.toSpawnCount = 2;
            rockToSpawnActivable.Activate();
        }
        

        if (startedAttackAnim && !spawnedRocks && controller.IsAnimatorStateWithNameActive("MegaAttack"))
        {
            if (controller.GetAnimatorStateTime() > 0.65f)
            {
                spawnedRocks = true;
                rockToSpawnActivable.toSpawnCount = 4;
                rockToSpawnActivable.Activate();
               
            }
        }

        base.FixedUpdateState();
    }

    

    public override void Exit()
    {
        controller.CurrentXAnimMovementRatio = 1;
        controller.CurrentYAnimMovementRatio = 1;
        controller.Fight.AttackColliderOff();
        spawnFxOnTrigger.enabled = false;
        base.Exit();
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
   
    }

    

    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
