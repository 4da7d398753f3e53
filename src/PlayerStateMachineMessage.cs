/// <summary>
/// Messages sent to player state machines (StateMachine.SendMessageToStateMachine). Value 0 is
/// dashResetTimer: PlayerState_Tiger_Run resets its dash cooldown on
/// default(PlayerStateMachineMessage).
/// </summary>
public enum PlayerStateMachineMessage
{
    dashResetTimer,
    endOfGrab,
    endOfGrabAnim,
    grabON,
    grabOFF,
    PlayerReleasedFromGrab,
    ExitGrabCorner,
    FlipGrabbedCharacter,
    InteruptGrabIdle,
    SlideBoost,
    SlideEnterNew,
    SlideExit,
    Teleported,
    PowerUpFxStarted,
    ReceivedHit,
    GhostHit,
    StartCinematic,
    StopIdleWaitingAnim,
    UpdateStunDuration,
    Deflate,
    GetPreviousVel,
    SetPreviousVel,
    Interrupt,
    SpawnSpecialAttack,
    SpawnedArrowIcon,
}
