/*
 * Plays short procedural wobble motions from coroutines hosted on the singleton. Each frame, a
 * move samples the x, y and z curves at a time that advances by speed per second, plus a random
 * offset for each axis. It scales each sample by speed, by the envelope at the current progress,
 * and by the xy/z split from zRatioIntensity. The Transform version sets a local position from the
 * start point and puts it back at the end. The bone version builds up offsets on a Spine bone
 * override and fades its alpha. The controller version pushes each frame's offset as a rigidbody
 * force.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ObjectCurveMover : SingletonMagic<ObjectCurveMover>
{
    public AnimationCurve xChange;
    public AnimationCurve yChange;
    public AnimationCurve zChange;

    /// <summary>
    /// Sampled at the progress ratio, which runs from just above 0 to slightly past 1 on the last
    /// frame, because time is added before the ratio is computed.
    /// </summary>
    public AnimationCurve envelope;

    /// <summary>
    /// Splits the amplitude: with 0.25, x and y are scaled by 0.75 and z by 0.25. Values above 1
    /// make the xy factor negative.
    /// </summary>
    public float zRatioIntensity = 0;
    
    public static Coroutine MoveObject(Transform toMove, float duration, float speed, bool moveZ = true, Action toPlayAtEnd = null, ForceInitialPos forceInitialPos = default (ForceInitialPos))
    {
        // A duration of zero or less starts nothing and returns null, so toPlayAtEnd never runs.
        // This also keeps timeRatio from dividing by zero.
        if (duration <= 0)
            return null;
        return singleton.StartCoroutine(singleton.MoveObjectCoroutine(toMove, duration, speed, moveZ, toPlayAtEnd, forceInitialPos));
    }
    
    
    private System.Collections.IEnumerator MoveObjectCoroutine(Transform toMove, float duration, float speed, bool moveZ = true, Action toPlayAtEnd = null, ForceInitialPos forceInitialPos = default (ForceInitialPos))
    {
        if (toMove == null)
            yield break;

        Vector3 initialPos = toMove.localPosition;
        Vector3 mvtFactor = new Vector3(speed, speed, speed);
        float startedSince = 0f;
        float xyRatioIntensity = 1 - zRatioIntensity;
        
        // Each axis starts at a random time in [0, 100]. How times past a curve's last key behave
        // depends on that curve's wrap mode.
        Vector3 randomizeOffsetAnimation = new Vector3(UnityEngine.Random.value * 100, UnityEngine.Random.value * 100, UnityEngine.Random.value * 100);

        // Unity's overloaded bool ends the loop once the transform is destroyed.
        while (startedSince < duration && toMove)
        {
            startedSince += Time.deltaTime;

            float timeRatio = startedSince / duration;
            // This works out to startedSince × speed. Example: duration 2 and speed 3 give time 3
            // after 1 s, so the curve rate does not depend on duration.
            float time = timeRatio * speed * duration;
            Vector3 randomStartTimeRatio =
                new Vector3(time + randomizeOffsetAnimation.x,
                    time + randomizeOffsetAnimation.y,
                    time + randomizeOffsetAnimation.z);
            Vector3 moveDirection = Vector3.zero;
            moveDirection = new Vector3(mvtFactor.x * xChange.Evaluate(randomStartTimeRatio.x) * envelope.Evaluate(timeRatio) * xyRatioIntensity,
               mvtFactor.y * yChange.Evaluate(randomStartTimeRatio.y) * envelope.Evaluate(timeRatio) * xyRatioIntensity,
               mvtFactor.z * zChange.Evaluate(randomStartTimeRatio.z) * envelope.Evaluate(timeRatio) * zRatioIntensity);
            if (moveZ == false)
            {
                moveDirection.z = 0;
            }
            
            // A frame with any NaN component is skipped, and the last valid position stays in
            // place.
            if(toMove && !Single.IsNaN(moveDirection.x) && !Single.IsNaN(moveDirection.y) && !Single.IsNaN(moveDirection.z))
                toMove.localPosition = initialPos + moveDirection;

            yield return null;
        }

        if (toMove)
        {
            // The default ForceInitialPos has force false, so it goes back to the captured start.
            toMove.localPosition = forceInitialPos.force ? forceInitialPos.pos : initialPos;
        }

        // Runs even if the transform was destroyed mid-move, but not when toMove was null at the
        // start.
        if (toPlayAtEnd != null)
            toPlayAtEnd();
    }


    public static Coroutine MoveBone(Transform graphics, Spine.Unity.SkeletonUtilityBone overrideToMove, Spine.Bone boneToMove, float duration, float speed, bool moveZ = true)
    {
        return singleton.StartCoroutine(singleton.MoveBoneCoroutine(graphics, overrideToMove, boneToMove, duration, speed, moveZ));
    }

    /// <summary>
    /// Unlike the Transform version, this checks no duration, so a zero duration skips the loop and
    /// only sets the alpha to 0.
    /// </summary>
    private System.Collections.IEnumerator MoveBoneCoroutine(Transform graphics, Spine.Unity.SkeletonUtilityBone overrideToMove, Spine.Bone boneToMove, float duration, float speed, bool moveZ = true)
    {
        Vector3 mvtFactor = new Vector3(speed, speed, speed);
        float startedSince = 0f;
        float xyRatioIntensity = 1 - zRatioIntensity;
        
        Vector3 randomizeOffsetAnimation = new Vector3(UnityEngine.Random.value * 100, UnityEngine.Random.value * 100, UnityEngine.Random.value * 100);
        Vector3 offset = Vector3.zero;

        // The bone's world X/Y are captured once, with z 0; every later position is measured from
        // this point.
        Vector3 initialPos = new Vector3(boneToMove.WorldX, boneToMove.WorldY, 0);

        while (startedSince < duration)
        {
            if (!overrideToMove)
                break;
            
            // While TimeManager.CurrentTimeScale is not above zero, progress, position and alpha
            // all hold still, but the coroutine keeps waiting frame by frame.
            if (TimeManager.CurrentTimeScale > 0)
            {
                startedSince += Time.deltaTime;
    
                float timeRatio = startedSince / duration;
                float time = timeRatio * speed * duration;
                Vector3 randomStartTimeRatio =
                    new Vector3(time + randomizeOffsetAnimation.x,
                        time + randomizeOffsetAnimation.y,
                        time + randomizeOffsetAnimation.z);
                Vector3 moveDirection = Vector3.zero;
                moveDirection = new Vector3(mvtFactor.x * xChange.Evaluate(randomStartTimeRatio.x) * envelope.Evaluate(timeRatio) * xyRatioIntensity,
                   mvtFactor.y * yChange.Evaluate(randomStartTimeRatio.y) * envelope.Evaluate(timeRatio) * xyRatioIntensity,
                   mvtFactor.z * zChange.Evaluate(randomStartTimeRatio.z) * envelope.Evaluate(timeRatio) * zRatioIntensity);
                if (moveZ == false)
                {
                    moveDirection.z = 0;
                }
                
                if(!Single.IsNaN(moveDirection.x) && !Single.IsNaN(moveDirection.y) && !Single.IsNaN(moveDirection.z))
                {

                    // Offsets add up here, unlike the Transform version. Example: frames of 0.1
                    // and 0.2 in x leave the bone 0.3 from its start.
                    offset += moveDirection;
                    overrideToMove.transform.localPosition = offset + initialPos;
                    // Rotation is copied from the bone each frame, so the override follows the
                    // bone's current angle.
                    overrideToMove.transform.localRotation = Quaternion.Euler(0, 0, boneToMove.Rotation);
                }
    
                
                
                // Alpha falls linearly with progress, so it is 0.5 at half duration.
                overrideToMove.overrideAlpha = 1 - timeRatio;
            }
            
            yield return null;
        }
        
        overrideToMove.overrideAlpha = 0;


        yield break;
    }

    /// <summary>
    /// When force is true, MoveObject(Transform) ends at pos instead of the captured start.
    /// </summary>
    public struct ForceInitialPos
    {
        public bool force;
        public Vector3 pos;
    }
    
    
    public static Coroutine MoveObject(Custom2DController toMove, float duration, float speed, bool moveZ = true)
    {
        return singleton.StartCoroutine(singleton.MoveObjectCoroutine(toMove, duration, speed, moveZ));

    }
    

    /// <summary>
    /// Each frame's offset goes to AddForceToRigidBody instead of being set as a position, so
    /// nothing is put back at the end and there is no completion callback.
    /// </summary>
    private System.Collections.IEnumerator MoveObjectCoroutine(Custom2DController toMove, float duration, float speed, bool moveZ = true)
    {
        Vector3 mvtFactor = new Vector3(speed, speed, speed);
        float startedSince = 0f;
        float xyRatioIntensity = 1 - zRatioIntensity;
        Vector3 randomizeOffsetAnimation = new Vector3(UnityEngine.Random.value * 100, UnityEngine.Random.value * 100, UnityEngine.Random.value * 100);

        while (startedSince < duration)
        {
            startedSince += Time.deltaTime;

            float timeRatio = startedSince / duration;
            float time = timeRatio * speed * duration;
            Vector3 randomStartTimeRatio =
                new Vector3(time + randomizeOffsetAnimation.x,
                    time + randomizeOffsetAnimation.y,
                    time + randomizeOffsetAnimation.z);
            Vector3 moveDirection = Vector3.zero;
            moveDirection = new Vector3(mvtFactor.x * xChange.Evaluate(randomStartTimeRatio.x) * envelope.Evaluate(timeRatio) * xyRatioIntensity,
               mvtFactor.y * yChange.Evaluate(randomStartTimeRatio.y) * envelope.Evaluate(timeRatio) * xyRatioIntensity,
               mvtFactor.z * zChange.Evaluate(randomStartTimeRatio.z) * envelope.Evaluate(timeRatio) * zRatioIntensity);
            if (moveZ == false)
            {
                moveDirection.z = 0;
            }
            
            if(!Single.IsNaN(moveDirection.x) && !Single.IsNaN(moveDirection.y) && !Single.IsNaN(moveDirection.z))
                toMove.AddForceToRigidBody(moveDirection);

            yield return null;
        }
    }
}
