using Magic.Helpers;
using Rewired;

using System;
using UnityEngine;

/// <summary>
/// Clears the blocking of chosen sides of a CameraFrame while the camera view is within
/// triggerSize of triggerPosition, and sets it again once the view moves farther away. Changes are
/// applied only while the last computed frame contains targetCameraFrame.
/// </summary>
public class DisableCameraFrameSideIfCameraIn : MonoBehaviour
{

    public Transform triggerPosition;
    public float triggerSize = 70;

    public CameraFrame targetCameraFrame;

    public ToDisable[] toDisableIfInside = { ToDisable.down };

    public enum ToDisable
    {
        up,
        down,
        left,
        right
    }
    // Update is called once per frame
    void Update()
    {
        if ((!targetCameraFrame))
        {
            return;
        }

        // Uses the cached frame rather than recomputing one, so this check adds no camera
        // computation per frame.
        var lastFrame = CameraFrame.GetLastFrameNoCompute();
        if (lastFrame != null && lastFrame.Contains(targetCameraFrame))
        {

            // Distance is measured to the camera's viewport rectangle, so the sides stop blocking
            // as soon as the view edge comes within triggerSize, even if the camera centre is far off.
            if(MagicGeometry.DistancePointToRectangle(triggerPosition.transform.position, PlayerCamera.singleton.ViewportBottomLeft, PlayerCamera.singleton.ViewportSize) < triggerSize)
            {
                EnableAll(false);
            }
            else
            {
                EnableAll(true);
            }

        }
    }

    /// <summary>
    /// The argument is written straight into the Block flags, so EnableAll(false) clears blocking
    /// on the listed sides. Duplicate entries in toDisableIfInside just write the same flag twice.
    /// </summary>
    public void EnableAll(bool enable)
    {
        for (int i = 0; i < toDisableIfInside.Length; i++)
        {
            switch (toDisableIfInside[i])
            {
                case ToDisable.up:
                    targetCameraFrame.BlockUpChange = enable;
                    break;
                case ToDisable.down:
                    targetCameraFrame.BlockDownChange = enable;
                    break;
                case ToDisable.left:
                    targetCameraFrame.BlockLeftChange = enable;
                    break;
                case ToDisable.right:
                    targetCameraFrame.BlockRightChange = enable;
                    break;
                default:
                    break;
            }
        }
    }
}
