/*
 * A circular trigger zone owned by a controller, which each unpaused frame heals eligible players
 * inside it and attaches a heal FX to them. Other controllers and behaviours inside are pushed,
 * damaged and frozen. Entering colliders with a CustomBehavior are collected in controllerToHeal,
 * exits remove them, and FxDeleteHandling releases the heal FX of anyone no longer listed.
 * OnEnable re-scans the circle and adds the owner, and FadeOut disables the collider, plays the
 * fade animation and deactivates the object once that animation is nearly done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using VelveTec;
using UnityEngine;

[RequireComponent(typeof(CircleCollider2D))]
public class HealZonePowerUp : MonoBehaviour, IFxReferences
{
	public float healPerSecond = 2f;

	public float pvpHealRatio = 1f;

	public float powerUpRessourceConsumption = 2f;

	public float forceToApplyToEnemies = 300f;

	public bool applyDamage = true;

	public bool applyFreeze = true;

	public bool applyHeal = true;

	public bool touchSelf = true;

	public LayerMask touchWho;

	[FxName]
	public string healFX = "BonusHeal";

	[Header("Freeze")]
	public float littleFreezeTime = 6f;

	public float mediumFreezeTime = 4f;

	public float bigFreezeTime = 3f;

	public float pvpFreezeTime = 4f;

	public string shaderPreset = "Ice";

	public Color capeColor = Color.blue;

	[FxName]
	public string fxToSpawnFreeze;

	[FxName]
	public string fxToSpawnOutOfFreeze;

	/// <summary>
	/// Behaviours inside the zone plus the owner; destroyed entries are pruned at the start of each
	/// Update.
	/// </summary>
	private List<CustomBehavior> controllerToHeal;

	/// <summary>
	/// One heal FX per healed controller; FxDeleteHandling releases it once the controller leaves
	/// controllerToHeal.
	/// </summary>
	private Dictionary<CustomBehavior, GameObject> healFxPerPlayer;

	private CircleCollider2D myCol;

	private Custom2DController myController;

	private Animator myAnimator;

	private Coroutine fadeOutRun;

	private PlayerState_PowerUp powerupState;

	/// <summary>
	/// The FX names this component spawns; assignments are ignored.
	/// </summary>
	public List<string> FxReferences
	{
		get
		{
			return new List<string> { healFX, fxToSpawnFreeze, fxToSpawnOutOfFreeze };
		}
		set
		{
		}
	}

	private void Awake()
	{
		controllerToHeal = new List<CustomBehavior>();
		myCol = GetComponent<CircleCollider2D>();
		myController = GetComponentInParent<Custom2DController>();
		healFxPerPlayer = new Dictionary<CustomBehavior, GameObject>();
		myAnimator = GetComponent<Animator>();
		if (myController && myController.stateMachine)
		{
			// Its damages value is the damage dealt to controllers; without this state the damage
			// is 0.
			powerupState = (PlayerState_PowerUp)myController.stateMachine.GetState("PowerUp");
		}
		myAnimator.Play("HealZoneOn");
	}

	private void Update()
	{
		if (PauseManager.IsTimePaused)
		{
			return;
		}
		// Stepping i back after RemoveAt makes sure the element that shifted into slot i is
		// checked too.
		for (int i = 0; i < controllerToHeal.Count; i++)
		{
			if (!controllerToHeal[i])
			{
				controllerToHeal.RemoveAt(i);
				i--;
			}
		}
		foreach (CustomBehavior item in controllerToHeal)
		{
			if (item is Custom2DController)
			{
				Custom2DController custom2DController = item as Custom2DController;
				// Heal branch: a player or controlled character not on the EnemyDamageReceiver
				// layer, where either the mode is not PvP and it isn't AI, or the owner can't
				// PvP-hit it; all others take the damage branch if they can receive damage.
				if (custom2DController.GetIsPlayerOrControlled() && ((!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() && !custom2DController.GetIsPlayerIA()) || !myController.CanPVPHitThisController(custom2DController)) && custom2DController.damageReceiverCollider.gameObject.layer != LayerMask.NameToLayer("EnemyDamageReceiver"))
				{
					if (applyHeal && (touchSelf || custom2DController != myController))
					{
						// FX is spawned once per controller; if spawning returns nothing it is
						// tried again next frame.
						if (!healFxPerPlayer.Keys.ContainsCustomWithAlloc(custom2DController))
						{
							GameObject spawnedHealFx = FxSpawner.SpawnFx(healFX, (Vector2)custom2DController.transform.position + custom2DController.VisualCenterOffset);
							if (spawnedHealFx)
							{
								spawnedHealFx.transform.RecursiveLink(custom2DController, (Vector3)custom2DController.VisualCenterOffset + Vector3.forward * -1f);
								healFxPerPlayer.Add(custom2DController, spawnedHealFx);
							}
						}
						if (!custom2DController.Invisible)
						{
							// Scaled by deltaTime so healPerSecond is a rate, e.g. 2 × 0.016 s
							// heals 0.032 this frame; in PvP the amount is also multiplied by
							// pvpHealRatio.
							float healAmount = ((!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp()) ? (healPerSecond * Time.deltaTime) : (pvpHealRatio * healPerSecond * Time.deltaTime));
							custom2DController.HealthManager.ApplyHeal(healAmount);
						}
					}
				}
				else if (custom2DController.Fight.CanReceiveDamages)
				{
					if (applyDamage)
					{
						// Pushes along the owner-to-target direction scaled by target mass, e.g.
						// mass 2 gives a 600 push with the default force.
						Vector3 pushForce = (custom2DController.transform.position - myController.transform.position).normalized * forceToApplyToEnemies * custom2DController.RigidB2D.mass;
						float damage = ((powerupState != null) ? powerupState.damages : 0f);
						FightCollider.FightColliderInfo info = new FightCollider.FightColliderInfo(false, false, false, myCol.transform, false);
						FightCollider.AttackValues attack = new FightCollider.AttackValues(damage, 0f, pushForce, Mathf.Sign(pushForce.x), custom2DController.damageReceiverCollider, myController.Fight, true);
						custom2DController.Fight.ReceivedDamage(info, attack, damage > 0f, true);
					}
					// These checks stop a target that stays inside from being stunned again on
					// every frame while its stun lasts.
					if (applyFreeze && !custom2DController.stateMachine.IsStateActive("Stun") && !custom2DController.stateMachine.IsStateActive("PowerUp") && !custom2DController.isTransformation && !custom2DController.IsDead)
					{
						float duration = littleFreezeTime;
						var capeChanges = new Stunner.StunParameters.CapeChanges
						{
							changeCapeColor = true,
							newColor = capeColor
						};
						Stunner.StunParameters parameters = new Stunner.StunParameters(duration, duration, false, shaderPreset, false, capeChanges.changeCapeColor ? capeChanges : null, false);
						custom2DController.stateMachine.TransitionTo("Stun", parameters);
						GameObject freezeFx = FxSpawner.SpawnFx(fxToSpawnFreeze, custom2DController);
						// The coroutine runs on the target, so it stops with the target rather
						// than with this zone.
						custom2DController.StartCoroutine(WaitAndDesactivateFx(freezeFx, custom2DController));
					}
				}
			}
			else if (item.Fight.CanReceiveDamages && !item.IsDead)
			{
				Vector3 pushForce = (item.GetPosition() - myController.transform.position).normalized * forceToApplyToEnemies * item.RigidB2D.mass;
				FightCollider.FightColliderInfo info = new FightCollider.FightColliderInfo(false, false, false, myCol.transform, false);
				FightCollider.AttackValues attack = new FightCollider.AttackValues(1f, 0f, pushForce, Mathf.Sign(pushForce.x), null, myController.Fight, true);
				item.Fight.ReceivedDamage(info, attack, false, true);
				GameObject fx = FxSpawner.SpawnFx(fxToSpawnFreeze, item.GetPosition());
				CustomBehavior target = item;
				Vector3 lastPosition = item.GetPosition();
				MagicUtility.RunAfter(SingletonMagic<GlobalGameplayManager>.singleton, delegate
				{
					// If the target has been destroyed by then, the out-of-freeze FX spawns at the
					// position captured when it was hit.
					ReleaseFx(fx, target ? target.GetPosition() : lastPosition);
				}, 1f);
			}
		}
		FxDeleteHandling();
	}

	private IEnumerator WaitAndDesactivateFx(GameObject fx, Custom2DController target)
	{
		// Checks every 0.3 s while the target is stunned; a destroyed target ends the wait at
		// once.
		float nextCheck = 0.3f;
		while (target != null && target.stateMachine.IsStateActive("Stun"))
		{
			yield return new WaitForSeconds(nextCheck);
		}
		PrefabPool.Release(fx);
		FxSpawner.SpawnFx(fxToSpawnOutOfFreeze, target);
	}

	private void ReleaseFx(GameObject fx, Vector3 target)
	{
		PrefabPool.Release(fx);
		FxSpawner.SpawnFx(fxToSpawnOutOfFreeze, target);
	}

	private float GetFreezeTime(Custom2DController contr)
	{
		float result = littleFreezeTime;
		if (contr.GetIsPlayerOrControlled())
		{
			result = pvpFreezeTime;
		}
		else if (contr is AI2DController)
		{
			AI2DController aiController = contr as AI2DController;
			switch (aiController.FightE.enemySizeType)
			{
			default:
				result = littleFreezeTime;
				break;
			case EnemySizeType.average:
				result = mediumFreezeTime;
				break;
			case EnemySizeType.big:
				result = bigFreezeTime;
				break;
			}
		}
		return result;
	}

	private void FxDeleteHandling()
	{
		// Keys are gathered first because the dictionary can't be changed while its keys are being
		// enumerated.
		List<CustomBehavior> keysToRemove = new List<CustomBehavior>();
		Dictionary<CustomBehavior, GameObject>.KeyCollection keys = healFxPerPlayer.Keys;
		foreach (CustomBehavior item in keys)
		{
			if (!controllerToHeal.Contains(item))
			{
				keysToRemove.Add(item);
			}
		}
		foreach (CustomBehavior key in keysToRemove)
		{
			PrefabPool.Release(healFxPerPlayer[key]);
			healFxPerPlayer.Remove(key);
		}
	}

	private void OnEnable()
	{
		myCol.enabled = true;
		// Casts the collider's circle over the touchWho layers and passes each hit to
		// OnTriggerEnter2D, so bodies already inside are picked up at once.
		RaycastHit2D[] hits = Physics2D.CircleCastAll((Vector2)base.transform.position + myCol.offset, myCol.radius, Vector2.up, 0.1f, touchWho);
		foreach (RaycastHit2D hit in hits)
		{
			OnTriggerEnter2D(hit.collider);
		}
		// The owner is always in the list, so it is healed when touchSelf is set.
		controllerToHeal.AddUniqueList((CustomBehavior)myController);
		if (myAnimator)
		{
			myAnimator.Play("HealZoneOn");
		}
	}

	private void OnDisable()
	{
		controllerToHeal.Clear();
		controllerToHeal.Remove(myController);
		FxDeleteHandling();
		if (fadeOutRun != null)
		{
			StopCoroutine(fadeOutRun);
		}
	}

	public void FadeOut()
	{
		// Turning the collider off first stops anything new from entering during the fade.
		myCol.enabled = false;
		myAnimator.Play("HealZoneFadeOut");
		if (fadeOutRun != null)
		{
			StopCoroutine(fadeOutRun);
		}
		fadeOutRun = StartCoroutine(FadeOutRoutine());
	}

	private IEnumerator FadeOutRoutine()
	{
		AnimatorStateInfo stateinfo = myAnimator.GetCurrentAnimatorStateInfo(0);
		bool isInFadeOutAnim = stateinfo.IsName("HealZoneFadeOut");
		// Waits until the animator has entered HealZoneFadeOut and reached 95 % of it; frames
		// spent before the state is entered keep the loop running.
		while (!isInFadeOutAnim || (isInFadeOutAnim && stateinfo.normalizedTime < 0.95f))
		{
			yield return null;
			stateinfo = myAnimator.GetCurrentAnimatorStateInfo(0);
			isInFadeOutAnim = stateinfo.IsName("HealZoneFadeOut");
		}
		base.gameObject.SetActive(false);
	}

	private void OnTriggerEnter2D(Collider2D col)
	{
		// Only colliders without a CustomBehavior in their parents fall through to the projectile
		// and damage-trigger cases.
		CustomBehavior behavior = col.GetComponentInParent<CustomBehavior>();
		if (behavior)
		{
			controllerToHeal.AddUniqueList(behavior);
			return;
		}
		Projectile projectile = col.GetComponent<Projectile>();
		if (projectile)
		{
			projectile.ExploseAndDestroy(base.gameObject.layer);
			return;
		}
		DamageTrigger damageTrigger = col.GetComponent<DamageTrigger>();
		if (damageTrigger)
		{
			HealthManager healthManager = col.GetComponent<HealthManager>();
			if (healthManager)
			{
				healthManager.SetLifeTo(0f);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D col)
	{
		// Any CustomBehaviour in the parent chain is removed on exit.
		CustomBehavior behavior = col.GetComponentInParent<CustomBehavior>();
		if (behavior)
		{
			controllerToHeal.Remove(behavior);
		}
	}
}
