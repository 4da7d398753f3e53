/*
 * Moves a crushing block back and forth between its start and target through two looping Animator
 * states, and arms its DamageTrigger only on the way to the target. Start sets the Animator speed
 * from distance and duration and records both ends; Update watches distance and normalized time to
 * decide when to turn around.
 */
using UnityEngine;
using System.Linq;

public class CrushTrap : MonoBehaviour
{
    public Transform target;
    public float duration = 1;

    private Animator animator;

    private Vector3 startPosition;
    private Vector3 destination;

    private float lastSqrMag;

    private DamageTrigger dmgTrigger;

    private readonly int ascendingStateHash = Animator.StringToHash("Upward Loop");
    private readonly int descendingStateHash = Animator.StringToHash("Downward Loop");

    public void Start()
    {
        animator = GetComponent<Animator>();
        // Example: a target 4 units away with duration 2 gives speed 2.
        animator.speed = this.DistanceToTarget() / duration;

        startPosition = transform.position;
        
        dmgTrigger = GetComponent<DamageTrigger>();

        lastSqrMag = float.PositiveInfinity;
        destination = target.position;
    }

    public void Update()
    {
        float sqrMag = (destination - transform.position).sqrMagnitude;
        float normedMag = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

        // Turns when the distance to the destination starts to grow again or the state has
        // finished; lastSqrMag is reset to infinity after a turn so the next frame cannot trigger
        // again by distance.
        if (sqrMag > lastSqrMag || normedMag >= 1f)
        {
            bool toTarget = (destination == startPosition);
            destination = toTarget ? target.position : startPosition;

            // The new state starts at the mirrored point: normalized time 0.7 starts the other
            // state at 0.3.
            animator.Play(toTarget ? descendingStateHash : ascendingStateHash, 0, Mathf.Clamp01(1f - normedMag));
            dmgTrigger.enabled = toTarget;

            lastSqrMag = float.PositiveInfinity;
        }
        else
            lastSqrMag = sqrMag;
    }

    public void OnDrawGizmos()
    {
		// Draws the first non-trigger box collider where the block would sit at the target.
		BoxCollider2D bc = GetComponents<BoxCollider2D>().First(b => !b.isTrigger);

		Vector2 size = bc.size;
		size.Scale(transform.lossyScale);

		//DrawWireCube doesn't draw rotated collider. Change Gizmo temporarily for this case.
		var old = Gizmos.matrix;
		Gizmos.matrix = Matrix4x4.TRS(target.position, transform.rotation, Vector3.one);
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(bc.offset, size);
		Gizmos.matrix = old;
	}

    public float DistanceToTarget()
    {
        return target ? Vector2.Distance(target.transform.position, transform.position) : 0;
    }
}
