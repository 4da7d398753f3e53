/*
 * Base for components that react to objects inside two nested trigger zones, a center and an
 * exterior, found as children named CenterZone and ExteriorZone when not assigned. OnEnable
 * validates the zones and starts DoInterpolate, which calls Interpolate at intervals while either
 * zone holds objects, then calls ClearEffect. Once that loop has ended, Update restarts it as soon
 * as either trigger counts an object again. Subclasses decide what to do with each zone's object
 * list, and GetRatioCollider gives a 0 to 1 weight for how deep a position lies between the
 * exterior edge and the center box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;



/// <summary>
/// These callbacks also run in the editor outside play mode.
/// </summary>
[ExecuteInEditMode]
public abstract class DistanceInterpolate : MonoBehaviour
{
    [Header("Distance Interpolate")]
    public GameObject exteriorZoneGo;
    public GameObject centerZoneGo;

    public bool setExteriorZoneOnCenter = false;

    protected BoxCollider2D exteriorCollider;
    protected BoxCollider2D centerCollider;

    protected List<GameObject> positionsInsideCenterTrigger;
    protected List<GameObject> positionsInsideExteriorTrigger;

    protected CollidingEnumerator centerTrigger;
    protected CollidingEnumerator exteriorTrigger;

    protected Coroutine interpolateRun;

    WaitForSeconds waitForSeconds;

    public virtual void OnEnable()
    {
        // The interval is chosen once per enable, between 0.25 and 0.5 seconds.
        waitForSeconds = new WaitForSeconds(Random.Range(0.25f, 0.5f));

        if (exteriorZoneGo == null)
        {
            Transform exteriorTransform = transform.Find("ExteriorZone");
            if (exteriorTransform)
            {
                exteriorZoneGo = exteriorTransform.gameObject;
            }
        }

        if (centerZoneGo == null)
        {
            Transform centerTransform = transform.Find("CenterZone");
            if (centerTransform)
            {
                centerZoneGo = centerTransform.gameObject;
            }
        }

        // If any zone or component is missing, errors are logged and no coroutine is started.
        if (CheckForErrors() == true)
        {
            return; //disable exec
        }

        positionsInsideCenterTrigger = new List<GameObject>();
        positionsInsideExteriorTrigger = new List<GameObject>();


        // Stops a loop left over from an earlier enable, so only one runs.
        if (interpolateRun != null)
        {
            StopCoroutine(interpolateRun);
        }


        interpolateRun = StartCoroutine(DoInterpolate());
    }

    public virtual void OnDisable()
    {
        // CheckForErrors repeats its lookups and logging here. When something is missing, this
        // returns without stopping coroutines.
        if (CheckForErrors() == true)
        {
            return;
        }

        StopAllCoroutines();
    }

    IEnumerator DoInterpolate()
    {
        // The do-while runs Interpolate at least once, even when both zones are already empty.
        do
        {
            Interpolate();
            yield return waitForSeconds;
        }
        while (positionsInsideExteriorTrigger.Count > 0 || centerTrigger.GetCollidingObjectCount() > 0);

        ClearEffect();
        // Nulling the handle lets Update start a new loop.
        interpolateRun = null;
    }

    protected virtual void ClearEffect()
    {

    }

    public void Update()
    {
        if (interpolateRun == null)
        {
            if (exteriorTrigger != null)
            {
                if (exteriorTrigger.GetCollidingObjectCount() > 0 || centerTrigger.GetCollidingObjectCount() > 0)
                {
                    interpolateRun = StartCoroutine(DoInterpolate());
                }
            }
        }
    }

    /// <summary>
    /// Replaces both lists with fresh snapshots on each call and hands them to the subclass hooks.
    /// Overrides call this base first.
    /// </summary>
    public virtual void Interpolate()
    {
        //update all current positions of colliders inside each zone
        positionsInsideCenterTrigger = centerTrigger.GetCollidersPositions();
        positionsInsideExteriorTrigger = exteriorTrigger.GetCollidersPositions();

        DoSomethingWithCenterTriggerObjects(positionsInsideCenterTrigger);
        DoSomethingWithExteriorTriggerObjects(positionsInsideExteriorTrigger);
    }

    public abstract void DoSomethingWithCenterTriggerObjects(List<GameObject> centerObjects);

    public abstract void DoSomethingWithExteriorTriggerObjects(List<GameObject> exteriorObjects);


    /// <summary>
    /// Takes d, pos's distance to the center box. It then finds D, the distance from the center
    /// edge to the exterior edge along the same direction, by projecting a point past the exterior
    /// bounds and clamping it back inside. It returns clamp(1 - d / D, 0, 1). Example: center spans
    /// x -10 to 10, exterior -30 to 30, pos at x 20: d = 10, the projected point clamps to x 30, D
    /// = 20, ratio 0.5.
    /// </summary>
    public static float GetRatioCollider(Vector2 pos, Collider2D centerCollider, Collider2D exteriorCollider)
    {
        float ratio = 0;

        Vector2 pointOnCenter = centerCollider.bounds.ClosestPoint(pos);
        Vector2 toPointVec = (pos - pointOnCenter);
        float distFromCenter = toPointVec.magnitude;

        Vector2 theoricalPoiontInExterior = toPointVec.normalized * exteriorCollider.bounds.size.magnitude + pointOnCenter;
        Vector2 pointOnExterior = exteriorCollider.bounds.ClosestPoint(theoricalPoiontInExterior);
        float distSizeExteriorFromCenter = (pointOnCenter - pointOnExterior).magnitude;

        // D is zero when there is no direction to project along. Substituting d then gives ratio 0
        // for any d above zero.
        if (distSizeExteriorFromCenter == 0)
        {
            distSizeExteriorFromCenter = distFromCenter;
        }
        ratio = Mathf.Clamp(1 - distFromCenter / distSizeExteriorFromCenter, 0, 1);

        return ratio;
    }

    /// <summary>
    /// Returns true when anything required is missing. It also assigns both triggers and both
    /// colliders, so OnEnable depends on it for initialization.
    /// </summary>
    private bool CheckForErrors()
    {
        bool check = false;

        // Returns early because the lookups below would dereference the missing zone objects.
        if (!exteriorZoneGo || !centerZoneGo)
        {
            MagicDebug.DebugLogError("missing ExteriorZone or CenterZone GOs on " + gameObject + " childs. Check naming !");
            check = true;
            return check;
        }

        centerTrigger = centerZoneGo.GetComponentInChildren<CollidingEnumerator>();
        if (centerTrigger == null)
        {
            MagicDebug.DebugLogError("centerZoneGo does not have a CollidingEnumerator Component,  in DistanceInterpolate on " + this.gameObject);
            check = true;
        }
        exteriorTrigger = exteriorZoneGo.GetComponentInChildren<CollidingEnumerator>();
        if (exteriorTrigger == null)
        {
            MagicDebug.DebugLogError("exteriorZoneGo does not have a CollidingEnumerator Component,  in DistanceInterpolate on " + this.gameObject);
            check = true;
        }
        centerCollider = centerZoneGo.GetComponent<BoxCollider2D>();
        if (centerCollider == null)
        {
            MagicDebug.DebugLogError("centerZoneGo does not have a BoxCollider2D Component,  in DistanceInterpolate on " + this.gameObject);
            check = true;
        }
        exteriorCollider = exteriorZoneGo.GetComponent<BoxCollider2D>();
        if (exteriorCollider == null)
        {
            MagicDebug.DebugLogError("exteriorZoneGo does not have a BoxCollider2D Component,  in DistanceInterpolate on " + this.gameObject);
            check = true;
        }

        return check;
    }
}
