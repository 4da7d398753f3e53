using UnityEngine;

/// <summary>
/// Calls FlipCharacter(false) once at start on a Custom2DController on this object, if one is
/// present.
/// </summary>
public class FlipAtStart : MonoBehaviour {
	// Use this for initialization
	void Start ()
	{
	    Custom2DController cc = GetComponent<Custom2DController>();
	    if (cc)
	    {
	        cc.FlipCharacter(false);
	    }
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
