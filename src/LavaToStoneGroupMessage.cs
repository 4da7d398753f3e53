/// <summary>
/// State-machine messages of a LavaToStoneGroup: Treatment starts the stoning.
/// </summary>
public enum LavaToStoneGroupMessage
{
    Treatment,
}
