/// <summary>
/// Enemy attack sets by direction; the values are those of EnemyAttackSetType, as EnemyFight passes
/// (int)value to GetAttackSetFromType.
/// </summary>
public enum AttackAngleType
{
    Melee = (int)EnemyAttackSetType.Melee,
    Melee2 = (int)EnemyAttackSetType.Melee2,
    Air = (int)EnemyAttackSetType.Air,
    UpAir = (int)EnemyAttackSetType.UpAir,
    DownAir = (int)EnemyAttackSetType.DownAir,
    LateralAir = (int)EnemyAttackSetType.LateralAir,
    Left = (int)EnemyAttackSetType.Left,
    Right = (int)EnemyAttackSetType.Right,
    SpecialAttack = (int)EnemyAttackSetType.SpecialAttack,
}
