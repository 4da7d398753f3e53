/// <summary>
/// How RespawnPath picks the respawn point.
/// </summary>
public enum RespawnMode
{
    Target,
    Triggers,
    PreviousOne,
}
