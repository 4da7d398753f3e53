using System;

/// <summary>
/// Animation movement ratios a player uses over one kind of obstacle.
/// </summary>
[Serializable]
public class MovementRatioPerObstacleType
{
    public ObstacleSize_AnimType type;
    public float ratioX = 1f;
    public float ratioY = 1f;
}
