/// <summary>
/// One player's input values, one field per InputType: the four axes as floats, every button as a
/// bool. A struct, so InputHandler.data holds values from the start without being created.
/// </summary>
public struct InputData
{
    public float horizontal;
    public float vertical;
    public float dash;
    public float verticalDash;

    public bool jump;
    public bool jumpHold;
    public bool jumpRelease;
    public bool attack;
    public bool heavyAttack;
    public bool heavyAttackHold;
    public bool specialAttack;
    public bool specialAttackHold;
    public bool grab;
    public bool grabHold;
    public bool dashButton;
    public bool controlledAction;
    public bool controlledActionHold;
    public bool powerUp;
    public bool powerUpHold;
    public bool powerUpDoubleInput1;
    public bool powerUpDoubleInput1Hold;
    public bool powerUpDoubleInput2;
    public bool powerUpDoubleInput2Hold;
    public bool changePlayer;
    public bool changePlayerShortPress;
    public bool changePlayerLongPress;
    public bool changePlayerLeft;
    public bool changePlayerLeftShortPress;
    public bool changePlayerLeftLongPress;
    public bool prototypeActionA;
    public bool prototypeActionAHold;
    public bool prototypeActionB;
    public bool prototypeActionBHold;
    public bool select;
    public bool start;
}
