/*
 * Declares an empty component with no fields or methods.
 */
using UnityEngine;
using Magic.Helpers;

public class VisibleCollider : MonoBehaviour
{
    
}
