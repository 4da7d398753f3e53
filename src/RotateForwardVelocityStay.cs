/*
 * Turns the object smoothly so its up axis follows its direction of travel, and hides the renderer
 * briefly after each enable. The turn rate grows with per-frame displacement, so a still object
 * keeps its rotation.
 */
using UnityEngine;

public class RotateForwardVelocityStay : MonoBehaviour
{
    public float rotationDrag;
    public Renderer rd;
    Transform trans;
    Vector2 lastPosition;
    Vector2 currentPosition;
    Vector2 velocity;
    float velocityMagnitude;
    float lastZrot;
    const int waitToShow = 1;
    int frameCount;
        void Start () {
        trans = GetComponent<Transform>();
       

    }
    private void OnEnable()
    {
        // rd must be assigned, since it is used here before any Update.
        rd.enabled = false;
        frameCount = 0;
    }
    void Update()
    {
        // With waitToShow 1, the first Update after enabling only counts, and the renderer appears
        // on the second.
        if (frameCount < waitToShow)
        {
            frameCount++;
        }
        else
        {
            rd.enabled = true;
        }
        currentPosition = trans.position;
        velocity = new Vector2(
            currentPosition.x - lastPosition.x,
            currentPosition.y - lastPosition.y);

        // LookRotation with forward as z puts the up axis along the displacement; the Slerp factor
        // is deltaTime times speed times rotationDrag, so zero movement gives zero turn.
        trans.rotation = Quaternion.Slerp(trans.rotation, Quaternion.LookRotation(Vector3.forward, velocity), Time.deltaTime * velocity.magnitude * rotationDrag);
        lastPosition = currentPosition;

    }
}
