/*
 * Picks and launches the centipede tail's attacks. Each CentipedeStep is a boss phase with a life
 * threshold, a speed factor and weighted attacks. On entry FightTail chooses the phase from the
 * current life ratio, parks the tail at an invisible position and rolls the next attack by
 * cumulative weight, remembering an attack marked forceOtherAttackAfterThisOne so the following
 * roll excludes it. Each physics tick then hands the chosen attack to VisibilityUtility with the
 * name of the state to transition to.
 */
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;
using System.Linq;
using Spine.Unity;

[System.Serializable]
public class CentipedeStep
{
    [Range(0, 10)]
    public float generalSpeed = 1;

    public CentipedeAttackAndRatio[] attacksAndRatio;

    [Range(0, 1)]
    public float triggeredAtLifeRatio;
    /// <summary>
    /// Sum of all attack weights in the step; an empty array gives 0.
    /// </summary>
    public float TotalRatio
    {
        get
        {
            return attacksAndRatio.Sum(centipedeAttackAndRatio => centipedeAttackAndRatio.ratio);
        }
    }
}

[System.Serializable]
public class CentipedeAttackAndRatio
{
    public CentipedeBossAttackType type;

    [Range(0, 1)]
    public float ratio;

    public bool forceOtherAttackAfterThisOne;
    public float waitTimeAfterAttack = 1;
}

[System.Serializable]
public class FightTail : State
{
    public CentipedeStep[] allBossSteps;

    EnemyGroundStateMachine_Boss_Centipede_Tail tailStatemachine;
    AI2DController controller;

    EnemyFight fight;

    public Transform megaAttackPosition;

    float attackWaitTime;

    CentipedeBossAttackType nextAttakType;
    /// <summary>
    /// Computed in Enter from the attack just rolled but only copied into attackWaitTime on the
    /// following Enter, so each wait belongs to the previous attack.
    /// </summary>
    private float nextAttackWaitTime = 1;

    private CentipedeAttackAndRatio excludeAttack;

    public CentipedeStep currentStep { get; set; }

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_Tail)StateMachine;

        base.Init();
    }

    public override void Enter()
    {

        // Walks the steps from last to first and takes the first whose threshold is at or above
        // the current life ratio: with thresholds [1, 0.6, 0.3] and life at 0.5, 0.3 is skipped
        // and the 0.6 step is chosen. If none match, currentStep keeps its earlier value.
        foreach (var step in allBossSteps.Reverse())
        {
            if (controller.HealthManager.CurrentLifeRatio <= step.triggeredAtLifeRatio)
            {
                currentStep = step;
                break;
            }
        }

        controller.ActivateDamageReceiver();

        fight = controller.enemyFight;
        controller.transform.position = tailStatemachine.invisiblePosition.position;
        fight.SetFightZoneTarget(null);
        controller.ResetTarget();

        fight.SetFightZoneTarget(null);

        attackWaitTime = nextAttackWaitTime;

        controller.transform.rotation = Quaternion.identity;

        float randomRatio = Random.value;
        float currentRatioTotal = 0;

        bool forceOtherAttackAfterThisOne = false;


        foreach (var attackAndRatio in currentStep.attacksAndRatio)
        {
            var ratio = attackAndRatio.ratio;

            // After a forcing attack, the other weights are divided by (1 - its weight) and the
            // excluded type is skipped: with weights 0.5, 0.3 and 0.2 and the first excluded, the
            // rest become 0.6 and 0.4.
            if (excludeAttack != null)
            {
                ratio = attackAndRatio.ratio / (1 - excludeAttack.ratio);

                if(attackAndRatio.type == excludeAttack.type)
                {
                    continue;
                }
            }

            currentRatioTotal += ratio;

            // Type and wait are written before the comparison, so if the roll never falls below
            // the running total, the last attack considered is kept.
            nextAttakType = attackAndRatio.type;

            // Example: waitTimeAfterAttack 2 with generalSpeed 2 gives a 1-second wait.
            nextAttackWaitTime = attackAndRatio.waitTimeAfterAttack / currentStep.generalSpeed;

            if (randomRatio < currentRatioTotal)
            {
                if(attackAndRatio.forceOtherAttackAfterThisOne)
                {
                    forceOtherAttackAfterThisOne = true;
                    excludeAttack = attackAndRatio;
                }

                break;
            }
        }

        // The exclusion lasts one roll only; any pick that does not force clears it.
        if(!forceOtherAttackAfterThisOne)
        {
            excludeAttack = null;
        }

        base.Enter();
    }

    public override void UpdateState()
    {

        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        // With no spawned player, nothing runs, not even the base update.
        if (PlayerNetSpawner.SpawnedPlayers.Count() <= 0)
        {
            return;
        }

        AttackStateParam attackParam = default(AttackStateParam);

        switch (nextAttakType)
        {
            case CentipedeBossAttackType.NormalAttack:
                controller.transform.rotation = Quaternion.identity;

                attackParam.randomChoose = true;
                // A 50/50 choice between attack sets 3 and 0, then a random attack index within
                // that set.
                attackParam.attackSetIndex = Random.value < 0.5f ? 3 : 0;
                attackParam.attackIndex = Random.Range(0, controller.FightE.attackSets[attackParam.attackSetIndex].attacks.Length);

                // attackWaitTime is passed by ref, so the helper can change the countdown kept in
                // this state.
                VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, attackParam, "BeforeAttack");
                break;

            case CentipedeBossAttackType.GrabPlayer:
                List<Custom2DController> randomPlayerList = null;
                controller.GetplayersList(ref randomPlayerList);

                if(randomPlayerList == null || randomPlayerList.Count <= 0)
                {
                    return;
                }

                // A random player is drawn each tick and only a grounded one is passed on, so the
                // draw repeats on later ticks until it lands on a grounded player.
                Custom2DController player = randomPlayerList[Random.Range(0, randomPlayerList.Count)];

                if (player.GetIsGrounded())
                {
                    VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, stateMachine: "GrabPlayerTailAttackState", param: player);
                }

                break;
            
            case CentipedeBossAttackType.SpawnLittleEnemies:
                VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, stateMachine: "SpawnEnemies");
                break;

            case CentipedeBossAttackType.SpitPoison:
                VisibilityUtility.OmnipotentAttackPlayerCheck(controller, ref attackWaitTime, stateMachine: "SpitPoison");
                break;
        }
      
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
        
    }
}
