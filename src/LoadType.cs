/// <summary>
/// What a scene-load trigger does.
/// </summary>
public enum LoadType
{
    Normal,
    MapSelector,
    PvPMapSelector,
    GoBackMenu,
    MapFromMainMenu,
    PlayAgain,
}
