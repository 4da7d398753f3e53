/*
 * Holds one static current camera path and a static mode shared by all callers. The
 * CurrentCameraPath getter searches the scene with FindObjectOfType when the stored reference is
 * missing or destroyed. An instance marked startActive claims the slot in Awake after base setup.
 * SetNewCameraPath also turns UseCameraPath back on.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraPath : PlayerPath
{
    private static CameraPath cameraPath;
    public static CameraPath CurrentCameraPath
    {
        get
        {
            if (!cameraPath) cameraPath = FindObjectOfType<CameraPath>();
            return cameraPath;
        }
        set
        {
            cameraPath = value;
        }
    }
    static bool useCameraPath = true;
    public static bool UseCameraPath
    {
        get
        {
            return useCameraPath;
        }
        set
        {
            useCameraPath = value;
        }
    }
    public enum CameraPathMode
    {
        Farthest,
        ClosestToFarthestPoint
    }
    static CameraPathMode currentCameraPathMode = CameraPathMode.Farthest;
    public static CameraPathMode CurrentCameraPathMode
    {
        get
        {
            return currentCameraPathMode;
        }
        set
        {
            currentCameraPathMode = value;
        }
    }
    public override void Awake()
    {
        base.Awake();
        if (startActive)
        {
            CurrentCameraPath = this;
        }
    }
    public static void SetNewCameraPathMode(CameraPathMode newPathMode)
    {
        CurrentCameraPathMode = newPathMode;
    }
    public static void SetNewCameraPath(CameraPath newPath)
    {
        UseCameraPath = true;
        CurrentCameraPath = newPath;
    }
}
