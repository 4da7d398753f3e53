using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Make the platform rotate around a pivot target
/// </summary>
[RequireComponent (typeof(Rigidbody2D), typeof(Collider2D))]
public class RotateAroundPlatform : MonoBehaviour
{
    public float rotationSpeed = 1;
    public bool clockwise = true;
    public bool activated = false;

    protected Rigidbody2D rigid;
    protected Vector3 startPosition;
    protected Vector2 centerPosition;
    protected float currentAngle;
    protected float distance;
    public Transform pivot;

    /// <summary>
    /// Init some values with either the pivot target or its center of gravity child
    /// </summary>
    public void Awake()
    {
        startPosition = transform.position;

        // Without an assigned pivot, a child tagged CenterOfMass is used; if neither exists,
        // reading its position throws.
        if (!this.pivot)
            this.pivot = Magic.Helpers.MagicGameObject.FindComponentInChildWithTag<Transform>(gameObject, "CenterOfMass");
        centerPosition = pivot.position;

        distance = Vector3.Distance(centerPosition, transform.position);
        // The clockwise angle in degrees is converted to radians (0.01745 is pi/180) for the Cos
        // and Sin calls below.
        this.currentAngle = 0.017453292F * MagicGeometry.GetClockWiseAngleBetween(Vector3.right, this.startPosition - (Vector3)centerPosition);
    }

    /// <summary>
    /// Initialize the rigidbody
    /// </summary>
    public void Start()
    {
        if (!rigid)
            rigid = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Set the rigidbody velocity to move it 
    /// </summary>
    public void FixedUpdate()
    {
        if (!activated)
            return;

        // currentAngle feeds Cos and Sin directly, so positive rotationSpeed makes the angle grow,
        // turning counter-clockwise in standard axes despite the flag's name.
        this.currentAngle += rotationSpeed * Time.fixedDeltaTime * (clockwise ? 1 : -1);

        Vector2 pos = centerPosition + new Vector2(Mathf.Cos(currentAngle) * distance, Mathf.Sin(currentAngle) * distance);
        Vector2 dir = (pos - (Vector2)this.rigid.transform.position).normalized;

        // Speed is angular speed times radius; for example 1 rad/s at distance 4 gives 4 units per
        // second toward the next point on the circle.
        rigid.velocity = dir * (rotationSpeed * distance);
        Debug.DrawLine(centerPosition, pos);
    }

    /// <summary>
    /// Activate the MY Rigidbody
    /// </summary>
    public void ActivatePlatform()
    {
        activated = true;
        rigid.constraints = RigidbodyConstraints2D.FreezeRotation;
    }

    /// <summary>
    /// Deactivate the rigidbody, using its constraints
    /// </summary>
    public void DeactivatePlatform()
    {
        activated = false;
        // Freezing position holds the platform in place even if its velocity is not zero.
        this.rigid.constraints = RigidbodyConstraints2D.FreezePosition | RigidbodyConstraints2D.FreezeRotation;
    }
}
