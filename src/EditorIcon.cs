/*
 * Empty marker component that runs in edit mode, with no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorIcon : MonoBehaviour
{
}
