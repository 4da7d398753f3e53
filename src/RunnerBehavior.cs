/// <summary>
/// Runner mode (GameMode.Runner): a multiplayer mode with the common timer and nothing of its own.
/// </summary>
public class RunnerBehavior : GlobalGameplayManager.MultiplayerGameMode
{
}
