/*
 * Checks a PlayMaker variable before use: unbound ones pass, bound ones need a non-None, non-null
 * value, and failures log a warning.
 */
using HutongGames.PlayMaker;

using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicPlayMakerUtility
    {
        public static bool IsSafe(this NamedVariable var)
        {
            bool isSafe = !var.UseVariable || (!var.IsNone && var.RawValue != null);
            if (!isSafe)
            {
                MagicDebug.DebugLogWarning("FSM variable not safe: " + var.ToString());
            }
            return isSafe;
        }
    }
}
