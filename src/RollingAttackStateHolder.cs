/*
 * Exposes a serialized RollingAttackState to the state machine through GetState and forwards its
 * effect names for IFxReferences.
 */
using Magic.StateMachine;

public class RollingAttackStateHolder : StateHolder, IFxReferences
{
    #region Variables (public)
    public RollingAttackState state;
    #endregion Variables (public)

    public System.Collections.Generic.List<string> FxReferences => state.FxReferences;

    #region Functions (public)
    public override Magic.StateMachine.State GetState()
    {
        return state;
    }
    #endregion Functions (public)
}
