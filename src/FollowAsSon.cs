/*
 * Moves registered controllers along with this object's motion, like passengers on a moving
 * platform. Each LateUpdate takes the distance this transform moved since the previous frame. For
 * each controller, it either adds a scaled part of that distance to the animation handler's next
 * box position or adds it to the rigidbody's velocity.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

[RequireComponent(typeof(RegisterControllers))]
public class FollowAsSon : MonoBehaviour, IRegisterControllers
{
    public List<Custom2DController> controllers = new List<Custom2DController>();

    public float forceRatio = 0.4f;

    /// <summary>
    /// Position at the end of the previous LateUpdate; Start sets it first.
    /// </summary>
    private Vector2 lastPos;

    private void Start()
    {
        lastPos = transform.position;
    }

    public void AddController(Custom2DController controller)
    {
        if (!Contains(controller))
        {
            controllers.Add(controller);
        }
    }

    public void RemoveController(Custom2DController controller)
    {
        if (Contains(controller))
        {
            controllers.Remove(controller);
        }
    }

    public void LateUpdate()
    {
        if (controllers != null)
        {
            // Destroyed controllers are dropped from the list before it is used.
            controllers = controllers.Where((Custom2DController other) => other != null).ToList();
            Vector2 platformDelta = (Vector2)transform.position - lastPos;
            foreach (Custom2DController current in controllers)
            {
                if (current.AnimationEventHandler && current.AnimationEventHandler.OverrideForces())
                {
                    // When the animation handler overrides forces, the move is given as a position
                    // offset instead of a velocity change.
                    current.AnimationEventHandler.AddOffsetToNextMagicBoxPos(platformDelta * forceRatio);
                }
                else
                {
                    // Example: the object moves 0.5 to the right in a frame with forceRatio 0.4
                    // and drag 5, so the velocity gains 1.0 on x.
                    float drag = current.RigidB2D.drag;
                    current.RigidB2D.velocity += platformDelta * forceRatio * drag;
                }
            }
        }
        lastPos = transform.position;
    }

    public bool Contains(Custom2DController c)
    {
        return controllers.ContainsCustom(c);
    }

    public void AddForceToAll(Vector2 force)
    {
        foreach (Custom2DController current in controllers)
        {
            // Mass and, when it is set, drag are multiplied in so every controller gets about the
            // same velocity change, whatever its body.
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
