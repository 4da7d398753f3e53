/*
 * Builds the centipede tail's state tree and starts it. Base holds Dead and FightGeneral.
 * FightGeneral holds the attack chooser, Tired and every attack state, so each attack runs under
 * the general state that owns the fight and the step index. The start tag is FightGoNearPlayer.
 */
using System;
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;

public class EnemyGroundStateMachine_Boss_Centipede_TailV2 : StateMachine
{
    public Transform rootBone;
    public Transform lastBone;

    public TailAttackStateV2 tailAttack;
    public FightTailV2 fightTail;
    public SpawnEnemiesTailV2 spawnEnemiesTail;
    public CentipedeWaitingForDeathV2 waitingForDeath;
    public CentipedeGeneralStateV2 fightGeneral;

    public SpitPoisonV2 spitPoison;
    public SpawnLavaMonstersTailV2 spawnLavaMonstersTail;

    public CentipedeTired tired;
    
    [NonSerialized, HideInInspector]
    public AI2DController controller;
    public EnemyGroundBaseState baseState = new EnemyGroundBaseState();

    [NonSerialized, HideInInspector]
    public float tailSize;

    public override void StartStateMachine()
    {
        base.StartStateMachine();
        controller = GetComponent<AI2DController>();
        
        rootState.ClearChilds();
        
        /* ----------------- CREATE LINKS BETWEEN STATES ----------------- */
        
        rootState.AddChildAndClear(baseState, "Base");
        baseState.AddChild(waitingForDeath, "Dead" );
        baseState.AddChild(fightGeneral, "FightGeneral");

        List<string> enters = new List<string>(new[] {"AfterAttack", "FightGoNearPlayer"});

        // The attack chooser is registered under two tags. FightGoNearPlayer is the start tag, so
        // the fight opens in the chooser, and the attack states return to it through AfterAttack.
        fightGeneral.AddChild(fightTail,  enters);
        fightGeneral.AddChild(tired, "Tired");
        fightGeneral.AddChild(tailAttack, "Attack");
        fightGeneral.AddChild(spawnEnemiesTail, "SpawnEnemies");
        fightGeneral.AddChild(spitPoison, "SpitPoison");
        fightGeneral.AddChild(spawnLavaMonstersTail, "SpawnLavaMonsters");

        /* ----------------- INIT STATE MACHINE AND FIRST STATE ----------------- */
        InitStateMachine("FightGoNearPlayer");

        // Straight-line world distance from the root bone to the last bone, measured at startup.
        tailSize = Vector2.Distance(rootBone.position, lastBone.position);
    }

}
