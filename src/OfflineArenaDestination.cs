/// <summary>
/// Index into PvP_LevelChoose.allMapsButton of the arena entries.
/// </summary>
public enum OfflineArenaDestination
{
    map,
}
