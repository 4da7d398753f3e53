using UnityEngine;

/// <summary>
/// Blends the transform rotation towards Quaternion.identity by <see cref="blend"/>.
/// </summary>
[ExecuteInEditMode]
public class BlendOrientationFromParent : MonoBehaviour
{
    /// <summary>
    /// The blend.
    /// </summary>
    public float blend;
    /// <summary>
    /// The z rotation.
    /// </summary>
    public float zRotation;
    /// <summary>
    /// The z rotation reference.
    /// </summary>
    public Transform zRotationRef;

    void OnValidate()
    {
        Start();
    }
    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start () {
        // Lerps from whatever the rotation currently is, so repeated validation keeps moving it
        // closer to identity. zRotation and zRotationRef are unused here.
        GetComponent<Transform>().rotation = Quaternion.Lerp(GetComponent<Transform>().rotation, Quaternion.identity, blend);
    }

}
