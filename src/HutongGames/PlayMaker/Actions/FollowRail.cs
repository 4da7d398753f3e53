/*
 * Makes the camera follow a rail made from the points of a 2D edge collider while the state runs.
 * Awake turns the collider's points into world positions by adding the owner's position, stores
 * the angle of each segment, and finds or creates a child target transform. Each update projects
 * the players' center onto every segment, picks one segment, moves the target there, and registers
 * a camera influence toward that target, faded in by coroutines on the camera. Once the influence
 * reaches full strength, the camera target is set directly. OnExit fades the influence out, while
 * StopRail (run before scene loading) removes it at once; both hand targeting back to the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Camera")]
    [Tooltip("Set the camera to follow a rail.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class FollowRail : ComponentAction<EdgeCollider2D>
    {
        /// <summary>
        /// With projectX the chosen point's x is forced to the players' center x, and only the x
        /// part of the camera offset is used; projectY does the same along y.
        /// </summary>
        public enum FollowType
        {
            projectX,
            projectY
        }

        [RequiredField]
        public FsmOwnerDefault railObject;

        public FollowType followType;
        public bool activatedDuringCine;
        /// <summary>
        /// When true, the camera's railActive flag is set while the rail influence is added, and
        /// cleared in StopRail and OnExit.
        /// </summary>
        public bool keepSmoothMove = true;
        public Vector2 offset;

        EdgeCollider2D edgeCollider;
        /// <summary>
        /// Rail points in world space; n points make n-1 segments, which sizes allAngles and
        /// allRatio.
        /// </summary>
        Vector2[] pathPoints;
        float[] allAngles;
        /// <summary>
        /// Angle of the segment chosen last update; reset to 0 on each enter.
        /// </summary>
        float lastAngle;
        bool wasActive = true;
        /// <summary>
        /// Set on enter and after a cinematic pause, so the end of the next update restarts the
        /// fade-in with a distance-based duration.
        /// </summary>
        bool firstTime;
        /// <summary>
        /// Set by StopRail so OnExit skips its fade-out; OnExit clears it again.
        /// </summary>
        bool stoppedRail;

        List<Vector2> allSegmentPoints = new List<Vector2>();
        List<int> insideSegmentIndex = new List<int>();
        List<Vector2> testPoints = new List<Vector2>();

        const float toRailTime = 5f;
        const float toNormalTime = 2.75f;
        /// <summary>
        /// 2.75 s when at least one player is spawned and the next exit isn't instant, otherwise 0,
        /// which makes the exit fade immediate.
        /// </summary>
        public float ToNormalTime
        {
            get { return PlayerNetSpawner.SpawnedPlayers.Count > 0 && !PlayerNetSpawner.nextOutIsInstant ? toNormalTime : 0f; }
        }

        /// <summary>
        /// Distances are divided by this and clamped to 1, so a 30-unit gap gives a ratio of 0.5.
        /// </summary>
        const float maxBlendDist = 60f;
        const float ratioTimeIsZeroBlend = 0.275f;

        PlayerCamera.InfluenceTarget influenceTarget;
        Transform influenceTransform;

        float[] allRatio;
        Coroutine influenceRun;
        bool influenceAdded;

        /// <summary>
        /// Influence value counted as full: fades go up to it, and below it the safe zone ratio is
        /// 1 - influence / 7.5.
        /// </summary>
        const float influenceFull = 7.5f;

        public override void Awake()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(railObject);
            if (!UpdateCache(go))
            {
                Finish();
                return;
            }

            edgeCollider = go.GetComponent<EdgeCollider2D>();
            pathPoints = edgeCollider.points.Select(pt => pt + (Vector2)go.transform.position).ToArray();
            allRatio = new float[pathPoints.Length - 1];
            allAngles = new float[pathPoints.Length - 1];
            for (int i = 0; i < pathPoints.Length - 1; i++) {
                allAngles[i] = MagicGeometry.AngleFromVector2(pathPoints[i + 1] - pathPoints[i]);
            }

            // Reuses a child named FollowRailTarget if one exists, so re-running Awake doesn't
            // create duplicates.
            if (!influenceTransform)
            {
                influenceTransform = go.transform.Find("FollowRailTarget");
                if (!influenceTransform)
                {
                    GameObject influenceObj = new GameObject("FollowRailTarget");
                    influenceTransform = influenceObj.transform;
                }
                influenceTransform.parent = go.transform; // else pb when killed when player colided
            }
        }

        public override void OnEnter()
        {
            // Lets StopRail run before a scene load; OnExit removes the listener again.
            EventManager.AddListener(CustomMessage.BeforeSceneLoading, StopRail);

            lastAngle = 0f;
            firstTime = true;
            if (influenceTarget == null)
            {
                influenceTarget = new PlayerCamera.InfluenceTarget();
            }
            influenceAdded = false;
            // Also resets influenceAdded above, so the next update registers the influence fresh
            // rather than twice.
            SingletonNoEdit<PlayerCamera>.singleton.RemoveInfluence(influenceTarget); // just in case...
        }

        /// <summary>
        /// Hard stop: it halts any fade coroutine and removes the influence outright, then flags
        /// stoppedRail so OnExit won't start a fade-out on top.
        /// </summary>
        public void StopRail(object param = null)
        {
            stoppedRail = true;
            SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = true;
            if (keepSmoothMove) { SingletonNoEdit<PlayerCamera>.singleton.railActive = false; }
            if (influenceRun != null)
            {
                SingletonNoEdit<PlayerCamera>.singleton.StopCoroutine(influenceRun);
            }
            SingletonNoEdit<PlayerCamera>.singleton.RemoveInfluence(influenceTarget);

            Finish();
        }

        public override void OnExit()
        {
            // put camera back in normal move!
            SingletonNoEdit<PlayerCamera>.singleton.SafeZoneSizeRatio = 1f;
            SingletonNoEdit<PlayerCamera>.singleton.UseSafeZone = true;
            SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = true;
            SingletonNoEdit<PlayerCamera>.singleton.ForceUpdateCameraTarget();
            if (keepSmoothMove) { SingletonNoEdit<PlayerCamera>.singleton.railActive = false; }
            // Normal exit: the influence fades to 0 over a time scaled by distance, e.g. a 30-unit
            // gap gives ratio 0.5 and 0.5 * 2.75 = 1.375 s with players present, or 0 s without.
            if (!stoppedRail)
            {
                if (influenceRun != null)
                {
                    SingletonNoEdit<PlayerCamera>.singleton.StopCoroutine(influenceRun);
                }
                float dist = Vector2.Distance((Vector2)influenceTransform.position, (Vector2)SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetBeforeInfluence());
                float ratioDist = Mathf.Clamp(dist / maxBlendDist, 0f, 1f);
                float outTime = ratioDist * ToNormalTime;
                // During the fade-out the influence acts only on the followed axis instead of
                // both.
                influenceTarget.type = followType == FollowType.projectX ? PlayerCamera.AllMov.x : PlayerCamera.AllMov.y;
                influenceRun = SingletonNoEdit<PlayerCamera>.singleton.FadeInfluence(influenceTarget, 0f, outTime, true,
                    GlobalGameParam.singleton.followRailOutCurveInfluence);
            }
            SingletonNoEdit<PlayerCamera>.singleton.ForceUpdateCameraTarget();
            stoppedRail = false;
            EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, StopRail);
        }

        public override void OnUpdate()
        {
            // Nothing to follow without at least one segment, or once StopRail has finished the
            // action.
            if (pathPoints == null || pathPoints.Length <= 1 || Finished)
            {
                return;
            }

            // remove influence when desactivated during cine
            if (!activatedDuringCine && CinematicManager.isInCinematic)
            {
                wasActive = false;
                return;
            }
            // First update after a cinematic pause: the camera gets its own targeting back, the
            // influence drops to 0, and firstTime restarts the fade-in below.
            if (!wasActive)
            {
                if (influenceRun != null)
                {
                    SingletonNoEdit<PlayerCamera>.singleton.StopCoroutine(influenceRun);
                }
                SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = true;
                SingletonNoEdit<PlayerCamera>.singleton.UseSafeZone = true;
                SingletonNoEdit<PlayerCamera>.singleton.SafeZoneSizeRatio = 1f;
                influenceTarget.influence = 0f;
                firstTime = true;
            }
            wasActive = true;

            // force influence in directionToAxis mode only when there there isn't and other influence transform
            if (!influenceAdded && SingletonNoEdit<PlayerCamera>.singleton.InfluencesCount() <= 0)
            {
                influenceTarget.type = PlayerCamera.AllMov.both;
                influenceTarget.influence = 0f;
                influenceTarget.influenceTarget = influenceTransform;
                // The target starts at the current camera target plus offset, so the blend begins
                // where the camera already is.
                influenceTransform.position = (Vector2)SingletonNoEdit<PlayerCamera>.singleton.GetCamTarget() + GetOffset();
                if (influenceRun != null)
                {
                    SingletonNoEdit<PlayerCamera>.singleton.StopCoroutine(influenceRun);
                }
                // This fade to full over toRailTime is replaced at the end of this same update by
                // the firstTime fade, which adds the distance-based time.
                influenceRun = SingletonNoEdit<PlayerCamera>.singleton.FadeInfluence(influenceTarget, influenceFull, toRailTime, false,
                    GlobalGameParam.singleton.followRailInCurveInfluence);
                if (keepSmoothMove) { SingletonNoEdit<PlayerCamera>.singleton.railActive = true; }
                influenceAdded = true;
                influenceTarget.type = PlayerCamera.AllMov.both;
                SingletonNoEdit<PlayerCamera>.singleton.AddInfluence(influenceTarget);
            }

            if (influenceAdded)
            {
                Vector2 centerOfP = PlayerCamera.FindCurrentPlayersCenterPoint(true);
                allSegmentPoints.Clear();
                insideSegmentIndex.Clear();
                // Weights are rebuilt every frame before the segments are scanned.
                for (int i = 0; i < allRatio.Length; i++)
                {
                    allRatio[i] = 0;
                }
                for (int i = 0; i < pathPoints.Length - 1; i++)
                {
                    // find all segment projections and choose the closest to center one
                    if (followType == FollowType.projectX)
                    {
                        allSegmentPoints.Add(MagicGeometry.GetXProjectedOnSegment(pathPoints[i], pathPoints[i + 1], centerOfP));
                        if (MagicGeometry.PointXInsideSegment(pathPoints[i], pathPoints[i + 1], centerOfP))
                        {
                            insideSegmentIndex.Add(i);
                        }
                    }
                    else if (followType == FollowType.projectY)
                    {
                        allSegmentPoints.Add(MagicGeometry.GetYProjectedOnSegment(pathPoints[i], pathPoints[i + 1], centerOfP));
                        if (MagicGeometry.PointYInsideSegment(pathPoints[i], pathPoints[i + 1], centerOfP))
                        {
                            insideSegmentIndex.Add(i);
                        }
                    }
                    // On the first pass every segment gets weight 1 for the closest-point search.
                    if (firstTime)
                    {
                        allRatio[i] = 1f;
                    }
                    else
                    {
                        allRatio[i] = Mathf.Abs(Mathf.DeltaAngle(lastAngle, allAngles[i])) / 180f;
                        allRatio[i] *= 0;
                    }
                }
                // keep same segment in priority, so the camera doesn't jump when segment changes
                int goodIdx = 0;
                // If the center lies within no segment's span, the closest projection among all
                // segments wins; otherwise only the segments that contain it compete.
                if (insideSegmentIndex.Count <= 0)
                {
                    goodIdx = MagicGeometry.GetIndexOfClosestPoint2D(centerOfP, allSegmentPoints, allRatio);
                }
                else
                {
                    testPoints.Clear();
                    for (int i = 0; i < insideSegmentIndex.Count; i++)
                    {
                        testPoints.Add(allSegmentPoints[insideSegmentIndex[i]]);
                    }
                    Vector2 goodPoint = testPoints[MagicGeometry.GetIndexOfClosestPoint2D(centerOfP, testPoints, allRatio)];
                    // Maps the winning point back to its index in the full list.
                    goodIdx = allSegmentPoints.IndexOfCustom(goodPoint);
                }
                if (followType == FollowType.projectX)
                {
                    // The followed coordinate is snapped to the players' center exactly, so the
                    // camera tracks the players along that axis and only the other axis comes from
                    // the rail.
                    if (allSegmentPoints[goodIdx].x != centerOfP.x)
                    {
                        allSegmentPoints[goodIdx] = new Vector2(centerOfP.x, allSegmentPoints[goodIdx].y);
                    }
                }
                else if (allSegmentPoints[goodIdx].y != centerOfP.y)
                {
                    allSegmentPoints[goodIdx] = new Vector2(allSegmentPoints[goodIdx].x, centerOfP.y);
                }
                Vector2 targetPos = allSegmentPoints[goodIdx] + GetOffset();

                // At full influence the camera stops computing its own target and uses targetPos
                // with the safe zone off. Below full, the camera keeps its own target and the safe
                // zone shrinks as influence grows, e.g. influence 3.75 gives ratio 0.5.
                if (influenceTarget.influence >= influenceFull)
                {
                    SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = false;
                    SingletonNoEdit<PlayerCamera>.singleton.SetCamTarget(targetPos);
                    SingletonNoEdit<PlayerCamera>.singleton.UseSafeZone = false;
                    SingletonNoEdit<PlayerCamera>.singleton.SafeZoneSizeRatio = 1f;
                }
                else
                {
                    SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetInUpdate = true;
                    SingletonNoEdit<PlayerCamera>.singleton.UseSafeZone = true;
                    SingletonNoEdit<PlayerCamera>.singleton.SafeZoneSizeRatio = 1f - influenceTarget.influence / influenceFull;
                }
                influenceTransform.position = targetPos;
                lastAngle = allAngles[goodIdx];
            }

            // Restarts the fade-in for toRailTime plus up to 20 s scaled by distance, e.g. a
            // 30-unit gap gives 0.5 * 20 + 5 = 15 s.
            if (firstTime)
            {
                if (influenceRun != null)
                {
                    SingletonNoEdit<PlayerCamera>.singleton.StopCoroutine(influenceRun);
                }
                firstTime = false;

                // adapt in time in function on dist with current cam target (by seconds)
                float dist = Vector2.Distance((Vector2)influenceTransform.position, (Vector2)SingletonNoEdit<PlayerCamera>.singleton.GetCamTargetBeforeInfluence());
                float ratioDist = Mathf.Clamp(dist / maxBlendDist, 0f, 1f);
                float changeTime = ratioDist * 20f;
                influenceRun = SingletonNoEdit<PlayerCamera>.singleton.FadeInfluence(influenceTarget, influenceFull, 
                    changeTime + toRailTime, false, GlobalGameParam.singleton.followRailInCurveInfluence);
            }
        }

        /// <summary>
        /// Returns only the part of the camera's current offset along the followed axis.
        /// </summary>
        public Vector2 GetOffset()
        {
            if (followType == FollowType.projectX)
            {
                return Vector2.right * SingletonNoEdit<PlayerCamera>.singleton.CurrentOffset.x;
            }
            else
            {
                return Vector2.up * SingletonNoEdit<PlayerCamera>.singleton.CurrentOffset.y;
            }
        }
    }
}
