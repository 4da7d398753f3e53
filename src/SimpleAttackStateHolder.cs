/*
 * Exposes a serialized SimpleAttackState to the state machine through GetState.
 */
using Magic.StateMachine;

public class SimpleAttackStateHolder : StateHolder
{
    #region Variables (public)

    public SimpleAttackState state;

    #endregion Variables (public)

    #region Functions (public)

    public override State GetState()
    {
        return state;
    }

    #endregion Functions (public)
}
