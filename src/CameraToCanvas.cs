/*
 * On start, points the Canvas on this object at a render camera: the player UI camera for objects
 * on the UI layer, the gameplay foreground camera otherwise. It also sets any CanvasScaler to
 * weight width and height equally.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraToCanvas : MonoBehaviour
{
    public CameraToCanvas() { }

    void Start()
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas)
        {
            if (gameObject.layer == LayerMask.NameToLayer("UI"))
            {
                canvas.worldCamera = PlayerUI.GetPlayerUI().uiCamera;
            }
            else
            {
                canvas.worldCamera = PlayerCamera.singleton.foregroundCam;
            }
        }
        CanvasScaler scaler = GetComponent<CanvasScaler>();
        if (scaler)
        {
            scaler.matchWidthOrHeight = 0.5f;
        }
    }
}
