/*
 * Turns a camera on at start and again whenever the screen aspect ratio changes. On console and
 * mobile platforms, it turns the camera off again after timeBeforeDisablingCamera seconds.
 */
using Magic.Helpers;
using UnityEngine;

public class OnCameraRatioChange : MonoBehaviour
{
    public Camera cameraToEnable;
    public float timeBeforeDisablingCamera = 1;

    /// <summary>
    /// The -1 start value skips the comparison on the first frame, since Start has already enabled
    /// the camera.
    /// </summary>
    private float lastAspectRatio = -1;

    private void Start()
    {
        EnableThenDisableCam();
    }

    public void LateUpdate()
    {
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        if (lastAspectRatio != -1 && aspectRatio != lastAspectRatio)
        {
            EnableThenDisableCam();
        }

        lastAspectRatio = aspectRatio;
    }

    private void EnableThenDisableCam()
    {
        if (cameraToEnable)
        {
            cameraToEnable.enabled = true;

            // On other platforms the camera simply stays enabled.
            if (Application.isConsolePlatform || Application.isMobilePlatform)
            {
                MagicUtility.RunAfter(this, DisableCam, timeBeforeDisablingCamera);
            }
        }
    }

    private void DisableCam()
    {
        if (cameraToEnable)
        {
            cameraToEnable.enabled = false;
        }
    }
}
