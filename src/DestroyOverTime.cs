/*
 * Deals one point of damage to the Destructible every delayBetweenHits seconds. It turns itself
 * off when the Destructible is destroyed.
 */
using UnityEngine;


[RequireComponent(typeof(Destructible))]
public class DestroyOverTime : MonoBehaviour
{
	public float delayBetweenHits;
    private float lastHitTime;
    private Destructible destructible;

	/// <summary>
	/// Start runs after the first OnEnable, so destructible is already fetched when this handler is
	/// added.
	/// </summary>
	public void Start()
    {
        // A pooled object is reset by its Destructible when reused, which turns this back on.
        destructible.ResetEvent += () => enabled = true;
    }

    public void OnEnable()
    {
        destructible = GetComponent<Destructible>();
        destructible.DestroyedEvent += Disable;
    }

    public void OnDisable()
    {
        destructible.DestroyedEvent -= Disable;
    }

    public void Update ()
    {
        // After a re-enable, lastHitTime still holds the old time, so a hit can land on the first
        // Update.
        if(Time.time - lastHitTime >= delayBetweenHits)
        {
            destructible.Hit(1);
            lastHitTime = Time.time;
        }
	}

    void Disable()
    {
        enabled = false;
    }
}
