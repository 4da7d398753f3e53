/// <summary>
/// Type of an enemy attack set. EnemyFight.GetAttackSetFromType compares (int)value with the ids of
/// AttackAngleType and EnemyAttackType, so they share this numbering; 5 special and 8 heavy match
/// the player's attack-set indices that Controller2DFightComponent tests.
/// </summary>
public enum EnemyAttackSetType
{
    Melee = 0,
    Melee2 = 1,
    Left = 2,
    UpAir = 3,
    Air = 4,
    SpecialAttack = 5,
    DownAir = 6,
    LateralAir = 7,
    Heavy = 8,
    Right = 9,
    Distance = 10,
    NormalMovement = 11,
    OtherSide = 12,
    Specific = 13,
    OnWayPlatform = 14,
}
