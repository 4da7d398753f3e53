/*
 * Marks a zone with any Collider2D, and fills col from the same object in Start when it is unset.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[HelpURL("http://docs.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
public class ForceJumpIAZone : MonoBehaviour
{
	public Collider2D col;

	private void Start()
	{
		if (col == null)
		{
			col = GetComponent<Collider2D>();
		}
	}
}
