/*
 * Marks a zone with a BoxCollider2D, and fills col from the same object in Start when it is unset.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
[HelpURL("http://docs.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
public class AttackAIZone : MonoBehaviour
{
	public BoxCollider2D col;

	private void Start()
	{
		if (col == null)
		{
			col = GetComponent<BoxCollider2D>();
		}
	}
}
