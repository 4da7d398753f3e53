/// <summary>
/// Kind of loop attack of EnemyGroundStateMachine.
/// </summary>
public enum LoopAttackType
{
    normal,
    laser,
}
