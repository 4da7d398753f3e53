/*
 * Asks a 2D character controller to avoid this obstacle while the controller faces it and, when
 * needToBeGrounded is set, stands on ground. Entering starts the avoidance, each stay frame
 * refreshes or cancels it as facing or grounding change, and leaving stops it.
 */
using UnityEngine;

public class ObstacleTrigger : MonoBehaviour
{
    public Transform physColliderTransform;
    public ObstacleSize_AnimType obstacleType;
    public bool needToBeGrounded = true;

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.GetComponentInParent<Custom2DController>() is var c && c)
        {
            // Mathf.Sign returns 1 when the obstacle is right of the controller or at the same x,
            // and -1 when it is left; the controller reacts only if GetDirection matches.
            var dir = Mathf.Sign(transform.position.x - c.transform.position.x);
            if (c.GetDirection() == dir)
            {
                if (!needToBeGrounded || c.IsGrounded) c.StartAvoidObstacle(this.gameObject);
            }
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.GetComponentInParent<Custom2DController>() is var c && c)
        {
            c.StopAvoidObstacle();
        }
    }

    void OnTriggerStay2D(Collider2D col)
    {

        if (col.gameObject.GetComponentInParent<Custom2DController>() is var c && c )
        {
            var dir = Mathf.Sign(transform.position.x - c.transform.position.x);
            if (c.GetDirection() == dir)
            {
                if (!needToBeGrounded || c.IsGrounded) c.SetIsInAvoidObstacle();
                else c.StopAvoidObstacle();
            }
            else c.StopAvoidObstacle();
        }
    }
}
