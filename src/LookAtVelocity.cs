using UnityEngine;

/// <summary>
/// Tilts rotator around Z by how far velocityReference moved vertically since the last frame, times
/// rotatePower.
/// </summary>
public class LookAtVelocity : MonoBehaviour
{
    float lastPosition;
    float currentPosition;
    float delta;
    public Transform velocityReference;
    public float rotatePower = 1f;


    public Transform rotator;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        currentPosition = velocityReference.position.y;
        // Per-frame difference, so the tilt depends on frame rate; the first frame compares
        // against 0 and can give a large jump.
        delta = (currentPosition - lastPosition) * rotatePower;
        lastPosition = currentPosition;
        rotator.rotation = Quaternion.Euler(0f, 0f, delta);
    }
}
