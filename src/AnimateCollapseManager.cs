/*
 * Gives a set of 2D rigidbodies random kicks: on each physics step, each body separately has a
 * chance to get a random force and torque scaled by the public settings. If no bodies are
 * assigned, it collects those in its children on Start.
 */
using UnityEngine;

public class AnimateCollapseManager : MonoBehaviour
{
    public float bounceProbabilityPerSecond;
    public Vector2 bouncePower;
    public float torquePower;
    public Rigidbody2D[] rigidbodies;

    void Start()
    {
        if (rigidbodies == null || rigidbodies.Length == 0)
            rigidbodies = GetComponentsInChildren<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        // Turns the per-second rate into a per-step chance. For example, 2 per second at a 0.02 s
        // step gives 0.04, so a body is kicked on about one step in 25. Values of 1 or more kick
        // every body on every step.
        float probaBounce = bounceProbabilityPerSecond * Time.fixedDeltaTime;

        foreach (Rigidbody2D rb in rigidbodies)
        {
            if (Random.value > probaBounce) continue;

            // The horizontal push is centred on zero, up to half of bouncePower.x either way. The
            // vertical push runs from 0 to bouncePower.y and keeps its sign.
            rb.AddForce(new Vector2((Random.value - 0.5f) * bouncePower.x,
                                     Random.value * bouncePower.y));
            rb.AddTorque((Random.value - 0.5f) * torquePower);
        }
    }
}
