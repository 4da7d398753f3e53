/*
 * Exposes a serialized ShootThenTeleportState to the state machine through GetState and forwards
 * its effect names for IFxReferences.
 */
using Magic.StateMachine;
using System.Collections.Generic;

public class ShootThenTeleportStateHolder : StateHolder, IFxReferences
{
    #region Variables (public)
    public ShootThenTeleportState state;
    #endregion Variables (public)

    #region IFxReferences

    public List<string> FxReferences => state.FxReferences;

    #endregion IFxReferences

    #region Functions (public)

    public override Magic.StateMachine.State GetState()
    {
        return state;
    }

    #endregion Functions (public)
}
