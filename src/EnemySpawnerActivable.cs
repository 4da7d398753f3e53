/*
 * Spawns enemies at points between this object and a target, using either the base spawn list or
 * one of the lists for two, three or four players. The list is chosen from playersCount, which
 * Activate sets from the hardware player count when differentWithMultiplayer is on. Start loads
 * prefabs for the multiplayer lists from their asset bundle names, and SetEnemiesToLoad turns
 * those prefabs into pool entries. Activate refills each entry's remaining counter. A repeating
 * spawner also listens for unspawned enemies and gives their entry back a slot. On an online
 * client without an active server, Update does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine.Networking;

[AddComponentMenu ("Activable/EnemySpawnerActivable")]
public class EnemySpawnerActivable : ObjectSpawnerActivable
{
	[Header ("Enemy Spawner")]
	[MinMaxRange ((10), (100))]
	public MinMaxRange spawningSpeed;
	/// <summary>
	/// Lower bound of the random distance from the spawner toward the target; the upper bound is
	/// the full distance to the target.
	/// </summary>
	public float minDistance;
	/// <summary>
	/// When false, playersCount stays 1, so the base toSpawn list and quantityToSpawn are used
	/// whatever the number of players.
	/// </summary>
	public bool differentWithMultiplayer;

	[HideInInspector]
	public List<ObjectSpawnerActivable.ToSpawn> toSpawnTwoPlayers;
	[HideInInspector]
	public int quantityToSpawnTwoPlayers = 0;
	[HideInInspector]
	public List<ObjectSpawnerActivable.ToSpawn> toSpawnThreePlayers;
	[HideInInspector]
	public int quantityToSpawnThreePlayers = 0;
	[HideInInspector]
	public List<ObjectSpawnerActivable.ToSpawn> toSpawnFourPlayers;
	[HideInInspector]
	public int quantityToSpawnFourPlayers = 0;

	public Transform target;
	public EnemiesModifiers enemiesModifier;
	/// <summary>
	/// Cleared in OnEnable for an online game without an active NetworkServer, which makes Update
	/// return early on that machine.
	/// </summary>
	bool networkEnabled = true;
	/// <summary>
	/// Any count other than 2, 3 or 4 falls back to the base list and quantity in Update and Spawn.
	/// </summary>
	private int playersCount = 1;

	[System.Serializable]
	public class EnemiesModifiers
	{
	}

	public override void Activate ()
	{
		base.Activate ();
		playersCount = differentWithMultiplayer ? PlayerNetSpawner.GetHardWarePlayerCount () : 1;
		// Resets each entry's remaining count to its configured quantity, so a reactivated spawner
		// starts with full counts again.
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnTwoPlayers) {
			item.needToBeSpawned = item.quantity;
		}
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnThreePlayers) {
			item.needToBeSpawned = item.quantity;
		}
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnFourPlayers) {
			item.needToBeSpawned = item.quantity;
		}
	}

	public void OnEnable ()
	{
		if (repeat) {
			// Only repeating spawners listen, because RemoveDeadEnemy gives an unspawned enemy's
			// entry one more spawn.
			EventManager.AddListener (CustomMessage.EnemyUnspawned, RemoveDeadEnemy);
		}
		if (PlayerNetSpawner.isOnline && !NetworkServer.active) {
			networkEnabled = false;
		}
	}

	public override void OnDisable ()
	{
		EventManager.RemoveListener (CustomMessage.EnemyUnspawned, RemoveDeadEnemy);
		base.OnDisable ();
	}

	public override void Start ()
	{
		base.Start ();
		// Runs after base.Start so the three multiplayer lists also get prefabs loaded from their
		// bundle names.
		GetEnemiesToSpawnMultiPlayer ();
	}

	public virtual void GetEnemiesToSpawnMultiPlayer ()
	{
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnTwoPlayers) {
			if (item != null) {
				// Only entries that name a bundle and have no prefab are loaded; a prefab set in
				// the inspector is kept as it is.
				if (item.assetBundleName != string.Empty && item.prefab == null) {
					item.prefab = ScenesLoader.GetPrefab (AssetBundleCustomManager.AssetBundleType.Enemy, item.assetBundleName);
				}
			}
		}
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnThreePlayers) {
			if (item != null) {
				if (item.assetBundleName != string.Empty && item.prefab == null) {
					item.prefab = ScenesLoader.GetPrefab (AssetBundleCustomManager.AssetBundleType.Enemy, item.assetBundleName);
				}
			}
		}
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnFourPlayers) {
			if (item != null) {
				if (item.assetBundleName != string.Empty && item.prefab == null) {
					item.prefab = ScenesLoader.GetPrefab (AssetBundleCustomManager.AssetBundleType.Enemy, item.assetBundleName);
				}
			}
		}
	}

	public override List<PooledObjectInfo> SetEnemiesToLoad ()
	{
		MagicDebug.DebugLog ("##SetEnnemitoLoad :" + gameObject.name);
		List<PooledObjectInfo> toLoad = new List<PooledObjectInfo> ();
		// Multiplayer entries are collected first and the base spawner's entries are appended
		// after them, so one name can appear several times if lists share a prefab.
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnTwoPlayers) {
			ProcessSpawnItem (item, toLoad);
		}
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnThreePlayers) {
			ProcessSpawnItem (item, toLoad);
		}
		foreach (ObjectSpawnerActivable.ToSpawn item in toSpawnFourPlayers) {
			ProcessSpawnItem (item, toLoad);
		}
		MagicDebug.DebugLog ("after multiplayer : toLoad set : " + toLoad.Count);
		toLoad.AddRange (base.SetEnemiesToLoad ());
		MagicDebug.DebugLog ("toLoad set : " + toLoad.Count);
		return toLoad;
	}

	static void ProcessSpawnItem (ObjectSpawnerActivable.ToSpawn item, List<PooledObjectInfo> toLoad)
	{
		// Only prefabs with a CustomAnimator somewhere in their hierarchy are pooled. Afterwards
		// the entry keeps only the lowercase prefab name in assetBundleName and loses its prefab
		// reference, so a second call skips it.
		if (item != null && item.prefab != null && item.prefab.GetComponentInChildren<CustomAnimator> ()) {
			string fileName = item.prefab.name.ToLower ();
			toLoad.Add (new PooledObjectInfo (fileName, PoolPrewarmer.GetPrewarmNumber (item.prefab)));
			item.assetBundleName = fileName;
			item.prefab = null;
		}
	}

	public override void Update ()
	{
		if (!networkEnabled) {
			return;
		}
		// Starts from the base quantity and replaces it by player count; for example, with
		// playersCount 3 OnUpdate gets quantityToSpawnThreePlayers.
		int quantityToSpawn = this.quantityToSpawn;
		switch (playersCount) {
		case 2:
			quantityToSpawn = quantityToSpawnTwoPlayers;
			break;
		case 3:
			quantityToSpawn = quantityToSpawnThreePlayers;
			break;
		case 4:
			quantityToSpawn = quantityToSpawnFourPlayers;
			break;
		}
		OnUpdate (quantityToSpawn);
	}

	void RemoveDeadEnemy (object enemy)
	{
		ToSpawn ts = null;
		// Only an enemy recorded in linkToPrefab gets one spawn credited back to its entry; the
		// enemy is removed from spawned in every case.
		if (linkToPrefab.TryGetValue ((GameObject)enemy, out ts)) {
			ts.needToBeSpawned++;
		}
		spawned.Remove ((GameObject)enemy);
	}

	protected override void Spawn ()
	{
		// The point lies on the line toward the target at a random distance between minDistance
		// and the full distance. Example: a target 10 units away with minDistance 2 gives a point
		// 2 to 10 units out. The z value is then copied from the target.
		Vector2 dir = (target.position - transform.position);
		float distanceToCreate = Random.Range (minDistance, dir.magnitude);
		Vector3 location = transform.position + (Vector3)(dir.normalized * distanceToCreate);
		location.z = target.position.z;
		List<ToSpawn> currentToSpawn = toSpawn;
		int currentQuantityToSpawn = quantityToSpawn;
		switch (playersCount) {
		case 2:
			currentToSpawn = toSpawnTwoPlayers;
			currentQuantityToSpawn = quantityToSpawnTwoPlayers;
			break;
		case 3:
			currentToSpawn = toSpawnThreePlayers;
			currentQuantityToSpawn = quantityToSpawnThreePlayers;
			break;
		case 4:
			currentToSpawn = toSpawnFourPlayers;
			currentQuantityToSpawn = quantityToSpawnFourPlayers;
			break;
		}
		// If no instance comes back, activated is cleared and nothing is recorded or passed to
		// OnSpawn.
		GameObject go = GetRandomInstance (location, currentQuantityToSpawn, currentToSpawn);
		if (go == null) {
			activated = false;
			return;
		}
		if (!PlayerNetSpawner.isOnline || go) {
			spawned.Add (go);
			// When the target is to the left of the spawner, FlipCharacter(false) is called on the
			// new enemy's controller, if it has one.
			if (dir.x < 0f) {
				Custom2DController controller = go.GetComponentInChildren<Custom2DController> ();
				if (controller) {
					controller.FlipCharacter (false);
				}
			}
		}
		OnSpawn (go);
	}

	protected override GameObject GetInstance (GameObject prefab, Vector3 target)
	{
		// The enemy is created at the spawner's own position, and the Vector3 received here is
		// passed on as its target argument.
		return EnemiesManager.SpawnEnemy (prefab, transform.position, spawningSpeed.GetRandomValue (), target, true, enemiesModifier, null, false, null);
	}


}
