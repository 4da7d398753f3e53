/*
 * Builds the flying enemy's state tree once and restarts it at "Spawning". The internal states are
 * created here. The attack, fight, dead, stun and thrown states are set in the inspector. Tags
 * passed to AddChild are the names other states use in TransitionTo. The tag "NormalMovement"
 * points to the idle state, while the movement parent is "NormalMoveState". behaviorType chooses
 * between the bug and humanoid routines of the fight state.
 */
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;

public enum FlyingBehaviorType
{
    bug,
    humanoid
}

public class EnemyFlyingStateMachine : StateMachine
{
    private readonly EnemyFlyingBaseState baseStateF = new EnemyFlyingBaseState();
    private readonly EnemyFlyingNormalMovement normalMovStateF = new EnemyFlyingNormalMovement();
    private readonly EnemyFlyingIdleState IdleF = new EnemyFlyingIdleState();
    private readonly EnemyFlyingGoToTargetState goToTargetF = new EnemyFlyingGoToTargetState();
    private readonly EnemyFlyingTargetLostState targetLostF = new EnemyFlyingTargetLostState();
    private readonly EnemyFlyingFightGeneralState fightGeneralF = new EnemyFlyingFightGeneralState();
    private readonly EnemyFlyingSpawning spawningFly = new EnemyFlyingSpawning();

    private readonly EnemyGroundGrabbed grabbed = new EnemyGroundGrabbed();
    private readonly EnemyDisableTemporarily disableTemporarily = new EnemyDisableTemporarily();

    [Header("Behavior")] 
    public FlyingBehaviorType behaviorType;
    
    [Header("States")] 
    public EnemyFlyingAttackState specialAttack;
    public EnemyFlyingFightGoNearTarget goNearPlayer;
    public EnemyFlyingLoopAttackState loopAttack;
    public EnemyGroundAttackState normalAttack;
    public EnemyGroundDead dead;
    public EnemyStun stun;
    public EnemyGroundThrown thrown;

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();
        // Falls back to the AI2DController on the same GameObject when none was assigned.
        if (controller == null)
        {
            controller = GetComponent<AI2DController>();
        }

        rootState.AddChild(baseStateF, "Base");
        rootState.AddChild(grabbed, "Grabbed");
        rootState.AddChild(dead, "Dead");
        rootState.AddChild(disableTemporarily, "DisableTemporarily");
        
        // Stun sits under the temporary-disable state, not under the fight states.
        disableTemporarily.AddChild(stun, "Stun");
        
        baseStateF.AddChild(normalMovStateF,"NormalMoveState");
        baseStateF.AddChild(spawningFly, "Spawning");
        baseStateF.AddChild(thrown, "Thrown");

        normalMovStateF.AddChild(fightGeneralF, "FightGeneral");
        normalMovStateF.AddChild(IdleF, "NormalMovement");
        normalMovStateF.AddChild(targetLostF, "TargetLost");
        normalMovStateF.AddChild(goToTargetF, "GoToTarget");

        // One state answers to two tags, so moving to "AfterAttack" after an attack and moving to
        // "FightGoNearPlayer" from the chase lead to the same approach behaviour.
        fightGeneralF.AddChild(goNearPlayer, new System.Collections.Generic.List<string>() { "AfterAttack", "FightGoNearPlayer" });
        fightGeneralF.AddChild(loopAttack, "LoopAttack");
        fightGeneralF.AddChild(specialAttack, "Attack");
        fightGeneralF.AddChild(normalAttack, "NormalAttack");
    }

    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        // Every reset starts again in the spawning glide.
        InitStateMachine("Spawning");
    }
}
