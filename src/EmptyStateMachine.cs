/*
 * A state machine whose reset re-initializes it at the state named by firstState, after the base
 * reset.
 */
using UnityEngine;
using Magic.StateMachine;

public class EmptyStateMachine : StateMachine
{
    public CustomBehavior controller;

    [VelveTec.StateName]
    public string firstState;

    public override void ResetStateMachine()
    {
        base.ResetStateMachine();
        InitStateMachine(firstState);
    }
}
