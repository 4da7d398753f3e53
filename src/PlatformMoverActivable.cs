/*
 * Drives referenced platform movers toward a target transform on activation and back to a
 * remembered start position on deactivation. OnEnable registers the per-type init and activation
 * callbacks before the base class runs init over the references, so InitPlatformMover fills
 * moverData first. Activation requests for a mover with no entry are ignored. Each move runs as a
 * coroutine stored in that mover's MoverDatum, so a new request stops the one in progress. The
 * coroutines steer the mover each frame from its rigidbody position, then stop it and snap its
 * transform to the destination.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

[AddComponentMenu("Activable/PlatformMoverActivable")]
public class PlatformMoverActivable : ReferenceActivable
{
    /// <summary>
    /// Per-mover state kept between init and moves: the return point, the Rigidbody2D whose
    /// position is read while steering, and the running move coroutine so it can be stopped.
    /// </summary>
    private class MoverDatum
    {
        public Vector3 startPosition;
        public Rigidbody2D rigidbody;
        public Coroutine routine;
    }

    /// <summary>
    /// Keyed by mover; entries are created only in InitPlatformMover and are overwritten if a mover
    /// is initialized again.
    /// </summary>
    private readonly Dictionary<PlatformMover, MoverDatum> moverData = new Dictionary<PlatformMover, MoverDatum>();
    public Transform target;
    public Transform start;
    public bool followMovingTarget;
    /// <summary>
    /// Arrival radius, compared squared, so the default 0.05 means a squared distance of 0.0025 or
    /// less.
    /// </summary>
    public float minDistSnapToTarget = 0.05f;

    private static readonly System.Type[] compatibleTypes = new System.Type[] { typeof(GameObject), typeof(Reference), typeof(PlatformMover) };
    public override System.Type[] CompatibleTypes { get { return compatibleTypes; } }
    
    public override void OnEnable()
    {
        // These must be registered before base.OnEnable, which immediately runs initCallbacks over
        // every reference.
        initCallbacks[typeof(PlatformMover)] = (UnityEngine.Object reference) => { InitPlatformMover(reference as PlatformMover); };
        initCallbacks[typeof(GameObject)] = (UnityEngine.Object reference) => { InitPlatformMover((reference as GameObject).GetComponent<PlatformMover>()); };

        activationCallbacks[typeof(PlatformMover)] = (bool activated, UnityEngine.Object reference) => { ActivatePlatformMover(activated, reference as PlatformMover); };
        activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) => { ActivatePlatformMover(activated, (reference as GameObject).GetComponent<PlatformMover>()); };
        
        base.OnEnable();
    }

    private void InitPlatformMover(PlatformMover mover)
    {
        if (!mover) return;
        // The return point is the start transform if one is set, otherwise the mover's own
        // position at init time.
        moverData[mover] = new MoverDatum
        {
            startPosition = start == null ? mover.transform.position : start.position,
            rigidbody = mover.GetComponent<Rigidbody2D>(),
            routine = null
        };
        // Movers stay disabled between moves, except UnstablePlatform movers, which are left
        // enabled.
        if (!(mover is UnstablePlatform)) mover.enabled = false;
    }

    public void ActivatePlatformMover(bool activated, PlatformMover mover)
    {
        if (!mover || !moverData.ContainsKey(mover)) return;
        // With followMovingTarget set, activation and deactivation both chase target; the computed
        // to only feeds MoveTo.
        Vector3 to = activated ? target.position : moverData[mover].startPosition;
        // Stopping the previous routine keeps a single coroutine steering each mover.
        if (moverData[mover].routine != null) StopCoroutine(moverData[mover].routine);
        if (followMovingTarget) moverData[mover].routine = StartCoroutine(MoveToMovingTarget(mover, target));
        else moverData[mover].routine = StartCoroutine(MoveTo(mover, to));
        
    }

    private IEnumerator MoveTo(PlatformMover mover, Vector3 to)
    {
        MoverDatum datum;
        if (!moverData.TryGetValue(mover, out datum)) yield break;

        // Direction is computed in 2D from the rigidbody position, so z is dropped.
        mover.platformMover_direction = ((Vector2)to - datum.rigidbody.position).normalized;
        mover.ActivatePlatformMover();
        mover.enabled = true;
        float sqrMag = float.PositiveInfinity;
        float lastSqrMag = sqrMag;
        // Starting at infinity lets the first check pass, so at least one frame is yielded. The
        // loop then ends when the squared distance reaches the snap radius or grows from the
        // previous frame, meaning an overshoot. With radius 0.05 and squared distances 4, 1, 0.01,
        // 0.04, the loop exits at 0.04 because it exceeds 0.01.
        while (sqrMag <= lastSqrMag && sqrMag > minDistSnapToTarget * minDistSnapToTarget)
        {
            yield return null;
            mover.platformMover_direction = ((Vector2)to - datum.rigidbody.position).normalized;
            lastSqrMag = sqrMag;
            sqrMag = ((Vector2)to - datum.rigidbody.position).sqrMagnitude;
        }
        // Velocity is zeroed and the transform is snapped to the destination, so the platform ends
        // exactly there even when the loop stopped on an overshoot.
        datum.rigidbody.velocity = Vector2.zero;
        mover.DeactivatePlatformMover();
        if (!(mover is UnstablePlatform)) mover.enabled = false;
        mover.transform.position = to;
    }

    private IEnumerator MoveToMovingTarget(PlatformMover mover, Transform to)
    {
        MoverDatum datum;
        if (!moverData.TryGetValue(mover, out datum)) yield break;

        // Same steps as MoveTo, but to.position is read every frame, so the destination follows a
        // target that moves during travel.
        mover.platformMover_direction = ((Vector2)to.position - datum.rigidbody.position).normalized;
        mover.ActivatePlatformMover();
        mover.enabled = true;
        float sqrMag = float.PositiveInfinity;
        float lastSqrMag = sqrMag;
        while (sqrMag <= lastSqrMag && sqrMag > minDistSnapToTarget * minDistSnapToTarget)
        {
            yield return null;
            mover.platformMover_direction = ((Vector2)to.position - datum.rigidbody.position).normalized;
            lastSqrMag = sqrMag;
            sqrMag = ((Vector2)to.position - datum.rigidbody.position).sqrMagnitude;
        }
        datum.rigidbody.velocity = Vector2.zero;
        mover.DeactivatePlatformMover();
        if (!(mover is UnstablePlatform)) mover.enabled = false;
        mover.transform.position = to.position;
    }

    /// <summary>
    /// Draws red collider outlines at the target and green ones at the start transform; setting
    /// Gizmos.matrix first places each box relative to that point.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (target == null) return;

        Matrix4x4 m = Matrix4x4.TRS(target.position, this.transform.rotation, Vector3.one);
        Gizmos.matrix = m;

        foreach (UnityEngine.Object reference in References)
        {
            DrawGizmo(reference, Color.red, target.position);
        }

        if (start != null)
        {
            m = Matrix4x4.TRS(start.position, start.rotation, Vector3.one);
            Gizmos.matrix = m;

            foreach (UnityEngine.Object reference in References)
            {
                PlatformMover mover = reference as PlatformMover;
                if (mover == null && reference is GameObject) mover = ((GameObject)reference).GetComponent<PlatformMover>();
                if (mover == null) continue;

                Vector3 pos;
                if (start != null) pos = start.position;
                else if (reference is GameObject) pos = ((GameObject)reference).transform.position;
                else if (reference is PlatformMover) pos = ((PlatformMover)reference).transform.position;
                else return;

                DrawGizmo(reference, Color.green, pos);
            }
        }
    }

    /// <summary>
    /// The box is drawn at the collider's offset within the current Gizmos.matrix, so callers
    /// position it by setting the matrix beforehand.
    /// </summary>
    private void DrawGizmo(UnityEngine.Object reference, Color color, Vector3 position)
    {
        BoxCollider2D collider = null;
        PlatformMover mover = reference as PlatformMover;

        if (mover == null)
        {
            GameObject go = reference as GameObject;
            if (go != null) collider = go.GetComponent<BoxCollider2D>();
        }
        else
        {
            collider = mover.GetComponent<BoxCollider2D>();
        }

        if (collider == null) return;
        Gizmos.color = color;

        Gizmos.DrawWireCube(collider.offset, collider.size);
    }

    /// <summary>
    /// Places each reference at the target position; GameObject references are moved through their
    /// own transform.
    /// </summary>
    public override void Load()
    {
        foreach (UnityEngine.Object reference in References)
        {
            PlatformMover mover = reference as PlatformMover;
            if (mover == null && reference is GameObject)
            {
                ((GameObject)reference).transform.position = target.position;
                continue;
            }
            mover.transform.position = target.position;
        }
    }
}
