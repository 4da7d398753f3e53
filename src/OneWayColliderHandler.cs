/*
 * Lets a controller pass through one-way platforms by ignoring collisions between its physics
 * colliders and effector platforms. OnCollisionEnter2D starts ignoring a ground-layer platform
 * when the controller hits it from below or sits fully inside it, and ForceIgnore starts ignoring
 * one on request with a minimum duration. Each ignored platform is kept in allPlatforms.
 * FixedUpdate re-enables a platform's collision once no collider touches or overlaps it and its
 * minimum time has run out. The static AllCollidersAboveIt and AllInside tests do the geometry.
 */
using UnityEngine;
using Magic.StateMachine;
using System.Collections.Generic;
using Magic.Helpers;

public class OneWayColliderHandler : MonoBehaviour
{
    public Custom2DController controller;
    /// <summary>
    /// Platforms whose collision with the controller is currently ignored; entries are removed only
    /// by FixedUpdate.
    /// </summary>
    private List<ColliderAndPosition> allPlatforms = new List<ColliderAndPosition>();
    /// <summary>
    /// Reusable contact buffer, so at most 10 contacts are read per query.
    /// </summary>
    private ContactPoint2D[] contacts = new ContactPoint2D[10];
    /// <summary>
    /// Reusable overlap buffer holding up to 5 results; FixedUpdate clears it before each query.
    /// </summary>
    private Collider2D[] colWith = new Collider2D[5];

    public class ColliderAndPosition
    {
        public Collider2D col;
        public Vector2 pos;
        /// <summary>
        /// Seconds the ignore must last even after contact ends; entries added on collision keep
        /// the default 0.
        /// </summary>
        public float minTime;
    }

    public bool ContainsCol(Collider2D col)
    {
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            if (allPlatforms[i].col == col)
            {
                return true;
            }
        }
        return false;
    }

    void Awake()
    {
        if (controller == null)
        {
            controller = transform.GetComponentInParent<Custom2DController>();
        }
    }

    /// <summary>
    /// A platform already tracked, matched by GameObject, only has its minTime overwritten.
    /// Otherwise only effector colliders are ignored and tracked, at their centre.
    /// </summary>
    public void ForceIgnore(Collider2D col, float minTime)
    {
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            if (allPlatforms[i].col.gameObject == col.gameObject)
            {
                allPlatforms[i].minTime = minTime;
                return;
            }
        }
        if (col.usedByEffector)
        {
            MagicGameObject.IgnoreCollisionBetweenColliders(controller.PhysicColComp, col, true);
            ColliderAndPosition nColiderAndPos = new ColliderAndPosition();
            nColiderAndPos.col = col;
            nColiderAndPos.pos = col.GetCenter();
            nColiderAndPos.minTime = minTime;
            allPlatforms.Add(nColiderAndPos);
        }
    }

    /// <summary>
    /// Ignores only ground-layer effector platforms not already tracked.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D col)
    {
        if (controller && col.collider.gameObject.layer == controller.groundLayer)
        {
            for (int i = 0; i < allPlatforms.Count; i++)
            {
                if (allPlatforms[i].col.gameObject == col.gameObject)
                {
                    return;
                }
            }
            if (col.collider.usedByEffector)
            {
                PlatformEffector2D effector = col.collider.GetComponent<PlatformEffector2D>();
                ContactPoint2D[] contactsT = contacts;
                // When the reusable buffer gets no contacts, the contacts property is read as a
                // fallback.
                int contactNBR = col.GetContacts(contactsT);
                if (contactNBR == 0)
                {
                    contactsT = col.contacts;
                    contactNBR = contactsT.Length;
                }
                if (contactNBR > 0)
                {
                    Vector2 contactPoint = contactsT[0].point;
                    // Prefers a contact on the controller's own rigidbody; otherwise the first
                    // contact is used.
                    for (int i = 0; i < contactNBR; i++)
                    {
                        if (contactsT[i].rigidbody == controller.RigidB2D)
                        {
                            contactPoint = contactsT[i].point;
                            break;
                        }
                    }
                    if (effector)
                    {
                        // Passes through when any collider is below the surface or every
                        // collider's lower part is inside the platform.
                        if (!OneWayColliderHandler.AllCollidersAboveIt(controller, col.collider, contactPoint, effector.rotationalOffset) || OneWayColliderHandler.AllInside(controller, col.collider, contactPoint, effector.rotationalOffset))
                        {
                            MagicGameObject.IgnoreCollisionBetweenColliders(controller.PhysicColComp, col.collider, true);
                            ColliderAndPosition nColiderAndPos = new ColliderAndPosition();
                            nColiderAndPos.col = col.collider;
                            nColiderAndPos.pos = contactPoint;
                            allPlatforms.Add(nColiderAndPos);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false as soon as one collider's bounds centre lies behind toTest along the platform
    /// normal, or inside the platform. Also false for a null controller.
    /// </summary>
    public static bool AllCollidersAboveIt(Custom2DController controller, Collider2D col, Vector2 toTest, float effectorRotOffset = 0)
    {
        bool result = false;
        if (controller)
        {
            Vector3 colDir = col.transform.up;
            if (effectorRotOffset != 0)
            {
                // The offset is rotated the other way for mirrored platforms, those with negative
                // x scale.
                colDir = MagicGeometry.Rotate(colDir, effectorRotOffset * Mathf.Sign(col.transform.lossyScale.x));
            }
            bool allAboveIt = false;
            for (int i = 0; i < controller.PhysicColComp.Length; i++)
            {
                // With an upright platform and contact at y = 0, a collider centred at y = -0.2
                // gives a dot of -0.2, so the result is false.
                if (Vector3.Dot(colDir, (Vector2)controller.PhysicColComp[i].bounds.center - toTest) < 0 || col.OverlapPoint((Vector2)controller.PhysicColComp[i].bounds.center))
                {
                    allAboveIt = true;
                    break;
                }
            }
            result = !allAboveIt;
        }
        return result;
    }

    /// <summary>
    /// True unless a point 0.5 above a collider's bounds bottom, at its centre x, lies outside the
    /// platform; also true with no colliders or a null controller. For a bottom at y = 2.0 the
    /// tested point is y = 2.5.
    /// </summary>
    public static bool AllInside(Custom2DController controller, Collider2D col, Vector2 toTest, float effectorRotOffset = 0)
    {
        bool result = true;
        if (controller)
        {
            for (int i = 0; i < controller.PhysicColComp.Length; i++)
            {
                Vector3 botPoint = controller.PhysicColComp[i].bounds.center;
                botPoint.y = controller.PhysicColComp[i].bounds.min.y + 0.5f;//when using only y=bounds.min it's more precise but hard by some angle physics are unpridictable
                if (!col.OverlapPoint(botPoint))
                {
                    result = false;
                    break;
                }
            }
        }
        return result;
    }

    public void FixedUpdate()
    {
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            // Drops platforms destroyed meanwhile, then steps i back so the next entry is not
            // skipped.
            if (allPlatforms[i].col == null)
            {
                allPlatforms.RemoveAt(i);
                i--;
                continue;
            }
            bool isTouching = false;
            for (int j = 0; j < controller.PhysicColComp.Length; j++)
            {
                // Clearing prevents stale hits from an earlier query from being counted.
                for (int a = 0; a < colWith.Length; a++)
                {
                    colWith[a] = null;
                }
                ContactFilter2D filter = new ContactFilter2D();
                filter.useLayerMask = true;
                // Only overlaps on the current physics collider's layer are reported.
                filter.layerMask = 1 << controller.PhysicColComp[j].gameObject.layer;
                allPlatforms[i].col.OverlapCollider(filter, colWith);
                if (allPlatforms[i].col.IsTouching(controller.PhysicColComp[j]) || colWith.ContainsCustom(controller.PhysicColComp[j]))
                {
                    isTouching = true;
                    break;
                }
            }
            if (allPlatforms[i].col.usedByEffector)
            {
                int contactNBR = allPlatforms[i].col.GetContacts(contacts);
                for (int j = 0; j < contactNBR; j++)
                {
                    if (contacts[j].rigidbody == controller.RigidB2D || contacts[j].otherRigidbody == controller.RigidB2D)
                    {
                        allPlatforms[i].pos = contacts[j].point;
                        break;
                    }
                }
            }
            // minTime counts down once per physics step, for example 0.1 s at a 0.02 s step lasts
            // 5 steps.
            if (allPlatforms[i].minTime > 0)
            {
                allPlatforms[i].minTime -= Time.fixedDeltaTime;
            }

            // Collision comes back only when no collider touches or overlaps the platform and
            // minTime has expired; i-- keeps the loop aligned after removal.
            if (!isTouching && allPlatforms[i].minTime <= 0)
            {
                MagicGameObject.IgnoreCollisionBetweenColliders(controller.PhysicColComp, allPlatforms[i].col, false);
                allPlatforms.RemoveAt(i);
                i--;
            }
        }
    }
}
