/*
 * Keeps a list of objects whose colliders are inside this trigger, keyed by the game object
 * carrying a HealthManager found from the collider upward. The attached enemy itself is excluded.
 * Entries are added on enter and removed on exit. Update also drops entries whose object was
 * destroyed or has no EnemyFight, so only objects with an EnemyFight stay in the list past one
 * frame.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class EnemyVisibility : MonoBehaviour
{
	private void Start()
	{
		if (!this.attachedEnemy)
		{
			MagicDebug.DebugLog("Missing attachedEnemy in EnemyVisibility", null);
		}
		this.VisibleObjects = new List<VisibleObjectAndEnemyFight>();
	}

	private void Update()
	{
		for (int i = 0; i < this.VisibleObjects.Count; i++)
		{
			if (!(this.VisibleObjects[i].enemy == null))
			{
				if (!(this.VisibleObjects[i].enemyFight == null))
				{
					continue;
				}
			}
			// Stepping i back makes the element that shifted into slot i get checked too.
			this.VisibleObjects.RemoveAt(i);
			i--;
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		this.VisibilityEnter(other);
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		this.VisibilityExit(other);
	}

	private void VisibilityEnter(Collider2D other)
	{
		HealthManager healthManager = MagicGameObject.GetComponentInParents<HealthManager>(other.transform);
		// The duplicate check means an object with several colliders is listed once. The exit of
		// any one of those colliders removes it, even if others still overlap.
		if (healthManager && !this.IsInVisibleObjectAndEnemyFightList(healthManager.gameObject) && healthManager.gameObject != this.attachedEnemy)
		{
			VisibleObjectAndEnemyFight item = new VisibleObjectAndEnemyFight
			{
				enemy = healthManager.gameObject
			};
			item.enemyFight = item.enemy.GetComponent<EnemyFight>();
			this.VisibleObjects.Add(item);
		}
	}

	private bool IsInVisibleObjectAndEnemyFightList(GameObject obj)
	{
		foreach (VisibleObjectAndEnemyFight entry in this.VisibleObjects)
		{
			if (entry.enemy == obj)
			{
				return true;
			}
		}
		return false;
	}

	private VisibleObjectAndEnemyFight GetVisibleObjectAndEnemyFightList(GameObject obj)
	{
		foreach (VisibleObjectAndEnemyFight entry in this.VisibleObjects)
		{
			if (entry.enemy == obj)
			{
				return entry;
			}
		}
		return default(VisibleObjectAndEnemyFight);
	}

	private void VisibilityExit(Collider2D other)
	{
		HealthManager healthManager = MagicGameObject.GetComponentInParents<HealthManager>(other.transform);
		if (healthManager)
		{
			// If no entry matches, the default value is passed to Remove.
			this.VisibleObjects.Remove(this.GetVisibleObjectAndEnemyFightList(healthManager.gameObject));
		}
	}

	public GameObject attachedEnemy;

	public List<VisibleObjectAndEnemyFight> VisibleObjects;
}
