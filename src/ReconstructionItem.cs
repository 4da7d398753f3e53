/*
 * Carries a physics object to an assigned target and attaches it there. Until it comes within 2
 * units, gravity is held at zero each frame, and any GoToTargetObject on it is given the same
 * target. On arrival it snaps into place, turns kinematic, becomes the target's child and notifies
 * the nearest StateMachine on the target or its parents. It then eases its rotation toward the
 * target's. Reset restores physics and detaches the object, ready for SetTarget again.
 */
using UnityEngine;
using Magic.StateMachine;

public class ReconstructionItem : MonoBehaviour
{
    public ReconstructionObjectType type;
    [System.Serializable]
    public enum ReconstructionObjectType
    {
        Small_RandomPlace = 0,
        Medium_RandomPlace = 1,
        Large_RandomPlace = 2,
        Head = 3,
        Weapon = 4,
    }
    public float speed;
    [HideInInspector]
    public Transform target;
    GoToTargetObject goTo;
    Rigidbody2D rigid;
    bool reachedTarget;
    float initialGravityScale;
    Vector3 initialScale = Vector3.one;

    void Start()
    {
        rigid = GetComponent<Rigidbody2D>();
        initialGravityScale = rigid.gravityScale;
        goTo = GetComponent<GoToTargetObject>();
        initialScale = transform.localScale;
    }

    public void SetTarget(Transform targetParam)
    {
        target = targetParam;
        if(goTo)
        goTo.target = targetParam;
    }

    public void Update()
    {
        if (target)
        {
            if (reachedTarget)
            {
                // Only the z difference is checked, so easing stops once the two rotations are
                // within 1 degree about z.
                float angle = Mathf.Abs(EulerAnglesBetween(transform.rotation, target.rotation).z);
             
                if(angle > 1)
                {
                    // Quaternion.Lerp clamps t to 1. With speed 5 at 0.02 s per frame, it closes
                    // 10% of the remaining turn each frame, and a speed × deltaTime of 1 or more
                    // snaps at once.
                    transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, Time.deltaTime * speed );
                }
            }
            else
            {
                rigid.gravityScale = 0;
                if (Vector2.Distance(transform.position, target.position) < 2)
                {
                    // A factor of 1 returns target.position exactly, so this is a direct snap.
                    transform.position = Vector3.Lerp(transform.position, target.position, 1f);
                    if (goTo)
                        goTo.enabled = false;
                    rigid.isKinematic = true;
                    reachedTarget = true;
                    transform.parent = target;
                    target.GetComponentInParent<Magic.StateMachine.StateMachine>()
                    .SendMessageToStateMachine(EnemyStateMachineMessage.ReconstructionObjectTargetReached, target);
                    // Reparenting keeps world scale, so the local scale is set back to the value
                    // captured in Start.
                    transform.localScale = initialScale;

                    return;
                }
            }
        }
    }

    public void Reset()
    {
        rigid.gravityScale = initialGravityScale;
        rigid.isKinematic = false;
        transform.parent = null;
        transform.localScale = Vector3.one;
        reachedTarget = false;
        if (goTo)
        {
            goTo.enabled = true;
            goTo.Reset();
        }
        target = null;
    }

    Vector3 EulerAnglesBetween(Quaternion from, Quaternion to)
    {
        Vector3 delta = to.eulerAngles - from.eulerAngles;

        if (delta.x > 180)
            delta.x -= 360;
        else if (delta.x < -180)
            delta.x += 360;

        if (delta.y > 180)
            delta.y -= 360;
        else if (delta.y < -180)
            delta.y += 360;

        // Each axis is wrapped into -180..180. For example, going from z 350 to z 10 gives -340,
        // which becomes 20.
        if (delta.z > 180)
            delta.z -= 360;
        else if (delta.z < -180)
            delta.z += 360;


        return delta;
    }

}
