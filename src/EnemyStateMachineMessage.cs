/// <summary>
/// Messages sent to enemy state machines; LayerDetection stores one in a serialized field.
/// </summary>
public enum EnemyStateMachineMessage
{
    SpawnProjectile,
    HitReceived,
    StartBeingControlled,
    ForceStartBeingControlled,
    ControllerFar,
    ControllerNear,
    DesactivateUIButton,
    KeepDistanceFromOthersState_IsMovingFromCloseEnemies,
    BreakDefend,
    ReconstructionObjectTargetReached,
    SpawnEnemy,
}
