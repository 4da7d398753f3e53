/*
 * Moves players with the FastRunTransition state, either one at a time when they enter the trigger
 * or all spawned players at once on Activate. Players run toward a left or right target.
 */
using UnityEngine;
using Magic.Helpers;

[AddComponentMenu ("Activable/FastRunTransition")]
[RequireComponent(typeof(Collider2D))]
public class FastRunTransition : Activable
{
	[CustomToolTip("When a player enter in trigger, make him run to left/right target depending on where he come from. \n Activate to make all players go to left target if exist, or right if not", 20f)]
	public Transform leftTarget;
	public Transform rightTarget;
	public float speedRatio = 1f;
	public float directionAtEnd = 1f;

	public void OnTriggerEnter2D (Collider2D col)
	{
		if (col) {
			PlayerControllerCustom pcc = col.transform.GetComponentInParent<PlayerControllerCustom> ();
			if (pcc) {
				FastRunTransitionParam p = new FastRunTransitionParam ();
				p.speedRatio = speedRatio;
				p.tolerance = .1f;
				// A player entering from the right is sent to leftTarget; a player coming from the
				// left, or level with the trigger, goes to rightTarget. If that side has no
				// target, the player is left alone.
				if (pcc.transform.position.x > transform.position.x) {
					if (!leftTarget) {
						return;
					}
					p.target = leftTarget.position;
					// Only the sign of directionAtEnd is passed on; for example, 0.3 becomes 1 and
					// -5 becomes -1.
					p.directionAtEnd = Mathf.Sign (directionAtEnd);
				} else {
					if (!rightTarget) {
						return;
					}
					p.target = rightTarget.position;
					p.directionAtEnd = Mathf.Sign (directionAtEnd);
				}
				pcc.stateMachine.TransitionTo ("FastRunTransition", p);
			}
		}
	}

	public override void Activate ()
	{
		FastRunTransitionParam p = new FastRunTransitionParam ();
		p.speedRatio = speedRatio;
		p.target = Vector2.zero;
		p.directionAtEnd = 0;
		if (leftTarget) {
			p.target = leftTarget.position;
		} else if (rightTarget) {
			p.target = rightTarget.position;
		}
		// Activate uses leftTarget when it exists, sets directionAtEnd to 0 and a wider tolerance
		// of 1, and passes the same parameter object to every player.
		if (leftTarget || rightTarget) {
			PlayerNetSpawner.SpawnedPlayers.ForEach ((c) => {
				p.tolerance = 1;
				c.stateMachine.TransitionTo ("FastRunTransition", p);
			});
		}
	}
}
