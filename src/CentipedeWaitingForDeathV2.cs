/*
 * Marks the boss's death. On entry it switches off the general state's hit receivers, activates
 * one optional Activable and deactivates the other.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

[Serializable]
public class CentipedeWaitingForDeathV2 : State
{
    [Header("To Activate on death")]
    public Activable toActivateOnDeath;

    [Header("ToDeactivate on death")]
    public Activable toDeactivateOnDeath;

    private EnemyGroundStateMachine_Boss_Centipede_TailV2 tailStatemachine;

    public override void Init()
    {
        tailStatemachine = (EnemyGroundStateMachine_Boss_Centipede_TailV2)StateMachine;
        base.Init();
    }

    public override void Enter()
    {
        CentipedeGeneralStateV2 generalState = (CentipedeGeneralStateV2)tailStatemachine.GetState("FightGeneral");
        generalState.DesactivateAllColliderReceiver();

        // Unity's object test skips references that are unassigned or destroyed.
        if (toActivateOnDeath)
        {
            toActivateOnDeath.Activate();
        }

        if (toDeactivateOnDeath)
        {
            toDeactivateOnDeath.Deactivate();
        }

        base.Enter();
    }
}
