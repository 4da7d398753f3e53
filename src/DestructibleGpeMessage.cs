/// <summary>
/// State-machine messages of DestructibleGPE.
/// </summary>
public enum DestructibleGpeMessage
{
    Hited,
    Touched,
}
