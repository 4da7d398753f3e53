/*
 * On start, makes the attached camera sort transparent objects along the world z axis, in edit
 * mode as well as in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraTransparencyMode : MonoBehaviour
{
    private Camera cam;

    void Start()
    {
        cam = GetComponent<Camera>();
        cam.transparencySortMode = TransparencySortMode.CustomAxis;
        cam.transparencySortAxis = new Vector3(0, 0, 1);
    }
}
