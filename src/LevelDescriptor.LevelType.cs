public partial class LevelDescriptor
{
    /// <summary>
    /// Kind of level: an adventure level or a versus arena.
    /// </summary>
    public enum LevelType
    {
        Level,
        PvP,
    }
}
