/*
 * Keeps each player's runtime data for the spawner: each hardware controller's activation,
 * respawn, statistics and PvP data, the fighters a player can be spawned as, and the prefab
 * entries loaded from asset bundles. When a controller's player moves from one spawned fighter to
 * another, ChangePlayerData.GetTransferData reads the old PlayerControllerCustom into one shared
 * record and SetTransferData writes it onto the new one. Values that depend on special rules (soul
 * mode, always-fly mode, reverse gravity) are only carried when the matching rule is active.
 * HardwareControllerAndInfo.SetActive tells PlayerNetSpawner.OnActivatedHardwareChanged listeners
 * when activation changes.
 */
using UnityEngine;
using System.Collections.Generic;
using VelveTec;
using System.Collections;
using System.Linq;
using Magic.Helpers;
using System;
using UnityEngine.Assertions;


[System.Serializable]
public class RuntimePlayerBlocked
{
	public bool monkey;
	public bool shifu;
	public bool kihong;
	public bool sandmonk;
}
public class HardwareControllerAndInfo //info per hardware controller
{
	public int firstChooseIndex 										= -1;
	public int index													= 0;
	public PlayerSubType playerSubTypeIndex  							= PlayerSubType.Monkey;
	public int playerprefabIndex										= 0;
	public bool pvpAvailable 											= true;
	public Custom2DController spawnedPlayer 							= null; //info sur le player qu'on a spawn
	public RespawnInfo respawnInfo;
	public StatisticsManager.PerMapStatistics perMapStatistics;
	public bool additiveLockedPlayer 									= false;
	public PvPBehavior.PlayerPVPData pvpData;
	public bool activated 												{ get; private set; }
	public bool isAI													= false;

	//for online stuffs
	public int localControllerId;
	public bool isLocalClient											= false;
	public string controllerNickname;
	public string onlineUserID;

	/// <summary>
	/// Creates the PvP, respawn and per-map statistics objects, so a new entry can be used without
	/// setting them up first.
	/// </summary>
	public HardwareControllerAndInfo() {
		pvpData															= new PvPBehavior.PlayerPVPData();
		respawnInfo														= new RespawnInfo();
		perMapStatistics												= new StatisticsManager.PerMapStatistics();
	}

	/// <summary>
	/// Listeners are called only when the value actually changes, so SetActive(true) on an already
	/// active entry raises nothing, and having no listener is allowed.
	/// </summary>
	public void SetActive(bool active = true)
	{
		bool changed = activated != active;
		activated = active;
		if (changed && PlayerNetSpawner.OnActivatedHardwareChanged != null)
		{
			PlayerNetSpawner.OnActivatedHardwareChanged();
		}
	}
}
public class ChangePlayerData //variables to modify the spawned player when being transfered to another independant fighter but its the same player controller
{
	/// <summary>
	/// The one record every GetTransferData call overwrites and returns, so an earlier result
	/// changes on the next call; apply it before capturing again.
	/// </summary>
	private static ChangePlayerData data								= new ChangePlayerData();

	public Vector2 velocity;
															
	public int availableJumps; 											// velocity component datas

	public int availableAirDash;

	public float spriteDirection;	 									// the facing direction of the spawned player sprite

	public Vector2 lastPos								= Vector2.zero;	// position of the transfered player, will be used to check is the player is actually outside the camera. and for soul mode:
																		// if spawned player (when free) if outside the camera, teleport the soul outside the camera and the player on this position, 

	public Vector2 soulPos 								= Vector2.zero;	// soul position when the underworld mode is actived (if not vector2.Zero)

	public float soulGlideRatio;										// glide value in the soul mode, this value need to be saved between transfer because the gliding mode can be disabled while there is switch
	public float soulGlideSpeedRatio; 									// idem but for the speed ratio during glide.
	public CornerTrigger cornerTrigger;

	public Vector2 slideLastForce;
	public Vector2 lastFlyModeObjPos;

	/// <summary>
	/// Fields that depend on a state or rule are reset to zero or null first, so a value from an
	/// earlier transfer is never carried over when its condition no longer holds.
	/// </summary>
	public static ChangePlayerData GetTransferData (PlayerControllerCustom controller)
	{
		data.lastPos															= controller.GetTransformPosition();
		data.velocity										= controller.RigidB2D.velocity;
		data.availableJumps									= controller.AvailableJumps;
		data.availableAirDash								= controller.AvailableAirDash;
		data.spriteDirection								= controller.GetSpriteDirection();
		data.cornerTrigger									= null;
		data.slideLastForce									= Vector2.zero;
		data.soulPos										= Vector2.zero;
		data.soulGlideRatio									= 0;
		data.soulGlideSpeedRatio							= 0;
		data.lastFlyModeObjPos								= Vector2.zero;
		// The corner trigger is kept only while the old fighter hangs from a corner, so
		// SetTransferData can add the new fighter to that same trigger.
		if (controller.stateMachine.IsStateActive("GrabCorner"))
		{
			PlayerState_GrabCorner grabState				= (PlayerState_GrabCorner)controller.stateMachine.GetState("GrabCorner");
			if (grabState != null)
			{
				data.cornerTrigger							= grabState.GetCornerComponentToAdd();
			}
		}
		PlayerState_Slide slideState						= (PlayerState_Slide)controller.stateMachine.GetState("Slide");
		if (slideState != null)
		{
			data.slideLastForce								= slideState.slideLastForceTransfert;
		}
		// The soul position is recorded only in soul mode with a soul present; otherwise it stays
		// zero, which SetTransferData reads as having no soul to move.
		if (SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode) && controller.underworldSoul)
		{
			data.soulPos									= controller.underworldSoul.transform.position;
			data.soulGlideRatio								= controller.underworldSoul.glidingRatio;
			data.soulGlideSpeedRatio						= controller.underworldSoul.glideOutSpeedRatio;
		}
		// The fly-mode object position is recorded only under AlwaysFlyMode when the fighter is
		// grounded and neither its current nor its previous state is fly mode.
		if (SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode) && controller.IsGrounded == true && !controller.stateMachine.previousState.tags.ContainsCustom("FlyMode") && !controller.stateMachine.IsStateActive("FlyMode"))
		{
			GameObject flyObj								= controller.GetFlyModeObject();
			if (flyObj)
			{
				data.lastFlyModeObjPos							= flyObj.transform.position;
			}
		}
		return data;
	}


	/// <summary>
	/// Applies a record from GetTransferData to the newly spawned controller; the soul part runs
	/// later, once the new controller has a soul.
	/// </summary>
	public static void SetTransferData (PlayerControllerCustom controller, ChangePlayerData data)
	{
		// Under the reverse-gravity rule the old velocity is not applied, and the new fighter
		// keeps its own.
		if (!SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
		{
			controller.RigidB2D.velocity				= data.velocity;
		}
		// Clamps to the new fighter's limits: with maxPossibleJumps 2, a saved value of 3 becomes
		// 1, and a negative value becomes 0.
		controller.AvailableJumps						= Mathf.Clamp(data.availableJumps, 0, controller.maxPossibleJumps - 1);
		controller.AvailableAirDash						= Mathf.Clamp(data.availableAirDash, 0, controller.maxAirDashPerJump);
		// The sprite is flipped only when the two facing directions differ, so the new fighter
		// faces where the old one did.
		if (data.spriteDirection != controller.GetSpriteDirection())
		{
			controller.FlipCharacter(true);
		}
		if (data.cornerTrigger && controller.cornerTriggerCheck)
		{
			data.cornerTrigger.AddPlayer(controller.cornerTriggerCheck.GetComponent<Collider2D>());
		}
		PlayerState_Slide slideState					= (PlayerState_Slide)controller.stateMachine.GetState("Slide");
		if (slideState != null)
		{
			slideState.slideLastForce					= data.slideLastForce;
		}
		// RunWhenTrue waits until the soul exists or the controller is destroyed; the action
		// checks the controller again because it may be gone by then.
		if (SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode) && data.soulPos != Vector2.zero)
		{
			MagicUtility.RunWhenTrue(controller,() =>
			{
				if (!controller)
				{
					return ;
				}
				controller.TeleportSoulPlayerTo(data.soulPos, data.lastPos);
				if (controller.underworldSoul && data.soulGlideRatio > 0)
				{
					controller.underworldSoul.ForceGlideAtRatio(data.soulGlideRatio, data.soulGlideSpeedRatio);
				}
			}, () => { return !controller || controller.underworldSoul; });
		}
		// A zero position means none was recorded; the value is handed on through onSpawnPlayer.
		if (data.lastFlyModeObjPos != Vector2.zero && SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
		{
			controller.onSpawnPlayer.lastFlyModeObjPos = data.lastFlyModeObjPos;
		}
	}
	/// <summary>
	/// Passes glide ratios from one fighter's soul to another's in soul mode, and only when at
	/// least one ratio is above zero.
	/// </summary>
	public static void TransferGlideSoulTo (PlayerControllerCustom from, PlayerControllerCustom to)
	{
		if (from && to && SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode) && from.underworldSoul)
		{
			if (from.underworldSoul.glidingRatio > 0 || from.underworldSoul.glideOutSpeedRatio > 0)
			{
				float glideRatio = from.underworldSoul.glidingRatio;
				float glideSpeedRatio = from.underworldSoul.glideOutSpeedRatio;
				MagicUtility.RunWhenTrue(to,() =>
				{
					if (!to)
					{
						return ;
					}
					if (to.underworldSoul)
					{
						// Ratios are read from the old soul when the action is queued, not when it
						// runs.
						to.underworldSoul.ForceGlideAtRatio(glideRatio, glideSpeedRatio);
					}
				}, () => { return !to || to.underworldSoul; });
			}
		}
	}
}
public class RespawnInfo //if a player is respawning
{
	public Coroutine firstSpawnRoutine 									= null;
	public bool willRespawnSoon 										= false;
	public int choosePlayerIndex										= -1;
	public bool nothingToDoNext;
	public float timeSinceLastStickMoveChooseNextPlayer					= 0;
	public float timeSinceDead 											= 0;
	public bool soundEventDone 											= false;
	public DeadSoul deadSoul											= null;
}
public class SpawningInfo
{
	public float lastPowerUpRatio										= 0;
	public float lastLifeRatio											= 1;

	/// <summary>
	/// Sets the life ratio to newLifeRatio and clears the power-up ratio unless onlyLife is true.
	/// </summary>
	public void Reset(bool onlyLife = false, float newLifeRatio = 1)
	{
		lastLifeRatio													= newLifeRatio;
		if (!onlyLife)
		{
			lastPowerUpRatio											= 0;
		}
	}
}

public class AvailablePlayer
{
	public PlayerAndPrefabs playerPrefabs;
	public SpawningInfo spawningInfo;

	public int controllerIndex											= -1;
	bool available;
	public bool choosed													= false;
	
	public bool locked;

	public AvailablePlayer()
	{
		Available														= true;
		controllerIndex													= -1;
		spawningInfo													= new SpawningInfo();
		choosed															= false;
		locked															= false;
	}

	// available = instantiated | not available = not (instantiated) = no player in the game MAIS the spawning info is set if we wnana spawn after
	public bool Available
	{
		get
		{
			return !locked && spawningInfo.lastLifeRatio > 0 ? available : false;
		}
		set
		{
			available													= value;
		}
	}
}

[Serializable]
public class PlayerAndPrefabs
{
	[Serializable]
    public class PlayerPrefab
    {
        public PlayerSubType subType;
        [NonSerialized, HideInInspector]
        public GameObject prefab;
		[AssetBundle]
        public string prefabAssetBundle;

		/// <summary>
		/// Without a prefab, starts the bundle load on PlayerNetSpawner.MyInstance and fills
		/// animation data once that coroutine ends; with one, fills it at once, so MyInstance must
		/// exist when loading is needed.
		/// </summary>
		public void Load ()
		{
			if (!prefab)
			{
				PlayerNetSpawner.MyInstance.RunAfterCoroutine(() => { LoadAnims(); }, PlayerNetSpawner.MyInstance.StartCoroutine(LoadAsyncPrefab()));
			}
			else
			{
				LoadAnims();
			}
		}

		/// <summary>
		/// Fills animation data for the prefab and, when its state machine has a power-up object to
		/// spawn, for that object too; does nothing if the load produced no prefab.
		/// </summary>
		void LoadAnims ()
		{
			if (prefab)
			{
				CustomAnimator.FillAnimationData(prefab, true);
				PlayerStateMachine controller					= prefab.GetComponent<PlayerStateMachine>();
				if (controller && controller.powerUp != null && controller.powerUp.toSpawn)
				{
					CustomAnimator.FillAnimationData(controller.powerUp.toSpawn, true);
				}
			}
		}

		/// <summary>
		/// Builds the path as the platform's bundle directory, "/", then prefabAssetBundle, and
		/// takes the bundle's first asset as the prefab; an empty or unreadable bundle leaves
		/// prefab null.
		/// </summary>
		IEnumerator LoadAsyncPrefab ()
		{
			AssetBundleCreateRequest request					= null;
			try
			{
				string path										= AssetBundleCustomManager.GetDirectoryDependingOnPlatform();
				path											+= "/" + prefabAssetBundle;	
				request											= AssetBundle.LoadFromFileAsync(path);
			}
			catch (System.IO.FileNotFoundException e)
			{
				MagicDebug.DebugLogError("Cannot load player bundle : " + e.Message + e.StackTrace);
			}

			if (request != null)
			{
				yield return request;
				if (request.assetBundle && request.assetBundle.GetAllAssetNames().Length > 0)
				{
					AssetBundleRequest assetRequest					= request.assetBundle.LoadAssetAsync<GameObject>(request.assetBundle.GetAllAssetNames()[0]);
					yield return assetRequest;
					prefab											= assetRequest.asset as GameObject;
					yield return null;
					// Unload(false) frees the bundle but leaves the loaded prefab usable.
					request.assetBundle.Unload(false);
				}
			}
		}
		
		/// <summary>
		/// Clears animation data for the prefab and its power-up object; an exception is only
		/// logged, and prefab is set to null in every case.
		/// </summary>
		public void Unload ()
		{
			try
			{
				if (prefab)
				{
					CustomAnimator.UnFillAnimationData(prefab);
					
					PlayerStateMachine controller					= prefab.GetComponent<PlayerStateMachine>();
					if (controller && controller.powerUp != null && controller.powerUp.toSpawn)
					{
						CustomAnimator.UnFillAnimationData(controller.powerUp.toSpawn);
					}
				}
			}
			catch (Exception e)
			{
				MagicDebug.DebugLog("error unloading : " + prefab + " error" + e.Message + e.StackTrace);
			}
			prefab												= null;
		}
    }
    public string Name;
    public int index;

    public PlayerPrefab[] prefabs;

	public bool blocked;
	public PlayerSubType overridePlayerSubTypeIndex											= PlayerSubType.Monkey;
	public bool adventureAvailable															= true;							//this puppet is available for adventure
}
