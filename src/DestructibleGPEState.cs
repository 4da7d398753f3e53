/*
 * Base class for the destructible object's states. It finds its owning destructible machine lazily
 * by casting the generic StateMachine. During Init it copies that machine's destructibleGPE, so
 * subclasses can read it directly.
 */
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

public class DestructibleGPEState : State {
    protected DestructibleGPEStatemachine destructibleGPEStatemachine;
    protected DestructibleGPE destructibleGPE;

    protected DestructibleGPEStatemachine DestructibleGPEStatemachine {
        get {
            if (this.destructibleGPEStatemachine == null && StateMachine is DestructibleGPEStatemachine) {
                this.destructibleGPEStatemachine = StateMachine as DestructibleGPEStatemachine;
            }
            return this.destructibleGPEStatemachine;
        }
        set {
            this.destructibleGPEStatemachine = value;
        }
    }

    public override void Init() {
        // The reference is copied only once, so it holds whatever the machine's destructibleGPE
        // was when Init ran.
        this.destructibleGPE = this.DestructibleGPEStatemachine.destructibleGPE;
        base.Init();
    }
}
