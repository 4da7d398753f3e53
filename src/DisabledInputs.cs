/// <summary>
/// The level at which each input is blocked, one field per InputType. A new value has every input
/// at DisabledType.none, which InputHandler.ResetAllDisabledInput relies on.
/// </summary>
public struct DisabledInputs
{
    /// <summary>
    /// Each field keeps its own level apart from the others, so blocking horizontal leaves vertical
    /// and every other input as they were. By the DisabledType rule, horizontal at high (2) counts
    /// as disabled for a query at low (1), but not for one at high.
    /// </summary>
    public DisabledType horizontal;
    public DisabledType vertical;
    public DisabledType dash;
    public DisabledType verticalDash;
    public DisabledType jump;
    /// <summary>
    /// jumpHold and jumpRelease are separate fields, so blocking jump leaves holding or releasing
    /// it open. Each Hold field below stands apart from its press field in the same way.
    /// </summary>
    public DisabledType jumpHold;
    public DisabledType jumpRelease;
    public DisabledType attack;
    public DisabledType heavyAttack;
    public DisabledType heavyAttackHold;
    public DisabledType specialAttack;
    public DisabledType specialAttackHold;
    public DisabledType grab;
    public DisabledType grabHold;
    public DisabledType dashButton;
    public DisabledType controlledAction;
    public DisabledType controlledActionHold;
    public DisabledType powerUp;
    public DisabledType powerUpHold;
    public DisabledType powerUpDoubleInput1;
    public DisabledType powerUpDoubleInput1Hold;
    public DisabledType powerUpDoubleInput2;
    public DisabledType powerUpDoubleInput2Hold;
    public DisabledType changePlayer;
    /// <summary>
    /// The short and long presses of changePlayer each take a level of their own, apart from
    /// changePlayer itself.
    /// </summary>
    public DisabledType changePlayerShortPress;
    public DisabledType changePlayerLongPress;
    public DisabledType changePlayerLeft;
    public DisabledType changePlayerLeftShortPress;
    public DisabledType changePlayerLeftLongPress;
    public DisabledType prototypeActionA;
    public DisabledType prototypeActionAHold;
    public DisabledType prototypeActionB;
    public DisabledType prototypeActionBHold;
    public DisabledType select;
    public DisabledType start;
}
