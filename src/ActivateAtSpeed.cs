using Magic.Helpers;
using UnityEngine;

/// <summary>
/// Enables target only while the body moves at least minSpeed; target starts disabled.
/// </summary>
[RequireComponent(typeof (Rigidbody2D))]
public class ActivateAtSpeed : MonoBehaviour
{
    public MonoBehaviour target;
    public float minSpeed;

    private Rigidbody2D rg;

    // Use this for initialization
    public void Awake()
    {
        target.enabled = false;
        rg = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    public void Update()
    {
        // Compared with >=, so a minSpeed of 0 keeps target enabled every frame.
        target.enabled = rg.velocity.magnitude >= minSpeed;
    }
}
