/// <summary>
/// Connection error codes; the name is written in the log.
/// </summary>
public enum ConnectionErrors
{
    PhotonConnectFailure,
}
