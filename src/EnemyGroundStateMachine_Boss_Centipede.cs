/*
 * Builds the centipede body's state tree when the machine starts: the root holds the base, dead
 * and temporary-disable branches, stun sits under the disable branch, and the fight branch groups
 * approach, attack and defend, with the approach state reachable as both "AfterAttack" and
 * "FightGoNearPlayer". The machine then starts in "FightGoNearPlayer".
 */
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;

public class EnemyGroundStateMachine_Boss_Centipede : EnemyGenericStateMachine
{
    public EnemyGroundDefend defend;
    public EnemyGroundSpawnEnemies spawnEnemies;

    EnemyGroundFightGeneralState fightGeneral = new EnemyGroundFightGeneralState();
    EnemyGroundFightGoNearTarget goNearPlayer = new EnemyGroundFightGoNearTarget();
    EnemyGroundAttackState attack = new EnemyGroundAttackState();

    public override void StartStateMachine()
    {
        base.StartStateMachine();

        controller = GetComponent<AI2DController>();

        rootState.AddChildAndClear(baseState, "Base");

        rootState.AddChild(dead, "Dead");
        rootState.AddChild(disableTemporarily, "DisableTemporarily");

        disableTemporarily.AddChild(stun, "Stun");


        baseState.AddChild(fightGeneral, "FightGeneral");
        baseState.AddChild(spawnEnemies, "Spawn");
        baseState.AddChild(waitForTrigger, "WaitForTrigger");

        fightGeneral.AddChild(goNearPlayer, new List<string>() { "AfterAttack", "FightGoNearPlayer" });
        fightGeneral.AddChild(attack, "Attack");
        fightGeneral.AddChild(defend, "Defend");

        InitStateMachine("FightGoNearPlayer");
    }
}
