/*
 * Builds the state tree for this boss and starts it in "EnemyReconstruction". Death leads into
 * deconstruction, and after reconstruction the normal movement branch holds the fight and spawning
 * states. The fight state contains keep-distance, approach, attack and defend children.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyGroundStateMachine_Boss_HV : EnemyGenericStateMachine
{
    /// <summary>
    /// These four are created in code; the public states below take their settings from serialized
    /// fields.
    /// </summary>
    EnemyGroundFightGeneralState fightGeneral = new EnemyGroundFightGeneralState();
    EnemyGroundFightGoNearTarget goNearPlayer = new EnemyGroundFightGoNearTarget();
    EnemyGroundAttackState attack = new EnemyGroundAttackState();
    EnemyGroundKeepDistanceFromOthersState keepDistanceFromOthers = new EnemyGroundKeepDistanceFromOthersState();
    public EnemyGroundDefend defend;
    public EnemyGroundSpawnEnemies spawnEnemies;
    public EnemyReconstruction enemyReconstruction;
    public EnemyDeconstruction enemyDeconstruction;
    public override void StartStateMachine()
    {
        base.StartStateMachine();

        controller = GetComponent<AI2DController>();
        rootState.AddChild(enemyDeconstruction, "Dead");
        baseState.AddChild(enemyReconstruction, "EnemyReconstruction");
        normalMovState.AddChild(fightGeneral, "FightGeneral");
        normalMovState.AddChild(spawnEnemies, "Spawn");

        fightGeneral.AddChild(keepDistanceFromOthers, "FightKeepDistanceFromOthers");
        // One approach state is registered under two names, so a transition to "AfterAttack" also
        // lands here.
        fightGeneral.AddChild(goNearPlayer, new List<string>() { "AfterAttack", "FightGoNearPlayer" });
        fightGeneral.AddChild(attack, "Attack");
        fightGeneral.AddChild(defend, "Defend");

        InitStateMachine("EnemyReconstruction");
    }
}
