/*
 * Builds the ground enemy's state hierarchy on top of the generic machine: charge states go under
 * the base state, the fight container and spawn state under normal movement, and the fight states
 * under the fight container, each registered with the tag names that TransitionTo calls use.
 * Construction runs once per instance.
 */
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

public class EnemyGroundStateMachine : EnemyGenericStateMachine
{
    private EnemyGroundFightGeneralState fightGeneral = new EnemyGroundFightGeneralState();
    public EnemyGroundDefend defend;
    public EnemyGroundSpawnEnemies spawnEnemies;
    public EnemyGroundAttackState attack;
    public EnemyGroundKeepDistanceFromOthersState keepDistanceFromOthers;
    public EnemyGroundFightGoNearTarget goNearPlayer;
    public BlockEveryThing blockEverything;
    public EnemyGroundChargeState charge;
    public EnemyGroundChargeStunState chargeStun;
    [Space]
    public LoopAttackType loopAttackType;

    #region Loop
    [ShowOnCondition("loopAttackType", typeof(LoopAttackType), LoopAttackType.normal)] public EnemyGroundLoopAttackState loopAttack;
    [ShowOnCondition("loopAttackType", typeof(LoopAttackType), LoopAttackType.laser)] public EnemyLaserAttack laserAttack;
    #endregion

    private bool alreadyDone = false;

    public override List<string> FxReferences => followAlly.FxReferences;

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();

        // Fetches the controller from the same GameObject if the base call left it unset.
        if (controller == null)
        {
            controller = GetComponent<AI2DController>();
        }

        // Guards against adding the same children twice when DoItOnlyOnce is called again.
        if (!alreadyDone)
        {
            alreadyDone = true;

            baseState.AddChild(charge, "Charge");
            baseState.AddChild(chargeStun, "ChargeStun");

            normalMovState.AddChild(fightGeneral, "FightGeneral");
            normalMovState.AddChild(spawnEnemies, "Spawn");

            fightGeneral.AddChild(keepDistanceFromOthers, "FightKeepDistanceFromOthers");

            // goNearPlayer answers to both AfterAttack and FightGoNearPlayer, so attack states
            // that finish with AfterAttack land here.
            List<string> listString = new List<string>() { "AfterAttack", "FightGoNearPlayer" };
            fightGeneral.AddChild(goNearPlayer, listString);

            fightGeneral.AddChild(attack, "Attack");

            // Only the loop attack matching loopAttackType is added, always under LoopAttack, so
            // callers need not know which kind is used; any other value adds no loop attack.
            switch (loopAttackType)
            {
                case (LoopAttackType.normal):
                    fightGeneral.AddChild(loopAttack, "LoopAttack");
                    break;
                case (LoopAttackType.laser):
                    fightGeneral.AddChild(laserAttack, "LoopAttack");
                    break;
            }

            fightGeneral.AddChild(defend, "Defend");

            fightGeneral.AddChild(blockEverything, "BlockEverything");

        }
    }

    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        // Every reset restarts the machine in the Spawning state.
        InitStateMachine("Spawning");
    }
}
