using System;

/// <summary>
/// Fight placement tuning of one enemy size (EnemiesManager.enemySizeCategory). A struct: each
/// enemy gets its own copy and may change it (directionBonus, rangeX).
/// </summary>
[Serializable]
public struct EnemySizeCategory
{
    public EnemySizeType enemySizeType;
    public float rangeX;
    public float randomXMaxChange;
    public float offsetRecalibration;
    public float directionBonus;
    public float distanceWhenStartSlowing;
    public float distanceWhenDestroyed;
    public float offsetFromPlayerInWaitingZone;
    public float offsetFromEachOtherInWaitingZone;
    public bool computeFightZone;
    public bool computeOtherEnemies;
    public float priorityChangeEveryDistance;
    public float currentFightZoneBonus;
    public int maxNumberNearTarget;
    public bool hitOnlyOneInGroup;
    /// <summary>
    /// A player's combo can be interrupted by this enemy while the player's attack index is below
    /// this value.
    /// </summary>
    public int canIterruptPlayerAtCombo;
    public bool goOutOfSpawningOnGroundCheckTrigger;
    public float timeGroundCheckUpdate;
}
