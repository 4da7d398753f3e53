/*
 * Holds snap settings for manual collider points: an on flag and a step size.
 */
using Magic.Visual;
using UnityEngine;
using Magic.Helpers;

public class PolygonCollider2DManualPoints : MonoBehaviour
{
    public bool autoSnap = false;
    public float snap_value = 0.2f;

}
