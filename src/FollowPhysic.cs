/*
 * Keeps a list of registered controllers and switches their gravity on while they are in it.
 * Adding a controller sets gravityScale to 1 and removing it sets gravityScale to 0, and
 * AddForceToAll pushes every listed controller.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

[RequireComponent(typeof(RegisterControllers))]
public class FollowPhysic : MonoBehaviour, IRegisterControllers
{
    public List<Custom2DController> controllers = new List<Custom2DController>();

    public void AddController(Custom2DController controller)
    {
        // Gravity changes only when the controller was not already listed, so adding it again does
        // nothing.
        if (!Contains(controller))
        {
            controllers.Add(controller);
            controller.RigidB2D.gravityScale = 1f;
        }
    }

    public void RemoveController(Custom2DController controller)
    {
        // Gravity goes back to 0 only for a controller that is found in the list.
        if (Contains(controller))
        {
            controller.RigidB2D.gravityScale = 0f;
            controllers.Remove(controller);
        }
    }

    public bool Contains(Custom2DController c)
    {
        return controllers.ContainsCustom(c);
    }

    public void AddForceToAll(Vector2 force)
    {
        foreach (Custom2DController current in controllers)
        {
            // Scaled by mass and, when it is set, drag so the resulting motion does not depend
            // on each body's settings.
            float dragScale = current.RigidB2D.drag > 0f ? current.RigidB2D.drag : 1f;
            current.AddForceToRigidBody(force * current.RigidB2D.mass * dragScale);
        }
    }

    public void AddRigidbody(Rigidbody2D c)
    {
    }

    public void RemoveRigidbody(Rigidbody2D c)
    {
    }
}
