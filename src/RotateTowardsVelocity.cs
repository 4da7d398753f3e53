using UnityEngine;

public class RotateTowardsVelocity : MonoBehaviour
{

    [HeaderAttribute("Links")]
    public Rigidbody2D toCheck;
    public Transform toRotate;
    [HeaderAttribute("Values")]
    public float rotateSpeed;
    // Start is called before the first frame update
    void Start()
    {
        if (!toCheck) toCheck = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!toCheck || !toRotate) return;

        // An eased turn so the transform's right axis follows the direction of travel.
        toRotate.rotation = Quaternion.Lerp(toRotate.rotation, Quaternion.FromToRotation(Vector3.right, toCheck.velocity), Time.deltaTime * rotateSpeed);

    }
}
