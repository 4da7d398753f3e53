/// <summary>
/// Online game modes: index into CustomNetworkManager.onlineGameModes and bit position in the room-
/// settings mask, so the values run 0..n-1.
/// </summary>
public enum OnlineGameModes
{
    ArenaFFA,
}
