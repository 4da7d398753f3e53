/*
 * Downed state of a ground enemy that a player can take over. Enter plays the nearly-dead
 * animation, disables damage and U-turns, finds the controlled counterpart's state machine, and
 * lists the enemy among controllers waiting for control. ReceiveMessage tracks nearby controllers
 * and fades the button prompt in and out; StartBeingControlled starts a timed transition.
 * FixedUpdateState keeps the body on the ground and registers the enemy with eligible players
 * while waiting. Once the transition ends, it places the controlled version, gives it the player's
 * input and destroys this object. A before-control effect follows the prompt's visibility.
 */
using System.Collections.Generic;
using System.Reflection;
using Magic.Helpers;
using Magic.StateMachine;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Action = System.Action;
using Array = System.Array;
using Debug = UnityEngine.Debug;
using Member = System.Reflection.MemberInfo;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using System;

/// <summary>
/// Enemy nearly dead state
/// </summary>
[Serializable]
public class EnemyGroundNearlyDead : State
{
	/// <summary>
	/// Position offset from the non-controllable to the controllable and back
	/// </summary>
	public Vector3 offsetControlledFromControllable = -(Vector3.forward * 0.1f);
	/// <summary>
	/// The state machine of the controlled version of the object
	/// </summary>
	public StateMachine controlledStateMachine;
	/// <summary>
	/// Action needed to start control
	/// </summary>
	[ActionIdProperty(typeof(RewiredActions))]
	public int actionNeeded = 0;
	/// <summary>
	/// The ui button holder transform
	/// </summary>
	public Transform UIButtonHolder;
	/// <summary>
	/// The fx to play when started
	/// </summary>
	[FxName]
	public string beforeControlFx;
	/// <summary>
	/// If the enemy will play a before nearly dead animation before playing the nearly dead animation
	/// </summary>
	public bool playPreNearlyDeadAnim = false;
	/// <summary>
	/// If the enemy will play a falling before nearly dead animation before playing the nearly dead animation
	/// </summary>
	public bool playFallingPreNearlyDeadAnim = false;
	/// <summary>
	/// The start time of the controlled transition
	/// </summary>
	float startedTransitionToControllable = -1;
	/// <summary>
	/// All near controller currently not in controlled mode
	/// </summary>
	List<Custom2DController> nearControllers = new List<Custom2DController>();
	/// <summary>
	/// Glyph used by the ui button prompt
	/// </summary>
	InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();

	AI2DController controller;
	List<Custom2DController> playersList;
	bool desactivatedUIButton = false;
	/// <summary>
	/// Set by StartBeingControlled and later passed to the controlled controller's
	/// UpdatePlayerInput.
	/// </summary>
	int playerIdThatControl = 0;
	Custom2DController playerThatControl;
	SpriteRenderer UIHandler = null;
	TextMesh UITextHandler = null;
	GameObject spawnedBeforeControlFx;
	ParticleSystem[] beforeControlParticleSystems;
	/// <summary>
	/// Tracks whether the effect's emission is on, so emission is toggled only when the prompt's
	/// visibility changes.
	/// </summary>
	bool beforeControlFxActivated = false;
	/// <summary>
	/// Holds the running fade coroutine; every fade call receives the previous one and returns the
	/// new one.
	/// </summary>
	Coroutine alphaRun = null;

	public override void Init ()
	{
		controller = StateMachine.controllerAI;

		// The prompt is created under UIButtonHolder after that holder's global scale is forced to
		// one. This keeps the enemy's scale off the prompt, and the sprite starts fully
		// transparent.
		if(UIButtonHolder)
		{
			GameObject obj = Object.Instantiate (PlayerUI.GetPlayerUI ().UIButtonControl, UIButtonHolder);
			MagicGameObject.ChangeGlobalScaleTo(UIButtonHolder, Vector3.one);
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			UIHandler = obj.GetComponentInChildren<SpriteRenderer>();

			if (UIHandler)
			{
				UIHandler.color = new Color(UIHandler.color.r, UIHandler.color.g, UIHandler.color.b, 0);
			}
		}

		// The text child is looked up once and also starts transparent, so the first fade-in
		// reveals sprite and text together.
		if (UITextHandler == null && UIHandler) 
		{
			UITextHandler = UIHandler.GetComponentInChildren<TextMesh> ();
			if(UITextHandler)
			{
				UITextHandler.color = new Color(UITextHandler.color.r, UITextHandler.color.g, UITextHandler.color.b, 0);
			}
		}
		base.Init ();
	}

	public override void Exit ()
	{
		controller.Animator.SetBool ("NearlyDead", false);
		controller.CanPerformUturn = true;

		// Returns the before-control effect to the pool when leaving by any path.
		PrefabPool.Release(spawnedBeforeControlFx);

		// Leaving also removes the enemy from both spawner lists, which the hand-over in
		// FixedUpdateState does as well.
		PlayerNetSpawner.EmptyControlledControllers.Remove (controller);
		PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Remove (controller);

		base.Exit ();
	}
		

	public override void Enter ()
	{
		controller.IsDead = true;
		desactivatedUIButton = false;
		startedTransitionToControllable = -1;
		controller.CanPerformUturn = false;
		// A fresh list on each Enter drops controllers seen during a previous visit.
		nearControllers = new List<Custom2DController>();
		if(playPreNearlyDeadAnim)
		{
			controller.AnimatorPlay("PreNearlyDead");
		}
		else if(playFallingPreNearlyDeadAnim && controller.GroundCheckComp.ColCount() <= 0)
		{
			controller.AnimatorPlay("FallingPreNearlyDead");
		}
		else
		{
			controller.AnimatorPlay ("NearlyDead");
		}
		controller.Animator.SetBool ("NearlyDead", true);
		controller.Fight.AttackColliderOffEvenAlwaysOn();
		controller.FallFromRoof ();
		controller.CanBeCurrentlyControlledByPlayer = true;
		controller.RevertCharacterCollision ();
		controller.DesactivateDamageReceiver (true);
		// Requires a ControllableEnemy whose controlledGameObject carries a StateMachine;
		// otherwise this line throws.
		controlledStateMachine = controller.GetComponent<ControllableEnemy> ().controlledGameObject.GetComponent<StateMachine> ();
		// AddUniqueList keeps repeated entries into this state from duplicating the enemy in the
		// list.
		MagicGameObject.AddUniqueList (PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers, (Custom2DController)controller);
		EventManager.SendMessage (StateMachine.gameObject, CustomMessage.EnemyUnspawned);
		base.Enter ();
	}

	public override void FixedUpdateState ()
	{
		if (!controller)
		{
			return;
		}

		Custom2DController.AlignToGroundWithRaycast(controller, false, 5);
		Vector2 toCamera = (Vector2)SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition () - (Vector2)controller.GetTransformPosition ();
		// Gravity is handled only within 200 units of the camera, compared on squared length
		// (40000) to avoid a square root.
		if(toCamera.sqrMagnitude<200*200 && controller.handleSlopes)
			controller.HandleGravity (controller.groundLayer, true);

		controller.StickOnMovingPlatform ();

		// A negative value means no player has started control yet.
		if (startedTransitionToControllable < 0)
		{
			//Control
			controller.GetplayersList (ref playersList);

			// Drops controllers that are destroyed, dead, inactive, invisible or airborne; if none
			// remain, the prompt fades out.
			nearControllers.RemoveAll(Player => Player == null || Player.IsDead || !Player.gameObject.activeInHierarchy || Player.Invisible || !Player.GetIsGrounded());
			if (nearControllers.Count <= 0) 
			{
				alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha (alphaRun, UIHandler, UITextHandler, 10, 0, true);
			}

			if (PhotonNetwork.connected)
			{
				// Online, only locally owned player characters with a LastNearlyDeadEnemy list
				// stay eligible.
				playersList.RemoveAll (contro => !contro || !contro.MyPhotonView.isMine || contro.isTransformation || !contro.isPlayer || (contro as PlayerControllerCustom).LastNearlyDeadEnemy == null || !contro.gameObject.activeInHierarchy);
			}
			//attach this to players
			if (playersList != null && playersList.Count > 0) 
			{
				for (int i = 0; i < playersList.Count; i++) 
				{
					PlayerControllerCustom playerController = playersList [i] as PlayerControllerCustom;
					if (playerController && !playersList [i].isTransformation && playersList [i].isPlayer && playerController.LastNearlyDeadEnemy != null && playersList [i].gameObject.activeInHierarchy) 
					{
						// Adds this enemy, without duplicates, to each eligible player's list of
						// nearly-dead enemies.
						MagicGameObject.AddUniqueList (playerController.LastNearlyDeadEnemy, StateMachine.controllerAI);
					}
				}
			}
		}
		else
		{
			// Inside FixedUpdate Unity's Time.deltaTime equals the fixed step, so this accumulates
			// seconds since StartBeingControlled set it to 0.
			startedTransitionToControllable += Time.deltaTime;
			
			//Controlled
			if (startedTransitionToControllable > 2 || (controller.IsAnimatorStateWithTagActive ("TransitionControllable") && controller.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f)) 
			{
				// Reached after more than 2 s, or once the TransitionControllable-tagged animation
				// is at least 90% through.
				AI2DController controlledController = controlledStateMachine.GetComponent<AI2DController> ();
				// Facing is matched one frame later, once the controlled object has been activated
				// below.
				MagicUtility.RunAfterOneFrame (controlledController, delegate 
				{
					if(controlledController.GetSpriteDirection() != controller.GetSpriteDirection())
						controlledController.FlipCharacter();
				});

				controlledController.UpdatePlayerInput (playerIdThatControl);
				controlledController.UniquePlayerPrefabID = controller.UniquePlayerPrefabID;
				controlledController.IsGrounded = true;
				controlledController.AlwaysGrounded = true;
				controlledController.EnableShadow ();

				if (controlledController.Animator.isInitialized) 
				{
					controlledController.Animator.SetBool ("IsGrounded", true);
					controlledController.Animator.SetBool ("AlwaysGrounded", true);
					controlledController.Animator.Play ("Idle", 0, controller.GetAnimatorStateTime ());
				}
				if (UIHandler)
					UIHandler.enabled = false;
				controlledController.ActivateAllForShowingTransformOrControl ();
				controlledController.LastAverageAngle = StateMachine.controllerAI.LastAverageAngle;
				// Positions the controlled version at this enemy plus the offset, by default 0.1
				// toward negative z, with the same rotation.
				controlledStateMachine.transform.position = StateMachine.transform.position + offsetControlledFromControllable;
				controlledStateMachine.transform.rotation = StateMachine.transform.rotation;
				controlledController.OnlyComputeGround (1 << controlledController.groundLayer);
				PlayerNetSpawner.EmptyControlledControllers.Remove (controller);
				PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Remove (controller);
				controller.ForceShadowHidden (true);
				// This object is hidden immediately and destroyed after 1 s; the rest of this
				// block still runs in this call.
				StateMachine.gameObject.SetActive (false);

				GameObject g = FxSpawner.SpawnFx (GlobalParam.FxList.fxReferences.fxControlNpcAdventure, StateMachine.transform.position - Vector3.forward, StateMachine.transform.rotation, true);
				if (g) 
				{
					FightCollider f = g.GetComponentInChildren<FightCollider> ();
					if (f) 
					{
						// Links the control effect's fight collider to this enemy.
						f.attachedGameObject = controller.gameObject;
					}
				}

				// The controlling player's own character is made invisible once control passes to
				// the enemy.
				playerThatControl.Invisible = true;
				Object.Destroy(StateMachine.gameObject, 1);
			}
		}

		if (beforeControlFx != string.Empty && UIHandler) 
		{
			if (!beforeControlFxActivated) 
			{
				// Spawned lazily the first time the prompt is shown and visible; particles restart
				// on each reappearance.
				if (UIHandler.enabled && UIHandler.color.a > 0)
				{
					if (!spawnedBeforeControlFx) 
					{
						spawnedBeforeControlFx = FxSpawner.SpawnFx (beforeControlFx, controller);
						if(spawnedBeforeControlFx)
						{
							beforeControlParticleSystems = spawnedBeforeControlFx.GetComponentsInChildren<ParticleSystem> ();
						}
					}
					if (beforeControlParticleSystems != null) 
					{
						foreach (ParticleSystem ps in beforeControlParticleSystems) 
						{
							ParticleSystem.EmissionModule psEmission;
							psEmission = ps.emission;
							psEmission.enabled = true;
							ps.Play ();
						}

						beforeControlFxActivated = true;
					}
				}
			}
			else if (!UIHandler.enabled || UIHandler.color.a <= 0) 
			{
				// When the prompt is hidden or transparent, emission stops but particles already
				// emitted are left to finish.
				foreach (ParticleSystem ps in beforeControlParticleSystems) 
				{
					ParticleSystem.EmissionModule psEmission;
					psEmission = ps.emission;
					psEmission.enabled = false;
				}
				beforeControlFxActivated = false;
			}
		}

		base.FixedUpdateState ();
	}

	public override void ReceiveMessage (Enum enumValue, object value = null)
	{

		switch ((EnemyStateMachineMessage)enumValue) 
		{
			// value must be the PlayerControllerCustom taking control. Setting the timer to 0
			// switches FixedUpdateState to the hand-over branch.
			case EnemyStateMachineMessage.StartBeingControlled:
			if (controller && controller.Animator)
			{
				controller.Animator.SetBool ("TransitionControllable", true);
			}
			playerThatControl = value as PlayerControllerCustom;
			playerIdThatControl = playerThatControl.playerIdInputs;
			startedTransitionToControllable = 0;
			EventManager.SendMessage (controller.gameObject, CustomMessage.StartOfControlNPC);
			break;
		case EnemyStateMachineMessage.ControllerNear:
			if (value is Custom2DController && value != null)
			{
				MagicGameObject.AddUniqueList (nearControllers, value as Custom2DController);
			}
			// The prompt glyph is taken from the first listed player's input mapping.
			if (!PlayerUI.GetPlayerUI ().alwaysHideUI && playersList != null && playersList.Count > 0) 
			{				
				InputVisual.GetGlyph (glyph, playersList [0].PlayerInput, actionNeeded, false);
				InputVisual.ChangeSpriteAndSize (glyph, UIHandler, UITextHandler);
				alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha (alphaRun, UIHandler, UITextHandler, 10, 1, false);

				// After DesactivateUIButton the renderer is no longer re-enabled here, though the
				// fade call above still runs.
				if (!desactivatedUIButton) 
				{
					if (UIHandler)
						UIHandler.enabled = true;
				}
			}
			break;
		case EnemyStateMachineMessage.ControllerFar:
			if (value is Custom2DController && value != null)
			{
				nearControllers.Remove(value as Custom2DController);
			}
			// The prompt fades out only when the last near controller has left.
			if (nearControllers.Count <= 0)
			{
				alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha (alphaRun, UIHandler, UITextHandler, 10, 0, true);
			}
			break;
		case EnemyStateMachineMessage.DesactivateUIButton:
			// Fades the prompt out and blocks ControllerNear from re-enabling its renderer for the
			// rest of this visit.
			alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha (alphaRun, UIHandler, UITextHandler, 10, 0, true);
			desactivatedUIButton = true;
			break;
		}
	}
}
