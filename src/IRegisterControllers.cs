using UnityEngine;

/// <summary>
/// A component that keeps track of the controllers and bodies standing on it (conveyor belts,
/// moving platforms) and pushes them all at once.
/// </summary>
public interface IRegisterControllers
{
    void AddController(Custom2DController c);
    void RemoveController(Custom2DController c);
    bool Contains(Custom2DController c);
    void AddRigidbody(Rigidbody2D c);
    void RemoveRigidbody(Rigidbody2D c);
    void AddForceToAll(Vector2 force);
}
