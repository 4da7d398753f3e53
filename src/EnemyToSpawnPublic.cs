using System;

/// <summary>
/// One kind of enemy a spawning state spawns, as set in the inspector: between minimum and maximum
/// of them, one every timeBetweenEachEnemiesSpawn seconds.
/// </summary>
[Serializable]
public class EnemyToSpawnPublic
{
    public BundleReference gameObject;
    public int minimumEnemiesSpawned = 1;
    public int maximumEnemiesSpawned = 1;
    public float timeBetweenEachEnemiesSpawn = 1f;
}
