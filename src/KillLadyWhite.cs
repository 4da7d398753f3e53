/*
 * Reports completion unconditionally whenever it is checked.
 */
using UnityEngine;

public class KillLadyWhite : Achievement
{
    public override bool CheckIsCompleted()
    {
        return true;
    }
}
