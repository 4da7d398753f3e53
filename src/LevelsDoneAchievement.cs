/*
 * Completes when the current adventure level's levelName equals LevelFinish; a missing adventure
 * behavior or descriptor gives false.
 */
using UnityEngine;

public class LevelsDoneAchievement : Achievement
{
    public string LevelFinish;

    public override bool CheckIsCompleted()
    {
        bool result = false;
        if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior != null &&
            SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor != null &&
            LevelFinish == SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.levelName)
        {
            result = true;
        }
        return result;
    }
}
