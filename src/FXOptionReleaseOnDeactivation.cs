/// <summary>
/// An FX option which releases the prefab FX when is disabled.
/// </summary>
[System.Serializable]
public class FXOptionReleaseOnDeactivation : FXOptionReleaseBase
{
    private bool deactivated;
    private bool emittersAndAnimatorsOver;

    /// <summary>
    /// Fired when the FX are hidden from the character on remote GO.
    /// </summary>
    public override void OnDeactivation()
    {
        base.OnDeactivation();
        deactivated = true;
        CheckAllConditions();
    }

    protected override void AllFinished()
    {
        emittersAndAnimatorsOver = true;
        CheckAllConditions();
    }

    /// <summary>
    /// Release needs both the deactivation and the end of all emitters and animators, in either
    /// order; both flags are cleared first so the pooled object starts its next use fresh.
    /// </summary>
    private void CheckAllConditions()
    {
        if (deactivated && emittersAndAnimatorsOver)
        {
            deactivated = false;
            emittersAndAnimatorsOver = false;
            PrefabPool.Release(FX.gameObject, false);
        }
    }
}
