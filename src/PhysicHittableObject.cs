/*
 * Pushes a rigidbody away when a collider enters this trigger, provided the collider is on a
 * masked layer and, optionally, carries a given tag. This runs offline or on the Photon master
 * client only. The push direction comes from GetHitDir in one of four modes. The force is either
 * spread over time along a curve or added as one impulse a frame later, and an optional fx spawns
 * on the side of this collider facing the hit; FxReferences exposes that fx name.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using System;

/// <summary>
/// Responsible of manqging the movement of objects on a 2DPhysics space.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class PhysicHittableObject : MonoBehaviour, IFxReferences
{
    /// <summary>
    /// Define the direction according to the other gamobject's collider
    /// </summary>
    public enum HitForceType
    {   ColliderCenter,
        PlayerCenter,
        ComputeContact,
        AbsoluteMove
    }

    [HeaderAttribute("Phys Hittable Object")]
    public float forceOnHit = 50;

    public HitForceType hitForceType = HitForceType.ColliderCenter;
    public LayerMask mask;

  
    public bool useCurveAndTime;
    public float time = 1;
    public AnimationCurve forceCurve;

    public Rigidbody2D myRigid;

    public Vector2 normalizedOffset = Vector2.zero;


    [Magic.Helpers.FxName]
    public string fxToSpawn;

    public bool removeKinematicOnHit = true;
    public bool resetVelocityOnHit = false;

    public bool onlyTag = false;
    public string tagToTest;



    private Collider2D myCol;

    public List<string> FxReferences { get => new List<string> { fxToSpawn }; set { } }

    void Start()
    {
        if (!myRigid)
            myRigid = GetComponentInParent<Rigidbody2D>();

        myCol = GetComponent<Collider2D>();
    }

	public void OnTriggerEnter2D(Collider2D other) 
    {
        if (!PlayerNetSpawner.isOnline || PhotonNetwork.isMasterClient == true)
        {
            // 1 << layer equals mask & (1 << layer) only when that layer's bit is set in the mask;
            // for example, layer 8 gives 256 and passes only if the mask contains 256.
            if (myRigid && myCol && 1 << other.gameObject.layer == (mask.value & 1 << other.gameObject.layer))
            {
                if (onlyTag == false || other.CompareTag(tagToTest))
                {
                    if (removeKinematicOnHit) myRigid.isKinematic = false;

                    Vector2 hitDir = GetHitDir(other);

                    if (resetVelocityOnHit) myRigid.velocity = Vector2.zero;

                    // With a curve, the force vector, duration and curve go to
                    // MagicAnimation.ApplyForce as a coroutine; otherwise a single impulse is
                    // added through RunAfterOneFrame.
                    if (useCurveAndTime) StartCoroutine(MagicAnimation.ApplyForce(myRigid, forceOnHit * hitDir, time, forceCurve));
                    else MagicUtility.RunAfterOneFrame(this, () =>
                    {
                        myRigid.AddForce(forceOnHit * hitDir, ForceMode2D.Impulse);
                    });

                    // hitDir points away from the other collider's center, so subtracting it
                    // places the fx on the facing side: center (0,0), extents.x 0.5 and hitDir
                    // (1,0) give (-0.5,0).
                    if (fxToSpawn != string.Empty)
                    {
                        Vector3 position = MagicGeometry.GetCenter(myCol) - hitDir.normalized * myCol.bounds.extents.x;
                        FxSpawner.SpawnFx(fxToSpawn, position, new Quaternion());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calcul the direction and intensity of the hit
    /// </summary>
    public Vector2 GetHitDir(Collider2D other)
    {
        Vector2 r = Vector2.zero;

        switch (hitForceType)
        {
            case HitForceType.ColliderCenter:
            default:
                // Unknown modes also land here. The direction runs from the other center to this
                // one, then the offset is added and the sum renormalized: (1,0)+(0,1) becomes
                // about (0.707,0.707).
                r = ((MagicGeometry.GetCenter(myCol) - MagicGeometry.GetCenter(other)).normalized + normalizedOffset).normalized;
                break;

            case HitForceType.PlayerCenter:
                var fc = other.GetComponent<FightCollider>();
                // Uses the fighter's controller position plus its VisualCenterOffset when the
                // whole chain exists, else falls back to the collider centers.
                if (fc && fc.FightComp && fc.FightComp.Controller2D)
                {
                    r = ((MagicGeometry.GetCenter(myCol) - ((Vector2)(fc.FightComp.Controller2D.GetPosition()) + fc.FightComp.Controller2D.VisualCenterOffset)).normalized + normalizedOffset).normalized;
                }
                else
                {
                    r = ((MagicGeometry.GetCenter(myCol) - MagicGeometry.GetCenter(other)).normalized + normalizedOffset).normalized;
                }
                break;

            case HitForceType.ComputeContact:
                // Takes the vector between the closest points from Collider2D.Distance; no offset
                // is added here, and an invalid or zero result falls back to the center-based
                // direction.
                var dist = myCol.Distance(other);
                if (dist.isValid)
                {
                    r = (dist.pointB - dist.pointA);
                }
                if (r == Vector2.zero)
                {
                    r = ((MagicGeometry.GetCenter(myCol) - MagicGeometry.GetCenter(other)).normalized + normalizedOffset).normalized;
                }
                r.Normalize();
                break;

            // The offset is used as is, not normalized, so its length scales the force: (0,2) with
            // forceOnHit 50 pushes 100 upward.
            case PhysicHittableObject.HitForceType.AbsoluteMove: r = normalizedOffset; break;
        }


        return r;
    }
}
