/*
 * Builds the state tree for an enemy that fights both on the ground and in the air. DoItOnlyOnce
 * runs the base setup, fetches the AI2DController if it is missing, and hangs a fight-general
 * state under normal movement. It then registers the child states under their transition tags.
 * haveGroundState decides whether the ground chase exists as "FightGoNearPlayer", and which state
 * also answers "AfterAttack": the run-away state when ground mode is on, the air chase when it is
 * off. ResetStateMachine restarts the machine at "Spawning".
 */
using Magic.StateMachine;
using System.Collections.Generic;
using UnityEngine;

public class EnemyGroundAndAirStatemachine : EnemyGenericStateMachine
{
    /// <summary>
    /// Effect references are taken only from the fly-attack state.
    /// </summary>
    public override List<string> FxReferences
    {
        get
        {
            return enemy_GroundAndAir_FlyAttack.FxReferences;
        }
    }
    public bool haveGroundState = false;
    public EnemyGroundAttackState attack;
    public EnemyGroundKeepDistanceFromOthersState keepDistanceFromOthers;

    public Enemy_GroundAndAir_AirGoToTarget airToTarget;
    public Enemy_GroundAndAir_GroundGoToTarget enemy_GroundAndAir_GroundGoToTarget;
    public Enemy_GroundAndAir_RunFarFromPlayers enemy_GroundAndAir_RunFarFromPlayers;
    public Enemy_GroundAndAir_FlyAttack enemy_GroundAndAir_FlyAttack;
    /// <summary>
    /// Created in code rather than serialized, so every instance builds its own fight-general node.
    /// </summary>
    private EnemyGroundFightGeneralState fightGeneral = new EnemyGroundFightGeneralState();

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();
        if (this.controller == null)
        {
            this.controller = base.GetComponent<AI2DController>();
        }

        normalMovState.AddChild(fightGeneral, "FightGeneral");
        fightGeneral.AddChild(keepDistanceFromOthers, "FightKeepDistanceFromOthers");
        if (haveGroundState)
        {
            fightGeneral.AddChild(enemy_GroundAndAir_GroundGoToTarget, "FightGoNearPlayer");
        }
        fightGeneral.AddChild(attack, "Attack");
        fightGeneral.AddChild(enemy_GroundAndAir_FlyAttack, "GroundAir_FlyAttack");
        List<string> myTransitionList = new List<string>() { "RunFromPlayer" };
        if (haveGroundState)
        {
            myTransitionList.Add("AfterAttack");
        }
        // With haveGroundState true the list is ["RunFromPlayer", "AfterAttack"]; with it false,
        // only ["RunFromPlayer"].
        fightGeneral.AddChild(enemy_GroundAndAir_RunFarFromPlayers, myTransitionList);
        myTransitionList = new List<string>() { "GroundAir_AirToTarget" };
        if (!haveGroundState)
        {
            myTransitionList.Add("FightGoNearPlayer");
            myTransitionList.Add("AfterAttack");
        }
        // With haveGroundState false the air chase gets ["GroundAir_AirToTarget",
        // "FightGoNearPlayer", "AfterAttack"], taking over the tags the ground chase would
        // otherwise own.
        fightGeneral.AddChild(airToTarget, myTransitionList);
        return;
    }
    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        InitStateMachine("Spawning", null);
    }
}
