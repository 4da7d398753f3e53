/*
 * Gives static access to the Polyline2DParam asset, loading it by name from Resources on any read
 * while none is cached and logging when none is found.
 */
using UnityEngine;
using Magic.Helpers;
public static class Polyline2DParamAccess
{
    private const  string POLYLINE2DPARAM_NAME = "Polyline2DParam";
    private static Polyline2DParam polyline2Dparam;
    public  static Polyline2DParam Polyline2DParam
    {
        get
        {
            if (!polyline2Dparam)
            {
                polyline2Dparam = (Polyline2DParam)Resources.Load(POLYLINE2DPARAM_NAME);
                if (!polyline2Dparam)
                {
                    MagicDebug.DebugLog("Cannot find Polyline2DParam, check path");
                }
            }
            return polyline2Dparam;
        }
        // Replaces the cache; assigning null makes the next read load the asset again.
        set { polyline2Dparam = value; }
    }
}
