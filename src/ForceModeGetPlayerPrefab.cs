/// <summary>
/// Where PlayerNetSpawner.GetPlayerTypePrefab takes the prefab from: as usual, forced from the
/// hardware record, or forced from the prefab table.
/// </summary>
public enum ForceModeGetPlayerPrefab
{
    None,
    Hardware,
    Prefab,
}
