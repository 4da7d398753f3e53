using UnityEngine;

public class ChangeLaserCurve : MonoBehaviour
{
    public AnimationCurve newCurveAttack;
    public ThrowLaser objectLaser;
    public float startAngle;
    // Start is called before the first frame update
    void Start()
    {
        // Value at time 0 read as turns: 0.25 gives 90 degrees.
        startAngle = newCurveAttack.Evaluate(0) * 360;
    }

    public void SetNewCurveAttack() {
        objectLaser.angleDuringTime = newCurveAttack;
    }
}
