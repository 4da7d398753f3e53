/*
 * Declares how a wind zone adds, removes, filters and pushes a target, and reads its ground state,
 * pose and whether it is being pushed.
 */
using UnityEngine;

/// <summary>
/// Something a Wind zone pushes.
/// </summary>
public interface IWindPushable
{
    void AddWind(Wind wind, Transform origin = null, bool disable = false);
    void RemoveWind(Wind wind);
    bool CanBePushedByWind(bool affectPlayers, bool affetEnemies, bool affectWindPushable);
    bool GetIsGrounded();
    Vector3 GetPosition();
    Quaternion GetRotation();
    bool IsNull();
    bool IsPushed();
    void ReceiveForceFromWind(Vector2 force, bool massIndependent);
}
