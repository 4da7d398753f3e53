/// <summary>
/// Kind of bonus a character receives (Custom2DController.ReceiveBonus).
/// </summary>
public enum BonusType
{
    Damage,
    DamageReceiveMultiplier,
    Speed,
    Gravity,
    Invincibility,
    Size,
    Life,
    PowerUp,
    CheckpointActivation,
    SwapPlayers,
}
