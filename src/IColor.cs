using UnityEngine;

/// <summary>
/// A mesh component with a tint; AnimateColor drives it instead of a SpriteRenderer.
/// </summary>
public interface IColor
{
    Color myColor { get; set; }
}
