/// <summary>
/// Bit mask of the kinds of character a filter accepts; int.MaxValue means all, 0 none.
/// </summary>
[System.Flags]
public enum CustomControllerType
{
    Player = 1,
    Controllable = 2,
    Controlled = 4,
}
