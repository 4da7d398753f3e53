/*
 * Deactivates toDisable when an entering collider passes the CollisionOptions check.
 */
using UnityEngine;

public class DisableOnTrigger : MonoBehaviour
{
    public GameObject toDisable;

    public CollisionOptions options;

    void OnTriggerEnter2D(Collider2D col)
    {
        if(options.CheckOptions(col))
            toDisable.SetActive(false);
    }
}
