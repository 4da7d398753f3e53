/*
 * Converts an EdgeCollider2D into a chain of BoxCollider2D child objects, one per segment, and
 * back again. ToBoxes builds the boxes and disables the edge, and ToEdge re-enables it. Both first
 * call CleanUp, which destroys every child, not only generated boxes.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(EdgeCollider2D))]
public class EdgeToBoxCollider : MonoBehaviour
{
    public float thickness = 5;
    public bool invertBoxes = false;
    EdgeCollider2D edgeCollider = default(EdgeCollider2D);
    /// <summary>
    /// When present, the GroundFXInfo type is copied onto each generated box.
    /// </summary>
    GroundFXInfo groundFXInfo;

    EdgeCollider2D EdgeCollider
    {
        get
        {
            if (!edgeCollider)
            {
                edgeCollider = GetComponent<EdgeCollider2D>();
            }

            return edgeCollider;
        }
    }

    GroundFXInfo GroundFXInfo
    {
        get
        {
            if (!groundFXInfo)
            {
                groundFXInfo = GetComponent<GroundFXInfo>();
            }

            return groundFXInfo;
        }
    }

    public void ToBoxes()
    {
        CleanUp();
        var points = EdgeCollider.points;
        if (invertBoxes)
        {
            points = EdgeCollider.points.Reverse().ToArray();
        }

        // There is one box per segment: 4 points give boxes named "0-1", "1-2" and "2-3".
        for (int i = 0; i < EdgeCollider.pointCount - 1; ++i)
        {
            var start = points[i];
            // Points are scaled by lossyScale and offset by position; the transform's rotation is
            // not applied.
            start.Set(start.x * transform.lossyScale.x, start.y * transform.lossyScale.y);
            start += (Vector2) transform.position;
            var end = points[i + 1];
            end.Set(end.x * transform.lossyScale.x, end.y * transform.lossyScale.y);
            end += (Vector2) transform.position;
            var cursor = end - start;

            var boxGo = new GameObject();
            var boxCollider = boxGo.AddComponent<BoxCollider2D>();
            boxCollider.size = new Vector2(cursor.magnitude, thickness);
            var visibleCollider = boxGo.AddComponent<VisibleCollider>();

            if (GroundFXInfo != null)
            {
                var newGroundFXInfo = boxGo.AddComponent<GroundFXInfo>();
                newGroundFXInfo.type = GroundFXInfo.type;
            }

            // Shifts the box half its thickness off the line. For a segment pointing right, the
            // offset is (0, -thickness), so the box sits below the edge. invertBoxes reverses the
            // points, which flips the side.
            var offsetY = new Vector2(-cursor.normalized.y, cursor.normalized.x) * -thickness;
            boxGo.transform.position = start + cursor * 0.5f + offsetY * 0.5f;
            float angle = Vector2.Angle(Vector2.right, cursor);
            // Vector2.Angle is unsigned, so the sign of cursor.y picks the rotation direction.
            boxGo.transform.Rotate(cursor.y < 0 ? Vector3.back : Vector3.forward, angle);
            boxGo.transform.SetParent(transform, true);
            boxGo.name = i + "-" + (i + 1);
            boxGo.layer = gameObject.layer;
        }

        EdgeCollider.enabled = false;
    }

    public void ToEdge()
    {
        CleanUp();
        EdgeCollider.enabled = true;
    }

    void CleanUp()
    {
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }
}
