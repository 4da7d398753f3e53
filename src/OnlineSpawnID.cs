/// <summary>
/// Id of an object spawned over the network, sent as instantiationData[0].
/// </summary>
public enum OnlineSpawnID
{
    BigBugProj,
    AirForceProj,
    WolfSpear,
}
