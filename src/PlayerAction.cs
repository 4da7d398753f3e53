/// <summary>
/// Action ids read by PlayerState_ChoosePlayer; HorizontalRaw is the horizontal move axis.
/// </summary>
public static class PlayerAction
{
    public const int HorizontalRaw = RewiredActions.horizontal;
}
