/*
 * Builds the explosive enemy's state tree once, on top of the generic tree. Base sits under the
 * root with Bouncing and Stopped beneath it, and FightGeneral sits under the normal movement state
 * with the go-near-target and keep-distance states beneath it. ResetStateMachine then starts in
 * Bouncing or Spawning, depending on firstStateIsBoucing.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;
using VelveTec;
using Magic.Helpers;

public class ExplosiveStateMachine : EnemyGenericStateMachine
{
    [Header("Explosive Specific")]
    public bool firstStateIsBoucing;

    public ExplosiveFightGoNearTarget goNearPlayer;

    public EnemyGroundKeepDistanceFromOthersState keepDist;

    public ExplosiveBouncingState bouncing;

    public ExplosiveStoppedState stopped;

    public EnemyExplosiveBaseState baseExplo;


    /// <summary>
    /// Created in code, unlike the other states, which are serialized fields.
    /// </summary>
    private ExplosiveFightGeneralState fightGeneral = new ExplosiveFightGeneralState();

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();

        if (controller == null)
        {
            controller = GetComponent<AI2DController>();
        }


        rootState.AddChild(baseExplo, "Base");
        baseExplo.AddChild(bouncing, "Bouncing");
        baseExplo.AddChild(stopped, "Stopped");


        //Goes to the zone that are affected to this enemy.
        normalMovState.AddChild(fightGeneral, "FightGeneral");

        // The go-near state is registered under both AfterAttack and FightGoNearPlayer, so a
        // transition to either name lands in it.
        List<string> fightGoNear = new List<string> { "AfterAttack", "FightGoNearPlayer" };
        fightGeneral.AddChild(goNearPlayer, fightGoNear);
        
        fightGeneral.AddChild(keepDist, "FightKeepDistanceFromOthers");
    }


    //Reset and init all state machine variables and state.
    public override void ResetStateMachine()
    {
        // The base reset runs first, then the starting state is chosen.
        base.ResetStateMachine();

        if (firstStateIsBoucing)
        {
            InitStateMachine("Bouncing");
        }
        else
        {
            InitStateMachine("Spawning");
        }
    }
}
