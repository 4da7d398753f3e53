using UnityEngine;

/// <summary>
/// A simple script that hides a warning message that is overlaid on the scene.
/// </summary>
public class DrawCallWarning : MonoBehaviour
{
    public void Start()
    {
        // Disable the message that popups up when running multiple viewports.
        gameObject.SetActive(false);
    }
}
