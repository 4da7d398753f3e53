/*
 * Completes when nearly every checkpoint of the current adventure level is activated, checked only
 * once the level's scenes are loaded.
 */
using UnityEngine;

public class AllLevelCheckpointAchievement : Achievement
{
    public override bool CheckIsCompleted()
    {
        if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor == null)
        {
            return false;
        }
        if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor != null && ScenesLoader.GetIsLoaded())
        {

            int numberOfCheckPoints = GlobalParam.CheckPointsList.GetCheckPointsPerScene(SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.name).Count;
            // Needs at least one checkpoint and one activation and allows one short: with 5
            // checkpoints, 4 activations pass; with 1 checkpoint, 1 activation is needed.
            if (numberOfCheckPoints > 0 && SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetCheckpointActivateValue > 0 && SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetCheckpointActivateValue >= numberOfCheckPoints - 1)
            {
                return true;
            }

        }
        return false;
    }
}
