/// <summary>
/// Variant of a playable character. Normal and Child are the real variants (the value is taken
/// modulo the number of prefabs in PlayerSubtypeRule); Both and None are load filters of
/// ScenesLoader.
/// </summary>
public enum PlayerSubType
{
    Normal,
    Child,
    Monkey,
    Both,
    None,
}
