using Magic.Helpers;
using UnityEngine;

/// <summary>
/// When activate, used to move the platform and the controllers in the world.
/// </summary>
[RequireComponent(typeof(IRegisterControllers))]
[RequireComponent(typeof(RegisterControllers))]
public class PlatformMover : MonoBehaviour
{
    //Values
    [Header("Platform Mover")]
    public float platformMover_speed = 5;

    public Vector2 platformMover_direction;

    [HideInInspector]
    public bool activated = false;

    //Links
    private Rigidbody2D selfRigidbody;
    private IRegisterControllers applySimilarForces;

    /// <summary>
    /// Initialise things
    /// </summary>
    public virtual void Start()
    {
        applySimilarForces = GetComponent<IRegisterControllers>();
        selfRigidbody = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Move things with Physics
    /// </summary>
    public virtual void FixedUpdate()
    {
        if (activated)
        {
            // Applied on every physics step while active, so the force keeps pushing the platform
            // continuously.
            AddForceToPlatform(platformMover_direction * platformMover_speed);
        }
    }

    /// <summary>
    /// Give the force to apply to the platform
    /// </summary>
    /// <param name="force"></param>
    public virtual void AddForceToPlatform(Vector2 force)
    {
        // Scaling by mass times drag makes the terminal speed about equal to the magnitude of
        // force; with speed 5 and a unit direction the platform tends toward 5 units per second.
        selfRigidbody.AddForce((selfRigidbody.mass * selfRigidbody.drag) * force);
    }

    /// <summary>
    /// Active the Platform Mover
    /// </summary>
    public void ActivatePlatformMover() { activated = true; }

    /// <summary>
    /// Deactivate the Platform Mover
    /// </summary>
    public void DeactivatePlatformMover()
    {
        activated = false;
        // On stop, carried controllers get a push of -6 times the movement vector, except on
        // unstable platforms.
        if (!((this is UnstablePlatform)))
            this.applySimilarForces.AddForceToAll(-6f * this.platformMover_direction * this.platformMover_speed);
    }
}
