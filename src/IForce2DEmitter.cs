using UnityEngine;

/// <summary>
/// A zone that gives a force at a position (WindZone2D).
/// </summary>
public interface IForce2DEmitter
{
    Vector2 GetForce(Vector2 position);
}
