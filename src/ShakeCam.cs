/*
 * Offsets this object's local position with a curve-driven shake. A Start method sets duration,
 * amplitude, speed and envelope from a preset, picks which axes move, resets the timer and records
 * an optional source point. Update samples the per-axis curves at an offset time and scales them
 * by the envelope and the axis shares. With a source, it also scales them by the distance to the
 * nearest spawned player. It writes the result to localPosition until the timer runs out, or
 * restarts it when the shake is infinite.
 */
using System;
using System.Linq;
using UnityEngine;

public class ShakeCam : MonoBehaviour {

    /// <summary>Amplitude du tremblement sur l'axe des X</summary>
    public AnimationCurve xChange;
    /// <summary>Amplitude du tremblement sur l'axe des Y</summary>
    public AnimationCurve yChange;
    /// <summary>Amplitude du tremblement sur l'axe des Z</summary>
    public AnimationCurve zChange;

    /// <summary>Enveloppe</summary>
    public AnimationCurve envelope;

    /// <summary>Ratio du tremblement en intensité sur l'axe des z</summary>
    public float zRatioIntensity = 0f;
    /// <summary>
    /// Share of the shake given to X and Y, set to 1 minus zRatioIntensity by each preset call and
    /// 0 before the first one.
    /// </summary>
    float xyRatioIntensity;

    /// <summary>
    /// Attenuation reaches zero 30 units from the source.
    /// </summary>
    const float maxDistanceFromSourceInv = 1f / 30f;

    float totalCamShakeDurationInv;
    float startedCamShakeSince;

    bool isShaking;
    Vector3 ? source;
    bool isInfinite;

    Vector3 movementFactor = new Vector3();
    Vector3 randomizeOffsetAnimation;

    float duration;
    float mvtFactor;
    float speed;
    AnimationCurve currentEnvelope;

    static ShakeCam shakeCamInstance;
    public static ShakeCam ShakeCamInstance
    {
        get
        {
            if (!shakeCamInstance)
            {
                shakeCamInstance = FindObjectOfType<ShakeCam>();
            }
            return shakeCamInstance;
        }
        set { shakeCamInstance = value; }
    }
    public bool IsShaking
    {
        get { return isShaking; }
        private set { isShaking = value; }
    }
    void SetShakeCamPreset(ShakeCamPreset shakeCamPreset = ShakeCamPreset.normal, OverridePreset overridePreset = null)
    {
        // With none, duration, amplitude, speed and envelope keep their previous values; before
        // any preset call duration is 0, so Update does nothing.
        if(shakeCamPreset == ShakeCamPreset.none)
        {
            return;
        }

        currentEnvelope = (overridePreset != null) ? overridePreset.envelope : envelope;

        // This clamps the public field itself, so a value above 1 is rewritten to 1 and X and Y
        // get no share.
        zRatioIntensity=Mathf.Min(1,zRatioIntensity);
        xyRatioIntensity = 1f- zRatioIntensity;

        switch(shakeCamPreset)
        {
            case ShakeCamPreset.light:
                duration = (overridePreset == null) ? .5f : overridePreset.duration;
                mvtFactor = 1f;
                speed = .4f;
                break;

            case ShakeCamPreset.normal:
                duration = (overridePreset == null) ? .7f : overridePreset.duration;
                mvtFactor = 3.5f;
                speed = .45f;
                break;

            case ShakeCamPreset.heavy:
                duration = (overridePreset == null) ? .9f : overridePreset.duration;
                mvtFactor = 6;
                speed = .45f;
                break;

            case ShakeCamPreset.ultraHeavy:
                duration = (overridePreset == null) ? 1.2f : overridePreset.duration;
                mvtFactor = 15;
                speed = .6f;
                break;
        }
    }

    public void StartCamShakeType(ShakeCamType type, ShakeCamPreset shakeCamPreset = ShakeCamPreset.normal, Vector3 ? src = null, OverridePreset overridePreset = null)
    {
        switch(type)
        {
            case ShakeCamType.normal:
                StartCamShake(shakeCamPreset,src,overridePreset);
                break;
            case ShakeCamType.onlyX:
                StartCamShakeX(shakeCamPreset, src, overridePreset);
                break;
            case ShakeCamType.onlyY:
                StartCamShakeY(shakeCamPreset, src, overridePreset);
                break;
            case ShakeCamType.infinite:
                StartInfiniteCamShake(shakeCamPreset, src, overridePreset);
                break;
        }
    }

    public void StartCamShake(ShakeCamPreset shakeCamPreset = ShakeCamPreset.normal, Vector3 ? src = null, OverridePreset overridePreset = null)
    {
        SetShakeCamPreset(shakeCamPreset, overridePreset);

        isInfinite = false;
        // For the normal preset, 0.7 seconds gives an inverse of about 1.43, so p reaches 1 after
        // 0.7 seconds of Updates.
        totalCamShakeDurationInv = 1f / duration;
        startedCamShakeSince = 0;
        IsShaking = true;
        movementFactor.Set(mvtFactor, mvtFactor, mvtFactor);
        source = src;

        // A random start between 0 and 100 on each curve makes successive shakes sample different
        // stretches of the curves.
        randomizeOffsetAnimation.Set(UnityEngine.Random.value * 100f, UnityEngine.Random.value * 100f, UnityEngine.Random.value * 100f);
    }

    /// <summary>
    /// Takes the three preset values directly and leaves xyRatioIntensity as the last preset call
    /// set it.
    /// </summary>
    [Obsolete("For Preset testing only")]
    public void StartCamShake(float duration, float mvtFactor, float speed, Vector3 ? src = null, OverridePreset overridePreset = null)
    {
        currentEnvelope = (overridePreset != null) ? overridePreset.envelope : envelope;

        isInfinite = false;
        totalCamShakeDurationInv = 1f / duration;
        startedCamShakeSince = 0;
        IsShaking = true;
        movementFactor.Set(mvtFactor,mvtFactor,mvtFactor);
        this.speed = speed;
        source = src;

        randomizeOffsetAnimation.Set(UnityEngine.Random.value*100f,UnityEngine.Random.value*100f,UnityEngine.Random.value*100f);
    }

    public void StartInfiniteCamShake(ShakeCamPreset shakeCamPreset = ShakeCamPreset.normal,Vector3? src = null, OverridePreset overridePreset = null)
    {
        // The override is not forwarded, so the preset duration and the envelope field apply, and
        // the previous shake's curve offset is reused.
        SetShakeCamPreset(shakeCamPreset);
        isInfinite = true;
        totalCamShakeDurationInv = 1f / duration;
        startedCamShakeSince = 0;
        IsShaking = true;
        movementFactor.Set(mvtFactor,mvtFactor,mvtFactor);
        source = src;
    }

    public void StopCamShake()
    {
        // Zeroing duration makes Update return at once, leaving the last offset in localPosition.
        duration = 0f;
        IsShaking = false;
        totalCamShakeDurationInv = 0f;
    }

    public void StartCamShakeX(ShakeCamPreset shakeCamPreset = ShakeCamPreset.normal, Vector3? src = null, OverridePreset curves = null)
    {
        // As in StartCamShakeY, curves is not forwarded and only one axis gets amplitude.
        SetShakeCamPreset(shakeCamPreset);

        isInfinite = false;
        totalCamShakeDurationInv = 1f / duration;
        startedCamShakeSince = 0;
        IsShaking = true;
        movementFactor.Set(mvtFactor, 0, 0);
        source = src;
    }

    public void StartCamShakeY(ShakeCamPreset shakeCamPreset = ShakeCamPreset.normal, Vector3? src = null, OverridePreset curves = null)
    {
        SetShakeCamPreset(shakeCamPreset);

        isInfinite = false;
        totalCamShakeDurationInv = 1f / duration;
        startedCamShakeSince = 0;
        IsShaking = true;
        movementFactor.Set(0f, mvtFactor, 0f);
        source = src;
    }

    public void Awake()
    {
        shakeCamInstance = this;
    }

    public void Update()
    {
        if(!IsShaking || duration == 0)
        {
            return;
        }

        var calcMovementFactor = movementFactor;
        // Example: a player 15 units from the source scales amplitude by 1 - 15/30 = 0.5; at 30
        // units or more it drops to 0.
        if (source != null && PlayerNetSpawner.SpawnedPlayers.Any())
        {
            // Uses the nearest spawned player; with no spawned players the shake is not
            // attenuated.
            float dist = PlayerNetSpawner.SpawnedPlayers.Min(obj => Vector3.Distance(source.Value, obj.transform.position));
            calcMovementFactor = movementFactor * Mathf.Max(0,(dist*-maxDistanceFromSourceInv+1f));
        }

        startedCamShakeSince += Time.deltaTime;
        float p = startedCamShakeSince * totalCamShakeDurationInv;

        // Since duration times its inverse is 1, evol is elapsed seconds times speed; for normal
        // at 0.35 seconds, p is 0.5 and evol about 0.16.
        float evol = p*speed * duration;
        var evolutedWithOffset = new Vector3(evol + randomizeOffsetAnimation.x, evol + randomizeOffsetAnimation.y, evol + randomizeOffsetAnimation.z);
        Vector3 mpos = Vector3.zero;
        // Each axis is amplitude times its curve at the offset time, times the envelope at
        // progress p, times the X/Y or Z share; the result replaces localPosition rather than
        // adding to it.
        mpos = new Vector3(calcMovementFactor.x * xChange.Evaluate(evolutedWithOffset.x) * currentEnvelope.Evaluate(p) * xyRatioIntensity, calcMovementFactor.y * yChange.Evaluate(evolutedWithOffset.y) * currentEnvelope.Evaluate(p) * xyRatioIntensity, calcMovementFactor.z * zChange.Evaluate(evolutedWithOffset.z) * currentEnvelope.Evaluate(p) * zRatioIntensity);
        // A NaN in any component skips this frame's write and keeps the previous offset.
        if (!Single.IsNaN(mpos.x) && !Single.IsNaN(mpos.y) && !Single.IsNaN(mpos.z))
        {
            transform.localPosition = mpos;
        }

        if (p >= 1)
        {
            // Infinite shakes restart the timer so the envelope replays; others stop and leave the
            // last written offset in place.
            if(isInfinite)
            {
                p = 0;
                startedCamShakeSince = 0f;
            }
            else
            {
                IsShaking = false;
            }
        }
    }

    public enum ShakeCamPreset
    {
        /// <summary>Légère</summary>
        light,
        /// <summary>Moyenne</summary>
        normal,
        /// <summary>Forte</summary>
        heavy,
        /// <summary>Très forte</summary>
        ultraHeavy,
        /// <summary>Aucune</summary>
        none
    }

    public enum ShakeCamType
    {
        normal,
        onlyX,
        onlyY,
        infinite
    }

    /// <summary>
    /// Replaces a preset's duration and envelope, while amplitude and speed still come from the
    /// preset; only the StartCamShake overloads use it.
    /// </summary>
    [Serializable]
    public class OverridePreset
    {
        public float duration;
        public AnimationCurve envelope = new AnimationCurve();
    }
}
