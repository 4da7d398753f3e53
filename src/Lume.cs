/*
 * Drives a collectible orb. On enable it registers in a static list, gets a random upward kick and
 * picks the nearest spawned player. Each physics step pulls it toward that player, with strength
 * and gravity read from curves over duration, optionally only after the player first comes within
 * distanceTrigger. Within distanceToFade, FadeOut grants the player a bonus, spawns an effect and
 * returns the root to the pool after timeFadeOut. DestroyAllLumes releases every registered orb.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class Lume : MonoBehaviour, IFxReferences
{
	#region Fields
	[Header("Links")]
	public Animator anim;

	public GameObject root;

	public AnimationCurve attractivness;
	public AnimationCurve forceNear;

	public float duration;
	public float attractionForce;

	[FxNameAttribute]
	public string toSpawnOnFadeOut;

	[Header("Movement")]
	public float verticalForceStart = 200;

	[Header("Fade")]
	public bool canFadeOut = true;
	public float distanceToFade = 2.7f;
	public float timeFadeOut = 1.0f;

	[Header("Values")]
	public LumeType lumeType;
	public float value = 2.5f;

	[Header("Trigger")]
	public bool noMove;
	public bool onlyMoveWhenTriggerByPlayerNear;
	public float distanceTrigger = 15.0f;

	private float startTime;

	private Vector2 vectorPlayer;

	private ParticleSystem[] particleSys;

	private Rigidbody2D rigidB2D;

	private Vector2 offsetColliderPlayer;

	private float currentAttraction;

	private bool isEnding;

	private Transform closestPlayer;
	private Custom2DController closestPlayerController;

	private bool playerNearAtLeastOneTime;

	/// <summary>
	/// Registry of enabled orbs, added to in OnEnable and removed from only in DestroyLume.
	/// </summary>
	private static List<Lume> lumes;

	public List<string> FxReferences
	{
		get
		{
			return new List<string>() { toSpawnOnFadeOut };
		}

		set
		{ }
	}
	#endregion Fields


	#region Methods
	private void Awake()
	{
		rigidB2D = GetComponent<Rigidbody2D>();
		particleSys = GetComponentsInChildren<ParticleSystem>();
	}

	public static void DestroyAllLumes()
	{
		if (lumes == null)
			return;

		// Iterates a copy because DestroyLume removes each orb from lumes during the loop.
		foreach (Lume lume in lumes.ToList())
		{
			lume.DestroyLume();
		}
	}

	private void OnEnable()
	{
		if (lumes == null)
			lumes = new List<Lume>();

		if (particleSys != null)
		{
			for (int i = 0; i < particleSys.Length; i++)
			{
				var em = particleSys[i].emission;
				em.enabled = true;
			}
		}

		lumes.Add(this);

		closestPlayer = null;
		if (rigidB2D)
		{
			// The body must become dynamic again because FadeOut made it kinematic before the
			// pooled object was released.
			rigidB2D.isKinematic = false;
			MagicUtility.RunAfterOneFrame(this, AddInitialForce);
		}

		startTime = Time.time;

		// Targets a point 3 units above the player's position.
		offsetColliderPlayer = new Vector2(0, 3);
		isEnding = false;

		playerNearAtLeastOneTime = false;

		GetBestPlayer();
	}

	private void AddInitialForce()
	{
		// Sideways force is uniform within half of verticalForceStart either way, and upward force
		// is 1 to 2 times it; with 200 that is -100..100 sideways and 200..400 up.
		rigidB2D.AddForce(new Vector2((UnityEngine.Random.value - 0.5f) * verticalForceStart, verticalForceStart * (UnityEngine.Random.value + 1.0f)));
		rigidB2D.AddTorque(100);
	}

	private void GetBestPlayer()
	{
		var spawned = PlayerNetSpawner.SpawnedPlayers.Select((Custom2DController contr) => contr.gameObject).ToList();

		if (spawned != null && spawned.Count > 0)
		{

			// Element 0 after this sort becomes the tracked player.
			MagicGeometry.SortGameObjectsClosest(ref spawned, transform.position);

			closestPlayer = spawned[0].transform;
			closestPlayerController = spawned[0].GetComponent<Custom2DController>();
		}
		else if (!noMove)
		{
			// With no players, a moving orb fades at once unless it is still waiting for its first
			// trigger.
			if (!onlyMoveWhenTriggerByPlayerNear || playerNearAtLeastOneTime)
			{
				FadeOut();
				return;
			}
		}
	}

	private void FixedUpdate()
	{
		// Reacquires the target when it is missing, inactive, dead or invisible; if none is found
		// the orb idles this step.
		if (!closestPlayer || !closestPlayer.gameObject.activeSelf || closestPlayerController.IsDead || closestPlayerController.Invisible)
		{
			GetBestPlayer();
		}

		if (!closestPlayer)
		{
			return;
		}

		if (!isEnding)
		{
			// Calculate the attrackion intensity

			if (!noMove && rigidB2D)
			{
				if (!onlyMoveWhenTriggerByPlayerNear || playerNearAtLeastOneTime)
				{
					vectorPlayer = (Vector2)closestPlayer.position + offsetColliderPlayer - rigidB2D.position;

					// timeLerp is 0 at startTime and passes 1 after duration seconds; with
					// duration 2 and 1 second elapsed both curves are read at 0.5.
					var timeLerp = (Time.time - startTime) / duration;

					currentAttraction = attractivness.Evaluate(timeLerp);
					rigidB2D.gravityScale = forceNear.Evaluate(timeLerp);

					// Jitter of up to 5 in either direction on each axis.
					var randomForce = new Vector2(UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f) * 10;

					rigidB2D.AddForce((vectorPlayer.normalized * attractionForce * currentAttraction + randomForce) * Time.fixedDeltaTime * 15);
				}
			}

			// Squared distance is compared with squared thresholds; distanceToFade 2.7 triggers
			// below 7.29.
			var distToPlayer = ((Vector2)closestPlayer.position + offsetColliderPlayer - (Vector2)transform.position).sqrMagnitude;

			if (onlyMoveWhenTriggerByPlayerNear && !playerNearAtLeastOneTime && distToPlayer < distanceTrigger * distanceTrigger)
			{
				playerNearAtLeastOneTime = true;
				// Restarting startTime makes the attraction and gravity curves begin from the
				// trigger moment.
				startTime = Time.time;
			}

			if (distToPlayer < distanceToFade * distanceToFade)
			{
				FadeOut();
				return;
			}
		}
	}

	public void FadeOut()
	{
		// isEnding limits FadeOut to once per enable, and a negative attraction read from the
		// curve blocks collection.
		if (isEnding || currentAttraction < 0 || !canFadeOut)
		{
			return;
		}
		isEnding = true;

		if (anim)
			anim.SetBool("ending", isEnding);

		if (rigidB2D)
		{
			rigidB2D.isKinematic = true;
			rigidB2D.velocity = Vector2.zero;
		}

		if (particleSys != null)
		{
			for(int i = 0; i < particleSys.Length; i++)
			{
				var em = particleSys[i].emission;
				em.enabled = false;
			}
		}

		// LumeType.None grants nothing, even though LumeToBonus maps it to Life.
		if (closestPlayer && lumeType != LumeType.None)
		{
			var contr = closestPlayer.GetComponent<Custom2DController>();
			if (contr)
			{
				contr.ReceiveBonus(LumeToBonus(lumeType), value, 0f);

				StatisticsManager.OrbCollected(contr);
			}
		}

		FxSpawner.SpawnFx(toSpawnOnFadeOut, transform.position, new Quaternion(), true);

		// The orb lingers for timeFadeOut seconds while the ending animation plays and emitted
		// particles die out.
		MagicUtility.RunAfter(this, () => DestroyLume(), timeFadeOut);
	}

	public BonusType LumeToBonus(LumeType lumeType)
	{
		switch (lumeType)
		{
			case LumeType.Life:
			case LumeType.None:
			default:
				return BonusType.Life;
			case LumeType.PowerUp:
				return BonusType.PowerUp;
			case LumeType.CheckpointActivation:
				return BonusType.CheckpointActivation;
		}
	}

	public void DestroyLume()
	{
		lumes.Remove(this);
		// The root is released to the pool, not destroyed, so OnEnable has to reset every piece of
		// per-run state on reuse.
		PrefabPool.Release(root, false);
	}
	#endregion Methods
}
