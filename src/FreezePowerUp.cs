/*
 * Grows a freeze circle collider from its starting radius toward maxRadius while the animator
 * plays a state tagged PowerUp. ApplyPowerUpEffect sets the grow flag only when a controller is
 * assigned, Update widens the radius each frame, and disabling clears the flag.
 */
using VelveTec;
using UnityEngine;

/// <summary>
/// One should not delete methods if they are called in the PlayMaker FSMs of this prefab.
/// </summary>
public class FreezePowerUp : PowerUpEffect
{
    public FreezeCollider freezeColliderComp;
    public CircleCollider2D freezeCollider;
    public PlayerControllerCustom controller;

    public float maxRadius = 3f;

    bool shouldGrow;
    Animator animator;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    public override void ApplyPowerUpEffect()
    {
        FreezeEveryOne();
    }

    void Update()
    {
        // The radius is a Lerp from originalSize to maxRadius by the state's normalizedTime, which
        // Mathf.Lerp clamps to 0..1; for example, originalSize 1, maxRadius 3 and normalizedTime
        // 0.5 give 2. Growth stops once the radius reaches maxRadius.
        if (animator.GetCurrentAnimatorStateInfo(0).IsTag("PowerUp") && shouldGrow && freezeCollider.radius < maxRadius)
            freezeCollider.radius = Mathf.Lerp(freezeColliderComp.originalSize, maxRadius, animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
    }

    public void FreezeEveryOne()
    {
        if (controller)
        {
            shouldGrow = true;
        }
    }

    void OnDisable()
    {
        shouldGrow = false;
    }
}
