/// <summary>
/// Result of a platform authentication (PlatformLoaderBase.OnAuthFinished).
/// </summary>
public enum ConnectResult
{
    SUCCESS,
    FAILURE_TRY_AGAIN,
    FAILURE_CANCEL,
}
