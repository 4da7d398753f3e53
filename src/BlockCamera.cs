/*
 * Empty component; Unity adds a BoxCollider2D to any object it is attached to.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class BlockCamera : MonoBehaviour {
}
