/*
 * Lazily loads the FriezeSetting asset named FriezeSettingParam from Resources and caches it for
 * later reads. The setter replaces the cache, and a failed load logs a message and returns null.
 */
using UnityEngine;
using Magic.Helpers;

public static class FriezeSettingGet
{
    private static FriezeSetting friezeSettingParam;
    private const string FRIEZESETTING_NAME = "FriezeSettingParam";

    public static FriezeSetting FriezeSettingParam
    {
        get
        {
            // Unity's bool conversion is false for both null and destroyed objects, so the load is
            // retried while no valid asset is cached.
            if (!friezeSettingParam)
            {
                friezeSettingParam = (FriezeSetting)Resources.Load(FRIEZESETTING_NAME);

                if (!friezeSettingParam)
                {
                    MagicDebug.DebugLog("Cannot find friezeSettingParam, check file");
                }
            }
            return friezeSettingParam;
        }
        set
        {
            friezeSettingParam = value;
        }
    }
}
