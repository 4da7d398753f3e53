/*
 * Pushes every body registered with it along the x axis on each physics step. The Add and Remove
 * methods fill two lists, plain Rigidbody2D bodies and Custom2DControllers, and FixedUpdate reads
 * them after pruning destroyed entries. Direction comes only from the sign of side; the magnitudes
 * come from noMoveVel and moveForces.
 */
using Magic.Helpers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(RegisterControllers))]
public class ConveyorBelt : MonoBehaviour, IRegisterControllers
{
    public float side = 1;
    public float noMoveVel = 35;
    public float moveForces = 600;

    public List<Custom2DController> othersController = new List<Custom2DController>();
    public List<Rigidbody2D> others = new List<Rigidbody2D>();

    public void Awake()
    {
        // When more than one ApplySimilarForces sits on this object, this belt removes itself.
        ApplySimilarForces[] sf = GetComponents<ApplySimilarForces>();
        if (sf.Count() > 1)
        {
            Destroy(this);
        }
    }

    public void FixedUpdate()
    {
        if (others != null && othersController != null)
        {
            MagicUtility.RemoveNull(others);
            MagicUtility.RemoveNull(othersController);
            if (others.Count == 0 && othersController.Count == 0)
            {
                return;
            }
            for (int i = 0; i < others.Count; i++)
            {
                // Example: side -3 and moveForces 600 give a force of (-600, 0) each step.
                others[i].AddForce(Mathf.Sign(side) * Mathf.Abs(moveForces) * Vector2.right);
            }
            for (int i = 0; i < othersController.Count; i++)
            {
                // A controller with desired speed below 0.1 is carried at a set horizontal speed
                // with its vertical speed kept; any other gets the same force as plain bodies.
                if (othersController[i].DesiredSpeedX < 0.1f)
                {
                    othersController[i].RigidB2D.velocity = new Vector2(Mathf.Sign(side) * Mathf.Abs(noMoveVel), othersController[i].RigidB2D.velocity.y);
                }
                else
                    othersController[i].AddForceToRigidBody(Vector2.right * Mathf.Sign(side) * Mathf.Abs(moveForces));
            }
        }
    }

    public void AddRigidbody(Rigidbody2D c)
    {
        MagicGameObject.AddUniqueList(others, c);
    }

    public void RemoveRigidbody(Rigidbody2D c)
    {
        others.Remove(c);
    }

    public void AddController(Custom2DController c)
    {
        MagicGameObject.AddUniqueList(othersController, c);
    }

    public void RemoveController(Custom2DController c)
    {
        othersController.Remove(c);
    }

    public bool Contains(Custom2DController c)
    {
        return othersController.ContainsCustom(c);
    }

    public void AddForceToAll(Vector2 force)
    {
        // Only controllers receive this force; bodies in others are skipped. Example: mass 2 and
        // drag 0.5 turn force (10, 0) into (10, 0).
        foreach (var c in othersController)
        {
            // The force is scaled by mass and, when it is set, drag, so bodies of different weight
            // react alike.
            float dragScale = c.RigidB2D.drag > 0f ? c.RigidB2D.drag : 1f;
            c.AddForceToRigidBody(force * c.RigidB2D.mass * dragScale);
        }
    }
}
