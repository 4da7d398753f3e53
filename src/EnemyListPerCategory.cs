/*
 * Groups enemy objects and their EnemyFight components under one EnemySizeType.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyListPerCategory
{
    public EnemySizeType type;
    public List<GameObject> enemyList;
    public List<EnemyFight> fightCompList;
}
