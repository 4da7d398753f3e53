/// <summary>
/// Attack-set ids passed as int to EnemyFight.GetAttackSetFromType.
/// </summary>
public static class EnemyAttackType
{
    public const int OnWayPlatform = (int)EnemyAttackSetType.OnWayPlatform;
}
