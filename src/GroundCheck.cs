/*
 * Tracks which colliders a character is currently standing on, using a circle collider (myCol) for
 * contact and slope tests and the controller's physics collider for distances. Contacts come in
 * through trigger and collision events or a short downward circle cast. AddColliderToList accepts
 * a contact as ground only when it overlaps, is walkable by slope and passes the one-way platform
 * rules. Grounds in collList are revalidated every physics step; lost or rejected contacts wait in
 * colliderToCheck and are retried until they drift too far away. After changes, SendIsGrounded
 * reports the grounded state to the controller, and index 0 of collList is kept as the closest
 * ground, which drives FX, slippery and one-way state.
 */
using Magic;
using Magic.Helpers;
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundCheck : MonoBehaviour
{
    public Custom2DController controller;
    public LayerMask layers;
    /// <summary>
    /// Base period in seconds of the periodic angle recheck; Start overrides it for non-player
    /// enemies from their size category.
    /// </summary>
    public float updateEvery;
    /// <summary>
    /// Enables the slope-step rule, which only applies when the effective max slope is above 180
    /// degrees (walking all the way around surfaces).
    /// </summary>
    public bool takeMaxSlopeStep;
    /// <summary>
    /// Negative means "use the controller's maxSlopeAngle"; UpdateSpecialGroundsLimits sets it to
    /// 60 or back to -1.
    /// </summary>
    public float overrideMaxSlopeAngle = -1f;
    float MaxSlopeAngle => overrideMaxSlopeAngle >= 0f ? overrideMaxSlopeAngle : controller.maxSlopeAngle;
    /// <summary>
    /// Colliders whose collision with the physics collider is ignored; SendIsGrounded subtracts
    /// their count, and FixedUpdate drops them once the collision is no longer ignored.
    /// </summary>
    public List<Collider2D> excludeList { get; set; }
    public Collider2D lastHitCollider;

    bool shouldUpdateAngles = true;
    private CircleCollider2D myCol;
    bool justFlipped = false;
    GroundFXInfo fxInfo;
    GroundSlipperyInfo sliperryInfo;
    private const float FALL_FROM_ROOF_TIME = 0.5f;
    /// <summary>
    /// Counts down in FixedUpdate; while positive, OnTriggerEnter2D queues new contacts in
    /// colliderToCheck instead of accepting them.
    /// </summary>
    private float disabledTime = 0f;

    private Collider2D colliderPhys;
    /// <summary>
    /// Holds three hits, so CheckOnceGrounded considers at most three colliders per cast.
    /// </summary>
    RaycastHit2D[] resultBuffer = new RaycastHit2D[3];
    float nextUpdate = 0f;
    /// <summary>
    /// Countdown for the fallback ground probe run by ForceCheckUpdate while no ground is known.
    /// </summary>
    float nextForceCheckPlayer = 1f;
    const float forceCheckPlayerEvery = 1f;

    /// <summary>
    /// Accepted grounds; index 0 is kept as the closest one by SortClosestAtFirst.
    /// </summary>
    List<ColliderInfo> collList
    {
        get; set;
    }
    public bool isOnPlatformMover { get; set; }
    public bool isOnOneWay { get; set; }

    /// <summary>
    /// Contacts that touched the character but were rejected or lost as ground;
    /// CheckPreviousCollider retries them each step.
    /// </summary>
    List<ColliderInfo> colliderToCheck;


    public void Awake()
    {
        // The circle collider must be on this object; most checks call myCol.Distance without
        // testing it for null.
        myCol = GetComponent<CircleCollider2D>();
        collList = new List<ColliderInfo>();
        excludeList = new List<Collider2D>();
        colliderToCheck = new List<ColliderInfo>();
        if (!controller) controller = transform.GetComponentInParent<Custom2DController>();
    }

    public void Start()
    {
        colliderPhys = controller.GetPhysCol();
        if (controller && !controller.GetIsPlayerOrControlled() && controller.FightE)
        {
            updateEvery = controller.FightE.GetEnemySizeCategory().timeGroundCheckUpdate;
        }
    }

    /// <summary>
    /// Probe that casts the circle 0.1 units downward and offers each non-trigger hit not already
    /// tracked or excluded to AddColliderToList, then reports the grounded state even if nothing
    /// was added.
    /// </summary>
    public void CheckOnceGrounded()
    {
        if (myCol && myCol.enabled)
        {
            int numCollider = Physics2D.CircleCastNonAlloc(myCol.GetCenter(), myCol.GetRadius(), Vector2.down, resultBuffer, 0.1f, (int)layers);
            if (numCollider > 0)
            {
                for (int i = 0; i < numCollider; i++)
                {
                    if (!resultBuffer[i].collider.isTrigger && !ContainsCollider(resultBuffer[i].collider))
                    {
                        AddColliderToList(resultBuffer[i].collider);
                    }
                }
            }
            SendIsGrounded();
        }
    }

    /// <summary>
    /// Copies grounds from another GroundCheck. With force the same ColliderInfo instances are
    /// shared and the slope and overlap checks are skipped; without it each collider is validated
    /// again.
    /// </summary>
    public void AddGrounds(GroundCheck from, bool force)
    {
        foreach (ColliderInfo groundInfo in from.collList)
        {
            if (!ContainsColliderInfo(groundInfo))
            {
                if (force)
                {
                    collList.Add(groundInfo);
                    SortClosestAtFirst();
                }
                else
                {
                    AddColliderToList(groundInfo.col);
                }
            }
        }
        SendIsGrounded();
    }

    /// <summary>
    /// Moves the entry with the smallest distanceToController to index 0 through the helper; only
    /// index 0 is targeted. Example: distances [0.3, 0.1, 0.2] bring the 0.1 entry to the front.
    /// </summary>
    void SortClosestAtFirst()
    {
        if (collList.Count > 1)
        {
            collList.ExchangeToValuesList(0, collList.MinIndexCustom(col => col.distanceToController));
        }
    }

    public void Clear()
    {
        collList?.Clear();
        lastHitCollider = null;
    }

    /// <summary>
    /// The decrement and increment cancel, so i stays 0 and each pass handles the current first
    /// entry, queueing it for recheck before RemoveCollider takes it out of collList; the loop ends
    /// when the list is empty.
    /// </summary>
    public void SafeClear()
    {
        for (int i = 0; i < collList.Count; i--, i++)
        {
            AddColliderToCheck(collList[i].col);
            RemoveCollider(collList[i]);
        }
        SendIsGrounded();
        lastHitCollider = null;
    }

    /// <summary>
    /// Linear scan for the smallest distanceToController, skipping null entries; onlyOneWay keeps
    /// only entries that have any PlatformEffector2D. Returns null when nothing qualifies.
    /// </summary>
    public ColliderInfo GetBestCol(bool onlyOneWay = false)
    {
        List<ColliderInfo> list = this.collList;
        if (list != null && list.Count > 0)
        {
            float mindist = float.MaxValue;
            ColliderInfo min = null;

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == null) continue;
                if (onlyOneWay && list[i].effector == null) continue;
                if (list[i].distanceToController < mindist)
                {
                    mindist = list[i].distanceToController;
                    min = list[i];
                }
            }
            return min;
        }

        return null;
    }

    public List<ColliderInfo> GetAllColliders()
    {
        // Returns the live list, so changes made by callers alter this component's state.
        return collList;
    }

    public ColliderInfo GetColAt(int index)
    {
        if (index < collList.Count && index >= 0) return collList[index];
        return null;
    }

    public ColliderInfo GetCol(Collider2D col)
    {
        for (int i = 0; i < collList.Count; i++)
        {
            if (collList[i].col == col) return collList[i];
        }
        return null;
    }

    public int ColCount()
    {
        return collList.Count;
    }

    /// <summary>
    /// Drops all grounds and blocks direct acceptance from trigger events for FALL_FROM_ROOF_TIME
    /// seconds.
    /// </summary>
    public void FallFromRoof()
    {
        Clear();
        disabledTime = FALL_FROM_ROOF_TIME;
    }

    public bool ContainsColliderInfo(ColliderInfo col)
    {
        // Also true when the wrapped collider is in excludeList, so excluded colliders are never
        // added again through AddGrounds.
        return collList.ContainsCustom(col) || excludeList.ContainsCustom(col.col);
    }

    public bool ContainsCollider(Collider2D col)
    {
        for (int i = 0; i < collList.Count; i++)
        {
            if (collList[i].col == col) return true;
        }
        return excludeList.ContainsCustom(col);
    }

    public bool ContainsTransform(Transform colTrans)
    {
        if (collList != null)
        {
            for (int i = 0; i < collList.Count; i++)
            {
                if (collList[i].col.transform == colTrans) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the collider from the retry queue, the exclude list and the ground list; the ground
    /// removal goes through RemoveCollider so the closest-ground state is refreshed.
    /// </summary>
    public void RemoveColliderFromAllLists(Collider2D col)
    {
        RemoveColliderToCheck(col);
        excludeList.Remove(col);
        for (int i = 0; i < collList.Count; i++)
        {
            if (collList[i].col == col)
            {
                RemoveCollider(collList[i]);
                break;
            }
        }
        for (int i = 0; i < colliderToCheck.Count; i++)
        {
            if (colliderToCheck[i].col == col)
            {
                RemoveCollider(colliderToCheck[i]);
                break;
            }
        }
    }

    /// <summary>
    /// After removal, if any ground remains, the new closest entry is re-picked and FX, slippery
    /// and one-way state are taken from it.
    /// </summary>
    void RemoveCollider(ColliderInfo col)
    {
        if (col == null) return;

        excludeList.Remove(col.col);
        collList.Remove(col);
        if (collList.Count > 0)
        {
            UpdateFXInfo();
            UpdateSlipperyInfo();
            SortClosestAtFirst();
            var best = collList[0];
            isOnOneWay = best != null ? best.effector && best.effector.useOneWay : false;
        }
    }

    /// <summary>
    /// Queues a collider for retry at most once; a zero timer lets CheckPreviousCollider refresh
    /// its contact info on its first failed retry.
    /// </summary>
    void AddColliderToCheck(Collider2D col)
    {
        if (!colliderToCheck.AnyCustom(collid => collid.col == col))
        {
            ColliderInfo colInfo = new ColliderInfo();
            colInfo.col = col;
            colInfo.lastCollidedTime = 0f;
            colliderToCheck.Add(colInfo);
        }
    }

    void RemoveColliderToCheck(Collider2D col)
    {
        if (col == null) return;
        if (colliderToCheck.Count > 0)
        {
            for (int i = 0; i < colliderToCheck.Count; i++)
            {
                if (colliderToCheck[i].col == col)
                {
                    colliderToCheck.RemoveAt(i);
                    break;
                }
            }
        }
    }

    void UpdateFXInfo()
    {
        fxInfo = collList.Count > 0 ? collList[0].col.GetComponentInParent<GroundFXInfo>() : null;
    }

    void UpdateSlipperyInfo()
    {
        sliperryInfo = collList.Count > 0 ? collList[0].col.GetComponentInParent<GroundSlipperyInfo>() : null;
    }

    /// <summary>
    /// Counts each positive timer down by one physics step; the timer is reset to two steps on
    /// every contact by AddToCollideThisFrameIfNeeded or on acceptance.
    /// </summary>
    void UpdateCollidedTime()
    {
        for (int i = 0; i < collList.Count; i++)
        {
            if (collList[i].lastCollidedTime > 0f) collList[i].lastCollidedTime -= Time.fixedDeltaTime;
        }
        for (int i = 0; i < colliderToCheck.Count; i++)
        {
            if (colliderToCheck[i].lastCollidedTime > 0f) colliderToCheck[i].lastCollidedTime -= Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Refreshes the contact timer of an already tracked ground so FixedUpdate does not treat it as
    /// expired.
    /// </summary>
    void AddToCollideThisFrameIfNeeded(Collider2D coll)
    {
        for (int i = 0; i < collList.Count; i++)
        {
            if (collList[i].col == coll)
            {
                collList[i].lastCollidedTime = Time.fixedDeltaTime * 2f;
                break;
            }
        }
    }

    /// <summary>
    /// Validates a collider as ground and adds it to collList; returns true only when a new entry
    /// was added. Colliders tagged "NoGround" are always refused.
    /// </summary>
    public bool AddColliderToList(Collider2D colParam)
    {
        if (colParam != null && !colParam.CompareTag("NoGround"))
        {
            bool added = false;
            if (colliderPhys && !Physics2D.GetIgnoreCollision(colParam, colliderPhys))
            {
                ColliderDistance2D hit = colliderPhys.Distance(colParam);
                var myHit = myCol.Distance(colParam);
                if (hit.isValid && myHit.isValid)
                {
                    // The contact normal is flipped to face the character's up, then measured
                    // against world up, or world down when the reverse-gravity rule is active.
                    Vector2 currentNormal = Vector2.Dot(myHit.normal, controller.transform.up) > 0f ? myHit.normal : -myHit.normal;
                    float angle = MagicGeometry.AngleBetweenVector2(currentNormal, SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? Vector2.down : Vector2.up);
                    // When no ground is held yet and the circle's normal is too steep, the physics
                    // collider's normal is used instead, which can make a ledge under the body
                    // count.
                    if (collList.Count <= 0 && Mathf.Abs(angle) > MaxSlopeAngle)
                    {
                        currentNormal = Vector2.Dot(hit.normal, controller.transform.up) > 0f ? hit.normal : -hit.normal;
                        angle = MagicGeometry.AngleBetweenVector2(currentNormal, SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? Vector2.down : Vector2.up);
                    }
                    // While the "Slide" state is active, only contacts whose circle normal points
                    // down or sideways (y <= 0) pass.
                    bool stepCheck = !controller.stateMachine.IsStateActive("Slide") || myHit.normal.y <= 0f;

                    bool SlopeStepsMindCheck = false;

                    // Slope-step rule: the new angle is refused only when it differs by more than
                    // maxSlopeStep from both the current best ground and the controller's
                    // LastAverageAngle; -1 there means no average is available.
                    if (takeMaxSlopeStep && MaxSlopeAngle > 180f && controller.LastAverageAngle != -1f)
                    {
                        ColliderInfo col = GetBestCol();
                        if (col != null && Vector2.Angle((MagicGeometry.Vector2FromAngle(col.angle)), MagicGeometry.Vector2FromAngle(angle)) > GlobalGameParam.singleton.maxSlopeStep &&
                        Vector2.Angle((MagicGeometry.Vector2FromAngle(controller.LastAverageAngle)), MagicGeometry.Vector2FromAngle(angle)) > GlobalGameParam.singleton.maxSlopeStep)
                            SlopeStepsMindCheck = true;
                    }
                    if (!SlopeStepsMindCheck && myHit.isOverlapped && Mathf.Abs(angle) < MaxSlopeAngle && stepCheck)
                    {
                        PlatformEffector2D currentPlatform = colParam.GetComponent<PlatformEffector2D>();
                        if (OneWayCheck(colParam, hit, currentPlatform))
                        {
                            ColliderInfo colInfo = new ColliderInfo();
                            colInfo.col = colParam;
                            colInfo.angle = angle;
                            colInfo.effector = currentPlatform;
                            colInfo.colDist = myHit;
                            colInfo.distanceToController = hit.distance;
                            colInfo.register = colParam.GetComponent<RegisterControllers>();
                            if (colInfo.register == null && colParam.attachedRigidbody != null) colInfo.register = colParam.attachedRigidbody.GetComponent<RegisterControllers>();
                            // Two physics steps of grace before FixedUpdate may consider this
                            // ground expired.
                            colInfo.lastCollidedTime = Time.fixedDeltaTime * 2f;
                            colInfo.normal = currentNormal;
                            colInfo.similarForceComp = colParam.GetComponent<ApplySimilarForces>();

                            collList.Add(colInfo);
                            lastHitCollider = colParam;
                            added = true;
                            // FX, slippery and one-way state are set here only for the first
                            // ground; later additions update them through RemoveCollider.
                            if (collList.Count == 1)
                            {
                                UpdateFXInfo();
                                UpdateSlipperyInfo();

                                if (currentPlatform != null)
                                {
                                    isOnOneWay = currentPlatform.useOneWay;
                                }
                                else
                                {
                                    isOnOneWay = false;
                                }
                            }
                            SortClosestAtFirst();
                        }
                    }
                }
            }
            // Runs even when nothing was added, so a repeated contact with a tracked ground keeps
            // it alive.
            AddToCollideThisFrameIfNeeded(colParam);

            return added;
        }
        return false;
    }

    /// <summary>
    /// Passes a collider without a one-way effector; a one-way platform passes only when the
    /// character is not jumping or moves against the platform's up, and is not entirely inside the
    /// platform according to OneWayColliderHandler.
    /// </summary>
    bool OneWayCheck(Collider2D colParam, ColliderDistance2D hit, PlatformEffector2D currentPlatform)
    {
        //OneWay Check
        return !currentPlatform || !currentPlatform.useOneWay ||
            ((!controller.IsJumping || Vector2.Dot(controller.RigidB2D.velocity, colParam.transform.up) < 0f) &&
            !OneWayColliderHandler.AllInside(controller, colParam, hit.pointB, currentPlatform.rotationalOffset));
    }

    /// <summary>
    /// Drops grounds that no longer touch the controller's ground check collider and reports only
    /// when the count changed; one call is skipped right after a flip and all calls are skipped
    /// during a U-turn.
    /// </summary>
    void CheckStillGrounded()
    {
        if (controller.PerformUturn > 0f) return;
        if (justFlipped)
        {
            justFlipped = false;
            return;
        }

        int cachedCollCount = collList.Count;
        for (int i = collList.Count - 1; i >= 0; i--)
        {
            if (collList[i] == null || collList[i].col == null)
                collList.RemoveAt(i);
            else if (!controller.GroundCheckCollider.IsTouching(collList[i].col)) collList.RemoveAt(i);
        }
        if (cachedCollCount != collList.Count) SendIsGrounded();
    }

    /// <summary>
    /// Retries each queued contact; an accepted one leaves the queue and grounded state is
    /// reported. A failed one whose timer has run out gets its contact info refreshed and is
    /// dropped once farther than three circle radii, for example beyond 0.75 units for a radius of
    /// 0.25.
    /// </summary>
    public void CheckPreviousCollider()
    {
        if (colliderToCheck.Count == 0) return;
        for (int i = 0; i < colliderToCheck.Count; i++)
        {
            if (colliderToCheck[i] != null && colliderToCheck[i].col != null)
            {
                if (AddColliderToList(colliderToCheck[i].col))
                {
                    SendIsGrounded();
                    colliderToCheck.RemoveAt(i);
                    i--;
                }
                else
                {
                    if (colliderToCheck[i].lastCollidedTime <= 0f)
                    {
                        UpdatePreviousColliderPhysicContactInfo(colliderToCheck[i]);

                        if (colliderToCheck[i].colDist.isValid && colliderToCheck[i].colDist.distance > myCol.GetRadius() * 3f)
                            colliderToCheck.RemoveAt(i);
                    }
                }
            }
            else
            {
                colliderToCheck.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Records the latest angle and raw normal of a queued contact for CanMoveInAirAgainstWall;
    /// when no usable contact is found, zero angle and zero normal mark the entry, and that method
    /// skips such entries.
    /// </summary>
    void UpdatePreviousColliderPhysicContactInfo(ColliderInfo colInfo)
    {
        bool noCollided = false;
        if (colliderPhys && !Physics2D.GetIgnoreCollision(colInfo.col, colliderPhys))
        {
            var colDist = myCol.Distance(colInfo.col);
            if (colDist.isValid && colDist.normal != Vector2.up)
            {
                Vector2 currentNormal = Vector2.Dot(colDist.normal, controller.transform.up) > 0f ? colDist.normal : -colDist.normal;
                float angle = MagicGeometry.AngleBetweenVector2(currentNormal, SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? Vector2.down : Vector2.up);

                colInfo.lastCollidedAngle = angle;
                colInfo.lastCollidedNormal = colDist.normal;
                colInfo.colDist = colDist;
                noCollided = true;
            }
        }
        if (!noCollided)
        {
            colInfo.lastCollidedAngle = 0f;
            colInfo.lastCollidedNormal = Vector2.zero;
        }
    }

    /// <summary>
    /// Returns false only while airborne with no ground and a queued contact at or past the max
    /// slope whose normal.x sign differs from the sign of -direction. Example: direction 1 and
    /// normal.x 0.9 give signs 1 and -1, so movement is blocked.
    /// </summary>
    public bool CanMoveInAirAgainstWall(float direction)
    {
        if (controller.IsGrounded || collList.Count > 0 || colliderToCheck.Count == 0) return true;
        foreach (ColliderInfo colInfo in colliderToCheck)
        {
            if (colInfo.lastCollidedAngle == 0f && colInfo.lastCollidedNormal.y != 1f) continue;
            if (Mathf.Abs(colInfo.lastCollidedAngle) >= MaxSlopeAngle && Mathf.Sign(colInfo.lastCollidedNormal.x) != Mathf.Sign(-direction)) return false;
        }
        return true;
    }

    /// <summary>
    /// Pushes the character off a steep edge along the negative contact normal, scaled by
    /// pushFactor and the physics circle's radius; refused when squared speed exceeds 200, while an
    /// underworld soul, against walls or sliding on an upward-facing contact.
    /// </summary>
    bool TryToPushOnEdge(Collider2D colParam)
    {
        if (controller.RigidB2D.velocity.sqrMagnitude > 200f) return false;
        if (colliderPhys && !Physics2D.GetIgnoreCollision(colParam, colliderPhys))
        {
            ColliderDistance2D hit = myCol.Distance(colParam);
            if (hit.isValid)
            {
                float angle = Vector3.Angle(hit.normal, new Vector2(0f, hit.normal.y));
                bool stepCheck = !controller.stateMachine.IsStateActive("Slide") || hit.normal.y <= 0f;
                bool underWorldSoul = controller.PlayerController && controller.PlayerController.underworldSoul;
                if ((!underWorldSoul && Mathf.Abs(angle) >= MaxSlopeAngle) && stepCheck && !controller.WallBack && !controller.WallFront)
                {
                    float pushFactor = GlobalGameParam.singleton.pushFactor;
                    if (controller.physicCircleCol) pushFactor *= controller.physicCircleCol.GetRadius();
                    controller.AddForceToRigidBody(-hit.normal * pushFactor);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Per-step pipeline: prune invalid entries, move lost grounds to the retry queue, report
    /// changes, handle platforms, then probe, retry, recheck angles, tick timers and re-sort. The
    /// order matters because later steps read collList as pruned here.
    /// </summary>
    public void FixedUpdate()
    {
        int savCollCount = collList.Count;
        // Removes null, disabled, inactive or out-of-layer grounds; c is stepped back after each
        // removal so no entry is skipped.
        for (int c = 0; c < collList.Count; c++)
        {
            if (collList[c] == null || (!collList[c].col || !collList[c].col.enabled ||
                !collList[c].col.gameObject.activeInHierarchy || ((1 << collList[c].col.gameObject.layer) & layers) == 0))
            {
                collList.RemoveAt(c);
                c--;
            }
        }
        // Exclusions are also dropped once the physics collider collides with them again.
        for (int c = 0; c < excludeList.Count; c++)
        {
            if (excludeList[c] == null || (!excludeList[c].enabled || !excludeList[c].gameObject.activeInHierarchy || ((1 << excludeList[c].gameObject.layer) & layers) == 0 ||
                !Physics2D.GetIgnoreCollision(excludeList[c], colliderPhys)))
            {
                excludeList.RemoveAt(c);
                c--;
            }
        }
        for (int c = 0; c < colliderToCheck.Count; c++)
        {
            if (colliderToCheck[c] == null || (!colliderToCheck[c].col || !colliderToCheck[c].col.gameObject.activeInHierarchy || !colliderToCheck[c].col.enabled
                || ((1 << colliderToCheck[c].col.gameObject.layer) & layers) == 0))
            {
                colliderToCheck.RemoveAt(c);
                c--;
            }
        }

        if (colliderPhys)
        {
            for (int c = 0; c < collList.Count; c++)
            {
                // Grounds with ignored collision, an expired timer or a collider held by the
                // one-way handler move to the retry queue, unless any current ground is tagged
                // "MovingPlatform", in which case all of them are kept.
                if (Physics2D.GetIgnoreCollision(collList[c].col, colliderPhys) || collList[c].lastCollidedTime < 0f ||
                    (controller.OneWayColliderHandler && controller.OneWayColliderHandler.ContainsCol(collList[c].col)))
                {
                    if (!IsOnMovingPlatform())
                    {
                        AddColliderToCheck(collList[c].col);
                        int indexInExcludeList = excludeList.IndexOfCustom(collList[c].col);
                        if (indexInExcludeList >= 0)
                        {
                            excludeList.RemoveAt(indexInExcludeList);
                        }
                        collList.RemoveAt(c);
                        c--;
                    }
                }
            }
        }

        if (savCollCount != collList.Count) SendIsGrounded();

        //Disable for a short time after falling from a roof
        if (disabledTime > 0f)
        {
            disabledTime -= Time.fixedDeltaTime;
        }

        // Any ground carrying RegisterControllers makes the character count as on a platform
        // mover; unstable platforms are then handled and IK is disabled when force was applied.
        isOnPlatformMover = IsOnPlatformMover();
        if (isOnPlatformMover)
        {
            bool ikNeedToBeDisable = false;
            savCollCount = collList.Count;
            for (int i = savCollCount - 1; i >= 0; i--)
            {
                if (collList[i] == null || collList[i].col == null) collList.RemoveAt(i);
                else ikNeedToBeDisable = ikNeedToBeDisable || ManageUnstablePlatforms(i);
            }

            if (ikNeedToBeDisable)
            {
                controller.IKDisable();
            }
        }

        ForceCheckUpdate();//Force every sec to check, in case of failed update trigger

        CheckPreviousCollider();
        UpdateColliderAngles(colliderPhys);
        UpdateCollidedTime();

        SortClosestAtFirst();

        UpdateSpecialGroundsLimits();
    }

    /// <summary>
    /// With full-angle walking, a closest ground tagged "NoFullAngle" caps the slope limit at 60
    /// degrees; any other closest ground restores the controller's limit.
    /// </summary>
    void UpdateSpecialGroundsLimits()
    {
        if(takeMaxSlopeStep && controller.maxSlopeAngle > 180f && collList.Count > 0 && collList[0] != null && collList[0].col)
        {
            if(collList[0].col.gameObject.CompareTag("NoFullAngle"))
            {
                overrideMaxSlopeAngle = 60f;
            }
            else
            {
                overrideMaxSlopeAngle = -1f;
            }
        }
    }

    /// <summary>
    /// Fallback probe: while no ground is held, CheckOnceGrounded runs once every
    /// forceCheckPlayerEvery seconds.
    /// </summary>
    void ForceCheckUpdate()
    {
        if (collList.Count <= 0)
        {
            if (nextForceCheckPlayer <= 0f)
            {
                CheckOnceGrounded();
                nextForceCheckPlayer = forceCheckPlayerEvery;
            }
            else nextForceCheckPlayer -= Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Angles are rechecked after a random delay in [0.75, 1] times updateEvery, for example
    /// between 0.15 and 0.2 s for 0.2, which spreads the work of many characters over different
    /// steps.
    /// </summary>
    void UpdateColliderAngles(Collider2D colliderPhys)
    {
        if (!shouldUpdateAngles)
            return;
        //Recalculate angle every x sec
        if (nextUpdate > 0f)
        {
            nextUpdate -= Time.fixedDeltaTime;
        }
        else
        {
            nextUpdate = UnityEngine.Random.Range(0.75f * updateEvery, updateEvery);
            int deleteCount = 0;

            for (int i = 0; i < collList.Count; i++)
                ClassicGroundAngleCheck(colliderPhys, ref deleteCount, ref i);
            if (deleteCount > 0) SendIsGrounded();
        }
    }

    /// <summary>
    /// Recomputes angle, normal and distance of ground i; i is passed by reference so the caller's
    /// loop steps back after a removal.
    /// </summary>
    void ClassicGroundAngleCheck(Collider2D colliderPhys, ref int deleteCount, ref int i)
    {
        ColliderDistance2D hit = colliderPhys.Distance(collList[i].col);
        ColliderDistance2D myHit = myCol.Distance(collList[i].col);
        if (hit.isValid && myHit.isValid)
        {
            Vector2 currentNormal = Vector2.Dot(myHit.normal, controller.transform.up) > 0f ? myHit.normal : -myHit.normal;

            float angle = MagicGeometry.AngleBetweenVector2(currentNormal, SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? Vector2.down : Vector2.up);
            if (Mathf.Abs(angle) > MaxSlopeAngle)
            {
                // The physics collider's normal is only used as a fallback when its contact point
                // is at or below the collider's center.
                if (hit.pointB.y <= colliderPhys.bounds.center.y)
                {
                    currentNormal = Vector2.Dot(hit.normal, controller.transform.up) > 0f ? hit.normal : -hit.normal;
                    angle = MagicGeometry.AngleBetweenVector2(currentNormal, SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? Vector2.down : Vector2.up);
                }
            }

            bool takenMaxStepMindCheck = false;
            bool throwColCauseNoRaycastHIt = false;

            if (takeMaxSlopeStep && MaxSlopeAngle > 180f && controller.LastAverageAngle != -1f)
            {
                if (Vector2.Angle((MagicGeometry.Vector2FromAngle(collList[i].angle)), MagicGeometry.Vector2FromAngle(angle)) > GlobalGameParam.singleton.maxSlopeStep && Vector2.Angle((MagicGeometry.Vector2FromAngle(controller.LastAverageAngle)), MagicGeometry.Vector2FromAngle(angle)) > GlobalGameParam.singleton.maxSlopeStep)
                {
                    takenMaxStepMindCheck = true;
                    // A large slope step keeps the ground only when a ray down from the circle, as
                    // long as its radius, still hits the ground layer.
                    if (!Physics2D.Raycast(myCol.transform.position, -controller.transform.up, myCol.GetRadius(), controller.groundLayer))
                    {
                        throwColCauseNoRaycastHIt = true;
                    }
                }
            }

            if (!myHit.isOverlapped || Mathf.Abs(angle) >= MaxSlopeAngle || throwColCauseNoRaycastHIt)
            {
                deleteCount++;
                AddColliderToCheck(collList[i].col);
                RemoveCollider(collList[i]);
                i--;
            }
            else
            {
                // After a large slope step the stored angle and normal keep their previous values;
                // only distances are refreshed.
                if (!takenMaxStepMindCheck)
                {
                    collList[i].normal = currentNormal;
                    collList[i].angle = angle;
                }
                collList[i].colDist = myHit;
                collList[i].distanceToController = hit.distance;
            }
        }
    }

    public string GetGroundType()
    {
        // Falls back to "Default" when the closest ground has no GroundFXInfo in its parents.
        return fxInfo ? fxInfo.type : "Default";
    }

    public GroundSlipperyInfo GetGroundSlipperyInfo()
    {
        return sliperryInfo;
    }
    
    /// <summary>
    /// True when any ground carries a RegisterControllers component.
    /// </summary>
    bool IsOnPlatformMover()
    {
        bool onPlatformMover = false;
        int cachedCollCount = collList.Count;
        for (int i = cachedCollCount - 1; i >= 0; i--)
        {
            if (collList[i].register != null)
            {
                onPlatformMover = true;
                break;
            }
        }
        return onPlatformMover;
    }

    bool IsOnMovingPlatform()
    {
        for (int i = 0; i < collList.Count; i++)
        {
            if (collList[i].col.gameObject.CompareTag("MovingPlatform")) return true;
        }
        return false;
    }

    /// <summary>
    /// For "AngularGround" grounds that are not already falling: an UnstablePlatform with a
    /// rigidbody registers the character and, while grounded and not jumping, is pushed down at the
    /// character's position by rotationSpeed times mass; any other falling platform starts falling.
    /// Without a FallingPlatform, the attached rigidbody is pushed by mass times
    /// angularGroundForce. Returns true when a push path was taken.
    /// </summary>
    bool ManageUnstablePlatforms(int i)
    {
        bool addForceToCtrl = false;
        if (collList[i].col.gameObject.CompareTag("AngularGround"))
        {
            FallingPlatform fallingPlat = (collList[i].col.gameObject.GetComponent<FallingPlatform>());
            if (fallingPlat == true)
            {
                if (fallingPlat == false || fallingPlat.alreadyFalling)
                    return addForceToCtrl;
                UnstablePlatform unstablePlat = fallingPlat as UnstablePlatform;
                if (unstablePlat != null && fallingPlat != null && controller != null && fallingPlat.rigid)
                {
                    unstablePlat.AddItemOnPlatform(controller.GroundCheckCollider);
                    if (!controller.IsJumping && controller.GetIsGrounded())
                    {
                        addForceToCtrl = true;
                        Vector3 rigidBodyTransform = controller.transform.up;
                        if (unstablePlat.ShouldAddForce(controller.transform.position))
                            unstablePlat.AddForceAtPosition(-rigidBodyTransform * unstablePlat.rotationSpeed * controller.RigidB2D.mass, controller.transform.position);
                    }
                }
                else fallingPlat.StartFalling();
            }
            else
            {
                Rigidbody2D rigid = collList[i].col.attachedRigidbody;
                if (rigid)
                {
                    addForceToCtrl = true;
                    Vector3 rigidBodyTransform = controller.transform.up;
                    rigid.AddForceAtPosition(-rigidBodyTransform * controller.RigidB2D.mass * GlobalGameParam.singleton.angularGroundForce, controller.transform.position);
                }
            }
        }
        return addForceToCtrl;
    }

    /// <summary>
    /// Re-enables the circle one physics step later and probes immediately, so contacts are rebuilt
    /// from scratch.
    /// </summary>
    public void ResetMyCol()
    {
        myCol.enabled = false;
        SingletonMagic<GlobalGameplayManager>.singleton.RunAfterOneFixedFrame(() =>
        {
            myCol.enabled = true;
            CheckOnceGrounded();
        });
    }

    /// <summary>
    /// Grounded when tracked grounds outnumber excluded colliders; for example 2 grounds and 1
    /// exclusion still count as grounded.
    /// </summary>
    public void SendIsGrounded()
    {
        if (controller != null && collList != null)
            controller.SetIsGrounded(collList.Count - excludeList.Count > 0);
    }

    internal void JustFlippedCharacter()
    {
        // Consumed by CheckStillGrounded, which then skips one pass.
        justFlipped = true;

    }

    public void OnTriggerEnter2D(Collider2D coll)
    {
        // Trigger colliders never count as ground.
        if (!myCol.enabled || coll.isTrigger) return;
        // Unknown colliders on the ground layers are validated, or queued when refused or while
        // disabledTime runs; known or out-of-layer ones only refresh their timer.
        if (!ContainsCollider(coll) && ((1 << coll.gameObject.layer) & layers) != 0)
        {
            if (disabledTime <= 0f)
            {
                if (AddColliderToList(coll))
                {
                    SendIsGrounded();
                }
                else AddColliderToCheck(coll);
            }
            else
            {
                AddColliderToCheck(coll);
            }
        }
        else
        {
            AddToCollideThisFrameIfNeeded(coll);
        }
    }
    public void OnCollisionEnter2D(Collision2D coll)
    {
        // Solid collisions go through the same path as trigger contacts.
        OnTriggerEnter2D(coll.collider);
    }
    public void OnTriggerExit2D(Collider2D coll)
    {
        // Leaving a collider removes it from every list, so it must be detected again before it
        // can count as ground.
        RemoveColliderFromAllLists(coll);

        SendIsGrounded();
    }
    public void OnCollisionExit2D(Collision2D coll)
    {
        OnTriggerExit2D(coll.collider);
    }

    /// <summary>
    /// Per-ground record: contact geometry, cached components and the countdown that keeps the
    /// ground alive.
    /// </summary>
    public class ColliderInfo
    {
        public Collider2D col;
        public PlatformEffector2D effector;
        public float angle;
        public ColliderDistance2D colDist;
        /// <summary>
        /// Distance between the physics collider and the ground; used for picking the closest
        /// ground.
        /// </summary>
        public float distanceToController;
        public RegisterControllers register;
        public Vector2 normal;

        /// <summary>
        /// Remaining grace in seconds before FixedUpdate may treat the contact as lost.
        /// </summary>
        public float lastCollidedTime;
        public ApplySimilarForces similarForceComp;
        /// <summary>
        /// Filled only for queued contacts by UpdatePreviousColliderPhysicContactInfo.
        /// </summary>
        public float lastCollidedAngle;
        public Vector2 lastCollidedNormal = Vector2.zero;

        /// <summary>
        /// Clears every field except colDist.
        /// </summary>
        public void Reset()
        {
            col = null;
            effector = null;
            angle = 0f;
            distanceToController = 0f;
            register = null;
            normal.x = normal.y = 0f;
            lastCollidedTime = 0f;
            similarForceComp = null;
            lastCollidedNormal.x = lastCollidedNormal.y = 0f;
            lastCollidedAngle = 0f;
        }
    }

}
