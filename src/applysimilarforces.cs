/*
 * Makes rigidbodies and character controllers riding this body follow it, pushing each one with a
 * force built from this body's velocity at the rider's position. Riders join and leave through the
 * IRegisterControllers add and remove methods. FixedUpdate scales each push by the rider's mass
 * and drag and applies forceRatio, with xOnlyForceRatio on the horizontal part. For controllers it
 * also strengthens downward pushes according to ground-check distance and keeps only the vertical
 * force toward the surface they walk on. It then stores the resulting ground movement and this
 * body's velocity on the controller.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

[RequireComponent(typeof(RegisterControllers))]
public class ApplySimilarForces : MonoBehaviour , IRegisterControllers
{
    public Rigidbody2D myRigidBody;
    public List<Rigidbody2D> others = new List<Rigidbody2D>();
    public List<Custom2DController> othersController = new List<Custom2DController>();
    public float forceRatio = 1f;
    public float xOnlyForceRatio = 1f;
    /// <summary>
    /// Floor for mass and drag, so the divisions below never divide by zero.
    /// </summary>
    private const float MINIMUM_MASS_DRAG = .1f;

    public void Awake()
    {
        if(GetComponents<ApplySimilarForces>().Length > 1) 
            Destroy(this);
    }

    // Use this for initialization
    public void Start()
    {

        if (myRigidBody == null)
        {
            myRigidBody = GetComponent<Rigidbody2D>();
            if (myRigidBody == null)
            {
                return;
            }
        }
    }

    // Update is called once per frame
    public void FixedUpdate()
    {
        // if there is anything on the rigidbody object
        if (others != null && myRigidBody != null)
        {
            others.RemoveNull();
            othersController.RemoveNull();
            if(others.Count == 0 && othersController.Count == 0)
                return;

            float myMass = Mathf.Max(myRigidBody.mass, MINIMUM_MASS_DRAG); // avoid division by zero
            float myDrag = Mathf.Max(myRigidBody.drag, MINIMUM_MASS_DRAG);

            for (int i = 0; i < others.Count; i++)
            {
                //if any gameobject is destroyed
                if (others[i] == null)
                {
                    others.RemoveAt(i);
                    i--;
                }
                else
                {
                    // This body's own mass and drag cancel out. The force works out to
                    // pointVelocity × riderMass × riderDrag, each floored at 0.1. For example,
                    // point velocity (2,0), rider mass 1 and drag 5 give (10,0) before the ratios.
                    Vector2 velocity = myRigidBody.GetPointVelocity(others[i].transform.position) * myMass * myDrag;

                    float otherRigidDrag = Mathf.Max(others[i].drag, MINIMUM_MASS_DRAG) / myDrag; // avoid division by zero

                    float otherRigidMass = Mathf.Max(others[i].mass, MINIMUM_MASS_DRAG) / myMass; //avoid division by zero

                    Vector2 force = velocity * otherRigidMass * otherRigidDrag;
                    // xOnlyForceRatio scales only the horizontal part, while forceRatio scales the
                    // whole vector.
                    force.x *= xOnlyForceRatio;
                    others[i].AddForce(force * forceRatio, ForceMode2D.Force);
                }
            }

            for (int i = 0; i < othersController.Count; i++)
            {
                // Hidden controllers are removed from the list rather than skipped, so they must
                // be added again to be carried.
                if (othersController[i] == null || othersController[i].Hidden)
                {
                    othersController.RemoveAt(i);
                    i--;
                }
                else
                {
                    Vector2 velocity = myRigidBody.GetPointVelocity(othersController[i].transform.position) * myMass * myDrag;

                    // Unlike the rigidbody loop, the rider's mass and drag are not floored here,
                    // so a rider with zero drag or mass gets zero force.
                    float otherRigidDrag = othersController[i].RigidB2D.drag / myDrag; // avoid division by zero

                    float otherRigidMass = othersController[i].RigidB2D.mass / myMass; //avoid division by zero

                    Vector2 force = velocity * otherRigidMass * otherRigidDrag;

                    Vector2 groundMovement = Vector2.zero;

                    if (force.y < 0f)
                    {
                        const float maxRidding = 5f;

                        // Looks for the ground-check entry whose collider belongs to this body;
                        // when there is none, the distance counts as 0.
                        var colliderInfo = othersController[i].GroundCheckComp.GetAllColliders().Where(
                            (c => c.col.gameObject == myRigidBody.gameObject)).FirstOrDefault();

                        float distanceToController = colliderInfo == null ? 0f : colliderInfo.distanceToController;
                        distanceToController = Mathf.Clamp(distanceToController, -maxRidding, maxRidding);
                        // The extra downward push grows with distance, which is clamped to ±5.
                        // With force.y −4: distance 0.5 gives addForce −4 and force.y −8, distance
                        // 0 gives −2 and −6, and distance −0.5 gives 0. groundMovement.y records
                        // only the added part.
                        float addForce = force.y * (0.5f + distanceToController);
                        force.y += addForce;
                        groundMovement.y = addForce;
                    }
                    else
                    {
                        groundMovement.y = force.y;
                    }

                    // Vertical force pointing away from the walking surface is dropped. A roof
                    // walker keeps only upward force, and any other controller keeps only downward
                    // force. groundMovement.y is already set and is not affected.
                    if (othersController[i].WalkOnRoof())
                    {
                        if (force.y <= 0)
                            force.y = 0;
                    }
                    else if (force.y >= 0)
                    {
                        force.y = 0;
                    }


                    force.x *= xOnlyForceRatio;
                    if (othersController[i].AnimationEventHandler && othersController[i].AnimationEventHandler.OverrideForces())
                    {
                        // When animation overrides forces, the push becomes a position offset
                        // scaled by 0.01/(drag×mass). For example, drag 1 and mass 1 turn force
                        // (10,0) with forceRatio 1 into an offset of (0.1,0). groundMovement.x
                        // leaves out forceRatio.
                        float additionnalForce = (1f/(Mathf.Max(othersController[i].RigidB2D.drag, MINIMUM_MASS_DRAG)*Mathf.Max(othersController[i].RigidB2D.mass, MINIMUM_MASS_DRAG)))*0.01f;
                        othersController[i].AnimationEventHandler.AddOffsetToNextMagicBoxPos(additionnalForce * force * forceRatio);
                        groundMovement.x = force.x * additionnalForce;
                    }
                    else
                    {
                        othersController[i].AddForceToRigidBody(force * forceRatio);
                        groundMovement.x = force.x;
                    }

                    // Written every physics step for each remaining controller, after the force or
                    // offset has been applied.
                    othersController[i].GroundMovement = groundMovement;
                    othersController[i].GroundVelocity = myRigidBody.velocity;
                }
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

    /// <summary>
    /// Force is scaled by each rider's mass and, when it is set, drag so all riders get the same
    /// resulting acceleration.
    /// </summary>
    public void AddForceToAll(Vector2 force)
    {
        // Unlike FixedUpdate, drag 0 falls back to 1 and mass is not floored; for example, force
        // (0,1) on mass 2 with drag 0 gives (0,2).
        foreach (Custom2DController ctrl in othersController)
        {
            float dragScale = ctrl.RigidB2D.drag > 0f ? ctrl.RigidB2D.drag : 1f;
            ctrl.AddForceToRigidBody(force * ctrl.RigidB2D.mass * dragScale);
        }
    }
}
