/*
 * When a grounded controller enters moving in the boost's sign direction at or above
 * minimumXforceAbsolute speed, sends its state machine a SlideBoost message carrying this
 * trigger's settings.
 */
using UnityEngine;

public class SlideBoostTrigger : MonoBehaviour
{

    public float boostForceAndDirection = 0f;
    
    public Vector2 absoluteForceIfNotFollowingGround = Vector2.zero;
    public float boostDuration = 1f;
    public float minimumXforceAbsolute = 3f;
    public bool followGround = true;

    void OnTriggerEnter2D(Collider2D coll)
    {
        Custom2DController cc = coll.gameObject.GetComponentInParent<Custom2DController>();

        if (cc && cc.IsGrounded)
        {
            // Mathf.Sign returns 1 for 0, so a boost of 0 matches rightward or stationary
            // movement. A velocity of -4 against a boost of 5 gives differing signs, so no boost.
            if (Mathf.Sign(cc.RigidB2D.velocity.x) == Mathf.Sign(boostForceAndDirection))
            {
                if (Mathf.Abs(cc.RigidB2D.velocity.x) >= Mathf.Abs(minimumXforceAbsolute))
                {
                    cc.stateMachine.SendMessageToStateMachine(PlayerStateMachineMessage.SlideBoost, new SlideBoostValues() { boostForceAndDirection = this.boostForceAndDirection, boostDuration = this.boostDuration, followGround = this.followGround, absoluteForceIfNotFollowingGround = this.absoluteForceIfNotFollowingGround });
                }
            }
        }
    }
}
