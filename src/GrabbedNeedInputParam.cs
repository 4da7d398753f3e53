/// <summary>
/// Parameter of the grabbed state in which a player must give inputs to break free: how many, of
/// which kind, and the damage taken each second meanwhile.
/// </summary>
public struct GrabbedNeedInputParam
{
    public InputNeededType type;
    public int neededInputsCount;
    public float damagePerSecond;
}
