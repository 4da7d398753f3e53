using UnityEngine;

/// <summary>
/// A mesh modifier whose area follows a scale.
/// </summary>
public interface IScalableModifier
{
    void ScaleModifier(Vector3 scale);
}
