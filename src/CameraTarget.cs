using UnityEngine;

/// <summary>
/// A camera pose to move to: where (the transform) and how wide (the field of view); null when
/// there is none.
/// </summary>
public class CameraTarget
{
    public Transform transform;
    public float fieldOfView;
}
