/*
 * Exposes a serialized BomberChargeState and forwards its projectile bundle references through
 * IBundleReferences.
 */
using System.Collections.Generic;
using UnityEngine;

public class BomberChargeStateHolder: StateHolder, IBundleReferences
{
    public BomberChargeState state;

    public List<BundleReference> BundleReferences
    {
        get { return state.BundleReferences; }
    }

    public override Magic.StateMachine.State GetState()
    {
        return state;
    }
}
