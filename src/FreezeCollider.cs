using HutongGames.PlayMaker.Actions;
using Magic.Helpers;
using VelveTec;
using UnityEngine;

/// <summary>
/// One should not delete methods if they are called in the PlayMaker FSMs of this prefab.
/// </summary>
public class FreezeCollider : MonoBehaviour
{
    public CircleCollider2D colliderCircle;
    [HideInInspector]
    public float originalSize;

    void Start()
    {
       // Overrides the inspector reference; the radius read here is the base the growth restarts
       // from.
       colliderCircle = GetComponent<CircleCollider2D>();
       originalSize = colliderCircle.radius;
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        Custom2DController c = col.gameObject.GetComponentInParent<Custom2DController>();

        if (c)
        {
            // Every controller entering the trigger is frozen, with no check of which side it is
            // on.
            c.stateMachine.TransitionTo("Frozen", null, false);
        }
    }

    void OnDisable()
    {
        // Restoring the radius on disable lets the next use grow again from the original size.
        colliderCircle.radius = originalSize;
    }
}
