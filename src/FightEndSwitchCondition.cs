/*
 * Turns the switch on once a fight is over. The fight is over when every listed spawner has been
 * seen active and is no longer active, when each destruction spawner on them has fired (if waiting
 * for those is enabled), and when every enemy they spawned is gone. OnEnable subscribes to the
 * spawn events of the spawners and their destruction components, and to the global enemy-unspawned
 * message. Spawned enemies go into a shared list that unspawn messages and the check loop shrink.
 * A spawn while no activation has been recorded starts a per-frame coroutine that records
 * activations and finally reports the condition as met.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Switch on after all enemies spawner are activated and killed
/// </summary>
public class FightEndSwitchCondition : SwitchCondition
{
  /// <summary>
  /// Null entries are dropped in both OnEnable and OnDisable, so this array can shrink at runtime.
  /// </summary>
  public EnemySpawnerActivable[] spawners;

  public bool waitForEnemiesSpawnedOnDestruction = true;

  /// <summary>
  /// Filled only by the check loop; OnEnemySpawn starts a new loop only while this set is still
  /// empty.
  /// </summary>
  private readonly HashSet<EnemySpawnerActivable> wasActivated = new HashSet<EnemySpawnerActivable>();
  private readonly HashSet<SpawnEnemiesOnDestruction> destructionSpawners = new HashSet<SpawnEnemiesOnDestruction>();
  private readonly List<GameObject> enemies = new List<GameObject>();

  public void OnEnable()
  {
    this.spawners = this.spawners.Where(spawner => spawner != null).ToArray();
    foreach (var spawner in this.spawners)
    {
      spawner.SpawnEvent += this.OnEnemySpawn;

      var destructionComp = spawner.GetComponent<SpawnEnemiesOnDestruction>();
      if (this.waitForEnemiesSpawnedOnDestruction && destructionComp != null)
      {
        this.destructionSpawners.Add(destructionComp);
        destructionComp.SpawnEvent += this.OnEnemySpawn;
      }
    }
    EventManager.AddListener(CustomMessage.EnemyUnspawned, this.OnEnemyDeath);
  }

  public void OnDisable()
  {
    this.spawners = this.spawners.Where(spawner => spawner != null).ToArray();
    foreach (var spawner in this.spawners)
    {
      spawner.SpawnEvent -= this.OnEnemySpawn;

      var destructionComp = spawner.GetComponent<SpawnEnemiesOnDestruction>();
      if (destructionComp != null)
      {
        destructionComp.SpawnEvent -= this.OnEnemySpawn;
      }
    }
    EventManager.RemoveListener(CustomMessage.EnemyUnspawned, this.OnEnemyDeath);
  }

  private void OnEnemySpawn(GameObject enemy)
  {
    this.enemies.Add(enemy);
    if (this.wasActivated.Count == 0)
    {
      this.StartCoroutine(this.CheckConditions());
    }
  }

  private void OnEnemyDeath(object enemy)
  {
    this.enemies.Remove((enemy as GameObject));
  }

  private IEnumerator CheckConditions()
  {
    // Loops while any spawner is active now or has never been seen active, while any destruction
    // spawner has not fired, or while enemies remain. For example, with two spawners where the
    // second has not activated yet, the loop goes on even when the first wave is all dead.
    while (this.spawners.AnyCustom(spawner => spawner.activated || !this.wasActivated.Contains(spawner)) ||
      this.destructionSpawners.Any(spawner => !spawner.WasActivated) || this.enemies.Count > 0)
    {
      foreach (var spawner in this.spawners)
      {
        if (spawner.activated)
        {
          this.wasActivated.Add(spawner);
        }
      }
      // Enemies destroyed without an unspawn message compare equal to null and are pruned here.
      this.enemies.RemoveAll(enemy => enemy == null);
      yield return null;
    }
    this.OnConditionChanged(true, false);
  }
}
