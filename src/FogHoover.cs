/*
 * Clears the fog around this object for a while each time the linked Holdable is used, by
 * animating the global shader values FogAlphaGlobal and FogMask. OnEnable and OnDisable add and
 * remove Trigger on the holdable's OnUseHoldable. Trigger restarts the SetFogValue coroutine,
 * which fades the fog out over durationIn, fires a sound event, and then brings the fog back over
 * durationOut.
 */
using System;
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class FogHoover : MonoBehaviour
{
    [Header("Links")]
    public Holdable holdable;

    public Wind wind;

    [Header("Sounds")]
    public string toPlayWhenFogBack;

    private const string fogMaskGlobalName = "FogMask";

    private const string fogAlphaGlobalName = "FogAlphaGlobal";

    /// <summary>
    /// Handle of the running fade, kept so that a new use can stop it; it is cleared when the fade
    /// finishes.
    /// </summary>
    private Coroutine triggerR;

    [Header("Values")]
    public float durationIn = 2f;

    public float durationOut = 2f;

    private void OnEnable()
    {
        if (holdable)
        {
            Holdable target = holdable;
            target.OnUseHoldable = (Action)Delegate.Combine(target.OnUseHoldable, new Action(Trigger));
        }
    }

    private void Update()
    {
        // Turns the wind and its collider back on every frame while a wind is linked.
        if (wind)
        {
            wind.enabled = true;
            if (wind.myCol)
            {
                wind.myCol.enabled = true;
            }
        }
    }

    private void Trigger()
    {
        if (triggerR != null)
        {
            // The coroutine runs on the GlobalGameplayManager singleton, so it keeps going if this
            // component is disabled; a new use stops the old one.
            SingletonMagic<GlobalGameplayManager>.singleton.StopCoroutine(triggerR);
            triggerR = null;
        }
        triggerR = SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(SetFogValue());
    }

    public static void SetGlobalFloat(string name, float value)
    {
        Shader.SetGlobalFloat(name, value);
    }

    public static void SetGlobalVector(string name, Vector4 value)
    {
        Shader.SetGlobalVector(name, value);
    }

    private IEnumerator SetFogValue()
    {
        Vector4 fogMask = default(Vector4);
        float time = 0f;
        // The starting values are read back from the shader, so a restarted fade carries on from
        // wherever the previous one left the fog.
        float initialFogAlpha = Shader.GetGlobalFloat("FogAlphaGlobal");
        Vector4 initialFogMask = Shader.GetGlobalVector("FogMask");
        while (time < durationIn)
        {
            // Time advances only while timeScale is above zero, so the in phase holds during a
            // pause; the out phase has no such check.
            if (Time.timeScale > 0f)
            {
                time += Time.deltaTime;
                float fogAlpha = Mathf.Lerp(initialFogAlpha, 0f, FogSettingGet.FogSettingParam.globalAlphaAnimateFromHooverCurve.Evaluate(time / durationIn));
                SetGlobalFloat("FogAlphaGlobal", fogAlpha);
                fogMask.x = base.transform.position.x;
                fogMask.y = base.transform.position.y;
                fogMask.z = Mathf.Lerp(initialFogMask.z, 1f, FogSettingGet.FogSettingParam.fogAnimateZFromHooverCurve.Evaluate(time / durationIn));
                fogMask.w = FogSettingGet.FogSettingParam.fogAnimateWFromHooverCurve.Evaluate(time / durationIn);
                SetGlobalVector("FogMask", fogMask);
            }
            yield return null;
        }
        time = 0f;
        // Alpha is read again because the in phase changed it, and z and w restart from the last
        // values written to the mask.
        initialFogAlpha = Shader.GetGlobalFloat("FogAlphaGlobal");
        float initialW = 0f;
        float initialZ = fogMask.z;
        initialW = fogMask.w;
        if (toPlayWhenFogBack != string.Empty)
        {
            MasterAudio.FireCustomEvent(toPlayWhenFogBack, base.gameObject, "Fog Hoover Fog Get Back");
        }
        while (time < durationOut)
        {
            time += Time.deltaTime;
            float fogAlpha = Mathf.Lerp(initialFogAlpha, 1f, FogSettingGet.FogSettingParam.globalAlphaAnimateFromHooverCurve_BackToNormal.Evaluate(time / durationOut));
            SetGlobalFloat("FogAlphaGlobal", fogAlpha);
            fogMask.x = base.transform.position.x;
            fogMask.y = base.transform.position.y;
            // z and w fall linearly to zero: with durationOut 2, at time 1 z is half of its
            // starting value.
            fogMask.z = Mathf.Lerp(initialZ, 0f, time / durationOut);
            fogMask.w = Mathf.Lerp(initialW, 0f, time / durationOut);
            SetGlobalVector("FogMask", fogMask);
            yield return null;
        }
        // Leaves the fog fully back, with no mask and alpha at 1.
        SetGlobalVector("FogMask", Vector4.zero);
        SetGlobalFloat("FogAlphaGlobal", 1f);
        triggerR = null;
        yield break;
    }

    private void OnDisable()
    {
        if (holdable)
        {
            Holdable target = holdable;
            target.OnUseHoldable = (Action)Delegate.Remove(target.OnUseHoldable, new Action(Trigger));
        }
    }
}
