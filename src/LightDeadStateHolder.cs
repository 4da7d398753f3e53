/*
 * Exposes a serialized LightDeadState, lists its override death effect as an fx reference, and
 * re-enables the state's disabled colliders whenever this component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;

public class LightDeadStateHolder : StateHolder, IFxReferences
{
    public LightDeadState state;

    public List<string> FxReferences
    {
        get
        {
            return new List<string>() { state.overrideDeathFx };
        }
    }

    public override State GetState()
    {
        return state;
    }

    public void OnDisable()
    {
        for (int i = 0; i < state.toDisable.Length; i++)
        {
            state.toDisable[i].enabled = true;
        }
    }
}
