/*
 * Each enable starts a coroutine on the GlobalGameplayManager singleton that zeroes the fog mask,
 * then eases the global fog alpha from its current shader value to fogAlphaGlobal over duration
 * seconds along a shared curve. The static handle keeps only one such animation running across all
 * instances.
 */
using System.Collections;
using UnityEngine;

public class AnimateFogMaskDuringTime : MonoBehaviour
{
    public float duration = 3f;
    public float fogAlphaGlobal = 1f;
    public static Coroutine animateFog;

    private const string fogMaskGlobalName = "FogMask";
    private const string fogAlphaGlobalName = "FogAlphaGlobal";

    public void OnEnable()
    {
        if(animateFog != null)
        {
            SingletonMagic<GlobalGameplayManager>.singleton.StopCoroutine(animateFog);
            animateFog = null;
        }

        animateFog = SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(SetFogValue());
    }
    
    private IEnumerator SetFogValue()
    {
        FogHoover.SetGlobalVector(fogMaskGlobalName, Vector4.zero);
        var initialFogAlpha = Shader.GetGlobalFloat(fogAlphaGlobalName);
        float time = 0;

        while (time < duration)
        {
            time += Time.deltaTime;
            FogHoover.SetGlobalFloat(fogAlphaGlobalName, Mathf.Lerp(initialFogAlpha, fogAlphaGlobal, FogSettingGet.FogSettingParam.globalAlphaAnimateFromScriptCurve.Evaluate(time/duration)));
            yield return null;
        }

        // Sets the exact target, since the last loop step evaluates the curve at or past 1 and may
        // not land on it.
        FogHoover.SetGlobalFloat(fogAlphaGlobalName, fogAlphaGlobal);
        animateFog = null;
    }
}
