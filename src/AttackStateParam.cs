/// <summary>
/// Transition parameter of the attack states: which attack of which attack set, or a random one.
/// </summary>
public struct AttackStateParam
{
    public int attackIndex;
    public int attackSetIndex;
    public bool randomChoose;
}
