/*
 * Completes when the adventure's elapsed time lies strictly between zero and TimeValue seconds.
 */
using UnityEngine;

public class SpeedRunAchievement : Achievement
{
    public float TimeValue = 300f;

    public override bool CheckIsCompleted()
    {
        bool result = false;
        float time = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.GetElapsedTime();
        Magic.Helpers.MagicDebug.DebugLog("Time  : "+time + "time value  : "+TimeValue);
        // An elapsed time of 0 never counts; with the default 300, 299.5 passes and 300 fails.
        if (time > 0 && time < TimeValue)
        {
            result = true;
        }
        return result;
    }

   
}
