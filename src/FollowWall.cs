/*
 * Tracks the wall found by a Custom2DController's child WallChecks. Setting toFollow finds the
 * front and back checks and records the controller's x. Each FixedUpdate then places this object
 * at the hit x of the front or back check, chosen by WallFront, plus the controller's x movement
 * since then. The component disables itself when the controller or either check is missing.
 */
using UnityEngine;

public class FollowWall : MonoBehaviour
{
    public Vector3 offset;
    WallCheck front,back;
    Custom2DController controller;
    public Custom2DController toFollow
    {
        get { return controller; }
        set
        {
            enabled = true;
            controller = value;
            if (controller != null)
            {
                startingX = controller.transform.position.x;
                WallCheck[] wcs = controller.GetComponentsInChildren<WallCheck>();
                foreach (var item in wcs)
                {
                    if (item.isFront)
                    {
                        front = item;
                        transform.position = front.hitPosition;
                    }
                    else
                    {
                        back = item;
                        transform.position = back.hitPosition;
                    }
                }
            }
        }
    }

    float startingX;
    public void FixedUpdate()
    {
        if (!controller || !front || !back)
        {
            enabled = false;
            return;
        }

        // Example: with startingX 2, the controller now at 3 and a front hit x of 5, the result is
        // x 6 plus offset.x.
        float posX = controller.transform.position.x - startingX;

        float toFollowPosX = controller.WallFront ? front.hitPosition.x : back.hitPosition.x;         

        float posY = controller.transform.position.y;

        float posZ = transform.position.z;

        transform.position = new Vector3(toFollowPosX + posX + offset.x, posY + offset.y, posZ+offset.z);
    }
}
