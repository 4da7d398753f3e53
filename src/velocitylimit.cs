/*
 * Clamps each axis of a rigidbody's velocity every physics step. The upper and lower bounds of x
 * and y each have their own switch. With the default values, an enabled bound keeps its axis
 * within ±5.
 */
using UnityEngine;

public class VelocityLimit : MonoBehaviour
{
    public Rigidbody2D myR;
    [Space]
    public bool yMax;
    public bool yMin;
    [Space]
    public bool xMax;
    public bool xMin;
    public float yVelMax = 5f;
    public float yVelMin = -5f;
    public float xVelMax = 5f;
    public float xVelMin = -5f;

    void Start()
    {
        // Falls back to this object's Rigidbody2D when none is assigned in the inspector.
        if (myR == null)
        {
            myR = GetComponent<Rigidbody2D>();
        }
    }

    void FixedUpdate()
    {
        // Each check reads the current velocity again, so a clamp made on one axis is kept when
        // the other axis is clamped.
        if(yMax)
            if (myR.velocity.y > yVelMax)
            {
                myR.velocity = new Vector2(myR.velocity.x, yVelMax);
            }

        if(yMin)
            if (myR.velocity.y < yVelMin)
            {
                myR.velocity = new Vector2(myR.velocity.x, yVelMin);
            }

        if(xMax)
            if (myR.velocity.x > xVelMax)
            {
                myR.velocity = new Vector2(xVelMax, myR.velocity.y);
            }

        if(xMin)
            if (myR.velocity.x < xVelMin)
            {
                myR.velocity = new Vector2(xVelMin, myR.velocity.y);
            }
    }
}
