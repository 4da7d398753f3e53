/// <summary>
/// Status shown to platform friends (PlatformLoaderBase.RichPresenceToDisplay).
/// </summary>
public enum RichPresence
{
    Adventure,
    PVP,
}
