/*
 * Holds two settings: an auto-snap toggle and a snap step that defaults to 1.
 */
using UnityEngine;

public class EdgeCollider2DManualPoints : MonoBehaviour
{
    public bool autoSnap = false;
    public float snap_value = 1;
}
