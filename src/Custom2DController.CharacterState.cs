public partial class Custom2DController
{
    /// <summary>
    /// Character states. The attack values are attack-set indices, compared with
    /// Fight.CurrentAnimAttackSetIndex: 5 is the special-attack set and 8 the heavy set that
    /// PlayerFight picks (and EnemyAttackSetType's SpecialAttack and Heavy); the two further special
    /// sets take indices that neither numbering uses.
    /// The others name states by their ToString (as StateNames does).
    /// </summary>
    public enum CharacterState
    {
        SpecialAttack = 5,
        HeavyAttack = 8,
        SpecialAttack2 = 20,
        FireWaveAttackFury = 21,

        Attack = 100,
        AfterAttack,
        LoopAttack,
        Dash,
        Grab,
        GrabIdle,
    }
}
