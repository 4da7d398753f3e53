/// <summary>
/// Kind of collectible light; Lume.LumeToBonus turns it into a BonusType.
/// </summary>
public enum LumeType
{
    None,
    Life,
    PowerUp,
    CheckpointActivation,
}
