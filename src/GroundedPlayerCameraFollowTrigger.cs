/*
 * Shrinks the player camera's SafeZoneSizeRatio while the players' weighted centre lies inside a
 * 2D collider and the farthest target controller is grounded. It restores the ratio to 1 after
 * they leave. The first qualifying frame only sets triggerOn, and the ramp down starts on the next
 * frame. Each enter or leave transition stores the current ratio in ratioOnStop as the start of
 * the next ramp. Stop resets the ratio at once and pauses checks for one second.
 */
using Magic.Helpers;
using UnityEngine;

public class GroundedPlayerCameraFollowTrigger : MonoBehaviour
{
    public Collider2D myCol;
    /// <summary>
    /// Seconds left during which Update does nothing; Stop sets it to 1.
    /// </summary>
    private float nextUpdate;


    public bool centerOfPlayerWithPonderation = true;

    public float backToNormalTime = 1;
    public float toInfluenceTime = 1;


    private bool triggerOn;
    private float timeSinceActive, timeSinceInactive;
    private bool lastFrameWasActive;

    private float ratioOnStop;


    private float currentRatio = 1;

    private void Start()
    {
        if(myCol == null)
        {
            myCol = GetComponent<Collider2D>();
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // A missing collider or camera target also skips the frame, but only the pause timer
        // counts down.
        if (!myCol || nextUpdate > 0 || PlayerCamera.singleton.farthestTargetController == null)
        {
            if (nextUpdate > 0)
            {
                nextUpdate -= Time.deltaTime;
            }
            return;
        }

        Vector2 pos = PlayerCamera.FindCurrentPlayersCenterPoint(centerOfPlayerWithPonderation);

        bool needUpdate = myCol.OverlapPoint(pos) && PlayerCamera.singleton.farthestTargetController.GetIsGrounded();

        if (triggerOn)
        {
            if (needUpdate)
            {
                if (!lastFrameWasActive)
                {
                    timeSinceActive = 0;
                    ratioOnStop = currentRatio;
                }

                timeSinceActive += Time.deltaTime;

                // With ratioOnStop 1 and toInfluenceTime 1, after 0.5 s inOutRatio is min(1, 0.5)
                // = 0.5 and the ratio is 0.5; at 1 s it reaches 0. Re-entering at ratio 0.5 gives
                // 0.5 * min(0.5, 1) = 0.25 on the first frame.
                float inOutRatio = Mathf.Min(ratioOnStop, 1 - Mathf.Clamp(timeSinceActive / toInfluenceTime, 0, 1));
                currentRatio = ratioOnStop * inOutRatio;

                PlayerCamera.singleton.SafeZoneSizeRatio = currentRatio;

                lastFrameWasActive = true;
            }
            else
            {
                if (lastFrameWasActive)
                {
                    timeSinceActive = 0;
                    timeSinceInactive = 0;

                    lastFrameWasActive = false;
                    ratioOnStop = currentRatio;
                }

                timeSinceInactive += Time.deltaTime;
                // Going from ratioOnStop 0 with backToNormalTime 1, the ratio is 0.25 after 0.25 s
                // and 1 after 1 s.
                currentRatio = Mathf.Lerp(ratioOnStop, 1, Mathf.Clamp(timeSinceInactive / backToNormalTime, 0, 1));


                PlayerCamera.singleton.SafeZoneSizeRatio = currentRatio;

                // Only a full return to 1 releases the trigger, so leaving briefly and coming back
                // continues from the current ratio.
                if (currentRatio >= 1)
                {
                    triggerOn = false;
                }
            }
        }
        else
        {
            if (needUpdate)
            {
                triggerOn = true;
                timeSinceActive = 0;
            }
        }
    }


    public void Stop()
    {
        triggerOn = false;
        // The one-second pause keeps Update from turning the trigger back on right after it is
        // reset.
        nextUpdate = 1;
        timeSinceActive = 0;

        if (PlayerCamera.singleton)
        {
            PlayerCamera.singleton.SafeZoneSizeRatio = 1;
        }
    }

    public void OnDisable()
    {
        Stop();
    }
}
