/*
 * Keeps a pendulum-like Rigidbody2D swinging about the x position it had at Start. Each time the
 * sign of horizontal velocity changes, it starts pushing by power in the direction of motion. It
 * keeps pushing each physics step while the body is still on the far side of centre, and stops
 * once the body reaches or passes centre.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PendulumForce2D : MonoBehaviour
{
    public float amplitude;
    public float power;
    public float limiteVelocity = 2;
    public Transform addForceAtPosition;

    Rigidbody2D r2D;

    float centerX;
    bool isPositiveVelocityCurrent = true;
    bool isPositiveVelocityLast;
    bool addForce;

    public void Start()
    {
        r2D = GetComponent<Rigidbody2D>();
        centerX = transform.position.x;
    }

    public void FixedUpdate()
    {
        // Zero velocity counts as positive; isPositiveVelocityLast starts false, so a body at rest
        // gets a push on the first step.
        isPositiveVelocityCurrent = r2D.velocity.x >= 0;

        if (isPositiveVelocityCurrent != isPositiveVelocityLast)
        {
            addForce = true;
        }

        if (addForce)
        {
            var thisX = r2D.position.x;
            if (isPositiveVelocityCurrent)
            {
                // Moving right while left of centre, so the push is along the motion toward
                // centre.
                if ((centerX - thisX) > 0)
                {
                    if (addForceAtPosition)
                    {
                        r2D.AddForceAtPosition(new Vector2(power, 0), addForceAtPosition.position);

                    }
                    else
                    {
                        r2D.AddForce(new Vector2(power, 0));
                    }
                }
                else
                {
                    addForce = false;
                }

            }
            else
            {
                // Moving left while right of centre, the mirror case.
                if ((centerX - thisX) < 0)
                {
                    if (addForceAtPosition)
                    {
                        r2D.AddForceAtPosition(new Vector2(-power, 0), addForceAtPosition.position);

                    }
                    else
                    {
                        r2D.AddForce(new Vector2(-power, 0));
                    }
                }
                else
                {
                    addForce = false;
                }
            }
        }

        isPositiveVelocityLast = isPositiveVelocityCurrent;
    }
}
