/// <summary>
/// Photon RaiseEvent codes of CustomNetworkManager: byte-sized, from 1, below Photon's reserved 200
/// and clear of the code 18 that PrefabPool raises.
/// </summary>
public enum NetworkGameEventsCode : byte
{
    StartMatch = 1,
    SendMatchmakingTimer,
    NoValidGameMode,
    ReloadCurrentMap,
    ReturnTo3MapChoice,
    SendPlayers,
    InitSpawnPlayer,
    SpawnPlayer,
    UnspawnPlayer,
    SpawnBeam,
    InstantiateOnNetwork,
}
