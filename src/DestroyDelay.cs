/*
 * Counts up to delay seconds after each enable, in scaled or unscaled time, then spawns the named
 * effect at this position if one is set and hands root back to the prefab pool; with
 * destroyOnPause set, a paused game releases it at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;

public class DestroyDelay : MonoBehaviour, IFxReferences
{
	//Destroy the go after a defined time, good for potions or weapon on ground. Or Particule System
	public float delay;
	private float time;

	public GameObject root;

	[FxName]
	public string toSpawnOnDestroy;

	public bool useRealtime;
	public bool destroyOnPause;

	public List<string> FxReferences
	{
		get { return new List<string>() { toSpawnOnDestroy }; }
		set { }
	}

	private void OnEnable()
	{
		if (root == null)
		{
			root = transform.root.gameObject;
		}
		
		// Reset on every enable so a pooled object restarts its countdown.
		time = 0f;
	}

	void Update () {

		if (destroyOnPause && PauseManager.IsTimePaused) {
			Release();
			return;
		}
		
		if (time < delay)
		{
			time += useRealtime ? Time.unscaledDeltaTime : Time.deltaTime;
		}
		else
		{
			Release();
		}
	}


	void Release()
	{
		if(toSpawnOnDestroy != string.Empty && toSpawnOnDestroy != "None")
			FxSpawner.SpawnFx(toSpawnOnDestroy, transform.position, new Quaternion(), true);
		
		PrefabPool.Release(root, false);
	}

}
