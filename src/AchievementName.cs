/// <summary>
/// Achievement identifiers (AchievementData.achievementName, AchievementList keys).
/// </summary>
public enum AchievementName
{
    /// <summary>
    /// Values run from 0 in declaration order, so AnyPowerUp is 0 and GameEmeraldRank is 24;
    /// inserting or removing a member shifts every later value.
    /// </summary>
    AnyPowerUp,
    AllPowerUp,
    AllScrolls,
    AllCheckpoints,
    AllSkins,
    Combo,
    ControlFreak,
    GrabEnemy,
    KillFriend,
    MaxGlidingDistance,
    PickUp100Coins,
    ThousandCoins,
    PlayerVersusPlayer,
    SpeedRun,
    Undying,
    WallJump,
    SC1Complete,
    TaoistTempleCompleted,
    SkullCanyonCompleted,
    FlammingMountainCompleted,
    UnderworldCompleted,
    GameEnding,
    LevelEmeraldRank,
    WorldEmeraldRank,
    /// <summary>
    /// Appending new members after this one leaves all existing values unchanged.
    /// </summary>
    GameEmeraldRank,
}
