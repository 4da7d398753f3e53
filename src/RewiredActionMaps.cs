/// <summary>
/// The action ids under the names InputHandler reads them by; the same ids as RewiredActions.
/// </summary>
public static class RewiredActionMaps
{
    /// <summary>
    /// Each constant copies an id from RewiredActions (horizontal reads 0, vertical 1), so the two
    /// tables cannot drift apart, and being const each can stand in switch cases and attribute
    /// arguments.
    /// </summary>
    public const int horizontal = RewiredActions.horizontal;
    public const int vertical = RewiredActions.vertical;
    public const int menuVertical = RewiredActions.menuVertical;
    public const int attack = RewiredActions.attack;
    public const int heavyAttack = RewiredActions.heavyAttack;
    public const int specialAttack = RewiredActions.specialAttack;
    public const int grab = RewiredActions.grab;
    public const int jump = RewiredActions.jump;
    public const int dash = RewiredActions.dash;
    public const int verticalDash = RewiredActions.verticalDash;
    public const int dashButton = RewiredActions.dashButton;
    public const int controlledAction = RewiredActions.controlledAction;
    /// <summary>
    /// The power-up entries are spelled with capitals here, and PowerUp_Double_1 and
    /// PowerUp_Double_2 take the ids of powerUpDoubleInput1 and powerUpDoubleInput2 (9 and 10).
    /// </summary>
    public const int PowerUp = RewiredActions.powerUp;
    public const int PowerUp_Double_1 = RewiredActions.powerUpDoubleInput1;
    public const int PowerUp_Double_2 = RewiredActions.powerUpDoubleInput2;
    public const int changePlayer = RewiredActions.changePlayer;
    public const int changePlayerLeft = RewiredActions.changePlayerLeft;
    public const int prototypeActionA = RewiredActions.prototypeActionA;
    public const int prototypeActionB = RewiredActions.prototypeActionB;
    /// <summary>
    /// menuSelect and menuBack take the ids of the actions named select (16) and start (17), not
    /// menuValidate (32) or menuCancel (33).
    /// </summary>
    public const int menuSelect = RewiredActions.select;
    public const int menuBack = RewiredActions.start;
}
