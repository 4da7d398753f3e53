/*
 * Groups an array of fight zones under one EnemySizeType.
 */
using UnityEngine;

public class FightZonePerCategory
{
    public EnemySizeType type;
    public FightZone[] fightZones;
}
