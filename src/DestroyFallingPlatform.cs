/*
 * When the Destructible resets, puts the FallingPlatform back at its start. Once the platform
 * starts falling again, it chips away health once per second until the object is destroyed, then
 * deactivates the platform's mover.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Destructible), typeof(FallingPlatform))]
public class DestroyFallingPlatform : MonoBehaviour
{
	public float delayAfterFall;
    private FallingPlatform platform;
    private Destructible destructible;

	public void OnEnable()
    {
        platform = GetComponent<FallingPlatform>();
        destructible = GetComponent<Destructible>();

        destructible.ResetEvent += StartDestroying;
    }

    public void OnDisable()
    {
        destructible.ResetEvent -= StartDestroying;
    }

    private void StartDestroying()
    {
        platform.Reset();
        StartCoroutine(DestroyOverTime(delayAfterFall));
    }

    private IEnumerator DestroyOverTime(float delay)
    {
        if(destructible.wasDestroyed) 
            yield break;

        while (!platform.alreadyFalling)
            yield return null;

        // Spreads maxHealth over platform.delay + delayAfterFall one-second hits: with maxHealth
        // 10, delay 1 and delayAfterFall 4, each hit takes 2, so five hits.
        var hitStrength = destructible.maxHealth / (this.platform.delay + delay);

        while (!destructible.wasDestroyed)
        {
            yield return new WaitForSeconds(1f);
            destructible.Hit(hitStrength);
        }

        platform.DeactivatePlatformMover();
    }
}
