/*
 * On the Destructible's DestroyedEvent, spawns enemiesSpawnedOnDestruction copies of prefab here
 * through EnemiesManager, each moving toward a random nearby point. It raises SpawnEvent for each
 * enemy and sets WasActivated.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Destructible))]
public class SpawnEnemiesOnDestruction : MonoBehaviour
{
    public bool WasActivated { get; private set; }

    public GameObject prefab;
    public int enemiesSpawnedOnDestruction;
    public float minDistance;
    public float spawningSpeed;
    public event Action<GameObject> SpawnEvent;

    public void OnEnable()
    {
        var destructible = GetComponent<Destructible>();
        destructible.DestroyedEvent += OnDestruction;
    }

    public void OnDisable()
    {
        var destructible = GetComponent<Destructible>();
        destructible.DestroyedEvent -= OnDestruction;
    }

    private void OnDestruction()
    {
        WasActivated = true;

        for (int i = 0; i < enemiesSpawnedOnDestruction; i++)
        {
            Spawn();
        }
    }

    private void Spawn()
    {
        // x lies in [-1, 3] and y in [0, 1], so targets lean right and upward. With both random
        // values at 0.5, the direction is (1, 0.5), with magnitude about 1.12.
        var direction = new Vector3(UnityEngine.Random.value * 4 - 1, UnityEngine.Random.value);
        // The distance is picked between minDistance and that magnitude, then applied along the
        // normalized direction.
        var distance = UnityEngine.Random.Range(minDistance, direction.magnitude);
        var target = this.transform.position + direction.normalized * distance;
        var newEnemy = EnemiesManager.SpawnEnemy(prefab, this.transform.position, spawningSpeed, target);

        if (SpawnEvent != null)
            SpawnEvent(newEnemy);
    }
}
