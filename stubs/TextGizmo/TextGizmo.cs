// Stand-in for the TextGizmo helper (draws a text label as a gizmo; gizmos are not drawn here).
using UnityEngine;

public static partial class TextGizmo
{
    public static void Draw(Vector3 position, string text)
    {
    }
}
