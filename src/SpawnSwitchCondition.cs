/*
 * Pulses its switch condition each time any listed spawner raises AddEvent. The pulse is sent with
 * reset, so a Switch treats it as a momentary trigger rather than a lasting state.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpawnSwitchCondition : SwitchCondition
{
    public List<SpawnerReference> spawners;

    // Use this for initialization
    public void OnEnable ()
    {
        // Null entries are dropped before subscribing, and OnDisable does the same before
        // unsubscribing.
        spawners.RemoveAll((SpawnerReference spawner) => spawner == null);
        foreach (SpawnerReference spawner in spawners)
        {
            spawner.AddEvent += OnSpawn;
        }
	}
	
    public void OnDisable()
    {
        spawners.RemoveAll((SpawnerReference spawner) => spawner == null);
        foreach (SpawnerReference spawner in spawners)
        {
            spawner.AddEvent -= OnSpawn;
        }
    }

    private void OnSpawn(UnityEngine.Object spawned)
    {
        OnConditionChanged(true, true);
    }
}
