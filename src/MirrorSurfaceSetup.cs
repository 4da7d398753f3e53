/*
 * Passes the object's world position to the renderer's material as the shader vector
 * "_objectPosition", with w = 0. This happens once at Start, so later movement is not reflected.
 * Using .material gives the renderer its own material instance.
 */
using UnityEngine;

public class MirrorSurfaceSetup : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        GetComponent<Renderer>().material.SetVector("_objectPosition", new Vector4(transform.position.x, transform.position.y, transform.position.z, 0));
    }
}
