/// <summary>
/// Console output resolution.
/// </summary>
public enum ResolutionMode
{
    r1280x720,
    r1600x900,
    r1920x1080,
}
