using UnityEngine;

/// <summary>
/// A follow component that is given its target by the object that spawns it.
/// </summary>
public interface INeedTransform
{
    void SetNeededTransform(Transform t);
    void SetOffset(Vector3 offset);
}
