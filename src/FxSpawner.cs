/*
 * Static helper that creates FX objects by name and removes pooled FX that belong to a character
 * controller. A name is resolved through GlobalParam.FxList to an asset bundle prefab and usually
 * taken from PrefabPool under a scene FX parent. The controller overload first routes ground and
 * character FX to the controller itself and falls back to a plain spawn at the controller's
 * position, then wires the result to that controller. The two static scratch lists are cleared at
 * both the start and the end of RemoveAllFXsOfController, so no state carries between calls.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;
using Magic.Helpers;


public static class FxSpawner {

	private static List<GameObject> toDelete = new List<GameObject>();
	private static List<CharacterFX> characterFxToDelete = new List<CharacterFX>();

	/// <summary>
	/// Each active child of fxParent is released whole if any CharacterFX inside it belongs to the
	/// given controller; the break stops at the first match, so a child is added only once.
	/// </summary>
	public static void RemoveAllFXsOfController(Custom2DController controller)
	{
		if(!ScenesLoader.fxParent)
			return;

		toDelete.Clear();
		for(int i = 0; i < ScenesLoader.fxParent.transform.childCount; i++)
		{
			if(ScenesLoader.fxParent.transform.GetChild(i).gameObject.activeSelf)
			{
				ScenesLoader.fxParent.transform.GetChild(i).GetComponentsInChildren<CharacterFX>(characterFxToDelete);
				for(int j = 0; j < characterFxToDelete.Count; j++)
				{
					if(characterFxToDelete[j].controller == controller)
					{
						toDelete.Add(ScenesLoader.fxParent.transform.GetChild(i).gameObject);
						break;
					}
				}
			}
		}

		// Release happens in a second pass, so every child index above is read before any object
		// goes back to the pool.
		for(int i = 0; i < toDelete.Count; i++)
		{
			PrefabPool.Release(toDelete[i]);
		}

		toDelete.Clear();
		characterFxToDelete.Clear();
	}

	public static GameObject SpawnFx(string fxName, Vector3 position, Quaternion rotation = new Quaternion(), bool pooling = true)
	{
		// A Quaternion default parameter cannot be Quaternion.identity, so the all-zero default
		// stands for "not given" and is swapped for identity; an explicitly passed all-zero
		// rotation is treated the same.
		if (rotation.Equals(new Quaternion()))
			rotation = Quaternion.identity;
		if (!GlobalParam.FxList.fxDictionary.ContainsKey(fxName))
		{
			MagicDebug.DebugLogError("!#F! " + fxName + " is missing from fxDictionary");
			return null;
		}

		GameObject fx = null;

		string bundleShortName = GlobalParam.FxList.fxDictionary[fxName].bundle.BundleNameShort;
		if(string.IsNullOrEmpty(bundleShortName))
		{
			MagicDebug.DebugLogError("!#F! " + fxName + " has empty bundle in fxDictionary");
			return null;
		}

		var toInstantiate = ScenesLoader.GetPrefab(AssetBundleCustomManager.AssetBundleType.Fx, bundleShortName);

		if (toInstantiate == null)
		{
			return null;
		}
		// A prefab marked for the persistent pool goes under alwaysLoadedFxParent when that
		// exists; any other prefab goes under fxParent, or gets no parent when neither is present.
		if (pooling)
		{
			bool isPersistent = PrefabPool.IsForPersistentPool( toInstantiate );
			if( isPersistent && ScenesLoader.alwaysLoadedFxParent != null )
				fx = PrefabPool.Instantiate( toInstantiate, position, rotation, false, false, false, true, null, ScenesLoader.alwaysLoadedFxParent.transform, fxName );
			else if( ScenesLoader.fxParent != null )
				fx = PrefabPool.Instantiate( toInstantiate, position, rotation, false, false, false, true, null, ScenesLoader.fxParent.transform, fxName );
			else
				fx = PrefabPool.Instantiate( toInstantiate, position, rotation, false, false, false, true, null,null, fxName );
		}
		else
		{
			// Non-pooled spawns are plain instantiations with no parent and log an error each
			// time.
			MagicDebug.DebugLogError("FXSpawner: Spawn FX not pooling " + toInstantiate);
			fx = (GameObject)GameObject.Instantiate(toInstantiate, position, rotation);
		}

		if (fx == null)
		{
			MagicDebug.DebugLogError("FXSpawner: Could not spawn FX " + toInstantiate + ", could not instantiate prefab.");
		}

		return fx;
	}

	public static void LoadAllFXs()
	{
		if (GlobalParam.FxList != null)
		{
			FxTab[] fxList = GlobalParam.FxList.AllFx;
		}
	}

	/// <summary>
	/// Unloads the FX catalog asset and clears the global reference to it.
	/// </summary>
	public static void UnLoadAllFXs()
	{
		if (GlobalParam.FxList != null)
		{
			Resources.UnloadAsset(GlobalParam.FxList);

			GlobalParam.FxList = null;
		}
	}

	public static GameObject SpawnFx(string name, CustomBehavior controller, bool pooling = true)
	{
		// Null controllers, empty names and "None" return null without logging.
		if (controller == null || name == string.Empty || name == "None")
			return null;
		
		FXEmitter FxEmitter = controller.FXEmitter;
		
		CharacterFXManager FxManager = GlobalParam.CharacterFXManager;
		GameObject Obj = null;

		try
		{
			// Ground FX are checked before character FX against the emitter's character type; both
			// routes need an emitter and the global FX manager, and any exception leaves Obj null.
			if(FxEmitter != null && FxManager != null 
				&& FxManager.IsGroundFX(name, FxEmitter.characterType))
			{
				Obj = controller.OnGroundFXEvent(name, pooling);
			}
			else if(FxEmitter != null && FxManager != null 
				&& FxManager.IsCharacterFX(name, FxEmitter.characterType))
			{
				Obj = controller.OnFXEvent(name, pooling);
			}
			else
			{
				Obj = SpawnFx(name, controller.GetPosition(), controller.GetRotation(), pooling);
			}
		} catch(Exception e) {
			MagicDebug.DebugLogError("CANNOT SPAWN FX : " + e.Message);
		}

		if( Obj != null )
		{

			// A spawned FX is tied to its owner: its fight collider reports the controller's
			// object, and a bone follower is bound to the controller's animator and initialized.
			var fightCollider = Obj.GetComponentInChildren<FightCollider>();
			if (fightCollider)
			{
				fightCollider.attachedGameObject = controller.gameObject;
			}

			var boneFollower = Obj.GetComponent<Spine.Unity.BoneFollower>();
			if(boneFollower)
			{
				boneFollower.CustomAnimator = controller.customAnimator;
				boneFollower.Initialize();
			}

		}
		else
		{
			Animator animator = controller.GetComponentInChildren<Animator>();
			if (animator)
			{
				List<AnimatorClipInfo> allClipInfo = controller.CurrentClipInfo;
				try
				{
					// Layer 0 is not queried here; the list starts from the controller's
					// CurrentClipInfo and adds layers 1 and up.
					for (int i = 1; i < animator.layerCount; i++)
					{
						allClipInfo = allClipInfo.Concat(animator.GetCurrentAnimatorClipInfo(i)).ToList();
					}
					try
					{
						// Aggregate throws on an empty sequence, so with no current clips the
						// inner catch logs the message without clip names.
						var clipNames = allClipInfo.Select(clipInfo => clipInfo.clip.name).Aggregate((prev, next) => prev + ", " + next);
						MagicDebug.DebugLogError("!#F!Cannot Find FX " + name + " in FXList (" + clipNames + ").");
					}
					catch
					{
						MagicDebug.DebugLogError("!#F!Cannot Find FX " + name);
					}
				}
				catch
				{
					MagicDebug.DebugLogError("animator null");
				}
			}
		}

		return  Obj;
	}
}
