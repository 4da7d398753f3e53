/// <summary>
/// State of a save-file access.
/// </summary>
public enum AccessStatus
{
    Processing,
    Done,
    Failed,
}
