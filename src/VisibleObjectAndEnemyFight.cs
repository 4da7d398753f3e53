using UnityEngine;

/// <summary>
/// A visible enemy and its fight component, kept together by EnemyVisibility.
/// </summary>
public struct VisibleObjectAndEnemyFight
{
    public GameObject enemy;
    public EnemyFight enemyFight;
}
