using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Activable used to spawn object on the level at different points as soon as its activated once
/// Or periodicly every [spawnPeriodMin, spawnPeriodMax] seconds.
/// until it is deactivated
/// </summary>
[AddComponentMenu("Activable/SpawnGameObjectRandomActivable")]
public class SpawnGameObjectRandomActivable : Activable
{
	[Tooltip("Should objects be spawned 1 time or periodically")]
	[CustomToolTip(true, "spawnGameObjectRandomActivableDescription")]
	public bool triggerOnlyOnce;


	[Tooltip("number of object to spawn each time a group of object is spawned")]
	public int toSpawnCount;


	[Tooltip("object prefabs that need to be spawned. If there is more than 1, it will be choosed randomly.")]
	public GameObject[] toSpawn;


	[Tooltip("where the object will be spawned. If there is more than 1, it will be choosed randomly.")]
	public Transform[] whereToSpawn;


	[Tooltip("minimum time between 2 spawning")]
	[ShowOnCondition("triggerOnlyOnce", true)]
	public float spawnPeriodMin;


	[Tooltip("maximum time between 2 spawning")]
	[ShowOnCondition("triggerOnlyOnce", true)]
	public float spawnPeriodMax;

	[HideInInspector]
	public string spawnGameObjectRandomActivableDescription;



	private bool activated = false;

	private float lastSpawn = 0;
	private float neededTime = 0;
	private List<bool> available = new List<bool>();

	public void Awake()
	{
		for (int k = 0; k < whereToSpawn.Length; k++)
		{
			available.Add(true);
		}
	}

	public void OnValidate()
	{
		spawnGameObjectRandomActivableDescription = " Spawn ";
		if (triggerOnlyOnce)
		{
			spawnGameObjectRandomActivableDescription += "only once ";
		}
		else
		{
			spawnGameObjectRandomActivableDescription += "every " + spawnPeriodMin + " - " + spawnPeriodMax + " seconds ";
		}
		spawnGameObjectRandomActivableDescription += "\n " + toSpawnCount + " object(s), " + "from a pool of " + toSpawn.Length + " prefabs at random position between " + whereToSpawn.Length + ".";
		if (!triggerOnlyOnce)
		{
			spawnGameObjectRandomActivableDescription += "\n The spawning will stop on Deactivate.";
		}
	}

	public void Update()
	{
		if (activated)
		{
			//deltatime is used instead of neededTime because neededTime might have been exceeded
			lastSpawn += Time.deltaTime;
			if (lastSpawn >= neededTime)
			{
				SpawnObjects();
				ResetTimers();
			}
		}
	}

	public override void Activate()
	{
		if (triggerOnlyOnce)
		{
			SpawnObjects();
		}
		else
		{
			ResetTimers();
			activated = true;
		}
	}

	// Stop everything..
	public override void Deactivate()
	{
		activated = false;
	}

	/// <summary>
	/// Spawn the objects at the specified places and reset the timers if needed
	/// if multiple transform are available, it will try to spawn the object on all of them once
	/// before spawning them on the same transform again.
	/// </summary>
	private void SpawnObjects()
	{
		if (toSpawn.Length > 0 && whereToSpawn.Length > 0)
		{
			//initialize the list that tell us where we can still spawn
			ResetAvailable();

			//for each object we need to spawn
			for (int i = 0; i < toSpawnCount; i++)
			{
				//list the transforms where we could still spawn our objects
				var listOfAvailableTransforms = new List<Transform>();
				for (int j = 0; j < available.Count; j++)
				{
					if (available[j])
					{
						listOfAvailableTransforms.Add(whereToSpawn[j]);
					}
				}
				var pos = Vector3.zero;
				//if there is still availables transforms
				if (listOfAvailableTransforms.Count > 0)
				{
					//choose one of them
					int index = UnityEngine.Random.Range(0, listOfAvailableTransforms.Count);
					//deactivate it so that i won't spawn another object on it
					available[Array.IndexOf(whereToSpawn, listOfAvailableTransforms[index])] = false;
					//get its position
					pos = listOfAvailableTransforms[index].position;
				}
				//if we need to spawn more object than transforms at our disposal
				else
				{
					//reinitialize the list..
					ResetAvailable();
					//indentical on before..
					int index = UnityEngine.Random.Range(0, whereToSpawn.Length);

					if (available.Count > index)
					{
						available[index] = false;
					}
					pos = whereToSpawn[index].position;
				}
				//spawn the object
				Instantiate(toSpawn[UnityEngine.Random.Range(0, toSpawn.Length)],
					pos,
					Quaternion.identity);
			}
		}
	}

	/// <summary>
	/// set all transforms as available
	/// </summary>
	private void ResetAvailable()
	{
		for (int i = 0; i < available.Count; i++)
		{
			available[i] = true;
		}
	}

	private void ResetTimers()
	{
		//reset the timers
		neededTime = UnityEngine.Random.Range(spawnPeriodMin, spawnPeriodMax);
		lastSpawn = 0;
	}
}
