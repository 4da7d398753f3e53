using UnityEngine;

/// <summary>
/// Payload of PlayerStateMachineMessage.SlideBoost: a push along the ground (signed by direction)
/// for boostDuration seconds, or, when not following the ground, an absolute force.
/// </summary>
public class SlideBoostValues
{
    public float boostForceAndDirection;
    public float boostDuration;
    public bool followGround = true;
    public Vector2 absoluteForceIfNotFollowingGround;
}
