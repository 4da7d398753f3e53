/*
 * Keeps this object's whole root hierarchy alive across scene loads, from Awake.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
	}

    void Awake()
    {
        DontDestroyOnLoad(gameObject.transform.root.gameObject);
    }
}
