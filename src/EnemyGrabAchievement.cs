/*
 * Completes when two checks fall within timerValueToUnlock seconds of real time, using a recorded
 * time kept on the instance between calls.
 */
using UnityEngine;

public class EnemyGrabAchievement : Achievement
{

    [SerializeField] private float timerValueToUnlock = 10f;
    float timeFirstCall;
    bool IsSet = false;
    public override bool CheckIsCompleted()
    {
        bool result = false;
        // The first call only records the time and returns false.
        if(IsSet == false)
        {
            timeFirstCall = Time.realtimeSinceStartup;
            Magic.Helpers.MagicDebug.DebugLog(" SetTime   : " + timerValueToUnlock);
            IsSet = true;
        }
        else
        {
            // Measured from the recorded time, which moves only on a miss: with 10 seconds, calls
            // at 100 and 105 pass, while 100 then 115 fails and restarts the window at 115.
            if(Time.realtimeSinceStartup - timeFirstCall <= timerValueToUnlock)
            {
                Magic.Helpers.MagicDebug.DebugLog(" time between two grab   : "+(Time.realtimeSinceStartup - timeFirstCall) + " <= "+timerValueToUnlock);
                result = true;
            }else
            {
                timeFirstCall = Time.realtimeSinceStartup;
                Magic.Helpers.MagicDebug.DebugLog(" SetTime   : " + timeFirstCall);
            }
        }
        return result;

    }

}
