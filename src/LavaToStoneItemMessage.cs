/// <summary>
/// State-machine messages of a LavaToStoneItem.
/// </summary>
public enum LavaToStoneItemMessage
{
    hit,
    Stoned,
}
