/// <summary>
/// Texture resolution setting, in the order of the texture mip limit (full, half, quarter, eighth).
/// </summary>
public enum TextureQuality
{
    FullRes,
    HalfRes,
    QuarterRes,
    EightRes,
}
