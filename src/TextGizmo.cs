using UnityEngine;

/// <summary>
/// A text label in the scene view. Labels are drawn by the editor only; in the player (and here)
/// there is no scene view, so nothing is drawn.
/// </summary>
public static class TextGizmo
{
    public static void Draw(Vector3 position, string text)
    {
    }
}
