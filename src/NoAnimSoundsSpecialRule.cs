/*
 * A special rule that mutes sounds by category. OnApplyRule stores a category taken from the first
 * float parameter in a static field, CanPlaySound tests a behaviour against that field, and
 * OnDisableRule sets it back to None.
 */
using UnityEngine;


public class NoAnimSoundsSpecialRule : SpecialRules.SpecialRule
{
    public static SoundType currentSoundNoPlay = SoundType.None;
    public enum SoundType
    {
        All,
        None,
        Players,
        Other,
    }

    public static bool CanPlaySound(CustomBehavior behavior)
    {
        if(!behavior)
            return true;
        switch (currentSoundNoPlay)
        {
            case SoundType.All:
                return false;
            case SoundType.None:
            default:
                return true;
            case SoundType.Players:
                return !behavior.GetIsPlayerOrControlled();
            case SoundType.Other:
                return behavior.GetIsPlayerOrControlled();
        }
    }

    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        if (parameters.floatValues != null && parameters.floatValues.Length > 0)
        {
            // The float is truncated when cast, so 2.0 gives Players. Values outside 0–3 hit the
            // default branch and allow all sounds. A null or empty array keeps the earlier
            // setting.
            currentSoundNoPlay = (SoundType)parameters.floatValues[0];
        }
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {
        currentSoundNoPlay = SoundType.None;
    }

    public override void OnUpdate()
    {
    }
}
