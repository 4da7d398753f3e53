/*
 * A ScriptableObject achievement whose completion flag can only be set true here; the virtual
 * completion check and progression default to false and 0.
 */
using UnityEngine;

public class Achievement : ScriptableObject
{
    public bool isOneShoot;
    public bool NeedProgression;

    bool IsComplete;

    public bool AchievementComplete
    {
        get
        {
            return IsComplete;
        }
    }

    public void SetAchievementComplete()
    {
        IsComplete = true;
    }

    public virtual bool CheckIsCompleted()
    {

        return false;
    }

    public virtual int GetProgression()
    {
        return 0;
    }
}
