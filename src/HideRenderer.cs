using UnityEngine;

/// <summary>
/// Hides a renderer on Play in Unity Editor Mode
/// </summary>
[ExecuteInEditMode]
public class HideRenderer : MonoBehaviour
{
    public void Start()
    {
        GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Re-enables the renderer so it shows again once this component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        GetComponent<Renderer>().enabled = true;
    }
}
