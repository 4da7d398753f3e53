using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

/// <summary>
/// An abstract class for releasing FX prefabs when their emitters and animators are over.
/// </summary>
[System.Serializable]
public abstract class FXOptionReleaseBase : CharacterFXOption
{
    public bool WaitForParticleSystems = true;
    public bool WaitForAnimators = true;

    private readonly List<ParticleSystem> emitters = new List<ParticleSystem>();
    private readonly List<Animator> animators = new List<Animator>();

    #region Abstract Methods

    /// <summary>
    /// When all the animators have stopped playing and when all the emitters are over this method
    /// gets fired.
    /// </summary>
    protected abstract void AllFinished();

    #endregion Abstract Methods

    #region Event Methods

    /// <summary>
    /// This method gets fired when the FX are displayed on the character.
    /// </summary>
    public override void OnActivation(CustomBehavior cntrlr)
    {
        base.OnActivation(cntrlr);
        // If the GameObject is active, start the coroutine that waits for this GO to be disabled.
        if (FX.gameObject.GetActive() && FX.enabled)
        {
            FX.StartCoroutine(WaitAndDeactivate());
        }
    }

    #endregion Event Methods

    #region Private Methods

    /// <summary>
    /// Waits for the got obejct to be deactivated.
    /// </summary>
    private IEnumerator WaitAndDeactivate()
    {
        // Waits one frame so the children of a freshly spawned prefab exist and are set up before
        // they are collected.
        yield return null;
        // Gets all emitters which are not looped.
        if (WaitForParticleSystems && emitters.Count == 0)
        {
            // Collected only once and kept across pool reuse; looping emitters are left out
            // because they never finish.
            emitters.AddRange(
                FX.GetComponentsInChildren<ParticleSystem>().Where(emitter => !emitter.main.loop));
        }

        if (WaitForAnimators && animators.Count == 0)
        {
            animators.AddRange(FX.GetComponentsInChildren<Animator>());
        }

        // Wait for the emitters to be over.
        if (WaitForParticleSystems && emitters.Count > 0)
        {
            // One wait covering the longest emitter; every emitter is assumed to start at
            // activation.
            yield return new WaitForSeconds(GetEmittersMaxLifetime());
        }

        // Returns false at once when WaitForAnimators is off or no animator is found, so this loop
        // is skipped.
        while (AreAnimatorsPlaying())
        {
            yield return null;
        }

        AllFinished();
    }

    /// <summary>
    /// Check if at least one animator is still playing.
    /// </summary>
    private bool AreAnimatorsPlaying()
    {
        // Only layer 0 is checked; an animator that is disabled or not yet initialized counts as
        // finished.
        return WaitForAnimators && animators.AnyCustom(animator =>
            animator.isActiveAndEnabled && animator.isInitialized &&
            animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);
    }

    /// <summary>
    /// Gets the approximate lifetime of the last emitter going to be over.
    /// </summary>
    private float GetEmittersMaxLifetime()
    {
        // Stays at float.MinValue only for an empty list, which the caller never passes here.
        var maxLifetime = float.MinValue;

        for (var i = 0; i < emitters.Count; i++)
        {
            // Only count non-looping emitters.
            if (!emitters[i].main.loop)
            {
                // Get the emitter lifetime.
                var lifetime = GetEmitterLifetime(emitters[i]);
                if (lifetime > maxLifetime)
                {
                    maxLifetime = lifetime;
                }
            }
        }

        return maxLifetime;
    }

    /// <summary>
    /// Gets the emitter aprroximate lifetime.
    /// </summary>
    private float GetEmitterLifetime(ParticleSystem emitter)
    {
        // Duration plus the largest start delay plus the longest particle life; for example 2 +
        // 0.5 + 1.5 = 4 seconds.
        var lifetime = emitter.main.duration;
        var delay = GetMaxValue(emitter.main.startDelay);
        var startLifetime = GetMaxValue(emitter.main.startLifetime);

        return lifetime + delay + startLifetime;
    }

    /// <summary>
    /// Gets the maximum value inside a ParticleSystem MinMaxCurve
    /// </summary>
    private float GetMaxValue(ParticleSystem.MinMaxCurve curve)
    {
        switch (curve.mode)
        {
            case ParticleSystemCurveMode.Constant:
                return curve.constant;
            case ParticleSystemCurveMode.Curve:
                // The highest key value only; the curve multiplier is not applied, so the result
                // is approximate.
                return curve.curve.keys.Max(key => key.value);
            case ParticleSystemCurveMode.TwoConstants:
                return curve.constantMax;
            case ParticleSystemCurveMode.TwoCurves:
                return curve.curveMax.keys.Max(key => key.value);
            default:
                // Any other curve mode adds nothing to the estimate.
                return 0;
        }
    }

    #endregion Private Methods
}
