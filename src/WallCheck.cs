/*
 * Detects walls in front of or behind a Custom2DController and keeps the controller's matching
 * wall side set or unset. Trigger entries and a periodic downward box cast pass candidate
 * colliders to WallDataCheck, which confirms each one with a circle cast and a slope-angle test.
 * Confirmed colliders go into walls, and the controller's SetWall method for this side is called.
 * FixedUpdate prunes destroyed or disabled colliders every step, unsets the side and
 * lastWallRegister once the list is empty, and reruns the full check every CHECK_EVERY seconds.
 * Trigger callbacks do nothing until Start has found boxCol and controller.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using System.Linq;

public class WallCheck : MonoBehaviour
{
    public RegisterControllers lastWallRegister { get; set; }
    public Vector2 hitPosition { get; private set; }
    public Collider2D lastHit { get; private set; }
    public GameObject controllerGameObject;
    public float lastAngle;
    public bool fromTransformUp;

    /// <summary>
    /// True makes this check serve the controller's front and look along the sprite direction;
    /// false makes it serve the back and look the other way.
    /// </summary>
    public bool isFront = true;

    public LayerMask layerGround = 0;
    /// <summary>
    /// Used in place of the controller's maxSlopeAngle only when it is above zero.
    /// </summary>
    public float overrideMaxSlopeAngle = -1;
    private BoxCollider2D boxCol = null;
    private Custom2DController controller = null;

    List<Collider2D> walls = new List<Collider2D>();

    private float nextCheck = 0;
    const float CHECK_EVERY = 0.6f;

    /// <summary>
    /// Fixed buffers for the non-allocating casts, so a cast reports at most five circle hits or
    /// three box hits.
    /// </summary>
    RaycastHit2D[] hitArray = new RaycastHit2D[5];
    RaycastHit2D[] results = new RaycastHit2D[3];

    public void Start()
    {
        if (layerGround == 0)
        {
            // A zero mask defaults to the single layer named Ground.
            layerGround = 1 << LayerMask.NameToLayer("Ground");
        }
        if (!controllerGameObject)
        {
            MagicDebug.DebugLog("controllerGameObject not set in WallCheck");
        }
        boxCol = GetComponent<BoxCollider2D>();
        if (!boxCol)
        {
            MagicDebug.DebugLog("no BoxCollider2D in WallCheck");
        }
        controller = controllerGameObject.GetComponent<Custom2DController>();
    }

    public void OnEnable()
    {
        walls.Clear();
    }

    public void OnTriggerEnter2D(Collider2D coll)
    {
        if (!boxCol || !controller)
        {
            return;
        }
        if (WallDataCheck(coll))
        {
            walls.AddUniqueList(coll);
            if (isFront)
            {
                controller.SetWallCurrentDirection();
            }
            else
            {
                controller.SetWallBackDirection();
            }
        }
    }

    private bool OneWayCheck(Collider2D coll)
    {
        PlatformEffector2D pe = coll.GetComponent<PlatformEffector2D>();
        if (pe && pe.useOneWay)
        {
            return false;
        }
        return true;
    }

    public bool Contains(Collider2D col)
    {
        return walls.ContainsCustom(col);
    }

    public Vector2 GetBoxSize()
    {
        return new Vector2(MagicMath.SetSign(boxCol.size.x * transform.lossyScale.x, 1), boxCol.size.y * transform.lossyScale.y);
    }

    private bool WallDataCheck(Collider2D coll)
    {
        // Triggers and colliders outside layerGround are never walls.
        if (coll != null && (coll.isTrigger || (1 << coll.gameObject.layer & layerGround) == 0))
        {
            return false;
        }

        Vector2 existingSize = GetBoxSize();

        bool currentRule = SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule);
        Vector2 dir = transform.position;
        bool walkingOnRoof = controller.WalkOnRoof();


        Vector2 rayDir;

        if (fromTransformUp)
        {
            // The cast origin starts from the box offset. Its vertical part flips under the
            // reverse gravity rule, and its sideways part sits on the checked side. Walking on the
            // roof and reverse gravity each flip the side again, so both together cancel out.
            dir += (Vector2)transform.up * boxCol.offset.y * (currentRule ? -1 : 1) + Vector2.right * controller.GetSpriteDirection() * Mathf.Abs(boxCol.offset.x) * (isFront ? 1 : -1) * (walkingOnRoof ? -1 : 1) * (currentRule ? -1 : 1);
            rayDir = (Vector2)transform.right * existingSize.x * Mathf.Sign(GetDirection().x) * (walkingOnRoof ? -1 : 1) * (currentRule ? -1 : 1);
        }
        else
        {
            dir += Vector2.up * boxCol.offset.y * (currentRule ? -1 : 1) + Vector2.right * Mathf.Abs(boxCol.offset.x) * GetDirection().x * (walkingOnRoof ? -1 : 1) * (currentRule ? -1 : 1);
            rayDir = existingSize.x * GetDirection() * (walkingOnRoof ? -1 : 1) * (currentRule ? -1 : 1);
        }

        int ind = -1;
        // A circle the height of the box is swept 1.5 box widths toward the checked side, and only
        // the hit on the collider under test counts.
        int count = Physics2D.CircleCastNonAlloc(dir, existingSize.y, rayDir, hitArray, existingSize.x * 1.5f, layerGround);

        for (int i = 0; i < count; i++)
        {
            if (hitArray[i] && hitArray[i].collider.GetHashCode() == coll.GetHashCode())
            {
                ind = i;
                break;
            }
        }
        if (ind != -1)
        {
            float angle = 0;
            if (fromTransformUp)
            {
                angle = Vector2.Angle(hitArray[ind].normal, transform.up);
            }
            else
            {
                // Without fromTransformUp, the normal is measured from world up or world down,
                // whichever it faces. Floors and ceilings both read near 0 and a vertical wall
                // reads 90; e.g. a normal of (0.5, 0.866) gives 30.
                if (hitArray[ind].normal.y > 0)
                {
                    angle = Vector2.Angle(hitArray[ind].normal, Vector2.up); 
                }
                else
                {
                    angle = Vector2.Angle(hitArray[ind].normal, -Vector2.up);
                }
            }
            // Only surfaces steeper than the slope limit count as walls. One-way platforms never
            // make the method return true and never set lastWallRegister, but for non-player
            // controllers they still update lastAngle, hitPosition and lastHit.
            if (angle > (overrideMaxSlopeAngle > 0 ? overrideMaxSlopeAngle : controller.maxSlopeAngle))
            {
                bool oneWay = !OneWayCheck(hitArray[ind].collider);
                RegisterControllers rc = hitArray[ind].transform.GetComponentInParent<RegisterControllers>();
                if (rc != null && !oneWay)
                {
                    lastWallRegister = rc;
                }

                if (!controller.isPlayer || !oneWay)
                {
                    lastAngle = angle;
                    hitPosition = hitArray[ind].point;
                    lastHit = coll;
                    return !oneWay;
                }
            }
        }
        // Every path that gets here, including one-way hits for players, resets lastAngle.
        lastAngle = 0;
        return false;
    }
    void RemovePlatformRegister()
    {
        lastWallRegister = null;
    }
    public void FixedUpdate()
    {
        if (!boxCol)
        {
            return;
        }
        // Pruning runs every step, while the full recheck below waits for the countdown to pass
        // zero; with a 0.02 fixed step that is about every 31 steps.
        UnsetWall();
        if (nextCheck > 0)
        {
            nextCheck -= Time.fixedDeltaTime;
            return;
        }
        nextCheck = CHECK_EVERY;
        ForceCheck();

        if (isFront)
        {
            controller.RefreshWallFront();
        }
    }

    public void ForceCheck()
    {
        if (boxCol)
        {
            // Colliders the box touches within 0.01 below it go through the same path as trigger
            // entries. After that, every stored wall is revalidated, and stepping i back after
            // RemoveAt keeps the next element from being skipped.
            int count = boxCol.Cast(Vector2.down, results, 0.01f, true);
            for (int i = 0; i < count; i++)
            {
                OnTriggerEnter2D(results[i].collider);
            }
            for (int i = 0; i < walls.Count; i++)
            {
                if (!WallDataCheck(walls[i]))
                {
                    walls.RemoveAt(i);
                    i--;
                }
            }
            UnsetWall();
        }
        if (walls.Count > 0)
        {
            // The controller's wall side is set at most once, and only when it is not already set.
            for (int i = 0; i < walls.Count; i++)
            {
                if (isFront)
                {
                    if (!controller.WallFront)
                    {
                        controller.SetWallCurrentDirection();
                        break;
                    }
                }
                else
                {
                    if (!controller.WallBack)
                    {
                        controller.SetWallBackDirection();
                        break;
                    }
                }
            }
        }
    }

    public bool ContainsTag(string tag)
    {
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i] && walls[i].CompareTag(tag))
            {
                return true;
            }
        }
        return false;
    }

    public void Refresh()
    {
        if (walls.Count > 0)
        {
            if (isFront)
            {
                controller.SetWallCurrentDirection();
            }
            else
            {
                controller.SetWallBackDirection();
            }
        }
        else
        {
            UnsetWall();
        }
    }

    public void OnTriggerExit2D(Collider2D coll)
    {
        // Exit compares against the controller's groundLayer index, not the layerGround mask used
        // on entry.
        if (controller && coll.gameObject.layer == controller.groundLayer)
        {
            walls.Remove(coll);
            UnsetWall();
        }
    }

    void UnsetWall()
    {
        if (!controller)
        {
            return;
        }
        for (int i = 0; i < walls.Count; i++)
        {
            if (!walls[i] || !walls[i].enabled || !walls[i].gameObject.activeInHierarchy)
            {
                walls.RemoveAt(i);
                i--;
            }
        }
        // The controller is only touched once no wall is left, so a single remaining wall keeps
        // the side marked.
        if (walls.Count <= 0)
        {
            RemovePlatformRegister();
            if (isFront)
            {
                if (controller.WallFront)
                {
                    controller.UnsetWallCurrentDirection();
                }
            }
            else
            {
                if (controller.WallBack)
                {
                    controller.UnsetWallBackDirection();
                }
            }
        }
    }

    public void Clear()
    {
        walls.Clear();
        UnsetWall();
    }

    public Vector2 GetDirection()
    {
        // Returns right or left: the sprite direction, negated for the back check and negated
        // again when walking on the roof. For example, sprite direction 1 with a back check on the
        // roof gives right.
        return Vector2.right * (isFront ? controller.GetSpriteDirection() : -controller.GetSpriteDirection()) * (controller.WalkOnRoof() ? -1 : 1);
    }
}
