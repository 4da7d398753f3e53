/*
 * Defines an asset of fog animation curves and a static accessor that loads it by name from
 * Resources on first use and caches it.
 */
using Magic.Helpers;
using UnityEngine;

[SerializeField]
public class FogSettings : ScriptableObject
{
    public AnimationCurve globalAlphaAnimateFromScriptCurve;
    public AnimationCurve globalAlphaAnimateFromHooverCurve;
    public AnimationCurve globalAlphaAnimateFromHooverCurve_BackToNormal;
    public AnimationCurve fogAnimateZFromHooverCurve;
    public AnimationCurve fogAnimateWFromHooverCurve;
}
public static class FogSettingGet {
    private const string FOGSETTING_NAME = "FogSettingsParam";
    

    private static FogSettings fogSettingParam;
    public static FogSettings FogSettingParam {
        get {
            // Unity's null check also triggers a reload when the cached asset has been destroyed.
            if(!fogSettingParam) {
                fogSettingParam = (FogSettings)Resources.Load(FOGSETTING_NAME);

                // When loading fails, the getter logs and returns null, and the next access tries
                // again.
                if(!fogSettingParam) {
                    MagicDebug.DebugLog("Cannot find fogsettingPatam, check file", null);
                }
            }
            return fogSettingParam;
        }
        // Null clears the cache and forces a reload on the next get.
        set { fogSettingParam = value; }
    }
}
