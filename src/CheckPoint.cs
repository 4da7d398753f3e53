/*
 * Tracks the checkpoints of a level in a shared static list, restores the saved checkpoint after
 * loading, and reacts when players enter its trigger. Awake registers each instance in
 * currentMapCheckpoints. Shortly after Start, the instance whose id matches the saved checkPointID
 * is unlocked and activated. Entering the trigger unlocks or activates the checkpoint, or
 * resurrects players if it is already active. An optional InputNeeded component requires a button
 * press and a full checkpoint bonus before the checkpoint unlocks. When all scenes report loaded,
 * each checkpoint waits for the save to be ready and applies its load-action lists according to
 * how its id compares with the reached checkpoint.
 */
using System;
using Magic.Helpers;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CheckPoint : MonoBehaviour
{
	#region public members
	/// <summary>
	/// Compared with the saved checkPointID and used for ordering in GetLastCheckPoint and
	/// WaitAndLoad; Reset sets it to one above the ids of the other tagged checkpoints.
	/// </summary>
	public int id = -1;
	public bool spawnFxShown = true;

	[Serializable]
	public class SavableLoadAction
	{
		public UnityEngine.Object toLoad;
		public LoadAction onLoad;
	}

	[Serializable]
	public class CheckPointCameraParameters
	{
		public Transform target;
		public float noMoveDuration;
		public float blendTime;
	}

	public enum LoadAction
	{
		Disable,
		Destroy,
		Enable
	};

	public static bool isInPreBuild = false;
	/// <summary>
	/// Static, so it spans every loaded scene; Awake adds to it and ReInit clears it. Entries whose
	/// objects were destroyed compare equal to null under Unity's operator, which is why the
	/// lookups below filter out null.
	/// </summary>
	public static List<CheckPoint> currentMapCheckpoints;
	#endregion
	#region PublicMethods

	/// <summary>
	/// Clears the list but keeps the same instance, so later Awake calls append to it.
	/// </summary>
	public static void ReInit()
	{
		if (currentMapCheckpoints != null)
		{
			currentMapCheckpoints.Clear();
		}
	}

	/// <summary>
	/// Returns false with Vector3.zero when no checkpoint is given; with cameraOffset set it uses
	/// the camera target's position, falling back to the checkpoint's own transform when no target
	/// is assigned.
	/// </summary>
	public static bool GetCheckPointPosition(CheckPoint checkPoint, bool cameraOffset, out Vector3 checkPointPos)
	{
		if (checkPoint != null)
		{
			if (cameraOffset && checkPoint.cameraParams.target != null)
			{
				checkPointPos = checkPoint.cameraParams.target.transform.position;
			}
			else
			{
				checkPointPos = checkPoint.transform.position;
			}

			return true;
		}
		else
		{
			checkPointPos = Vector3.zero;
			return false;
		}
	}
	public static bool GetLastCheckPointPosition(bool cameraOffset, out Vector3 checkPointPos)
	{
		CheckPoint lastCheckpoint = GetLastCheckPoint();
		return GetCheckPointPosition(lastCheckpoint, cameraOffset, out checkPointPos);
	}

	/// <summary>
	/// Resolves the saved checkPointID against the registered checkpoints. If no live checkpoint
	/// has that id, it takes the first one in OrderByCustom order by id, writes that id into the
	/// save data and runs its first-checkpoint init, so that checkpoint becomes unlocked and
	/// activated. Returns null when the list is missing or empty.
	/// </summary>
	public static CheckPoint GetLastCheckPoint()
	{
		if (currentMapCheckpoints == null)
			return null;

		int lastCheckPointID = SaveManager.GetSavedData().savedGameValues.checkPointID;
		CheckPoint lastCheckpoint = currentMapCheckpoints.FirstOrDefault(cp => cp != null && cp.id == lastCheckPointID);

		// A list holding only destroyed entries skips the fallback, and lastCheckpoint
		// stays null.
		if (lastCheckpoint == null && currentMapCheckpoints.Any(cp => cp != null))
		{
			List<CheckPoint> checkpointList = currentMapCheckpoints.Where(cp => cp != null).ToList();
			lastCheckpoint = checkpointList.OrderByCustom(cp => cp.id).FirstOrDefault();
			// we force the save at this checkpoint and send it back
			SaveManager.GetSavedData().savedGameValues.checkPointID = lastCheckpoint.id;
			lastCheckpoint.InitFirstCheckpoint();
		}

		return lastCheckpoint;
	}
	#endregion
	#region MonoBehaviour
	/// <summary>
	/// Set by ActivateCheckPoint. An unlocked checkpoint that is not yet activated gets activated
	/// on the next player entry; an activated one resurrects players instead.
	/// </summary>
	public bool Activated
	{
		get;
		private set;
	}
	public void Awake()
	{
		if (currentMapCheckpoints == null)
		{
			currentMapCheckpoints = new List<CheckPoint>();
		}

		currentMapCheckpoints.Add(this);
	}

	public void Start()
	{
		// wait for save init should not be needed, as wait for all scenes... but it creates a bug because function is called during scene loading...
		this.RunAfter(() => { InitFirstCheckpoint(); }, 0.01f, false);
	}

	/// <summary>
	/// Unlocks and activates without resetting the bonus or recording statistics, but only when the
	/// id equals the saved one; GetLastCheckPoint writes the id before calling it, so the match
	/// holds on that fallback path too.
	/// </summary>
	private void InitFirstCheckpoint()
	{
		// One checkpoint should be loaded
		int lastCheckpoint = SaveManager.GetSavedData().savedGameValues.checkPointID;
		if (id == lastCheckpoint)
		{
			UnlockCheckpoint(false);
			ActivateCheckPoint(true);
		}
	}

	/// <summary>
	/// The auto-unlock runs for any collider, before the player check. For a player or controlled
	/// character, a locked checkpoint only shows the checkpoint info UI, an unlocked one is
	/// activated on its first entry, and later entries resurrect everyone at this position.
	/// </summary>
	public void OnTriggerEnter2D(Collider2D col)
	{
		if (autoUnlocked && !unlocked)
		{
			UnlockCheckpoint(false);
		}

		Custom2DController controller = col.GetComponentInParent<Custom2DController>();

		if (controller == null || (!controller.isPlayer && !controller.isControlled))
		{
			return;
		}

		if (!unlocked)
		{
			PlayerUI.GetPlayerUI().SetCheckpointInfoVisibility(true, false);
		}
		else if (!Activated)
		{
			ActivateCheckPoint();
		}
		else
		{
			PlayerNetSpawner.ResurectEveryOne(transform.position);
		}
	}

	/// <summary>
	/// Marks the checkpoint active and saves it under the active scene's name; with init true, as
	/// on restore at load, no new checkpoint statistic is recorded.
	/// </summary>
	private void ActivateCheckPoint(bool init = false)
	{
		Activated = true;

		string sceneName = SceneManager.GetActiveScene().name;

		SaveManager.SaveCheckPoint(sceneName, this, false);
		if (!init && SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior != null)
		{
			StatisticsManager.NewCheckpoint(this);
			SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.SaveLastCheckpointStatistic();
		}
	}

	/// <summary>
	/// Collects every object tagged CheckPoint, removes this one and sets id to the highest
	/// remaining id plus one; for example, others with ids 0, 3 and 4 give 5. With no other tagged
	/// checkpoint, id keeps its current value.
	/// </summary>
	public void Reset()
	{
		// Set ID to max ID + 1
		GameObject[] checkpointObjects = GameObject.FindGameObjectsWithTag("CheckPoint");

		List<CheckPoint> checkpoints = checkpointObjects.Select(cp => cp.GetComponent<CheckPoint>()).ToList();
		checkpoints.Remove(this);

		HashSet<int> maxID = new HashSet<int>(checkpoints.Select(cp => cp.id));
		if (maxID != null && maxID.Count > 0)
		{
			id = maxID.Max() + 1;
		}
	}

	public void OnValidate()
	{
	}

	/// <summary>
	/// If the checkpoint is already unlocked at enable, the input prompt is turned off; otherwise
	/// its press, near and leave callbacks are hooked. OnDisable removes all three either way, and
	/// removing a handler that was never added does nothing.
	/// </summary>
	public void OnEnable()
	{
		EventManager.AddListener(CustomMessage.AllScenesLoaded, OnAllPlayerRespawn);

		if (inputNeeded)
		{
			if (unlocked)
			{
				inputNeeded.enabled = false;
			}
			else
			{
				inputNeeded.toRunOnPress += OnInputDone;
				inputNeeded.toRunOnPlayerNear += OnPlayerNear;
				inputNeeded.toRunOnPlayerLeave += OnPlayerLeave;
			}
		}
	}

	public void OnDisable()
	{
		EventManager.RemoveListener(CustomMessage.AllScenesLoaded, OnAllPlayerRespawn);

		if (inputNeeded)
		{
			inputNeeded.toRunOnPress -= OnInputDone;
			inputNeeded.toRunOnPlayerNear -= OnPlayerNear;
			inputNeeded.toRunOnPlayerLeave -= OnPlayerLeave;
		}
	}

	/// <summary>
	/// Plays the no-player animation once the last player has left a still-locked checkpoint, and
	/// only while the checkpoint bonus is full.
	/// </summary>
	private void OnPlayerLeave(Custom2DController controller)
	{
		if (!unlocked && inputNeeded.GetPlayerInZoneCount() <= 0 && SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CheckpointBonusIsFull() && animComp)
		{
			animComp.Play(animToPlayOnNoPlayer);
		}
	}

	/// <summary>
	/// Starts the near animation for a locked checkpoint with a full bonus, unless it is already
	/// playing, so repeated entries do not restart it.
	/// </summary>
	private void OnPlayerNear(Custom2DController controller)
	{
		if (!unlocked && SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CheckpointBonusIsFull() && animComp && !animComp.IsPlaying(animToPlayOnPlayerNear))
		{
			animComp.Play(animToPlayOnPlayerNear);
		}
	}

	/// <summary>
	/// A press with the bonus not full plays the not-usable sound and UI. A character that is
	/// neither controlled nor in FlyMode is put into Puppet playing NoAction until
	/// WaitOutOfNoAction releases it. A press with a full bonus unlocks the checkpoint and resets
	/// the bonus.
	/// </summary>
	private void OnInputDone(Custom2DController controller)
	{
		if (!SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CheckpointBonusIsFull())
		{
			MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().UI_PlayerInfo_NotUsable);
			PlayerUI.GetPlayerUI().SetCheckpointNotUsable();

			if (!controller.GetIsControlled() && !controller.stateMachine.IsStateActive("FlyMode"))
			{
				controller.stateMachine.TransitionTo("Puppet", null, false);
				controller.Animator.Play("NoAction");
				StartCoroutine(WaitOutOfNoAction(controller));
			}
		}
		else
		{
			UnlockCheckpoint(true);
		}
	}


	/// <summary>
	/// Waits up to 0.5 s for the animator to enter NoAction, then waits for it to leave, then
	/// resets the controller's behaviour. It stops without resetting if the controller is destroyed
	/// or dies.
	/// </summary>
	public static IEnumerator WaitOutOfNoAction(Custom2DController controller)
	{
		float time = 0;
		while (controller && !controller.IsDead && !controller.IsAnimatorStateWithNameActive("NoAction") && time < 0.5f)
		{
			time += Time.deltaTime;
			yield return null;
		}

		while (controller && !controller.IsDead && controller.IsAnimatorStateWithNameActive("NoAction"))
		{
			yield return null;
		}

		if (controller && !controller.IsDead)
		{
			controller.ResetBehavior(false, true, false);
		}
	}

	/// <summary>
	/// Shared unlock path for restore at load, auto-unlock and button press; it resurrects players,
	/// plays the sound and activation animation, and enables the collider after 0.05 s. Only a
	/// press (resetCheckpoint true) resets the bonus and counts an activation. Activated is not set
	/// here; ActivateCheckPoint does that.
	/// </summary>
	private void UnlockCheckpoint(bool resetCheckpoint)
	{
		unlocked = true;

		Collider2D collider = GetComponent<Collider2D>();

		if (collider)
		{
			this.RunAfter(() => { collider.enabled = true; }, 0.05f, false);
		}

		if (inputNeeded)
			inputNeeded.enabled = false;

		PlayerNetSpawner.ResurectEveryOne(transform.position);

		if (soundReceiver != null)
		{
			MasterAudio.FireCustomEvent(soundActivationEvent, soundReceiver, "Fired by checkpoint : ");
		}

		if (animComp)
		{
			animComp.Play(animToPlayOnActivation, PlayMode.StopAll);
		}

		if (resetCheckpoint)
		{
			SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.ResetCheckpointBonus();
			SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.IncraseCheckPointActivated();
		}
	}

	private void OnAllPlayerRespawn(object obj)
	{
		StartCoroutine(WaitAndLoad());
	}

	/// <summary>
	/// Waits for save init, then waits id frames (id 3 waits three frames), so checkpoints act one
	/// after another by id. With saved checkpoint 2 reached, checkpoints 0, 1 and 2 apply
	/// savablesLoadActions, and only 2 also applies savablesLoadActionsOnlyIfLast. If no checkpoint
	/// is found, reachedId stays -1.
	/// </summary>
	private IEnumerator WaitAndLoad()
	{
		while (!SaveManager.InitDone)
		{
			yield return null;
		}

		for (int i = 0; i < id; i++)
		{
			yield return null;
		}

		int reachedId = -1;
		CheckPoint lastC = GetLastCheckPoint();

		if (lastC)
		{
			reachedId = lastC.id;
		}

		if (reachedId >= id)
		{
			Load(savablesLoadActions);
		}

		if (id == reachedId)
		{
			Load(savablesLoadActionsOnlyIfLast);
		}
	}

	/// <summary>
	/// Skips entries without a target. Destroy works on any UnityEngine.Object, while Enable and
	/// Disable go through SetObjectActive.
	/// </summary>
	public void Load(List<SavableLoadAction> toLoad)
	{
		foreach (SavableLoadAction action in toLoad)
		{
			if (action.toLoad == null)
			{
				continue;
			}

			switch (action.onLoad)
			{
				case LoadAction.Destroy:
					{
						Destroy(action.toLoad);
						break;
					}
				case LoadAction.Disable:
					{
						SetObjectActive(action.toLoad, false);
						break;
					}
				case LoadAction.Enable:
					{
						SetObjectActive(action.toLoad, true);
						break;
					}
			}
		}
	}

	/// <summary>
	/// GameObjects are toggled with SetActive and Behaviours through enabled; any other object type
	/// is left unchanged.
	/// </summary>
	private void SetObjectActive(UnityEngine.Object obj, bool activate)
	{
		GameObject goObj = obj as GameObject;
		if (goObj == null)
		{
			Behaviour behaviour = obj as Behaviour;

			if (behaviour != null)
			{
				behaviour.enabled = activate;
			}
		}
		else
		{
			goObj.SetActive(activate);
		}
	}
	#endregion
	public string descriptor;
	/// <summary>
	/// Can be set in the inspector so a checkpoint starts unlocked; UnlockCheckpoint sets it, and
	/// the trigger, input and enable logic read it.
	/// </summary>
	public bool unlocked;
	/// <summary>
	/// When set, any trigger entry unlocks the checkpoint without input.
	/// </summary>
	public bool autoUnlocked = false;
	public float valueToUnlock;

	/// <summary>
	/// Applied by WaitAndLoad when the reached checkpoint's id is at least this one's.
	/// </summary>
	[HideInInspector]
	public List<SavableLoadAction> savablesLoadActions;

	/// <summary>
	/// Applied only when this checkpoint is itself the reached one.
	/// </summary>
	[HideInInspector]
	public List<SavableLoadAction> savablesLoadActionsOnlyIfLast;

	/// <summary>
	/// Only target is read here, by GetCheckPointPosition.
	/// </summary>
	public CheckPointCameraParameters cameraParams;

	public Vector3 offsetPerPlayer = Vector3.right * 5f;

	/// <summary>
	/// Optional; when present, a locked checkpoint unlocks through a button press instead of on
	/// entry.
	/// </summary>
	public InputNeeded inputNeeded;

	public GameObject soundReceiver;
	public string soundActivationEvent;

	public string animToPlayOnActivation;
	public string animToPlayOnPlayerNear;
	public string animToPlayOnNoPlayer;

	public Animation animComp;
}
