/*
 * Defines the state machine for a player-controlled ground enemy. ControlledStateMachine holds the
 * player controller and a GodMode state. DoItOnlyOnce builds the tree: it puts the Base state
 * under root, removes the root's Grabbed (if present) and Dead states, and adds WaitForControl,
 * WaitForTrigger and GodMode at root. All controlled action states are nested under Base, so
 * Base's per-step logic runs alongside each of them. ResetStateMachine restarts in
 * TransitionControlled. Photon serialization sends loop-attack aiming data only while that attack
 * is active and aiming.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;

/// <summary>
/// A specific state machine for enemies when player are controlling them
/// </summary>
public class ControlledStateMachine : EnemyGenericStateMachine
{
    /// <summary>
    /// Cache for the player controller
    /// </summary>
    [HideInInspector]
    public PlayerControllerCustom playerController;
    /// <summary>
    /// One GodMode instance per machine, added at root in DoItOnlyOnce.
    /// </summary>
    protected PlayerState_GodMode godMode = new PlayerState_GodMode();
}

/// <summary>
/// A specific state machine for enemies when player are controlling them
/// </summary>
public class EnemyGroundControlledStateMachine : ControlledStateMachine, IPunObservable
{
    public EnemyGroundControlledBaseState baseStateC;
    public EnemyGroundControlledNormalMovement normalMovStateC = new EnemyGroundControlledNormalMovement();
    private EnemyGroundControlledTransition transition = new EnemyGroundControlledTransition();
    public EnemyGroundControlledWaitControl waitControl;
    public EnemyGroundAttackState attack;
    public EnemyGroundLoopAttackState loopAttack;
    public EnemyGroundDefend defend;
    public EnemyGroundControlled_Howl howl;

    public override void DoItOnlyOnce()
    {
        base.DoItOnlyOnce();
        if (!controller)
        {
            controller = GetComponent<AI2DController>();
        }
        rootState.AddChildAndClear(baseStateC, "Base");
        State grabbedState = rootState.GetState("Grabbed");
        if (grabbedState != null)
            grabbedState.RemoveState();
        rootState.GetState("Dead").RemoveState();
        List<string> tags = new List<string>();
        tags.Add("WaitForControl");
        tags.Add("Dead");
        // WaitForControl answers to both tags, so a transition to Dead lands in it.
        rootState.AddChild(waitControl, tags);
        rootState.AddChild(waitForTrigger, "WaitForTrigger");
        rootState.AddChild(godMode, "GodMode");
        baseStateC.AddChild(transition, "TransitionControlled");
        tags = new List<string>();
        tags.Add("NormalMovement");
        tags.Add("AfterAttack");
        baseStateC.AddChild(normalMovStateC, tags);
        baseStateC.AddChild(attack, "Attack");
        baseStateC.AddChild(defend, "Defend");
        baseStateC.AddChild(dash, "Dash");
        baseStateC.AddChild(thrown, "Thrown");
        // Grabbed is re-added under Base, where the base state's IsStateActive("Grabbed") and
        // CanExitState checks see it.
        baseStateC.AddChild(grabbed, "Grabbed");
        baseStateC.AddChild(loopAttack, "LoopAttack");
        baseStateC.AddChild(howl, "Howl");
        baseStateC.AddChild(stun, "Stun");
        baseStateC.AddChild(fastRunTransition, "FastRunTransition");
    }

    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        // TransitionControlled is a child of Base, so a reset enters Base and then the short
        // transition state.
        InitStateMachine("TransitionControlled");
    }
    [PunRPC]
    public override void PreHitRPC(double hitTime, int[] hitControllersID)
    {
        Magic.Helpers.MagicDebug.DebugLogError("you need to implement an OnReceivePreHit(double hitTime) to the EnemyGroundAttackState ");
    }
    [PunRPC]
    public override void PreHitReplyRPC(float hitLag, int[] hitControllersID)
    {
        Magic.Helpers.MagicDebug.DebugLogError("you need to implement an OnReceivePreHitReply(double hitTime) to the EnemyGroundAttackState ");
    }
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Aiming data is written only while the loop attack is active with aiming behaviour.
        if (loopAttack.isActive && loopAttack.aimingBehavior)
        {
            loopAttack.OnlineSyncAimingUI(stream);
        }
    }
}
