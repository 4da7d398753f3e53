/// <summary>
/// Frame-rate cap setting: None, Cap60 and Cap30 give vSyncCount 0, 1 and 2 in ScenesLoader.
/// </summary>
public enum FpsCap
{
    None,
    Cap60,
    Cap30,
}
