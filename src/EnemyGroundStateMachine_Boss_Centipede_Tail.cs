/*
 * Builds the centipede tail's state tree, replacing whatever children the root had, and measures
 * the tail length that the tail states read on entry. "Dead" is mapped to the waiting-for-death
 * sequence, and FightTail answers to both "AfterAttack" and "FightGoNearPlayer", so every attack
 * state that returns to "AfterAttack" lands back in the attack chooser.
 */
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;

public class EnemyGroundStateMachine_Boss_Centipede_Tail : EnemyGenericStateMachine
{
    public Transform rootBone;
    public Transform lastBone;
    public Transform invisiblePosition;

    public float tailSize { get; set; }

    public Animator hundredEyesAnimator;

    public TailAttackState tailAttack;
    public BeforeAttackTailState beforeAttackTail;
    public GrabPlayerTailAttackState grabPlayerTailAttackState;
    public FightTail fightTail;
    public SpawnEnemiesTail spawnEnemiesTail;
    public CentipedeWaitingForDeath waitingForDeath;
    public CentipedeGeneralState fightGeneral;
    public SpitPoison spitPoison;

    public override void StartStateMachine()
    {
        base.StartStateMachine();

        controller = GetComponent<AI2DController>();

        rootState.ClearChilds();
        rootState.AddChildAndClear(baseState, "Base");

        baseState.AddChild(waitingForDeath, "Dead");
        baseState.AddChild(fightGeneral, "FightGeneral");

        List<string> childsStatesNames = new List<string>() { "AfterAttack", "FightGoNearPlayer"};
        fightGeneral.AddChild(fightTail, childsStatesNames);
        fightGeneral.AddChild(tailAttack, "Attack");
        fightGeneral.AddChild(beforeAttackTail, "BeforeAttack");
        fightGeneral.AddChild(grabPlayerTailAttackState, "GrabPlayerTailAttackState");
        fightGeneral.AddChild(spawnEnemiesTail, "SpawnEnemies");
        fightGeneral.AddChild(spitPoison, "SpitPoison");

        InitStateMachine("FightGoNearPlayer");

        tailSize = Vector2.Distance(rootBone.position, lastBone.position);
    }
}
