/*
 * Builds a configurable enemy state tree once, in DoItOnlyOnce, after the base setup. Some states
 * are created by field initializers. Others (thrown, dead, deadN, stun, spawning, waitForTrigger,
 * dash) have no initializer here and are used as whatever objects the fields hold. The
 * controllable flag decides which of two objects answers to the tag "Dead". Unlike
 * EnemyFSMStateMachine, no initial state is chosen in this method.
 */
using Magic.StateMachine;
using UnityEngine;

public class EnemyGenericStateMachine : StateMachine
{
    [HideInInspector]
    public AI2DController controller;

    public bool controllable;

    public EnemyGroundThrown thrown;
    public EnemyGroundDead dead;
    public EnemyGroundNearlyDead deadN;
    public EnemyStun stun;
    public State_Hide hide = new State_Hide();
    public EnemySpawning spawning;
    public EnemyWaitForTrigger waitForTrigger;
    public EnemyGround_Dash dash;

    public EnemyGroundBaseState baseState = new EnemyGroundBaseState();
    public EnemyGroundGrabbed grabbed = new EnemyGroundGrabbed();
    public EnemyFrozen enemyFrozen = new EnemyFrozen();
    public EnemyGroundNormalMovement normalMovState = new EnemyGroundNormalMovement();
    public EnemyGroundIdleState Idle = new EnemyGroundIdleState();
    public EnemyGroundGoToTargetState goToTarget = new EnemyGroundGoToTargetState();
    public EnemyGroundTargetLostState targetLost = new EnemyGroundTargetLostState();
    public EnemyDisableTemporarily disableTemporarily = new EnemyDisableTemporarily();
    public EnemyGroundFastRunTransition fastRunTransition = new EnemyGroundFastRunTransition();
    public EnemyGroundFollowAllyState followAlly = new EnemyGroundFollowAllyState();
    public EnemyState_Puppet puppet = new EnemyState_Puppet();

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();
        rootState.AddChild(baseState, "Base");
        rootState.AddChild(grabbed, "Grabbed");
        rootState.AddChild(hide, "Hide");
        rootState.AddChild(puppet, "Puppet");
        // When controllable, transitions tagged "Dead" reach deadN; otherwise they reach dead.
        // Only one of them is registered.
        if (controllable)
        {
            rootState.AddChild(deadN, "Dead");
        }
        else
        {
            rootState.AddChild(dead, "Dead");
        }

        rootState.AddChild(disableTemporarily, "DisableTemporarily");
        // Stun lives under DisableTemporarily, not under Base, so it sits beside the Base branch
        // rather than inside it.
        disableTemporarily.AddChild(stun, "Stun");
        baseState.AddChild(spawning,"Spawning");            
        baseState.AddChild(thrown,"Thrown");
        baseState.AddChild(enemyFrozen,"Frozen");
        baseState.AddChild(normalMovState,"NormalMoveState");
        baseState.AddChild(waitForTrigger,"WaitForTrigger");
        baseState.AddChild(fastRunTransition,"FastRunTransition");
        baseState.AddChild(dash,"Dash");
        baseState.AddChild(followAlly, "FollowAlly");

        // The idle state answers to "NormalMovement", so transitions by that name inside this tree
        // go to Idle.
        normalMovState.AddChild(Idle,"NormalMovement");
        normalMovState.AddChild(targetLost,"TargetLost");
        normalMovState.AddChild(goToTarget,"GoToTarget");


    }
}
