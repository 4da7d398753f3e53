/*
 * Draws the player camera toward a target while the players' weighted centre point lies inside a
 * Collider2D. Start reuses or creates a child transform and wraps it in a
 * PlayerCamera.InfluenceTarget. It also adds the trigger to the static currentMapInfluences list
 * and sets timing and weight from influenceType. Unless a cinematic, film mode or influence
 * cooldown is active, Update runs UpdateBehavior. Inside the collider, UpdateBehavior ramps the
 * weight up; after the players leave, it ramps the weight down over backToNormalTime and removes
 * it from the camera. The infinite type instead sets the camera target directly and changes the
 * camera movement multipliers. While the component is disabled, a coroutine on the PlayerCamera
 * keeps calling UpdateBehavior(true) so an active influence winds down.
 */
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InfluenceCameraTrigger : MonoBehaviour
{

    /// <summary>
    /// Filled in Start and emptied in OnDestroy; StopInfluenceAll also removes entries whose
    /// objects were destroyed.
    /// </summary>
    public static List<InfluenceCameraTrigger> currentMapInfluences = new List<InfluenceCameraTrigger>();

    [Header("Link")]
    public Transform target;
    public Collider2D myCol;

    [Header("Behavior")]
    public InfluenceType influenceType = InfluenceType.medium;

    [ShowOnCondition(nameof(influenceType), typeof(InfluenceType), InfluenceType.infinite)]
    public InfiniteInfluenceTransitionInSpeed infiniteInfluenceTransitionInSpeed;

    public enum InfiniteInfluenceTransitionInSpeed
    {
        fast,
        Slow,
        VerySlow,
        VeryVerySlow
    }

    public enum InfluenceType
    {
        small,
        medium,
        infinite
    }

    public bool cineResetBehavior = true;
    public bool influenceDependOnDistanceToCenter = false;
    public float BackToNormalTime
    {
        get
        {
            // Gives 0 with no spawned players or when nextOutIsInstant is set, so the infinite
            // exit multiplier change completes at once.
            if(PlayerNetSpawner.SpawnedPlayers.Count <= 0 || PlayerNetSpawner.nextOutIsInstant)
            {
                return 0f;
            }

            return backToNormalTime;
        }
    }

    [HideInInspector]
    public bool infiniteWeight = false;

    private bool influenceOn;
    private float nextUpdate;

    private PlayerCamera.InfluenceTarget influenceTarget;


    /// <summary>
    /// Goes false on any frame blocked by a cinematic, film mode or cooldown; the next unblocked
    /// frame resets the timers if cineResetBehavior is set.
    /// </summary>
    private bool wasActive = true;

    /// <summary>
    /// These defaults are overwritten by InitValues in Start.
    /// </summary>
    private float influenceWeight = 10;
    private float toInfluenceTime = 1;
    private float backToNormalTime = 1;
    private float baseFullMoveSpeed = 0.05f;

    private float timeSinceActive, timeSinceInactive;
    private bool lastFrameWasActive;
    /// <summary>
    /// Weight captured at enter and leave transitions: it is the floor while ramping up and the
    /// start value while ramping down.
    /// </summary>
    private float influenceOnStop;



    /// <summary>
    /// Started on PlayerCamera, so it keeps running while this component is disabled.
    /// </summary>
    private Coroutine influence;


    private Transform influenceTransform;




    /// <summary>
    /// Turns a set infiniteWeight flag into the infinite influence type and clears the flag;
    /// InitValues sets the flag again at runtime.
    /// </summary>
    private void OnValidate()
    {
        if (infiniteWeight)
        {
            infiniteWeight = false;
            influenceType = InfluenceType.infinite;
        }
    }



    private void Start()
    {
        if(target == null)
        {
            target = transform;
        }

        if (myCol == null)
        {
            myCol = GetComponent<Collider2D>();
        }

        if (!myCol)
        {
            MagicDebug.DebugLog("No Collider2D in InfluenceCameraTrigger " + gameObject.name);
        }

        if (!influenceTransform)
        {
            // An existing child named FollowRailTarget is reused; otherwise a new object is
            // created, and either one is parented here and placed on the target.
            influenceTransform = gameObject.transform.Find("FollowRailTarget");

            if (!influenceTransform)
            {
                GameObject followInfluenceTarget = new GameObject("FollowInfluenceTarget");
                influenceTransform = followInfluenceTarget.transform;
            }

            influenceTransform.parent = gameObject.transform;
            influenceTransform.position = target.position;
        }

        influenceTarget = new PlayerCamera.InfluenceTarget
        {
            influenceTarget = influenceTransform,
            influence = 0
        };

        MagicGameObject.AddUniqueList(currentMapInfluences, this);

        InitValues();
    }

    private void InitValues()
    {
        if (infiniteWeight)
        {
            influenceType = InfluenceType.infinite;
        }

        switch (influenceType)
        {
            case InfluenceType.small:
                toInfluenceTime = 1.75f;
                backToNormalTime = 2;
                influenceWeight = 1;
                break;
            // Any influence type value not listed falls through to the medium settings.
            default:
            case InfluenceType.medium:
                toInfluenceTime = 2;
                backToNormalTime = 1.5f;
                influenceWeight = 5;
                break;
            case InfluenceType.infinite:
                float typeBasedMulValue = 1;

                switch (infiniteInfluenceTransitionInSpeed)
                {
                    default:
                    case InfiniteInfluenceTransitionInSpeed.fast:
                        typeBasedMulValue = 1;
                        baseFullMoveSpeed = 0.05f;
                        break;
                    case InfiniteInfluenceTransitionInSpeed.Slow:
                        typeBasedMulValue = 2;
                        baseFullMoveSpeed = 0.03f;
                        break;
                    case InfiniteInfluenceTransitionInSpeed.VerySlow:
                        typeBasedMulValue = 4;
                        baseFullMoveSpeed = 0.02f;
                        break;
                    case InfiniteInfluenceTransitionInSpeed.VeryVerySlow:
                        typeBasedMulValue = 10;
                        baseFullMoveSpeed = 0.00f;
                        break;
                }

                // For example, Slow gives multiplier 2, so toInfluenceTime = 10 s and
                // backToNormalTime = 1 * 1.65 + 5 = 6.65 s. fast gives 5 s and 5 s, and
                // VeryVerySlow gives 50 s and 19.85 s.
                toInfluenceTime = typeBasedMulValue * 5f;
                backToNormalTime = (typeBasedMulValue - 1) * 0.33f * 5f + 5f;

                infiniteWeight = true;
                break;
        }
    }

    #region instant update
    public void Update()
    {
        if (influenceTarget == null)
        {
            return;
        }

        if (CinematicManager.isInCinematic || PlayerCamera.singleton.influenceCooldown > 0 || PlayerCamera.FilmMode)
        {
            // Non-infinite triggers with cineResetBehavior drop their weight immediately; infinite
            // ones keep their state through the block.
            if (cineResetBehavior && !infiniteWeight)
            {
                influenceOn = false;

                influenceTarget.influence = 0;

                PlayerCamera.singleton.RemoveInfluence(influenceTarget);
                timeSinceActive = 0;
            }
            wasActive = false;
            return;
        }

        if (!wasActive)
        {
            if (cineResetBehavior)
            {
                timeSinceActive = 0;
                timeSinceInactive = 0;
            }
        }
        wasActive = true;

        // After StopInfluence, checks pause for one second.
        if (!myCol || nextUpdate > 0)
        {
            if (nextUpdate > 0)
            {
                nextUpdate -= Time.deltaTime;
            }
            return;
        }
        UpdateBehavior();
    }

    private void UpdateBehavior(bool noCompute = false)
    {


        bool playerInTrigger = false;

        // With noCompute the point is zero and playerInTrigger stays false, so only the leaving
        // branch can run.
        Vector2 pos = noCompute ? Vector3.zero : PlayerCamera.FindCurrentPlayersCenterPoint(true);

        // The Vector2 cast keeps the influence point on z = 0 while following the target.
        influenceTransform.position = (Vector2)target.position;

        if (PlayerNetSpawner.SpawnedPlayers.Count > 0)
        {
            playerInTrigger = noCompute ? false : myCol.OverlapPoint(pos);
        }

        if (influenceOn)
        {
            if (playerInTrigger)
            {
                if (!lastFrameWasActive)
                {
                    timeSinceActive = 0;
                    influenceOnStop = influenceTarget.influence;
                }

                // The ramp timer advances only while at most one influence is registered on the
                // camera, so overlapping triggers hold their ramp.
                if (PlayerCamera.singleton.InfluencesCount() <= 1)
                {
                    timeSinceActive += Time.deltaTime;
                }

                if (infiniteWeight)
                {
                    // The infinite type sets the camera target every frame instead of adding a
                    // weighted influence.
                    PlayerCamera.singleton.SetCamTarget(target.position);
                }
                else
                {
                    float distanceWeight = 1;
                    if (influenceDependOnDistanceToCenter)
                    {
                        // The squared distance is divided by the squared range: at the centre the
                        // weight is 1, at half range 0.75, and beyond about 0.84 of the range it
                        // is clamped to 0.3. With medium weight 5 at half range, the full ramp
                        // gives 3.75.
                        distanceWeight = 1 - (pos - myCol.GetCenter()).sqrMagnitude / (myCol.GetRange() * myCol.GetRange());
                        distanceWeight = Mathf.Clamp(distanceWeight, 0.3f, 1);

                        float localInfluenceWeight = influenceWeight * distanceWeight;
                        // Taking the max with influenceOnStop keeps a re-entry from dropping the
                        // weight below where the fade-out had reached.
                        influenceTarget.influence = Mathf.Max(influenceOnStop, localInfluenceWeight * Mathf.Clamp(timeSinceActive / toInfluenceTime, 0, 1));
                    }
                    else
                    {
                        float fullInfluenceRatio = Mathf.Clamp(timeSinceActive / toInfluenceTime, 0, 1);

                        // Once toInfluenceTime has passed, the weight is no longer rewritten and
                        // stays at the last curve value.
                        if (timeSinceActive < toInfluenceTime)
                        {
                            influenceTarget.influence = Mathf.Max(influenceOnStop, influenceWeight * GlobalGameParam.singleton.influenceCamOutCurveInfluence.Evaluate(fullInfluenceRatio));
                        }
                    }

                    PlayerCamera.singleton.AddInfluence(influenceTarget);
                }

                lastFrameWasActive = true;
            }
            else
            {
                if (lastFrameWasActive)
                {
                    // Leaving an infinite trigger hands target control back to the camera and
                    // ramps its movement multiplier from 0 to 1 over BackToNormalTime, ending the
                    // influence immediately.
                    if (infiniteWeight)
                    {
                        PlayerCamera.singleton.GetCamTargetInUpdate = true;
                        PlayerCamera.singleton.SetCamTarget(target.position);
                        PlayerCamera.ChangeAllMovementMultiplier(0, 1, BackToNormalTime, PlayerCamera.AllMov.both, true);
                        influenceOn = false;
                        influenceOnStop = 0;
                    }
                    else
                    {
                        influenceOnStop = influenceTarget.influence;
                    }

                    timeSinceActive = 0;
                    timeSinceInactive = 0;

                    lastFrameWasActive = false;
                }

                timeSinceInactive += Time.deltaTime;
                // The ratio falls from 1 to 0 over backToNormalTime. For a medium trigger, 0.75 s
                // after leaving the ratio is 0.5 and the weight is influenceOnStop times the curve
                // at 0.5.
                float backToNormalRatio = PlayerNetSpawner.SpawnedPlayers.Count <= 0 || PlayerNetSpawner.nextOutIsInstant ? 0 : Mathf.Clamp(1 - timeSinceInactive / backToNormalTime, 0, 1);
                influenceTarget.influence = influenceOnStop * GlobalGameParam.singleton.influenceCamOutCurveInfluence.Evaluate(backToNormalRatio);

                // The influence leaves the camera only when the fade reaches 0.
                if (backToNormalRatio <= 0)
                {
                    influenceOn = false;
                    PlayerCamera.singleton.RemoveInfluence(influenceTarget);
                }
            }
        }
        else
        {
            // When called from the coroutine and nothing is left to fade, the coroutine stops
            // itself and clears its handle.
            if (noCompute && influence != null)
            {
                PlayerCamera.singleton.StopCoroutine(influence);
                influence = null;
            }

            if (playerInTrigger)
            {
                // On entering, the camera stops fetching its own target and its movement
                // multiplier ramps from baseFullMoveSpeed to 1 over toInfluenceTime.
                if (infiniteWeight)
                {
                    PlayerCamera.singleton.GetCamTargetInUpdate = false;
                    PlayerCamera.ChangeAllMovementMultiplier(baseFullMoveSpeed, 1, toInfluenceTime, PlayerCamera.AllMov.both, true);
                    PlayerCamera.singleton.SetCamTarget(target.position);
                }

                influenceOn = true;
                timeSinceActive = 0;
            }
        }
    }

    #endregion

    #region coroutine update
    /// <summary>
    /// The loop ends once this component is destroyed. Unlike Update, a cinematic or film mode
    /// always resets the timers here, and the cooldown is not checked.
    /// </summary>
    private IEnumerator UpdateInfluence(InfluenceCameraTrigger me, Collider2D colParam)
    {
        while (me)
        {

            if (influenceTarget == null)
            {
                yield return null;
                continue;
            }


            if (CinematicManager.isInCinematic || PlayerCamera.FilmMode)
            {
                wasActive = false;
                timeSinceActive = 0;
                yield return null;
                continue;
            }

            if (!wasActive)
            {
                timeSinceActive = 0;
                timeSinceInactive = 0;
            }

            wasActive = true;

            if (!myCol || nextUpdate > 0)
            {
                if (nextUpdate > 0)
                {
                    nextUpdate -= Time.deltaTime;
                }
                yield return null;
            }

            UpdateBehavior(true);

            yield return null;
        }
    }

    #endregion

    /// <summary>
    /// The index is stepped back after each removal so the entry shifted into place is not skipped.
    /// </summary>
    public static void StopInfluenceAll()
    {
        for (int i = 0; i < currentMapInfluences.Count; i++)
        {
            if (!currentMapInfluences[i])
            {
                currentMapInfluences.RemoveAt(i);
                i--;
            }
            else
            {
                currentMapInfluences[i].StopInfluence();
            }
        }
    }

    public void StopInfluence()
    {
        influenceOn = false;
        timeSinceActive = 0;
        // The one-second pause keeps Update from re-entering the influence right after it is
        // stopped.
        nextUpdate = 1;
        if (PlayerCamera.singleton)
        {
            if (infiniteWeight)
            {
                PlayerCamera.singleton.GetCamTargetInUpdate = true;
            }

            PlayerCamera.singleton.RemoveInfluence(influenceTarget);
        }

        if (influence != null)
        {
            PlayerCamera.singleton.StopCoroutine(influence);
        }
    }

    /// <summary>
    /// The coroutine lets an active influence finish fading after Update stops running.
    /// </summary>
    public void OnDisable()
    {
        if (influence == null && PlayerCamera.singleton)
        {
            influence = PlayerCamera.singleton.StartCoroutine(UpdateInfluence(this, myCol));
        }
    }

    /// <summary>
    /// Update takes over again once the component is enabled, so the coroutine would only duplicate
    /// its work.
    /// </summary>
    public void OnEnable()
    {
        if (influence != null)
        {
            PlayerCamera.singleton.StopCoroutine(influence);
            influence = null;
        }
    }

    public void OnDestroy()
    {
        currentMapInfluences.Remove(this);

        if (influence != null)
        {
            PlayerCamera.singleton.StopCoroutine(influence);
        }
    }
}
