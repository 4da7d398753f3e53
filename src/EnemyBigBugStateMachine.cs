/*
 * Builds the big bug's state hierarchy once. The root holds base, dead, temporary disable and
 * puppet. Base holds spawning, frozen, normal movement, wait-for-trigger and the fast-run
 * transition. Normal movement holds idle, target lost, go-to-target and the fight wrapper. The
 * fight wrapper holds the fight behavior and both attack states. Resetting restarts the machine in
 * Spawning.
 */
using Magic.StateMachine;
using System.Collections.Generic;
using UnityEngine;

public class EnemyBigBugStateMachine : StateMachine
{
	/// <summary>
	/// Falls back to the AI2DController on the same object when left unassigned.
	/// </summary>
	[HideInInspector]
    public AI2DController controller;
    /// <summary>
    /// Chooses which dead state is registered: deadN when set, dead otherwise.
    /// </summary>
    public bool controllable;
	/// <summary>
	/// Unlike the fields further down, these have no initializer and must be assigned before
	/// DoItOnlyOnce runs.
	/// </summary>
	public EnemyGroundDead dead;
	public EnemyBigBugFightBehavior fightBehavior;
	public EnemyGroundSpawnEnemies spawnEnemies;
	public EnemyGroundAttackState attack;
	public EnemyGroundNearlyDead deadN;
	public EnemySpawning spawning;

    public EnemyBigBugFightGeneralState fightGeneral = new EnemyBigBugFightGeneralState();
	public EnemyBigBugSpecialAttackState specialAttack = new EnemyBigBugSpecialAttackState();
    public EnemyGroundBaseState baseState = new EnemyGroundBaseState();
	public EnemyFrozen enemyFrozen = new EnemyFrozen();
    public EnemyGroundNormalMovement normalMovState = new EnemyGroundNormalMovement();
	public EnemyGroundIdleState Idle = new EnemyGroundIdleState();
	public EnemyGroundGoToTargetState goToTarget = new EnemyGroundGoToTargetState();
	public EnemyGroundTargetLostState targetLost = new EnemyGroundTargetLostState();
	public EnemyDisableTemporarily disableTemporarily = new EnemyDisableTemporarily();
    public EnemyStun stun = new EnemyStun();
	public EnemyWaitForTrigger waitForTrigger = new EnemyWaitForTrigger();
	public EnemyGroundFastRunTransition fastRunTransition = new EnemyGroundFastRunTransition();
	public EnemyState_Puppet puppet = new EnemyState_Puppet();

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();
        if (!controller)
        {
            controller = GetComponent<AI2DController>();
        }
		rootState.AddChild(baseState, StateNames.Base);
		
		if (controllable)
			rootState.AddChild(deadN, StateNames.Dead);
		else
			rootState.AddChild(dead, StateNames.Dead);

		rootState.AddChild(disableTemporarily, StateNames.DisableTemporarily);
		rootState.AddChild(puppet, StateNames.Puppet);
		
		disableTemporarily.AddChild(stun, StateNames.Stun);
		
		baseState.AddChild(spawning, StateNames.Spawning);
		baseState.AddChild(enemyFrozen, StateNames.Frozen);
		baseState.AddChild(normalMovState, StateNames.NormalMoveState);
		baseState.AddChild(waitForTrigger, StateNames.WaitForTrigger);
		baseState.AddChild(fastRunTransition, StateNames.FastRunTransition);
		
		// Idle is registered under NormalMovement, the name the fight behavior transitions to when
		// no players remain.
		normalMovState.AddChild(Idle, StateNames.NormalMovement);
		normalMovState.AddChild(targetLost, StateNames.TargetLost);
		normalMovState.AddChild(goToTarget, StateNames.GoToTarget);
		normalMovState.AddChild(fightGeneral, StateNames.FightGeneral);
		
		// The fight behavior answers to both names, so the special attack's move to AfterAttack
		// lands back in the fight behavior.
		var states = new List<string>
		{
			StateNames.AfterAttack,
			StateNames.FightGoNearPlayer
		};
		fightGeneral.AddChild(fightBehavior, states);
		
		fightGeneral.AddChild(attack, StateNames.Attack);
		fightGeneral.AddChild(specialAttack, StateNames.SpecialAttack);
    }

    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        // After the base reset, the machine starts again from Spawning.
        InitStateMachine(StateNames.Spawning);
    }
}
