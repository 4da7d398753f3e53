using Magic.Helpers;
using Spine.Unity;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Used for our own convenience as we might want to target those things later with activables
/// </summary>
[AddComponentMenu("Activable/SpawnLavaMonsterOnTargetActivable")]
public class SpawnLavaMonsterOnTargetActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = { typeof(GameObject), typeof(Reference), typeof(Custom2DController), typeof(SkeletonUtility) };

	public GameObject toSpawn;
	public int perBoneCount;
	public string[] exeptions = { "SkeletonUtility-Root" };


	public override Type[] CompatibleTypes
	{
		get
		{
			return compatibleTypes;
		}
	}


	public override void OnEnable()
	{
		activationCallbacks[typeof(Custom2DController)] = (bool activated, UnityEngine.Object reference) =>
		{
			SpawnAndSetTarget(activated, (reference as Custom2DController).gameObject);
		};
		activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) =>
		{
			SpawnAndSetTarget(activated, reference as GameObject);
		};
		activationCallbacks[typeof(SkeletonUtility)] = (bool activated, UnityEngine.Object reference) =>
		{
			SpawnAndSetTarget(activated, (reference as SkeletonUtility).gameObject);
		};
		base.OnEnable();
	}


	public void SpawnAndSetTarget(bool activated, GameObject reference)
	{
		if (reference == null || toSpawn == null || perBoneCount <= 0)
		{
			return;
		}
		var skeletonUtility = reference.GetComponentInChildren<SkeletonUtility>();
		if (skeletonUtility)
		{
			var allTransforms = skeletonUtility.gameObject.GetComponentsInChildren<Transform>();
			allTransforms = allTransforms.Where(
				trans => !exeptions.ContainsCustom(trans.name)
			).ToArray();
			foreach (var currentTrans in allTransforms)
			{
				for (int i = 0; i < perBoneCount; i++)
				{
                    var enemy = EnemiesManager.SpawnEnemy(toSpawn, currentTrans.position);
                    var lavaBehavior = enemy.GetComponent<LavaMonsterBehavior>();
					if (lavaBehavior)
					{
						lavaBehavior.SetPlayerAlly(false);
						lavaBehavior.targetPlayer = false;
						lavaBehavior.target = currentTrans;
					}
					else
					{
						MagicGameObject.Destroy(enemy, false);
					}
				}
			}
		}
	}

}
