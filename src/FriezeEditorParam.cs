/*
 * Unity component whose Start and Update callbacks run no code.
 */
using UnityEngine;
using Magic.Visual;
using Magic.Helpers;

public class FriezeEditorParam : MonoBehaviour
{
		void Start ()
		{
				
		}
	
		void Update ()
		{
	
		}

		
}
