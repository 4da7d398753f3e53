/*
 * Keeps the player camera's viewport inside world-space rectangles, each centred on its object's
 * position and sized by width and height. Every enabled instance registers in a shared static
 * list. CheckViewportInFrame takes the camera's intended move for one step and gathers the frames
 * that overlap the viewport. It merges their blocking edges into one min/max box, then clamps,
 * slows or eases the move so the viewport stays in that box, and updates the camera's Blocked
 * flags and CanDezoom. Static state kept between calls lets it notice frames dropping away or the
 * box changing, and then call PlayerCamera.ChangeAllMovementMultiplier through
 * DisabledCameraFrameEvent.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Awake and OnEnable also run in the editor, so frames register in enabledFrames outside play
/// mode; the block setters check Application.isPlaying before firing camera events.
/// </summary>
[ExecuteInEditMode]
public class CameraFrame : MonoBehaviour
{
    private static readonly Color gizmosColor = new Color(0.9f, 0.5f, 0.6f, 0.5f);
    private static readonly Color disableBlockColor = new Color(1f, 1f, 1f, 0.2f);


    /// <summary>
    /// Holds every enabled frame: OnEnable adds it and OnDisable removes it. activeFrames narrows
    /// this list to the frames that overlap the viewport.
    /// </summary>
    public static readonly List<CameraFrame> enabledFrames = new List<CameraFrame>();
    /// <summary>
    /// Holds the frames that overlapped the viewport at the last activeFrames read. It persists
    /// across calls so the setters and OnDisable can tell whether this frame is currently
    /// constraining the camera.
    /// </summary>
    private static List<CameraFrame> lastFrames = new List<CameraFrame>();

    public int priority = -1;
    /// <summary>
    /// Full size in world units, halved on each side of the transform position by RefreshMinMax:
    /// position (10, 0) with width 20 gives Min.x 0 and Max.x 20.
    /// </summary>
    public float width;
    public float height;

    /// <summary>
    /// Each side flag decides whether that edge confines the viewport; a cleared side lets the
    /// camera pass through that edge.
    /// </summary>
    [SerializeField] private bool blockUp = true;
    [SerializeField] private bool blockDown = true;
    [SerializeField] private bool blockLeft = true;
    [SerializeField] private bool blockRight = true;

    /// <summary>
    /// During play, turning a blocking side off while this frame is in lastFrames calls
    /// DisabledCameraFrameEvent with start 0 and high priority on the matching axis (y for up/down,
    /// x for left/right). The event fires before the flag changes.
    /// </summary>
    public bool BlockUpChange
    {
        get => blockUp; set
        {
            if (Application.isPlaying)
            {
                if (blockUp && !value && lastFrames != null && lastFrames.Contains(this)) DisabledCameraFrameEvent(0f, PlayerCamera.AllMov.y, true);
            }

            blockUp = value;
        }
    }
    public bool BlockDownChange
    {
        get => blockDown; set
        {
            if (Application.isPlaying)
            {
                if (blockDown && !value && lastFrames != null && lastFrames.Contains(this)) DisabledCameraFrameEvent(0f, PlayerCamera.AllMov.y, true);
            }

            blockDown = value;
        }
    }
    public bool BlockLeftChange
    {
        get => blockLeft; set
        {
            if (Application.isPlaying)
            {
                if (blockLeft && !value && lastFrames != null && lastFrames.Contains(this)) DisabledCameraFrameEvent(0f, PlayerCamera.AllMov.x, true);
            }

            blockLeft = value;
        }
    }
    public bool BlockRightChange
    {
        get => blockRight; set
        {
            if (Application.isPlaying)
            {
                if (blockRight && !value && lastFrames != null && lastFrames.Contains(this)) DisabledCameraFrameEvent(0f, PlayerCamera.AllMov.x, true);
            }

            blockRight = value;
        }
    }

    /// <summary>
    /// Only read in OnEnable: when set there, a coroutine recomputes Min and Max every frame so a
    /// moving frame's bounds follow its transform. Otherwise only Awake computes them.
    /// </summary>
    public bool autoUpdateMinMax;

    /// <summary>
    /// Only consulted when exactly one frame is active, where it multiplies the push-back speed by
    /// FASTSPEED_RATIO.
    /// </summary>
    public bool fastSpeed;

    /// <summary>
    /// Bottom-left and top-right corners in world space, as set by RefreshMinMax.
    /// </summary>
    public Vector2 Min { get; private set; }
    public Vector2 Max { get; private set; }

    /// <summary>
    /// Reading this property mutates state. First it prunes lastFrames of frames that are no longer
    /// enabled or no longer overlap the viewport. Then it adds each enabled frame that overlaps. It
    /// returns the shared lastFrames list itself, not a copy.
    /// </summary>
    public static List<CameraFrame> activeFrames
    {
        get
        {
            //Запоминаем все обловы, проверяем какие их них взаимодействуют с окном камеры
            for (int i = 0; i < lastFrames.Count; i++)
            {
                if (!enabledFrames.ContainsCustom(lastFrames[i]))
                {
                    // Stepping i back after RemoveAt makes the loop revisit this index, which now
                    // holds the next element, so no element is skipped.
                    lastFrames.RemoveAt(i);
                    i--;
                }
                else if (!lastFrames[i].Collide(SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft, SingletonNoEdit<PlayerCamera>.singleton.ViewportUpRight))
                {
                    lastFrames.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < enabledFrames.Count; i++)
            {
                if (enabledFrames[i].Collide(SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft, SingletonNoEdit<PlayerCamera>.singleton.ViewportUpRight))
                {
                    lastFrames.AddUniqueList(enabledFrames[i]);
                }
            }


            return lastFrames;
        }
    }

    /// <summary>
    /// Returns lastFrames without pruning, so it can still hold frames that stopped overlapping
    /// since the last activeFrames read.
    /// </summary>
    public static List<CameraFrame> GetLastFrameNoCompute()
    {
        return lastFrames;
    }

    //The axis that is blocked
    private static PlayerCamera.AllMov GetLastBlockedType(bool noBlockMeaBoth = true)
    {
        // With noBlockMeaBoth, the result starts as both. No horizontal block gives y, otherwise
        // no vertical block gives x, and all four clear gives both again. Only BlockedUp set
        // therefore returns y; Left plus Up stays both. Without noBlockMeaBoth, horizontal wins
        // (x), then vertical (y), else None.
        PlayerCamera.AllMov type = noBlockMeaBoth ? PlayerCamera.AllMov.both : PlayerCamera.AllMov.None;

        if (noBlockMeaBoth)
        {
            if (!SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft && !SingletonNoEdit<PlayerCamera>.singleton.BlockedRight)
                type = PlayerCamera.AllMov.y;
            else if (!SingletonNoEdit<PlayerCamera>.singleton.BlockedUp && !SingletonNoEdit<PlayerCamera>.singleton.BlockedDown)
                type = PlayerCamera.AllMov.x;

            if (!SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft && !SingletonNoEdit<PlayerCamera>.singleton.BlockedRight && !SingletonNoEdit<PlayerCamera>.singleton.BlockedUp && !SingletonNoEdit<PlayerCamera>.singleton.BlockedDown)
                type = PlayerCamera.AllMov.both;
        }
        else
        {
            if (SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft || SingletonNoEdit<PlayerCamera>.singleton.BlockedRight)
                type = PlayerCamera.AllMov.x;
            else if (SingletonNoEdit<PlayerCamera>.singleton.BlockedUp || SingletonNoEdit<PlayerCamera>.singleton.BlockedDown)
                type = PlayerCamera.AllMov.y;
        }

        return type;
    }

    public static bool NoLastBlocked()
    {
        // True only when none of the camera's four Blocked flags is set.
        return !SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft && !SingletonNoEdit<PlayerCamera>.singleton.BlockedRight && !SingletonNoEdit<PlayerCamera>.singleton.BlockedUp && !SingletonNoEdit<PlayerCamera>.singleton.BlockedDown;
    }

    public static bool AllBlocked()
    {
        return SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft && SingletonNoEdit<PlayerCamera>.singleton.BlockedRight && SingletonNoEdit<PlayerCamera>.singleton.BlockedUp && SingletonNoEdit<PlayerCamera>.singleton.BlockedDown;
    }

    /// <summary>
    /// Frame count seen by the previous CheckViewportInFrame call; a drop below it feeds the
    /// release check there.
    /// </summary>
    public static int activeFrameCount;
    /// <summary>
    /// Seconds the viewport has stayed within the merged box. It resets to 0 on leaving; past
    /// MIN_TIME_INSIDE_FASTSPEED the speed switches to cameraFrameSpeedWhenInside.
    /// </summary>
    public static float insideSince = 0f;
    /// <summary>
    /// World-unit margin used when deciding which frames count for the perpendicular axis, and a
    /// factor in the SmoothStep weight when the view cannot fit.
    /// </summary>
    public const float MIN_OFFSET = 2.5f;
    public const float MIN_TIME_INSIDE_FASTSPEED = 0.5f;
    public const float FASTSPEED_RATIO = 4f;
    /// <summary>
    /// Merged box from the previous call; a change in it triggers DisabledCameraFrameEvent at the
    /// end of CheckViewportInFrame.
    /// </summary>
    private static Vector2 lastMin;
    private static Vector2 lastMax;

    /// <summary>
    /// Returns nextMove adjusted for the frames. The z component is zeroed when the view cannot
    /// fit. Static state is updated on every path except FilmMode.
    /// </summary>
    public static Vector3 CheckViewportInFrame(Vector3 nextMove)
    {
        // FilmMode returns the move untouched and skips all pruning and flag updates.
        if (PlayerCamera.FilmMode) return nextMove;

        List<CameraFrame> frames = activeFrames;
        Vector2 viewbottomLeft = SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft;
        Vector2 viewUpRight = SingletonNoEdit<PlayerCamera>.singleton.ViewportUpRight;
        Vector2 viewSize = SingletonNoEdit<PlayerCamera>.singleton.ViewportSize;
        Camera cam = SingletonNoEdit<PlayerCamera>.singleton.cameraCompPlayground;


        float speedRatio = 1f;

        bool blockingUp = false, blockingDown = false, blockingLeft = false, blockingRight = false;

        // The extremes mean that an axis with no frames never limits the move.
        Vector2 min = new Vector2(float.MinValue, float.MinValue);
        Vector2 max = new Vector2(float.MaxValue, float.MaxValue);
        // For each side, collect the frames that block it. If none do, all frames are used so the
        // extent still comes from real frames, but that side's blocking flag stays false. Frames A
        // (0..20) and B (15..40) that both block left give min.x 0.
        if (frames.Count > 1)
        {
            allInferiorMinY.Clear();
            for (int i = 0; i < frames.Count; i++) if (frames[i].blockDown) allInferiorMinY.Add(frames[i]);
            blockingDown = allInferiorMinY.Count > 0;
            if (allInferiorMinY.Count <= 0) for (int i = 0; i < frames.Count; i++) allInferiorMinY.Add(frames[i]);

            allInferiorMinX.Clear();
            for (int i = 0; i < frames.Count; i++) if (frames[i].blockLeft) allInferiorMinX.Add(frames[i]);
            blockingLeft = allInferiorMinX.Count > 0;
            if (allInferiorMinX.Count <= 0) for (int i = 0; i < frames.Count; i++) allInferiorMinX.Add(frames[i]);

            allSupMaxY.Clear();
            for (int i = 0; i < frames.Count; i++) if (frames[i].blockUp) allSupMaxY.Add(frames[i]);
            blockingUp = allSupMaxY.Count > 0;
            if (allSupMaxY.Count <= 0) for (int i = 0; i < frames.Count; i++) allSupMaxY.Add(frames[i]);

            allSupMaxX.Clear();
            for (int i = 0; i < frames.Count; i++) if (frames[i].blockRight) allSupMaxX.Add(frames[i]);
            blockingRight = allSupMaxX.Count > 0;
            if (allSupMaxX.Count <= 0) for (int i = 0; i < frames.Count; i++) allSupMaxX.Add(frames[i]);

            min = new Vector2(allInferiorMinX.MinCustom(fr => fr.Min.x),
                              allInferiorMinY.MinCustom(fr => fr.Min.y));
            max = new Vector2(allSupMaxX.MaxCustom(fr => fr.Max.x),
                              allSupMaxY.MaxCustom(fr => fr.Max.y));

            foreach (CameraFrame fr in frames)
            {
                // This test fails only when the viewport reaches at least MIN_OFFSET beyond this
                // frame on both its left and right edges.
                if (viewbottomLeft.x + MIN_OFFSET > fr.Min.x ||
                    viewUpRight.x < fr.Max.x + MIN_OFFSET)
                {
                    if (fr.blockDown)
                    {
                        blockingDown = true;

                        min.y = Mathf.Min(min.y, fr.Min.y);
                    }

                    if (fr.blockUp)
                    {
                        max.y = Mathf.Max(max.y, fr.Max.y);

                        blockingUp = true;
                    }
                }

                if (viewbottomLeft.y + MIN_OFFSET > fr.Min.y ||
                    viewUpRight.y < fr.Max.y + MIN_OFFSET)
                {
                    if (fr.blockLeft)
                    {
                        min.x = Mathf.Min(min.x, fr.Min.x);

                        blockingLeft = true;
                    }

                    if (fr.blockRight)
                    {
                        max.x = Mathf.Max(max.x, fr.Max.x);

                        blockingRight = true;
                    }
                }
            }
        }
        else if (frames.Count > 0)
        {
            // A single frame supplies its flags and edges directly; only this path applies
            // fastSpeed.
            blockingUp = frames.FirstCustom().blockUp;
            blockingDown = frames.FirstCustom().blockDown;
            blockingLeft = frames.FirstCustom().blockLeft;
            blockingRight = frames.FirstCustom().blockRight;

            min = frames.FirstCustom().Min;
            max = frames.FirstCustom().Max;

            speedRatio = frames.FirstCustom().fastSpeed ? FASTSPEED_RATIO : 1f;
        }

        // disableFrame1 means every frame is gone while the last move was blocked. disableFrame2
        // means fewer frames than before, with the camera still flagged blocked somewhere.
        bool disableFrame1 = frames.Count == 0 && activeFrameCount != 0 && lastMoveWasBlocked;
        bool disableFrame2 = lastMoveWasBlocked && frames.Count < activeFrameCount && activeFrameCount != 0 && NoLastBlocked() == false;
        if (disableFrame1 || disableFrame2)
        {
            // True when the camera still marks a side blocked that no frame blocks any more. For
            // example, if BlockedRight is set and the right-blocking frame left,
            // GetLastBlockedType(true) returns x, so x is faded from 0.1 and cut to a tenth now.
            bool stopCondition = (SingletonNoEdit<PlayerCamera>.singleton.BlockedRight && !blockingRight) ||
                                 (SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft && !blockingLeft) ||
                                 (SingletonNoEdit<PlayerCamera>.singleton.BlockedUp && !blockingUp) ||
                                 (SingletonNoEdit<PlayerCamera>.singleton.BlockedDown && !blockingDown);

            if (disableFrame1 || stopCondition)
            {
                PlayerCamera.AllMov lastBlocked = GetLastBlockedType(true);
                // When no flag is set, GetLastBlockedType gives both, so the axis recorded in
                // lastNear while hugging an edge is used instead.
                if (NoLastBlocked()) lastBlocked = lastBlocked == PlayerCamera.AllMov.both ? lastNear : lastBlocked;
                DisabledCameraFrameEvent(0.1f, lastBlocked, false);

                switch (lastBlocked)
                {
                    case PlayerCamera.AllMov.both:
                        nextMove *= 0.1f;
                        break;
                    case PlayerCamera.AllMov.x:
                        nextMove.x *= 0.1f;
                        break;
                    case PlayerCamera.AllMov.y:
                        nextMove.y *= 0.1f;
                        break;
                }
            }
        }

        // Stored before the early return below so the next call can compare against it.
        activeFrameCount = frames.Count;

        // With no frames, or any player in god mode, all blocks are lifted and the move is
        // returned as is. lastMoveWasBlocked keeps its old value on this path.
        if (activeFrameCount == 0 || PlayerState_GodMode.playersInGodMode > 0)
        {
            SingletonNoEdit<PlayerCamera>.singleton.CanDezoom = true;

            SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft = false;
            SingletonNoEdit<PlayerCamera>.singleton.BlockedRight = false;
            SingletonNoEdit<PlayerCamera>.singleton.BlockedUp = false;
            SingletonNoEdit<PlayerCamera>.singleton.BlockedDown = false;

            return nextMove;
        }
        lastMoveWasBlocked = false;

        // World corners of the view at depth -camera z, recomputed from the playground camera
        // rather than taken from ViewportBottomLeft.
        Vector3 view00 = cam.ViewportToWorldPoint(new Vector3(0, 0, -cam.transform.position.z));
        Vector3 view11 = cam.ViewportToWorldPoint(new Vector3(1, 1, -cam.transform.position.z));
        Vector3 bl = view00;
        Vector3 tr = view11;
        // The view cannot fit when its size plus 1% reaches the box and both sides block. A view
        // 20 wide in a box 0..20.1 gives 20.2 ≥ 20.1, so zoom is stopped and dezoom refused.
        bool bigger11x = viewSize.x * 1.01f >= max.x - min.x && blockingRight && blockingLeft;
        bool bigger11y = viewSize.y * 1.01f >= max.y - min.y && blockingUp && blockingDown;

        if (bigger11x || bigger11y)
        {
            nextMove.z = 0f;
            SingletonNoEdit<PlayerCamera>.singleton.CanDezoom = false;
            lastMoveWasBlocked = true;
        }
        else
        {
            SingletonNoEdit<PlayerCamera>.singleton.CanDezoom = true;
        }

        // A side counts as hit when the view edge touches or passes the box edge on a blocking
        // side.
        bool moveViewInAndBlockRight = tr.x >= max.x && blockingRight;
        bool moveViewInAndBlockLeft = bl.x <= min.x && blockingLeft;
        bool moveViewInAndBlockUp = tr.y >= max.y && blockingUp;
        bool moveViewInAndBlockDown = bl.y <= min.y && blockingDown;

        float maxDezoomSpeed = 0f;

        bool insideMagnetSystem = false;
        // Inside means each viewport edge is within the box or within 1% of the viewport size of
        // its edge. A view 20 wide gives a 0.2 tolerance. These tests use PlayerCamera's viewport
        // corners, not bl and tr.
        if (Mathf.Abs(SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft.x - min.x) < 0.01f * SingletonNoEdit<PlayerCamera>.singleton.ViewportSize.x ||
            SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft.x > min.x)
        {
            if (Mathf.Abs(SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomRight.x - max.x) < 0.01f * SingletonNoEdit<PlayerCamera>.singleton.ViewportSize.x ||
                SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomRight.x < max.x)
            {
                if (Mathf.Abs(SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft.y - min.y) < 0.01f * SingletonNoEdit<PlayerCamera>.singleton.ViewportSize.y ||
                    SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft.y > min.y)
                {
                    if (Mathf.Abs(SingletonNoEdit<PlayerCamera>.singleton.ViewportUpLeft.y - max.y) < 0.01f * SingletonNoEdit<PlayerCamera>.singleton.ViewportSize.y ||
                        SingletonNoEdit<PlayerCamera>.singleton.ViewportUpLeft.y < max.y)
                    {
                        insideMagnetSystem = true;
                        insideSince += Time.deltaTime;
                    }
                }
            }
        }

        if (insideMagnetSystem == false) insideSince = 0f;

        if (insideSince > MIN_TIME_INSIDE_FASTSPEED)
        {
            maxDezoomSpeed = Time.deltaTime * GlobalGameParam.singleton.cameraFrameSpeedWhenInside;
        }
        else
        {
            maxDezoomSpeed = Time.deltaTime * GlobalGameParam.singleton.cameraFrameSpeed;
        }
        // speedRatio is 1 unless a single fastSpeed frame set it to 4.
        maxDezoomSpeed *= speedRatio;

        float speedOfOpposite;
        bool go = false;
        if (bigger11x)
        {
            // Mathf.SmoothStep from 0 eases t (clamped to 0..1) as 3t²−2t³ and scales the gap.
            // With t 0.1 the factor is 0.028, so a 2-unit gap gives a 0.056 move toward max.x.
            float xAxe1 = Mathf.SmoothStep(0, max.x - tr.x, MIN_OFFSET * Time.deltaTime * GlobalGameParam.singleton.cameraFrameSpeed);

            float sgna = Mathf.Sign(nextMove.x);
            float sgnb = Mathf.Sign(xAxe1);
            if (sgna == sgnb)
                nextMove.x = xAxe1;
            else
                nextMove.x = xAxe1;

            // go lets the zoom step below run; it is only set while the view is outside the box.
            if (!insideMagnetSystem)
                go = true;

            SingletonNoEdit<PlayerCamera>.singleton.CanDezoom = false;

            SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft = true;
            SingletonNoEdit<PlayerCamera>.singleton.BlockedRight = true;
        }
        else if (moveViewInAndBlockRight && moveViewInAndBlockLeft)
        {
            // Both x sides are hit, so horizontal motion stops entirely.
            nextMove.x = 0f;

            if (!insideMagnetSystem)
                go = true;


            SingletonNoEdit<PlayerCamera>.singleton.CanDezoom = false;

            SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft = true;
            SingletonNoEdit<PlayerCamera>.singleton.BlockedRight = true;

            lastMoveWasBlocked = true;
        }
        else
        {
            // The previous call had both x sides blocked and this one does not, so x is faded from
            // 0.1 and cut to a tenth now.
            if (SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft && SingletonNoEdit<PlayerCamera>.singleton.BlockedRight)
            {
                DisabledCameraFrameEvent(0.1f, PlayerCamera.AllMov.x, false);
                nextMove.x *= 0.1f;
            }

            if (moveViewInAndBlockRight)
            {
                SingletonNoEdit<PlayerCamera>.singleton.BlockedRight = true;
                SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft = false;

                // max.x − tr.x is zero or negative here, so the result pulls left. With tr.x 21,
                // max 20 and maxDezoomSpeed 0.5, it is −0.5. A left move of −0.2 becomes −0.5,
                // while any rightward move is replaced.
                speedOfOpposite = Mathf.SmoothStep(0, max.x - tr.x, maxDezoomSpeed);

                if (nextMove.x <= 0f)
                {
                    nextMove.x = Mathf.Min(nextMove.x, speedOfOpposite);
                }
                else
                {
                    nextMove.x = speedOfOpposite;
                }

                lastMoveWasBlocked = true;
            }
            else if (moveViewInAndBlockLeft)
            {
                // Mirror of the right case: min.x − bl.x is zero or positive, pushing right. The
                // faster of that push and an existing rightward move is kept.
                speedOfOpposite = Mathf.SmoothStep(0, min.x - bl.x, maxDezoomSpeed);

                if (nextMove.x >= 0f)
                {
                    nextMove.x = Mathf.Max(nextMove.x, speedOfOpposite);
                }
                else
                {
                    nextMove.x = speedOfOpposite;
                }

                SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft = true;
                SingletonNoEdit<PlayerCamera>.singleton.BlockedRight = false;

                lastMoveWasBlocked = true;
            }
            else
            {
                SingletonNoEdit<PlayerCamera>.singleton.BlockedRight = false;
                SingletonNoEdit<PlayerCamera>.singleton.BlockedLeft = false;
            }
        }

        // The vertical counterpart of the x handling; unlike x, the cannot-fit case also sets
        // lastMoveWasBlocked.
        if (bigger11y)
        {
            float yAxe1 = Mathf.SmoothStep(0, max.y - tr.y, MIN_OFFSET * Time.deltaTime * GlobalGameParam.singleton.cameraFrameSpeed);

            if (Mathf.Sign(nextMove.y) == Mathf.Sign(yAxe1))
            {
                nextMove.y = yAxe1;
            }
            else
            {
                nextMove.y = yAxe1;
            }

            if (!insideMagnetSystem)
                go = true;


            SingletonNoEdit<PlayerCamera>.singleton.CanDezoom = false;

            SingletonNoEdit<PlayerCamera>.singleton.BlockedUp = true;
            SingletonNoEdit<PlayerCamera>.singleton.BlockedDown = true;

            lastMoveWasBlocked = true;
        }
        else if (moveViewInAndBlockUp && moveViewInAndBlockDown)
        {
            nextMove.y = 0f;

            if (!insideMagnetSystem)
                go = true;


            SingletonNoEdit<PlayerCamera>.singleton.CanDezoom = false;

            SingletonNoEdit<PlayerCamera>.singleton.BlockedUp = true;
            SingletonNoEdit<PlayerCamera>.singleton.BlockedDown = true;

            lastMoveWasBlocked = true;
        }
        else
        {
            if (SingletonNoEdit<PlayerCamera>.singleton.BlockedUp && SingletonNoEdit<PlayerCamera>.singleton.BlockedDown)
            {
                DisabledCameraFrameEvent(0.1f, PlayerCamera.AllMov.y, false);
                nextMove.y *= 0.1f;
            }

            // Up uses a strict < 0 test, so a zero y move takes the pull-back directly.
            if (moveViewInAndBlockUp)
            {
                speedOfOpposite = Mathf.SmoothStep(0, max.y - tr.y, maxDezoomSpeed);

                if (nextMove.y < 0f)
                {
                    nextMove.y = Mathf.Min(nextMove.y, speedOfOpposite);
                }
                else
                {
                    nextMove.y = speedOfOpposite;
                }

                SingletonNoEdit<PlayerCamera>.singleton.BlockedUp = true;
                SingletonNoEdit<PlayerCamera>.singleton.BlockedDown = false;

                lastMoveWasBlocked = true;
            }
            else if (moveViewInAndBlockDown)
            {
                speedOfOpposite = Mathf.SmoothStep(0, min.y - bl.y, maxDezoomSpeed);

                if (nextMove.y > 0f)
                {
                    nextMove.y = Mathf.Max(nextMove.y, speedOfOpposite);
                }
                else
                {
                    nextMove.y = speedOfOpposite;
                }

                SingletonNoEdit<PlayerCamera>.singleton.BlockedDown = true;
                SingletonNoEdit<PlayerCamera>.singleton.BlockedUp = false;

                lastMoveWasBlocked = true;
            }
            else
            {
                SingletonNoEdit<PlayerCamera>.singleton.BlockedUp = false;
                SingletonNoEdit<PlayerCamera>.singleton.BlockedDown = false;
            }
        }

        //Smoothing

        if (nextMove.sqrMagnitude > 0f)
        {
            // An axis in the cannot-fit case is skipped because its move was already set by
            // SmoothStep.
            if (!bigger11x)
            {
                // Moving toward a blocking side is scaled by the distance to it. In a view 20
                // wide, 2 units from the edge with cameraFrameStartSmoothingRatio 0.25, the scale
                // is 0.1 / 0.25 = 0.4.
                if ((nextMove.x > 0f && blockingRight) || (nextMove.x < 0f && blockingLeft))
                {
                    float distanceToBlock = nextMove.x > 0 ? Mathf.Abs(max.x - tr.x) : Mathf.Abs(min.x - bl.x);
                    float distanceRatio = distanceToBlock / viewSize.x;

                    float ratio = Mathf.Clamp(distanceRatio / GlobalGameParam.singleton.cameraFrameStartSmoothingRatio, 0f, 1f);
                    nextMove.x *= ratio;
                }
            }


            if (!bigger11y)
            {
                if ((nextMove.y > 0f && blockingUp) || (nextMove.y < 0f && blockingDown))
                {
                    float distanceToBlock = nextMove.y > 0 ? Mathf.Abs(max.y - tr.y) : Mathf.Abs(min.y - bl.y);
                    float distanceRatio = distanceToBlock / viewSize.y;

                    float ratio = Mathf.Clamp(distanceRatio / GlobalGameParam.singleton.cameraFrameStartSmoothingRatio, 0f, 1f);
                    nextMove.y *= ratio;
                }
            }
        }

        // Even unblocked, a view within 5% of its size of a blocking edge counts as blocked, and
        // lastNear keeps the axis (x, y or both). That lets the release logic fire if the frame
        // vanishes while the camera hugs the edge.
        if (lastMoveWasBlocked == false)
        {
            bool blockedA = blockingRight && Mathf.Abs(tr.x - max.x) < viewSize.x * 0.05f;
            bool blockedB = blockingLeft && Mathf.Abs(bl.x - min.x) < viewSize.x * 0.05f;
            bool blockedC = blockingUp && Mathf.Abs(tr.y - max.y) < viewSize.y * 0.05f;
            bool blockedD = blockingDown && Mathf.Abs(bl.y - min.y) < viewSize.y * 0.05f;

            if (blockedA || blockedB || blockedC || blockedD)
            {
                lastMoveWasBlocked = true;
                lastNear = PlayerCamera.AllMov.both;
                if (!blockedA && !blockedB)
                    lastNear = PlayerCamera.AllMov.y;
                else if (!blockedC && !blockedD)
                    lastNear = PlayerCamera.AllMov.x;

                if (!blockedA && !blockedB && !blockedC && !blockedD)
                    lastNear = PlayerCamera.AllMov.both;
            }
        }

        //Zoom

        if (GlobalGameParam.singleton.allowCameraFrameZoom && go && !CinematicManager.isInCinematic)
        {
            // The offset of +10 cancels against the same z, so zoomRatio is 10 / |normalZValue| clamped
            // to 0..1.
            float zoomRatio = Mathf.Clamp(Mathf.Abs((SingletonNoEdit<PlayerCamera>.singleton.cameraZoomHandler.localPosition.z + 10f - SingletonNoEdit<PlayerCamera>.singleton.cameraZoomHandler.localPosition.z) / Mathf.Abs(SingletonNoEdit<PlayerCamera>.singleton.normalZValue)), 0f, 1f);
            // Moves the zoom handler forward by GetZNextMove, given the current z, z + 10, 0.02 ×
            // cameraFrameZoomSpeed and zoomRatio.
            SingletonNoEdit<PlayerCamera>.singleton.SetCameraFrameZoomLocalPosition(SingletonNoEdit<PlayerCamera>.singleton.cameraZoomHandler.localPosition + Vector3.forward * SingletonNoEdit<PlayerCamera>.singleton.GetZNextMove(SingletonNoEdit<PlayerCamera>.singleton.cameraZoomHandler.localPosition.z, SingletonNoEdit<PlayerCamera>.singleton.cameraZoomHandler.localPosition.z + 10f, 0.02f * SingletonNoEdit<PlayerCamera>.singleton.cameraFrameZoomSpeed, zoomRatio));
        }

        // A changed box, such as a frame entering the overlap or a moving frame, fades from 0.1 on
        // the currently blocked axis. With no flags set the type is None and nothing happens.
        if (min != lastMin || max != lastMax)
            DisabledCameraFrameEvent(0.1f, GetLastBlockedType(false));

        lastMin = min;
        lastMax = max;

        return nextMove;
    }

    public void Awake()
    {
        // Without autoUpdateMinMax this is the only place the bounds are computed, so a frame that
        // moves later keeps its old rectangle.
        RefreshMinMax();
    }

    /// <summary>
    /// Any earlier coroutine is stopped before a new one starts, so re-enabling never leaves two
    /// running.
    /// </summary>
    public void OnEnable()
    {
        enabledFrames.Add(this);

        if (autoUpdateMinMax)
        {
            if (updateMinMaxRun != null)
            {
                StopCoroutine(updateMinMaxRun);
                updateMinMaxRun = null;
            }
        }

        if (autoUpdateMinMax)
        {
            updateMinMaxRun = StartCoroutine(UpdateMinMax());
        }
    }

    public void OnDisable()
    {
        // If this frame was constraining the camera, a release from start 0 fires on the currently
        // blocked axis before the frame leaves enabledFrames.
        if (lastFrames != null && lastFrames.Contains(this)) DisabledCameraFrameEvent(0f, GetLastBlockedType(true), false);
        enabledFrames.Remove(this);

        if (autoUpdateMinMax)
        {
            if (updateMinMaxRun != null)
            {
                StopCoroutine(updateMinMaxRun);
                updateMinMaxRun = null;
            }
        }
    }

    private Coroutine updateMinMaxRun = null;

    /// <summary>
    /// Loops forever, yielding once per frame, until OnDisable stops it.
    /// </summary>
    private IEnumerator UpdateMinMax()
    {
        while (true)
        {
            RefreshMinMax();
            yield return null;
        }
    }

    public bool Contains(Vector2 point)
    {
        // Edges are inclusive, so a point on the border counts as inside.
        return point.x >= Min.x && point.x <= Max.x &&
               point.y >= Min.y && point.y <= Max.y;
    }

    /// <summary>
    /// Axis-aligned overlap test with inclusive edges; boxes that only touch, for example at x 20,
    /// still collide.
    /// </summary>
    public bool Collide(Vector2 min, Vector2 max) =>
        max.x >= Min.x && min.x <= Max.x &&
        max.y >= Min.y && min.y <= Max.y;

    public bool Collide(BoxCollider2D collider)
    {
        if (collider != null) return Collide(collider.bounds.min, collider.bounds.max);

        return false;
    }

    private static bool lastMoveWasBlocked;
    private static PlayerCamera.AllMov lastNear;

    /// <summary>
    /// Projects the circle's world centre onto line AB. It returns true when the perpendicular
    /// distance is within the radius and the projection lies between A and B.
    /// </summary>
    public bool IntersectCircle(CircleCollider2D col, Vector2 A, Vector2 B)
    {
        Vector2 AB = B - A;

        Vector2 offset = col.offset + (Vector2)col.transform.position;

        Vector2 AP = offset - A;

        float AP_dot_AB = Vector2.Dot(AP, AB.normalized);

        Vector2 project = AB.normalized * AP_dot_AB + A;

        return (project - offset).magnitude <= col.radius && AP_dot_AB >= 0f && AP_dot_AB <= AB.magnitude;
    }

    /// <summary>
    /// True when the circle's centre is inside the rectangle or the circle reaches any of the four
    /// edges, tested clockwise from the top.
    /// </summary>
    public bool Collide(CircleCollider2D collider)
    {
        if (collider == null) return false;

        Vector2 frameMin = Min;
        Vector2 frameMax = Max;
        Vector2 bottomRight = new Vector2(frameMax.x, frameMin.y);
        Vector2 topLeft = new Vector2(frameMin.x, frameMax.y);

        return Contains(collider.offset + (Vector2)collider.transform.position) ||
               IntersectCircle(collider, topLeft, frameMax) ||
               IntersectCircle(collider, frameMax, bottomRight) ||
               IntersectCircle(collider, bottomRight, frameMin) ||
               IntersectCircle(collider, frameMin, topLeft);
    }


    private void RefreshMinMax()
    {
        // The box is centred on the transform position.
        Min = new Vector2(transform.position.x - width * 0.5f, transform.position.y - height * 0.5f);
        Max = new Vector2(transform.position.x + width * 0.5f, transform.position.y + height * 0.5f);
    }


    /// <summary>
    /// Scratch lists that CheckViewportInFrame clears and refills on each call instead of
    /// allocating new ones; all calls share them.
    /// </summary>
    private static List<CameraFrame> allInferiorMinY = new List<CameraFrame>();

    private static List<CameraFrame> allInferiorMinX = new List<CameraFrame>();

    private static List<CameraFrame> allSupMaxY = new List<CameraFrame>();

    private static List<CameraFrame> allSupMaxX = new List<CameraFrame>();

    private static void DisabledCameraFrameEvent(float startSpeed = 0f, PlayerCamera.AllMov type = PlayerCamera.AllMov.both, bool highPrio = false)
    {
        // Calls ChangeAllMovementMultiplier only when the axis multiplier is at or above
        // startSpeed. A multiplier of 0.05 is left alone for a 0.1 start. It passes startSpeed, a
        // target of 1 and cameraFrameFadeOutTime.
        if (type != PlayerCamera.AllMov.None && SingletonNoEdit<PlayerCamera>.singleton.GetAllMovementMultiplier(type) >= startSpeed)
            PlayerCamera.ChangeAllMovementMultiplier(startSpeed, 1f, GlobalGameParam.singleton.cameraFrameFadeOutTime, type, highPrio);
    }
}
