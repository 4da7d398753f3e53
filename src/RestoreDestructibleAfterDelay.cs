/*
 * Brings a Destructible back restorationDelay seconds after each destruction by calling its Reset.
 * It forces reallyDestroy off so the destroyed object stays in place instead of going back to
 * PrefabPool.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Destructible))]
public class RestoreDestructibleAfterDelay : MonoBehaviour
{
    public float restorationDelay;
    private Destructible destructible;

    public void OnEnable()
    {
        destructible = GetComponent<Destructible>();
        destructible.DestroyedEvent += Destroyed;
        destructible.reallyDestroy = false;
    }

    public void OnDisable()
    {
        if (destructible != null)
        {
            destructible.DestroyedEvent -= Destroyed;
        }
    }

    private void Destroyed()
    {
        // Each destruction starts its own timer, so repeated destructions each schedule a Reset.
        StartCoroutine(WaitAndRestore(restorationDelay));
    }

    private IEnumerator WaitAndRestore(float delay)
    {
        if (!destructible)
            yield break;
        
        yield return new WaitForSeconds(delay);
        destructible.Reset();
    }
}
