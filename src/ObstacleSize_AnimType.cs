/// <summary>
/// Obstacle animation kind; (int)value is the animator's ObstacleIndex. The code names no value,
/// so none is declared: the values come from the scenes.
/// </summary>
public enum ObstacleSize_AnimType
{
}
