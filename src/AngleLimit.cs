/*
 * Each physics step clamps the attached Rigidbody2D's rotation to ±limitAngle degrees; with a
 * limit of 45, a rotation of -50 becomes -45.
 */
using UnityEngine;

public class AngleLimit : MonoBehaviour
{

    public Rigidbody2D myR;
    public float limitAngle = 45f;

    private void Start()
    {
        if (myR == null)
        {
            myR = GetComponent<Rigidbody2D>();
        }
    }

    private void FixedUpdate()
    {
        if (Mathf.Abs(myR.rotation) > limitAngle)
        {
            myR.rotation = Mathf.Sign(myR.rotation) * limitAngle;
        }
    }

}
