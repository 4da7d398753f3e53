/*
 * Builds the state tree for an enemy and starts it in Spawning. Base, Grabbed, Dead and
 * DisableTemporarily hang off the root, and Stun sits under DisableTemporarily. Spawning, thrown,
 * frozen, movement, trigger-wait and fast-run states go under Base, with a controlled-by-FSM state
 * and Attack under NormalMoveState. Every state object is created by a field initializer, so each
 * machine owns its own instances.
 */
using Magic.StateMachine;

public class EnemyFSMStateMachine : StateMachine
{
    public EnemyGroundBaseState baseState = new EnemyGroundBaseState();
    public EnemyGroundGrabbed grabbed = new EnemyGroundGrabbed();
    public EnemyGroundDead dead = new EnemyGroundDead();
    public EnemyDisableTemporarily disableTemporarily = new EnemyDisableTemporarily();
    public EnemyStun stun = new EnemyStun(); 
    public EnemySpawning spawning = new EnemySpawning();
    public EnemyGroundThrown thrown = new EnemyGroundThrown();
    public EnemyFrozen frozen = new EnemyFrozen();
    public EnemyGroundNormalMovement normalMovement = new EnemyGroundNormalMovement();
    public EnemyWaitForTrigger waitForTrigger = new EnemyWaitForTrigger();
    public EnemyGroundFastRunTransition fastRun = new EnemyGroundFastRunTransition();
    public EnemyGroundAttackState attack = new EnemyGroundAttackState();
    public EnemyControlledByFSM controlledByFSM = new EnemyControlledByFSM();

    public override void StartStateMachine()
    {
        base.StartStateMachine();
        rootState.AddChild(baseState, "Base");
        rootState.AddChild(grabbed, "Grabbed");
        rootState.AddChild(dead, "Dead");
        rootState.AddChild(disableTemporarily, "DisableTemporarily");
        disableTemporarily.AddChild(stun, "Stun");
        baseState.AddChild(spawning,"Spawning");            
        baseState.AddChild(thrown, "Thrown");
        baseState.AddChild(frozen,"Frozen");
        baseState.AddChild(normalMovement,"NormalMoveState");
        baseState.AddChild(waitForTrigger,"WaitForTrigger");
        baseState.AddChild(fastRun, "FastRunTransition");
        // One state is registered under two names, so a transition to either "NormalMovement" or
        // "AfterAttack" lands in it.
        normalMovement.AddChild(controlledByFSM, new System.Collections.Generic.List<string>(){"NormalMovement", "AfterAttack"});
        normalMovement.AddChild(attack, "Attack");

        // The tree is complete before InitStateMachine runs, so the initial state "Spawning" is
        // already registered when it is looked up.
        InitStateMachine("Spawning");
    }
}
