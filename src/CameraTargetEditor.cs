/*
 * Empty component set to run in edit mode; it defines no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraTargetEditor : MonoBehaviour
{
}
