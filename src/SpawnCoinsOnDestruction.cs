/*
 * Spawns Quantity copies of the coinPrefab effect at this position when the required Destructible
 * raises DestroyedEvent. The handler is added on enable and removed on disable, so a disabled
 * component spawns nothing.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Assertions;

[RequireComponent(typeof(Destructible))]
public class SpawnCoinsOnDestruction : MonoBehaviour, IFxReferences
{
    public int Quantity = 6;
    [FxName]
    public string coinPrefab = "Coin";

    public List<string> FxReferences
    {
        get
        {
            return new List<string> { coinPrefab };
        }

        // Assignments are ignored; the list is always built from coinPrefab.
        set
        {
            
        }
    }

    public void OnEnable()
    {
        var dest = GetComponent<Destructible>();
        dest.DestroyedEvent += OnDestroyed;
    }

    public void OnDisable()
    {
        var dest = GetComponent<Destructible>();
        dest.DestroyedEvent -= OnDestroyed;
    }

    private void OnDestroyed()
    {
        for (int i = 0; i < Quantity; i++)
        {
            FxSpawner.SpawnFx(coinPrefab, transform.position, new Quaternion(), true);
        }
    }
}
