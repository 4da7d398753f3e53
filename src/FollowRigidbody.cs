/*
 * Moves this object each frame to a Rigidbody2D plus offset, using either its transform position
 * or its physics position, as followTransform selects.
 */
using UnityEngine;


public class FollowRigidbody : MonoBehaviour
{

    public Rigidbody2D toFollow;
    public bool followTransform; // if false follow the rigidbody
    public Vector3 offset;

    void Update()
    {
        if (toFollow)
        {
            if (followTransform)
                transform.position = toFollow.transform.position + offset;
            else
                transform.position = (Vector3)toFollow.position + offset;
        }
    }
}
