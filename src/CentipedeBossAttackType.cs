/// <summary>
/// Attack of the centipede boss (FightTail).
/// </summary>
public enum CentipedeBossAttackType
{
    NormalAttack,
    GrabPlayer,
    SpawnLittleEnemies,
    SpitPoison,
}
