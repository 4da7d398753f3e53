/*
 * Declares an empty component that requires a BoxCollider2D on its object.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class WindCamera : MonoBehaviour {
}
