/*
 * Runs waves of enemy spawns once a Player-layer object enters the trigger. Each wave's EnemySpawn
 * entries count down their number and spawn through EnemiesManager at the wave origin every
 * timeBetweenEachSpawn. A wave is finished when no entry has enemies left. The next wave starts
 * after every tracked enemy has been removed through the EnemyUnspawned event and
 * timeAfterFinishingWave has run down. Online, spawning and triggers run only where NetworkServer
 * is active. When all waves end, it fires the end sound, turns off collidersToEnable and disables
 * itself.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class EnemySpawn
{
	/// <summary>
	/// Decremented in place as enemies spawn, so the configured count is consumed.
	/// </summary>
	public int number;
	public GameObject enemyPrefab;
	public float timeBetweenEachSpawn;
	/// <summary>
	/// Starts at 0, so the first spawn waits about timeBetweenEachSpawn seconds.
	/// </summary>
	private float elapsedTime;

	public float GetElapsedTime()
	{
		return this.elapsedTime;
	}

	public void SetElapsedTime(float set)
	{
		this.elapsedTime = set;
	}
}

[System.Serializable]
public class Wave
{
	public Transform spawnOrigin;
	public Transform spawnTarget;
	public float speed;
	public EnemySpawn[] enemiesToSpawn;
	public float timeAfterFinishingWave;
	private bool finished;

	public bool GetFinished()
	{
		return this.finished;
	}

	public void SetFinished(bool set)
	{
		this.finished = set;
	}
}

public class EnemySpawnerTrigger : MonoBehaviour
{
	public Collider2D[] collidersToEnable;
	public Wave[] waves;

    /// <summary>
    /// With zero waves this is true as soon as spawning starts.
    /// </summary>
    public bool isOver { get { return started && !(currentWaveIndex < waves.Length); } }

    #region SoundMethods

    public const string soundEventName = "StartWave";
	public const string soundEventStopAllName = "EndWaves";

	#endregion

	#region SynchronizedVariables

	private List<GameObject> spawnedEnemies;
    bool started;
	int currentWaveIndex = 0;
    /// <summary>
    /// False for online clients without an active NetworkServer; they skip both Update and the
    /// trigger.
    /// </summary>
    bool networkEnabled = true;

	#endregion

	public void Start()
	{
        spawnedEnemies = new List<GameObject>();

        // Non-server online clients leave colliders as they are; otherwise colliders stay off
        // until spawning starts.
        if (PlayerNetSpawner.isOnline && !NetworkServer.active)
        {
            networkEnabled = false;
        }
        else
            EnableDisableColliders(false);
	}

	public void Update()
	{
        if (!networkEnabled)
            return;

		if(started && spawnedEnemies != null)
		{
			if(currentWaveIndex < waves.Length)
			{
				if(!waves[currentWaveIndex].GetFinished() && waves[currentWaveIndex].spawnOrigin)
				{
					bool remainingEnemy = false;

					foreach(EnemySpawn spawner in waves[currentWaveIndex].enemiesToSpawn)
					{
						// An entry without a prefab loses one count per frame and never keeps the
						// wave open.
						if(!spawner.enemyPrefab)
						{
							spawner.number--;
						}
						else if(spawner.number > 0)
						{
							remainingEnemy = true;
							// With timeBetweenEachSpawn 2 and number 3, spawns come roughly 2, 4
							// and 6 s after the wave begins; elapsed resets to 0 on each spawn.
							if(spawner.timeBetweenEachSpawn <= spawner.GetElapsedTime())
							{
								spawner.SetElapsedTime(0);
								spawner.number--;

								var wave = waves[currentWaveIndex];
								// Without a spawnTarget the enemy is sent toward the world origin.
								var target = wave.spawnTarget ? wave.spawnTarget.position : Vector3.zero;

								GameObject newSpawn = EnemiesManager.SpawnEnemy(spawner.enemyPrefab, wave.spawnOrigin.position, wave.speed, target);
								
								spawnedEnemies.Add(newSpawn);
							}
							else
							{
								// The timers advance by deltaTime while running in Update, so
								// their speed follows real elapsed time.
								spawner.SetElapsedTime(spawner.GetElapsedTime() + Time.deltaTime);
							}
						}
					}
					// The frame of the last spawn still counts as remaining, so the wave finishes
					// on the following frame.
					waves[currentWaveIndex].SetFinished(!remainingEnemy);
				}
				else if(spawnedEnemies.Count <= 0)
				{
					// The wait is counted down in the wave itself. Moving to index 1 then plays
					// "StartWave2".
					if(waves[currentWaveIndex].timeAfterFinishingWave <= 0)
					{
						currentWaveIndex++;

						if(currentWaveIndex < waves.Length)
							PlaySoundEvent(soundEventName + (currentWaveIndex + 1));
					}
					else
					{
						waves[currentWaveIndex].timeAfterFinishingWave -= Time.deltaTime;
					}
				}
			}
			else
			{
				PlaySoundEvent(soundEventStopAllName);
				EnableDisableColliders(false);
				enabled = false;
			}
		}
	}

    void OnEnable()
    {
        EventManager.AddListener(CustomMessage.EnemyUnspawned, EnemyUnspawn);
    }

    void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.EnemyUnspawned, EnemyUnspawn);
    }

    public void Spawned(GameObject sp)
    {
        spawnedEnemies.Add(sp);
    }

    public void EnemyUnspawn(object enemyUnspawned)
    {
        GameObject enemy = (GameObject)enemyUnspawned;
        // Destroyed or null payloads are ignored.
        if (enemy)
            spawnedEnemies.Remove(enemy);
    }
    #region OnTriggerCallback

    public void EnableDisableColliders(bool enable)
	{
		EffectiveEnableDisableCollider(enable);
	}

	private void EffectiveEnableDisableCollider(bool enable)
	{
		foreach(Collider2D col in this.collidersToEnable)
		{
			col.enabled = enable;
		}
	}

	public void OnTriggerEnter2D(Collider2D other)
	{
        if (!networkEnabled)
            return;

        // Only the first Player contact starts the waves; online, only the server starts them.
        if (other.gameObject.layer == LayerMask.NameToLayer("Player") && !started)
        {
            if (PlayerNetSpawner.isOnline)
            {
                if (NetworkServer.active)
                {
                    StartSpawning();
                }
            }
            else
                StartSpawning();
        }
    }

    public void StartSpawning()
    {
        PlaySoundEvent(soundEventName + (currentWaveIndex + 1));

        started = true;
        // Turning off its own BoxCollider2D keeps the trigger from firing again.
        var box = GetComponent<BoxCollider2D>();
        if (box)
            box.enabled = false;

        EnableDisableColliders(true);
    }

    #endregion

    #region SoundCallback

    public void EffectiveSendSoundEvent(string eventName)
	{
		// Fires the named MasterAudio custom event at this transform.
		DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(eventName, transform, true);
	}

	public void PlaySoundEvent(string eventName)
	{
		EffectiveSendSoundEvent(eventName);
	}

	#endregion
}
