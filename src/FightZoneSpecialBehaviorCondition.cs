/*
 * Special-behavior condition that delegates to VisibilityUtility, passing X and Y reaches built
 * from the size category, the controller's fight values and the bonus ranges, checked against the
 * spawned players.
 */
using UnityEngine;

public class FightZoneSpecialBehaviorCondition : SpecialBehaviorCondition
{
    [Tooltip("This will be added to the fightZoneRange to know if controller can do the behavior"), Magic.Helpers.CustomToolTip("Will Only go in special behavior if controller is in fightZone Range of a player")]
    public float BonusRangeX;

    [Tooltip("This will be added to the fightZoneRange to know if controller can do the behavior")]
    public float BonusRangeY;

    /// <summary>
    /// X reach sums rangeX, BonusRangeX, randomXMaxChange and offsetRecalibration, e.g. 3 + 1 + 0.5
    /// + 0.2 = 4.7. Y reach starts from the controller's maxYRange instead of a size value.
    /// </summary>
    public override bool IsConditionRespected(AI2DController controller, EnemySizeCategory sizeCategory, float deltaTime)
    {
        return VisibilityUtility.IsClosestPlayerCloseEnoughToAttack(controller, sizeCategory.rangeX + BonusRangeX + sizeCategory.randomXMaxChange + sizeCategory.offsetRecalibration, controller.FightE.maxYRange + BonusRangeY + sizeCategory.offsetRecalibration, true, PlayerNetSpawner.SpawnedPlayers);
    }
}
