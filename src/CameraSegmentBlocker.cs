using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wall for the camera: a segment from start to end that the view may not cross on its blocked
/// side while the view overlaps the segment's length. Active blockers hold the camera through
/// CheckViewportInSegment, which PlayerCamera calls after the camera frames.
/// </summary>
public class CameraSegmentBlocker : MonoBehaviour
{
    public enum BlockedSide
    {
        Left,
        Right,
        Down,
        Up,
    }

    public Transform start;
    public Transform end;
    /// <summary>
    /// The side of the segment the view must stay off.
    /// </summary>
    public BlockedSide blockedSide = BlockedSide.Right;

    private static readonly List<CameraSegmentBlocker> activeBlockers = new List<CameraSegmentBlocker>();

    void OnEnable()
    {
        activeBlockers.Add(this);
    }

    void OnDisable()
    {
        activeBlockers.Remove(this);
    }

    /// <summary>
    /// Returns the camera position nextMove moved back so that no active segment is crossed.
    /// </summary>
    public static Vector2 CheckViewportInSegment(Vector2 nextMove)
    {
        if (activeBlockers.Count == 0 || !SingletonNoEdit<PlayerCamera>.singleton)
        {
            return nextMove;
        }
        Vector2 halfSize = SingletonNoEdit<PlayerCamera>.singleton.ViewportSize * 0.5f;
        for (int i = 0; i < activeBlockers.Count; i++)
        {
            nextMove = activeBlockers[i].Block(nextMove, halfSize);
        }
        return nextMove;
    }

    private Vector2 Block(Vector2 center, Vector2 halfSize)
    {
        if (!start || !end)
        {
            return center;
        }
        Vector2 a = start.position;
        Vector2 b = end.position;
        bool vertical = blockedSide == BlockedSide.Left || blockedSide == BlockedSide.Right;
        if (vertical)
        {
            // The view must overlap the segment's height for the segment to hold it.
            if (center.y + halfSize.y < Mathf.Min(a.y, b.y) || center.y - halfSize.y > Mathf.Max(a.y, b.y))
            {
                return center;
            }
            float lineX = (a.x + b.x) * 0.5f;
            if (blockedSide == BlockedSide.Right && center.x + halfSize.x > lineX && center.x < lineX)
            {
                center.x = lineX - halfSize.x;
            }
            else if (blockedSide == BlockedSide.Left && center.x - halfSize.x < lineX && center.x > lineX)
            {
                center.x = lineX + halfSize.x;
            }
        }
        else
        {
            if (center.x + halfSize.x < Mathf.Min(a.x, b.x) || center.x - halfSize.x > Mathf.Max(a.x, b.x))
            {
                return center;
            }
            float lineY = (a.y + b.y) * 0.5f;
            if (blockedSide == BlockedSide.Up && center.y + halfSize.y > lineY && center.y < lineY)
            {
                center.y = lineY - halfSize.y;
            }
            else if (blockedSide == BlockedSide.Down && center.y - halfSize.y < lineY && center.y > lineY)
            {
                center.y = lineY + halfSize.y;
            }
        }
        return center;
    }
}
