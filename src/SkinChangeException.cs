/// <summary>
/// Option of PlayerNetSpawner.CheckSkinIdAllPlayers: OnlyThisOne lets only the given player's skin
/// change.
/// </summary>
public enum SkinChangeException
{
    OnlyThisOne,
}
