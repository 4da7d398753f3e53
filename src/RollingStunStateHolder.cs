/*
 * Exposes a serialized RollingStunState to the state machine through GetState.
 */
using Magic.StateMachine;

public class RollingStunStateHolder : StateHolder
{
    #region Variables (public)
    public RollingStunState state;
    #endregion Variables (public)

    #region Functions (public)
    public override Magic.StateMachine.State GetState()
    {
        return state;
    }
    #endregion Functions (public)
}
