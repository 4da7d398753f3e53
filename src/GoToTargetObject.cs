/*
 * Steers a Rigidbody2D toward a target each physics step. Torque turns its forward axis (up, or
 * right when basedOnRight), and force pushes along it, both read from curves over normalised
 * distance or elapsed time. The target is set in the inspector or re-picked each step as the
 * nearest live, controlled player. On reach or timeout, motion stops, the body can slide onto the
 * exact point, an fx spawns, listed particles stop and the object returns to the pool. Reset, run
 * from OnEnable, restores per-flight state for reuse.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Magic;
using Magic.Helpers;
using UnityEngine.UI;

public class GoToTargetObject : MonoBehaviour
{
    #region INSPECTOR

    #region General

    [Header("General")]
    public TimeOrDistanceBased type = TimeOrDistanceBased.Distance;
    public float maxTorque = 100f;
    public float maxSpeed = 100f;
    public Transform target = null;
    public bool getNearestPlayerAsTarget = false;
    public Vector3 globalTargetOffset = Vector3.zero;
    public bool basedOnRight = false;

    #endregion

    #region Reach target

    [Header("Reach target")]
    public float minDistToTarget = 2f;
    public float minimumTimeCannotReachTarget = 0.5f;

    public bool shouldDestroy = true;
    public float destroyOnReachDelay = .5f;

    [Header("to Activate On Reach Target")]
    [FxName]
    public string toSpawnOnReach;
    public ParticleSystem[] toDisableOnReach;

    public float autoActivateAfter = 5f;
    public float autoTouchTargetAfter = -1f;
    public bool touchExactTargetAtEnd = true;
    [Magic.Helpers.ShowOnCondition("touchExactTargetAtEnd", false)]
    public float timeToTouchExactTargetAtEnd = 0.25f;
	    
    #endregion

    #region Distance Based

    [Header("Distance Based")]
    public float maxDistanceToTarget = 20f;
    public AnimationCurve torqueSpeed_DependingOnDistanceToTarget;
    public AnimationCurve movementSpeed_DependingOnDistanceToTarget;

    #endregion

    #region Time Based

    [Header("Time Based")]
    public float timeDuration = 5f;
    public AnimationCurve torqueSpeed_DependingOnTime;
    public AnimationCurve movementSpeed_DependingOnTime;

    #endregion

    #endregion

    #region MEMBERS

    float turnTorque = 1f, speed = 1f;
    float startedSince = 0f;
    Rigidbody2D rigidBod;
    float distToTarget;
    Vector2 targetOffset;
    bool dead = false;
    bool initOffsetDone = false;

    #endregion

    #region BASE METHODS

    // Use this for initialization
    void Start()
    {
        globalTargetOffset = MagicGeometry.NoInfinity(globalTargetOffset);

        if (!rigidBod)
        {
            rigidBod = GetComponent<Rigidbody2D>();
        }

        targetOffset = MagicGeometry.NoInfinity(targetOffset);
    }

    public void OnEnable()
    {
        // Resets only in the editor, or when the game started from the build scene and the scene
        // loader has finished loading. Otherwise the previous flight's state is kept.
        if ((ScenesLoader.GameFromBuildScene && SingletonNoEdit<ScenesLoader>.singleton.loaded) || Application.isEditor)
        {
            Reset();
        }
    }

    void ActivateParticles(bool activate)
    {
        // Null entries are skipped. Stopping also turns emission off, so nothing new is emitted.
        for (int i = 0; i < toDisableOnReach.Length; i++)
        {
            if (!toDisableOnReach[i])
            {
                continue;
            }

            var emission = toDisableOnReach[i].emission;
            emission.enabled = activate;

            if (activate)
            {
                toDisableOnReach[i].Play();
            }
            else
            {
                toDisableOnReach[i].Stop();
            }
        }
    }

    #endregion

    #region MAIN METHODS

    private void FixedUpdate()
    {
        if (dead)
        {
            return;
        }

        if (getNearestPlayerAsTarget)
        {
            GetBestPlayer();
        }

        if (!target)
        {
            return;
        }

        InitOffset();

        Vector2 neededTarget = (Vector2)target.position + targetOffset;
        Vector2 direction = neededTarget - (Vector2)transform.position;

        distToTarget = direction.magnitude;

        startedSince += Time.fixedDeltaTime;

        // Parsed as (past the grace time and close enough) or past autoActivateAfter. With
        // defaults, closeness is ignored for the first 0.5 s, and the flight ends at 5 s whatever
        // the distance.
        if (startedSince > minimumTimeCannotReachTarget && distToTarget < minDistToTarget || startedSince > autoActivateAfter)
        {
            ActionWhenTouchingTarget();

            return;
        }
        else if (autoTouchTargetAfter > 0f && startedSince > autoTouchTargetAfter)
        {
            dead = true;

            rigidBod.velocity = Vector2.zero;
            rigidBod.angularVelocity = 0f;

            StartCoroutine(GoToExactTarget());

            return;
        }

        if (type == TimeOrDistanceBased.Distance)
        {
            // Distance is normalised by maxDistanceToTarget before sampling. At 10 units with the
            // default 20, the curves are sampled at 0.5, then scaled by maxTorque and maxSpeed.
            turnTorque = torqueSpeed_DependingOnDistanceToTarget.Evaluate(distToTarget / maxDistanceToTarget) * maxTorque;
            speed = movementSpeed_DependingOnDistanceToTarget.Evaluate(distToTarget / maxDistanceToTarget) * maxSpeed;
        }
        else if (type == TimeOrDistanceBased.Time)
        {
            turnTorque = torqueSpeed_DependingOnTime.Evaluate(startedSince / timeDuration) * maxTorque;
            speed = movementSpeed_DependingOnTime.Evaluate(startedSince / timeDuration) * maxSpeed;
        }

        GetRightAngle(neededTarget);
        GoForward();
    }

    /// <summary>
    /// Chooses the offset once per flight from the first target seen: the VisualCenterOffset of a
    /// Custom2DController when globalTargetOffset is zero, else globalTargetOffset. A later switch
    /// to another nearest player keeps this offset.
    /// </summary>
    void InitOffset()
    {
        if (!initOffsetDone)
        {
            initOffsetDone = true;

            if (target)
            {
                Custom2DController customBehavior = target.GetComponent<Custom2DController>();

                if (customBehavior && globalTargetOffset == Vector3.zero)
                {
                    targetOffset = customBehavior.VisualCenterOffset;
                }
                else
                {
                    targetOffset = globalTargetOffset;
                }
            }
        }
    }

    #region On Reach Target

    /// <summary>
    /// Setting dead stops FixedUpdate from steering or re-triggering while the end sequence runs.
    /// </summary>
    public void ActionWhenTouchingTarget()
    {
        dead = true;

        rigidBod.velocity = Vector2.zero;
        rigidBod.angularVelocity = 0f;

        if (touchExactTargetAtEnd)
        {
            StartCoroutine(GoToExactTarget());
        }
        else
        {
            EffectiveEnd();
        }
    }

    /// <summary>
    /// Each frame the lerp starts from the current position toward the live target. Because ratio
    /// is updated after the move, the first frame does not move. With 0.25 s and 0.02 s frames the
    /// loop runs 14 frames, then a final MovePosition lands exactly. That final move is the only
    /// step when the duration is 0 or less.
    /// </summary>
    IEnumerator GoToExactTarget()
    {
        if (timeToTouchExactTargetAtEnd > 0f)
        {
            float time = 0f;
            float ratio = 0f;

            while (ratio < 1f)
            {
                rigidBod.MovePosition(Vector2.Lerp(rigidBod.position, (Vector2)target.position + targetOffset, ratio));

                ratio = time / timeToTouchExactTargetAtEnd;
                time += Time.deltaTime;

                yield return null;
            }

        }

        rigidBod.MovePosition((Vector2)target.position + targetOffset);

        EffectiveEnd();
    }

    /// <summary>
    /// After destroyOnReachDelay the object is released to the PrefabPool rather than destroyed.
    /// With shouldDestroy false it stays where it stopped.
    /// </summary>
    void EffectiveEnd()
    {
        FxSpawner.SpawnFx(toSpawnOnReach, transform.position, default(Quaternion));

        ActivateParticles(false);

        if (shouldDestroy)
        {
            MagicUtility.RunAfter(this, () => { PrefabPool.Release(gameObject); }, destroyOnReachDelay);
        }
    }
	    
    #endregion

    #region Even More Private Methods

    public void GoForward()
    {
        rigidBod.AddForce(speed * (basedOnRight ? transform.right : transform.up));
    }

    /// <summary>
    /// Picks the turn side by comparing the clockwise and counter-clockwise angles from the forward
    /// axis to the target. The result is +1 when clockwise is smaller and -1 otherwise, ties
    /// included.
    /// </summary>
    public void GetRightAngle(Vector2 neededTarget)
    {
        Vector3 wantedDirection = (Vector3)neededTarget - transform.position;

        float angleObusToTarget = MagicGeometry.GetClockWiseAngleBetween(basedOnRight ? transform.right : transform.up, wantedDirection);
        float angleTargetToObus = MagicGeometry.GetCounterClockWiseAngleBetween(basedOnRight ? transform.right : transform.up, wantedDirection);
        float turnDir = Mathf.Abs(angleObusToTarget) < Mathf.Abs(angleTargetToObus) ? 1f : -1f;

        rigidBod.AddTorque(turnTorque * turnDir);
    }

    /// <summary>
    /// Also clears target, so unless getNearestPlayerAsTarget is set, something must assign a new
    /// target after enabling; until then FixedUpdate does nothing.
    /// </summary>
    public void Reset()
    {
        initOffsetDone = false;
        target = null;

        startedSince = 0f;

        turnTorque = 1f;
        speed = 1f;

        distToTarget = 0f;

        dead = false;

        ActivateParticles(true);
    }

    /// <summary>
    /// Candidates are active Player-tagged objects with a Custom2DController that is a player or
    /// controlled, alive and not invisible. The closest one after sorting becomes the target. With
    /// no candidate, the previous target is kept.
    /// </summary>
    void GetBestPlayer()
    {
        var aliveAndInControlOnes = new List<GameObject>();
        var enemies = GameObject.FindGameObjectsWithTag("Player");

        Custom2DController playerController;

        foreach (var enemy in enemies)
        {
            playerController = enemy.GetComponent<Custom2DController>();
            if (enemy.activeSelf && playerController != null)
            {
                if (playerController.isPlayer || playerController.isControlled)
                {
                    if (!playerController.IsDead && !playerController.Invisible)
                    {
                        aliveAndInControlOnes.Add(enemy);
                    }
                }
            }
        }

        if (aliveAndInControlOnes != null && aliveAndInControlOnes.Count > 0)
        {
            MagicGeometry.SortGameObjectsClosest(ref aliveAndInControlOnes, transform.position);

            target = aliveAndInControlOnes[0].transform;
        }
    }
    #endregion

    public enum TimeOrDistanceBased { Distance, Time }

    #endregion
}
