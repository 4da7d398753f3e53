/*
 * Builds a flat state machine for a destructible object with six states directly under the root:
 * Initialize, Idle, Touched, Hit, Exploding and Dead. Resetting the machine restarts it in
 * Initialize. When the destructibleGPE link is unassigned, it is filled from a sibling component,
 * both in one-time setup and in Unity's Reset. Reset also points that component back at this
 * machine.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

[Serializable]
public class DestructibleGPEStatemachine : StateMachine {
    public DestructibleGPE destructibleGPE;

    public InitializeDestructibleGPEState initializeDestructibleGPEState = new InitializeDestructibleGPEState();
    public IdleDestructibleGPEState idleDestructibleGPEState = new IdleDestructibleGPEState();
    public TouchedDestructibleGPEState touchedDestructibleGPEState = new TouchedDestructibleGPEState();
    public HitDestructibleGPEState hitDestructibleGPEState = new HitDestructibleGPEState();
    public ExplodingDestructibleGPEState explodingDestructibleGPEState = new ExplodingDestructibleGPEState();
    public DeadDestructibleGPEState deadDestructibleGPEState = new DeadDestructibleGPEState();

    public override void DoItOnlyOnce() {
        // The flag is set before base.DoItOnlyOnce, so it is already in place while the base setup
        // runs.
        this.cheapStateMachine = true;
        base.DoItOnlyOnce();

        if (this.destructibleGPE == null) {
            this.destructibleGPE = GetComponent<DestructibleGPE>();
        }

        // These string names are the ones other states pass to TransitionTo, such as "Idle" and
        // "Hit". Renaming one here means changing those calls too.
        this.rootState.AddChild(this.initializeDestructibleGPEState, "Initialize");
        this.rootState.AddChild(this.idleDestructibleGPEState, "Idle");
        this.rootState.AddChild(this.touchedDestructibleGPEState, "Touched");
        this.rootState.AddChild(this.hitDestructibleGPEState, "Hit");
        this.rootState.AddChild(this.explodingDestructibleGPEState, "Exploding");
        this.rootState.AddChild(this.deadDestructibleGPEState, "Dead");
    }

    public override void ResetStateMachine() {
        base.ResetStateMachine();

        this.InitStateMachine("Initialize", null);
    }

    public override void StartStateMachine() {
        base.StartStateMachine();
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. The back-link is
    /// written only if the component has no machine yet, so an existing link is kept.
    /// </summary>
    public void Reset() {
        if (this.destructibleGPE == null) {
            this.destructibleGPE = GetComponent<DestructibleGPE>();
        }
        if (this.destructibleGPE != null && this.destructibleGPE.Statemachine == null) {
            this.destructibleGPE.Statemachine = this;
        }
    }
}
