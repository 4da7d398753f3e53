/*
 * Releases a GameObject back to PrefabPool once the tracked transform is farther than
 * maxixmumDistance from the player camera, comparing only x and y.
 */
using UnityEngine;

public class DestroyFarFromCam : MonoBehaviour
{
    public Transform toCheck;
    public GameObject toDestroy;
    public float maxixmumDistance = 300f;
    private float nextCheck = 0f;
    public float checkEvery = 1f;

    void OnEnable()
    {
        if (toDestroy == null)
        {
            toDestroy = gameObject;
        }
        if (toCheck == null)
        {
            toCheck = transform;
        }
        // The first check waits checkEvery seconds after enabling. nextCheck is not reset
        // afterwards, so later checks run every frame.
        nextCheck = checkEvery;
    }

    void Update()
    {
        if (toCheck && toDestroy)
        {
            if (nextCheck <= 0)
            {
                // Squared lengths are compared to avoid a square root, and the Vector2 cast drops
                // the z difference.
                if (((Vector2)(SingletonNoEdit<PlayerCamera>.singleton.GetPosition(true) - toCheck.transform.position)).sqrMagnitude > maxixmumDistance * maxixmumDistance)
                {
                    PrefabPool.Release(toDestroy);
                }
            }
            else
            {
                nextCheck -= Time.deltaTime;
            }
        }
    }
}
