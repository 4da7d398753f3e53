/*
 * Drives the soul object a dead player leaves behind, which can resurrect that player. OnEnable
 * registers it in PlayerNetSpawner.DeadSouls and hides its sprite and collider. One of the Init
 * methods then resets its state and grows it from 0.1 scale, and AfterScaleFinished turns the
 * sprite and collider back on and sets scaleFinished. FixedUpdate then moves the soul by Rewired
 * input or by drifting, keeps it near the camera, handles the aspiration special rule and runs
 * CheckRes. Trigger callbacks fill nearPlayers, and CheckRes resurrects the player once someone
 * has stayed near long enough.
 */
using Magic;
using Magic.Helpers;
using Rewired;
using UnityEngine;

public class DeadSoul : MonoBehaviour, IFxReferences
{
	[Header("Links")]
	public Rigidbody2D rigid;
	public GameObject visual;
	public GameObject toEnableWhenPlayersNear;
	public Collider2D myCol;
	[Header("Sprite Change")]
	public SpriteRenderer spriteRend;
	/// <summary>
	/// Indexed by UI_ID in InitSprite; a negative or out-of-range UI_ID leaves the current sprite
	/// unchanged.
	/// </summary>
	public Sprite[] spritePerPlayer;

	public int UI_ID { get; set; }

	public Animation animComp;
	public bool userControllable;
	public LayerMask reactToThis;
	[FxName]
	public string fxOnEnabled;
	[FxName]
	public string fxOnSpawn;
	[FxName]
	public string fxOnAspired;

	[Header("Break soul Special case")]
	public LayerMask breakSoulLayers;

	/// <summary>
	/// Rewired player id while controlled, -1 otherwise; it also picks the player colour for
	/// teleport effects.
	/// </summary>
	int hardwareId;
	/// <summary>
	/// Set by the Init methods and cleared before resurrection or release, so other souls'
	/// ShouldDestroyCheck and this soul's FixedUpdate skip it.
	/// </summary>
	bool init;
	Player playerInputs;

	float timeSincePlayerNear;
	Vector2 randomMoveDir;

	[Header("Other")]
	public float timeToScale = 1.5f;
	public string reactToThisTag = "Projectile";

	/// <summary>
	/// Seconds between new random drift directions, counted down in nextRandomMove.
	/// </summary>
	private const float randomMoveChangeEvery = 2;
	public Color neutralColor = Color.white;
	private System.Collections.Generic.List<Transform> nearPlayers = new System.Collections.Generic.List<Transform>();
	public Custom2DController deadController { get; set; }

	public string animOnBreak = "DeadSoul_BubbleExplosion";
	public string animIdle = "DeadSoul_BubbleIdle";
	public string noBreakSoulTag = "NoBreakSoul";

	private float nextRandomMove;
	private float timeSinceEnabled;
	/// <summary>
	/// Seconds after OnEnable before aspiration or resurrection can start; timeSinceEnabled must
	/// exceed this.
	/// </summary>
	private const float minTimeBeforeCanRes = 1.5f;

	private bool scaleFinished;
	private bool isHidden;

	[Header("UW Special case")]
	public int layerSpecialCase = 14;
	public System.Collections.Generic.List<string> FxReferences
	{
		get
		{
			// Builds a new list on every call, holding the three effect names in this order,
			// whether or not they are set.
			return new System.Collections.Generic.List<string>(new string[] { fxOnEnabled, fxOnSpawn, fxOnAspired});
		}
	}

	void InitSprite()
	{
		if (spriteRend && UI_ID >= 0 && spritePerPlayer.Length > 0 && UI_ID < spritePerPlayer.Length)
		{
			spriteRend.sprite = spritePerPlayer[UI_ID];
		}
	}

	public void InitNotControllable(Custom2DController deadController)
	{
		hardwareId = -1;
		userControllable = false;
		scaleFinished = false;
		isHidden = false;
		this.deadController = deadController;
		// Reads the UI slot from the dead controller, so deadController must be assigned first.
		UI_ID = this.deadController.GetIdPlayerUI_ID();

		// Only z is replaced, with the shared DeadSoulParam depth; x and y keep the spawn
		// position.
		transform.position = new Vector3(transform.position.x, transform.position.y, DeadSoulParam.singleton.zPos);

		var color = neutralColor;

		Magic.Visual.IColorHelper.ApplyColorToGameObject(color, gameObject, true, false);

		// An exception from any mesh builder is logged and ends the loop, so the builders after it
		// are not completed.
		try
		{
			foreach(var meshB in GetComponentsInChildren<Magic.Visual.MeshBuilderV3>())
			{
				if(meshB)
					meshB.CompleteBuildMesh();
			}
		}
		catch(System.Exception e)
		{
			Debug.LogError(e.Message);
		}

		if (nearPlayers == null)
		{
			nearPlayers = new System.Collections.Generic.List<Transform>();
		}
		// The instance comes from PrefabPool, so entries and timers from a previous use are
		// cleared here.
		nearPlayers.Clear();
		timeSincePlayerNear = 0;

		// Starts at 0.1 scale; the coroutine scales to one over timeToScale with
		// AtLeastOneAlivePlayer as its condition, and RunAfterCoroutine then calls
		// AfterScaleFinished.
		transform.localScale = Vector3.one * 0.1f;
		MagicUtility.RunAfterCoroutine(this, () => AfterScaleFinished(), StartCoroutine(MagicAnimation.ChangeScaleToWithCondition(transform, Vector3.one, timeToScale, null, () => AtLeastOneAlivePlayer())));

		init = true;
		var newSpawnedFx = FxSpawner.SpawnFx(fxOnSpawn, transform.position, Quaternion.identity);
		if (newSpawnedFx)
		{
			Magic.Visual.IColorHelper.ApplyColorToGameObject(color, newSpawnedFx, true, true);
		}
		InitSprite();
	}

	public void InitControllable(int hardwareID, int uiID ,Custom2DController deadController)
	{
		this.deadController = deadController;
		hardwareId = hardwareID;
		UI_ID = uiID;
		userControllable = true;
		scaleFinished = false;
		isHidden = false;

		transform.position = new Vector3(transform.position.x, transform.position.y, DeadSoulParam.singleton.zPos);

		// The colour comes from the hardware slot, unlike the uncontrolled path, which uses
		// neutralColor.
		var color = PlayerUI.GetPlayerUI().GetColorOfPlayer(hardwareID);

		Magic.Visual.IColorHelper.ApplyColorToGameObject(color, gameObject, true, false);

		try
		{
			foreach (var meshB in GetComponentsInChildren<Magic.Visual.MeshBuilderV3>())
			{
				if (meshB)
					meshB.CompleteBuildMesh();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError(e.Message);
		}

		// Update and FixedUpdate read axes from this while userControllable is set.
		playerInputs = ReInput.players.GetPlayer(hardwareId);

		if (nearPlayers == null)
		{
			nearPlayers = new System.Collections.Generic.List<Transform>();
		}
		nearPlayers.Clear();
		timeSincePlayerNear = 0;

		transform.localScale = Vector3.one * 0.1f;
		MagicUtility.RunAfterCoroutine(this, () => AfterScaleFinished(), StartCoroutine(MagicAnimation.ChangeScaleToWithCondition(transform, Vector3.one, timeToScale, null, () => AtLeastOneAlivePlayer())));

		init = true;
		var newSpawnedFx = FxSpawner.SpawnFx(fxOnSpawn, transform.position, Quaternion.identity);
		if (newSpawnedFx)
		{
			Magic.Visual.IColorHelper.ApplyColorToGameObject(color, newSpawnedFx, true, true);
		}

		InitSprite();
		if (animComp)
		{ 
			animComp.Play(animIdle);
		}
	}

	bool AtLeastOneAlivePlayer()
	{
		// Passed as the condition of the scale-in coroutine.
		return PlayerNetSpawner.SpawnedPlayers.Count > 0;
	}

	/// <summary>
	/// Until this runs the collider is off, so no trigger can add to nearPlayers and CheckRes stays
	/// gated by scaleFinished.
	/// </summary>
	public void AfterScaleFinished()
	{
		if (myCol)
			myCol.enabled = true;

		transform.localScale = Vector3.one;
		spriteRend.enabled = true;
		FxSpawner.SpawnFx(fxOnEnabled, transform.position, new Quaternion());
		scaleFinished = true;
	}

	/// <summary>
	/// Hands an existing soul to a hardware slot; hardwareID must be a valid index into
	/// PlayerNetSpawner.hardwareController.
	/// </summary>
	public void SetIsControlled(int hardwareID)
	{
		hardwareId = hardwareID;
		// Registers this soul's dead controller as the slot's player and its prefab as the one to
		// respawn.
		PlayerNetSpawner.hardwareController[hardwareID].spawnedPlayer = deadController;
		PlayerNetSpawner.hardwareController[hardwareID].respawnInfo.choosePlayerIndex = deadController.uniquePlayerPrefabID;
		userControllable = true;

		var color = PlayerUI.GetPlayerUI().GetColorOfPlayer(hardwareID);

		Magic.Visual.IColorHelper.ApplyColorToGameObject(color, gameObject, true, false);
		try
		{
			foreach (var meshB in GetComponentsInChildren<Magic.Visual.MeshBuilderV3>())
			{
				if (meshB)
					meshB.CompleteBuildMesh();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError(e.Message);
		}

		playerInputs = ReInput.players.GetPlayer(hardwareId);

		var fx = FxSpawner.SpawnFx(PlayerCamera.singleton.onTeleportPlayer, transform.position, Quaternion.identity);
		if (fx)
		{
			Magic.Visual.IColorHelper.ApplyColorToGameObject(color, fx, true, true);
		}
	}

	public void SetIsNotControlled()
	{
		// Calling this on an uncontrolled soul does nothing.
		if (!userControllable)
			return;

		hardwareId = -1;
		playerInputs = null;
		userControllable = false;

		var color = neutralColor;

		Magic.Visual.IColorHelper.ApplyColorToGameObject(color, gameObject, true, false);
		foreach (var meshB in GetComponentsInChildren<Magic.Visual.MeshBuilderV3>())
		{
			if (meshB)
				meshB.CompleteBuildMesh();
		}

		nearPlayers.Clear();
		timeSincePlayerNear = 0;
		init = true;

		// Clears every respawn slot that still points at this soul, not only the one that
		// controlled it.
		for (var i = 0; i < PlayerNetSpawner.hardwareController.Length; ++i)
		{
			if (PlayerNetSpawner.hardwareController[i].respawnInfo.deadSoul == this)
				PlayerNetSpawner.hardwareController[i].respawnInfo.deadSoul = null;
		}

		var fx = FxSpawner.SpawnFx(PlayerCamera.singleton.onTeleportPlayer, transform.position, Quaternion.identity);
		if (fx)
		{
			Magic.Visual.IColorHelper.ApplyColorToGameObject(color, fx, true, true);
		}
	}

	void Update()
	{
		// Neither input nor the destroy check runs during cinematics or pause.
		if (CinematicManager.isInCinematic || PauseManager.IsPaused)
			return;

		// Moves the transform directly only while the soul is still scaling in; for example,
		// soulSpeed 8 with a full axis gives 2 units per second.
		if (init && !scaleFinished && userControllable && !isHidden)
		{
			if (userControllable)
			{
				var x = playerInputs.GetAxis("Move Horizontal");
				var y = playerInputs.GetAxis("Move Vertical");

				transform.position += new Vector3(x, y) * DeadSoulParam.singleton.soulSpeed * Time.deltaTime * 0.25f;
			}
		}

		// Runs every frame, outside the input branch, so duplicates are removed even while paused
		// input is skipped.
		ShouldDestroyCheck();
	}

	void FixedUpdate()
	{
		if (CinematicManager.isInCinematic || PauseManager.IsPaused)
		{
			return;
		}

		// Keeps the scale at one after scale-in ends.
		if (scaleFinished && transform.localScale != Vector3.one)
			transform.localScale = Vector3.one;

		// While hidden, the soul waits until the scene is loaded and neither soul special rule is
		// active, then unhides; the early return skips the timer and the tutorial check.
		if(isHidden)
		{
			if (ScenesLoader.GetIsLoaded() && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AspireDeadSoulSpecialRule) && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.DeadSoulBreakSpecialRule))
			{
				SetIsHidden(false);
			}
			return;
		}
		else if (init && timeSinceEnabled > minTimeBeforeCanRes && scaleFinished && SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.AspireDeadSoulSpecialRule))
		{
			// Aspiration branch: the soul is pulled toward the rule's target instead of taking
			// input or drifting.
			var deltaVec = AspireDeadSoulSpecialRule.target.transform.position - transform.position;
			// Compares squared 2D distances, ignoring z; with soulAspirationMinDist 2 the soul is
			// taken once closer than sqrt 4, that is 2 units.
			if (((Vector2)deltaVec).sqrMagnitude < DeadSoulParam.singleton.soulAspirationMinDist* DeadSoulParam.singleton.soulAspirationMinDist)
			{
				//give soul to player
				SetIsHidden(true);

				FxSpawner.SpawnFx(fxOnAspired, AspireDeadSoulSpecialRule.target.transform.position);
				return;
			}
			else
			{

				// Velocity is overwritten every step, and CheckRes still runs, so a soul can
				// resurrect while being pulled.
				rigid.velocity = deltaVec.normalized * DeadSoulParam.singleton.soulAspirationSpeed;
				//move
				CheckRes();
				return;
			}
		}
		else if (init)
		{
			if(userControllable)
			{
				if (rigid)
				{
					var x = playerInputs.GetAxis("Move Horizontal");
					var y = playerInputs.GetAxis("Move Vertical");

					// Input only adds force after scale-in, when the transform-based movement in
					// Update has stopped.
					if (scaleFinished)
						rigid.AddForce(new Vector2(x, y) * DeadSoulParam.singleton.soulSpeed);
				}

				// A soul farther from the camera than the viewport width teleports to the camera
				// centre; one that is closer but off-screen is given twice soulSpeed toward it.
				var deltaToCam = (Vector2)PlayerCamera.singleton.GetCameraCompPosition() - (Vector2)transform.position;
				if (deltaToCam.sqrMagnitude > PlayerCamera.singleton.ViewportSize.x * PlayerCamera.singleton.ViewportSize.x)
				{
					//teleport near camera

					var saveZ = transform.position.z;

					Vector3 newPos = PlayerCamera.singleton.GetCameraCompPosition();
					newPos.z = saveZ;

					transform.position = newPos;

					var color = PlayerUI.GetPlayerUI().GetColorOfPlayer(hardwareId);
					var fx = FxSpawner.SpawnFx(PlayerCamera.singleton.onTeleportPlayer, transform.position, Quaternion.identity);
					if (fx)
					{
						Magic.Visual.IColorHelper.ApplyColorToGameObject(color, fx, true, true);
					}
				}
				else if (!PlayerCamera.singleton.IsInCamera(transform.position))
				{
					//move towards camrea

					rigid.velocity = deltaToCam.normalized * DeadSoulParam.singleton.soulSpeed * 2;
				}
			}
			else //Not Controlled
			{
				var deltaToCam = (Vector2)PlayerCamera.singleton.GetCameraCompPosition() - (Vector2)transform.position;
				if(deltaToCam.sqrMagnitude > PlayerCamera.singleton.ViewportSize.x * PlayerCamera.singleton.ViewportSize.x)
				{
					//teleport near camera

					var saveZ = transform.position.z;

					Vector3 newPos = PlayerCamera.singleton.GetCameraCompPosition();
					newPos.z = saveZ;

					transform.position = newPos;

					var fx = FxSpawner.SpawnFx(PlayerCamera.singleton.onTeleportPlayer, transform.position, Quaternion.identity);
					if (fx)
					{
						// The uncontrolled teleport effect is tinted white rather than with
						// neutralColor.
						Magic.Visual.IColorHelper.ApplyColorToGameObject(Color.white, fx, true, true);
					}
				}
				else if (!PlayerCamera.singleton.IsInCamera(transform.position))
				{
					//move towards camrea

					rigid.velocity = deltaToCam.normalized * DeadSoulParam.singleton.soulSpeed * 2;
				}
				else
				{
					bool hasFoundTarget = false;

					// The first in-camera trigger whose triggerType matches UI_ID steers the drift
					// toward its position plus deadSoulTargetOffset at half soulSpeed, recomputed
					// every step.
					if (CharacterSpecificTrigger.inCameraCharacterGPE.Count > 0)
					{
						for (var i = 0; i < CharacterSpecificTrigger.inCameraCharacterGPE.Count; ++i)
						{
							if (CharacterSpecificTrigger.inCameraCharacterGPE[i]
								&& (int)CharacterSpecificTrigger.inCameraCharacterGPE[i].triggerType == UI_ID)
							{
								hasFoundTarget = true;
								randomMoveDir = ((Vector2)(CharacterSpecificTrigger.inCameraCharacterGPE[i].transform.position + CharacterSpecificTrigger.inCameraCharacterGPE[i].deadSoulTargetOffset - transform.position).normalized * DeadSoulParam.singleton.soulSpeed*0.5f);
								break;
							}
						}
					}

					if (!hasFoundTarget)
					{
						// With no target, a new random direction at a quarter of soulSpeed is
						// picked every randomMoveChangeEvery seconds.
						if (nextRandomMove <= 0)
						{
							randomMoveDir = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized * DeadSoulParam.singleton.soulSpeed * 0.25f;
							nextRandomMove = randomMoveChangeEvery;
						}
						else
						{
							nextRandomMove -= Time.deltaTime;
						}
					}

					// The force is applied every fixed step, so the drift keeps pushing until the
					// direction changes.
					rigid.AddForce(randomMoveDir);
				}
			}

			// Resurrection is only checked while init is set.
			CheckRes();
		}

		// Not reached from the hidden or aspiration branches, which return earlier.
		timeSinceEnabled += Time.fixedDeltaTime;

		TutorialCheck();
	}

	/// <summary>
	/// Set only by this soul's TutorialCheck, so SetIsHidden and OnDisable remove only a hint this
	/// soul showed.
	/// </summary>
	bool hintApplied = false;

	void TutorialCheck()
	{
		// Shows the first-death hint once per save: the saved flag is set right away, and the hint
		// waits while any dialog, hint, name panel or boss bar is active.
		if (!hintApplied && !isHidden && scaleFinished && !SaveManager.GetSavedData().savedGameValues.alreadyDisplayedDeathTutorial && !PlayerUI.GetPlayerUI().DialogActive()&& !PlayerUI.GetPlayerUI().HintActive() && PlayerUI.GetPlayerUI().panelNameInstance == null && !PlayerUI.GetPlayerUI().bossLifeBarActivated)
		{
			PlayerUI.GetPlayerUI().ApplyHint(GlobalParam.HintList.firstDeathTutorial);
			SaveManager.GetSavedData().savedGameValues.alreadyDisplayedDeathTutorial = true;
			hintApplied = true;
		}
	}

	/// <summary>
	/// If another initialized soul shares this UI_ID, this one gives up control and returns to the
	/// pool; clearing init and leaving DeadSouls keeps the other from also matching it.
	/// </summary>
	void ShouldDestroyCheck() //check for players spawning over this
	{
		if (init && !isHidden)
		{
			for (int i = 0; i < PlayerNetSpawner.DeadSouls.Count; ++i)
			{
				if (PlayerNetSpawner.DeadSouls[i] == this || !PlayerNetSpawner.DeadSouls[i].init)
					continue;

				if (UI_ID == PlayerNetSpawner.DeadSouls[i].UI_ID)
				{
					if (userControllable)
					{
						SetIsNotControlled();
					}
					init = false;
					PlayerNetSpawner.DeadSouls.Remove(this);
					PrefabPool.Release(gameObject);
				}
			}
		}
	}

	void CheckRes()
	{
		// The near timer only runs after the grace period and scale-in.
		if (timeSinceEnabled > minTimeBeforeCanRes && scaleFinished)
		{
			if (nearPlayers.Count > 0)
			{
				// Accumulates while anyone is near and resets to zero when nobody is; with
				// timeBeforeRez 1 and fixedDeltaTime 0.02, resurrection needs about 50
				// uninterrupted steps.
				timeSincePlayerNear += Time.fixedDeltaTime;
				if (toEnableWhenPlayersNear)
					toEnableWhenPlayersNear.SetActive(true);
			}
			else
			{
				timeSincePlayerNear = 0;
				if (toEnableWhenPlayersNear)
					toEnableWhenPlayersNear.SetActive(false);
			}

			if (timeSincePlayerNear > DeadSoulParam.singleton.timeBeforeRez)
			{
				// Cleared first so the soul neither resurrects twice nor counts as a live
				// duplicate.
				init = false;
				PlayerNetSpawner.ResurectThis(deadController.UniquePlayerPrefabID, deadController.HealthManager);

				// A controlled soul brings its hardware slot's player back; an uncontrolled one is
				// handed over as an empty soul.
				if (userControllable)
				{
					PlayerNetSpawner.ResurectDeadSoulAndPlayer(hardwareId);
				}
				else
				{
					PlayerNetSpawner.ResurectEmptyDeadSoul(this);
				}

				PlayerNetSpawner.DeadPlayers.Remove(deadController as PlayerControllerCustom);
			}
		}
	}

	public void SetIsHidden(bool hidden)
	{
		// Emptying nearPlayers restarts the resurrection timer after the soul is shown again.
		nearPlayers.Clear();
		isHidden = hidden;
		if (myCol)
			myCol.enabled = !hidden;
		
		if (animComp)
			animComp.Play(hidden ? animOnBreak : animIdle);

		// Hiding takes down the tutorial hint so it can be shown again by this soul later.
		if (isHidden && hintApplied)
		{
			PlayerUI.GetPlayerUI().RemoveHint(GlobalParam.HintList.firstDeathTutorial);
			hintApplied = false;
		}
	}

	public void OnEnable()
	{
		nextRandomMove = 0;
		timeSinceEnabled = 0;
		// Added only once even if enabled repeatedly; OnDisable removes it.
		MagicGameObject.AddUniqueList(PlayerNetSpawner.DeadSouls, this);
		// Sprite and collider stay off until AfterScaleFinished turns them on.
		spriteRend.enabled = false;
		if (animComp)
			animComp.Play(animIdle);

		if (myCol)
			myCol.enabled = false;
	}

	public void OnDisable()
	{
		if (hintApplied)
		{
			// Scheduled on the GlobalGameplayManager singleton, because this component is being
			// disabled, and removes the hint after 3 seconds.
			MagicUtility.RunAfter(SingletonMagic<GlobalGameplayManager>.singleton, () => 
			{
				PlayerUI.GetPlayerUI().RemoveHint(GlobalParam.HintList.firstDeathTutorial);
			}, 3);
			hintApplied = false;
		}

		PlayerNetSpawner.DeadSouls.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		// Hidden souls and LavaToStone colliders are ignored.
		if (isHidden || collision.CompareTag("LavaToStone"))
		{
			return;
		}

		// A layer matches when its bit is in the mask, for example layer 8 against a mask holding
		// 256; the root transform is stored once, so several colliders of one player count as one.
		if (((1 << (collision.gameObject.layer) & reactToThis.value) != 0 || (reactToThisTag != string.Empty && collision.gameObject.CompareTag(reactToThisTag)) || UnderWorldSpecialCase(collision.gameObject)))
		{
			MagicGameObject.AddUniqueList(nearPlayers, collision.transform.root);
		}

		// Under the break rule, any breakSoulLayers hit after scale-in hides the soul, unless the
		// collider has noBreakSoulTag.
		if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.DeadSoulBreakSpecialRule) && scaleFinished)
		{
			if ( ((1 << (collision.gameObject.layer) & breakSoulLayers.value) != 0))
			{
				if(!collision.gameObject.CompareTag(noBreakSoulTag))
				{
					//Destroyed
					SetIsHidden(true);
				}
			}
		}
	}



	void OnTriggerExit2D(Collider2D collision)
	{
		// Unlike enter, exit does not check isHidden, so entries can still be removed while
		// hidden.
		if (collision.CompareTag("LavaToStone"))
		{
			return;
		}

		if ((1 << (collision.gameObject.layer) & reactToThis.value) != 0 || (reactToThisTag != string.Empty && collision.gameObject.CompareTag(reactToThisTag)) || UnderWorldSpecialCase(collision.gameObject))
		{
			nearPlayers.Remove(collision.transform.root);
		}
	}

	bool UnderWorldSpecialCase(GameObject go)
	{
			// Under PlayerSubtype without SoulMode, objects on layerSpecialCase count as nearby
			// players.
			if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.PlayerSubtype) && !SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.SoulMode) && go.layer == layerSpecialCase)
			{
					return true;
			}
		return false;
	}

	internal void Release()
	{
		// Returns the object to the pool one frame later instead of immediately.
		MagicUtility.RunAfterOneFrame(this, () => EffectiveRelease());
	}

	void EffectiveRelease()
	{
		PrefabPool.Release(gameObject);
	}
}
