/// <summary>
/// One bit per playable character: Custom2DController.GetPlayerPrefabType returns
/// 2^UniquePlayerPrefabID, and PlayerNetSpawner.PlayerTypeToIndex maps Monkey, Chifu, Kihong,
/// SandMonk, DragonGirl to 0..4.
/// </summary>
[System.Flags]
public enum PlayerPrefabType
{
    Monkey = 1,
    Chifu = 2,
    Kihong = 4,
    SandMonk = 8,
    DragonGirl = 16,
}
