/// <summary>
/// Idle animation variant of a player; (int)value is the animator's IdleType blend parameter.
/// </summary>
public enum IdleType
{
    normal,
    waiting,
    sliding,
    pushedBack,
    pushedFront,
}
