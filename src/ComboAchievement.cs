/*
 * Reports completion unconditionally whenever it is checked.
 */
using UnityEngine;

public class ComboAchievement : Achievement
{
    public int ComboValue;

    public override bool CheckIsCompleted()
    {
        return true;
    }
}
