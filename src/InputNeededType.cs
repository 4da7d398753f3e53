/// <summary>
/// Kind of input a grabbed player must give to break free.
/// </summary>
public enum InputNeededType
{
    Button,
    Stick,
    MoveStick,
}
