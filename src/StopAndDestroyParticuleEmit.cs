/*
 * Releases its object back to PrefabPool once the longest particle start lifetime, or maxDuration
 * if that is shorter, has passed since the last enable.
 */
using UnityEngine;

public class StopAndDestroyParticuleEmit : MonoBehaviour {

    public ParticleSystem[] particleEmits;
    public float maxDuration = 5;

    private float delayToDestroy;
    private float timeSinceEnable = 0;

    private void Awake()
    {
        // With no list given, every particle system in the children, including inactive ones, is
        // collected.
        if (particleEmits == null || particleEmits.Length == 0)
            particleEmits = GetComponentsInChildren<ParticleSystem>(true);

        for (int i = 0; i < particleEmits.Length; i++)
        {
            if (!particleEmits[i])
                continue;
            // Only the constant start lifetime is read. Example: lifetimes of 1.5 and 3 give a
            // delay of 3, so with maxDuration 5 the object is released after 3 seconds.
            if(delayToDestroy < particleEmits[i].main.startLifetime.constant)
            {
                delayToDestroy = particleEmits[i].main.startLifetime.constant;
            }
        }
    }

    private void OnEnable()
    {
        timeSinceEnable = 0;
    }

    public void Update()
    {
        // With no particle systems the timer never runs, so the object is never released.
        if (particleEmits == null || particleEmits.Length == 0) return;

        timeSinceEnable += Time.deltaTime;

        if (timeSinceEnable > delayToDestroy || timeSinceEnable > maxDuration)
        {
            PrefabPool.Release(gameObject);
            return;
        }
    }
}
