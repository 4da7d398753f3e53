/*
 * Exposes a serialized BearAttackState through StateHolder.GetState.
 */
using UnityEngine;

public class BearAttackStateHolder : StateHolder
{
    public BearAttackState state;

    public override Magic.StateMachine.State GetState()
    {
        return state;
    }
}
