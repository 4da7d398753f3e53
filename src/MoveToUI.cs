/*
 * Pooled effect that flies toward a player UI element, either a player's portrait or the
 * checkpoint gauge depending on type, and plays an impact effect on arrival. It steers toward the
 * world-space transform from GetDesiredTransformWorld but spawns the impact effect at the UI-space
 * transform from GetDesiredTransformUI. A PlayerPortrait flight stays idle until playerId holds a
 * valid index. If the followed transform is missing or inactive, the effect releases itself at
 * once; otherwise it fades out for timeAfterImpactToDestroy seconds after arrival. Update returns
 * early while the game is paused, so movement and timers freeze.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveToUI : MonoBehaviour, PrefabPool.IPooled, IFxReferences
{
	public enum FollowType
	{
		PlayerPortrait = 0,
		CheckPointGauge = 1
	}

	[Header("General")]
	public FollowType type;

	[Header("Move")]
	public float speed = 5f;

	public float rotationSpeed = 5f;

	/// <summary>
	/// -1 means no player is assigned; a PlayerPortrait flight waits in Init until a valid index is
	/// set.
	/// </summary>
	public int playerId = -1;

	public float minDistToImpact = 1f;

	public float normalTime = 2.5f;

	public AnimationCurve rotationSpeedDependingOnTime;

	public AnimationCurve speedDependingOnTime;

	public Color neutralColor = Color.white;

	public bool changeColor = true;

	public GameObject toChangeColor;

	[Header("Impact")]
	public Behaviour[] toEnableOnImpact;

	public ParticleSystem[] toEnableDisable;

	[Magic.Helpers.FxName]
	public string fxOnImpact;

	public float timeAfterImpactToDestroy;

	private bool fadeOut;

	private bool init;

	private Transform uiToFollow;

	private float timeSinceFadeOut;

	private Vector2 currentDirection;

	private float currentSpeed;

	private float timeSinceMove;

	private bool changedColor;

	private Color desiredColor;

	/// <summary>
	/// Reports the impact effect name as the one effect this object references.
	/// </summary>
	public List<string> FxReferences
	{
		get
		{
			return new List<string> { fxOnImpact };
		}
	}

	public void OnInstantiate()
	{
		init = false;
		// playerId goes back to -1 on each reuse, so it must be set again for every flight.
		playerId = -1;
		uiToFollow = null;
		fadeOut = false;
		timeSinceFadeOut = 0f;
		currentDirection = Vector2.up;
		currentSpeed = 0f;
		timeSinceMove = 0f;
		changedColor = false;
	}

	public void OnRelease()
	{
		// Behaviours switched on at impact are switched off here, so a reused instance starts
		// without them.
		for (int i = 0; i < toEnableOnImpact.Length; i++)
		{
			toEnableOnImpact[i].enabled = false;
		}
	}

	private void Update()
	{
		if (PauseManager.IsPaused)
		{
			return;
		}
		if (!init)
		{
			Init();
		}
		if (!init)
		{
			return;
		}
		// This check comes before the fade-out branch, so losing the target during the fade also
		// releases the object immediately.
		if (!uiToFollow || !uiToFollow.gameObject.activeInHierarchy)
		{
			InstantFadeOut();
		}
		else if (fadeOut)
		{
			UpdateFadeOut();
		}
		else
		{
			// Arrival is tested before moving, so the frame that starts the fade still takes one
			// more movement step.
			if (Vector2.Distance(uiToFollow.position, base.transform.position) < minDistToImpact)
			{
				StartFadeOut();
			}
			UpdateMove();
		}
	}

	private void UpdateMove()
	{
		float time = timeSinceMove / normalTime;
		Vector2 toTarget = uiToFollow.position - base.transform.position;
		currentDirection = Vector2.Lerp(currentDirection, toTarget.normalized, Time.deltaTime * rotationSpeed * rotationSpeedDependingOnTime.Evaluate(time));
		currentSpeed = speedDependingOnTime.Evaluate(time) * speed;
		base.transform.position = Vector2.MoveTowards(base.transform.position, (Vector2)base.transform.position + currentDirection * currentSpeed * Time.deltaTime, toTarget.magnitude);
		timeSinceMove += Time.deltaTime;
	}

	private void InstantFadeOut()
	{
		fadeOut = true;
		for (int i = 0; i < toEnableDisable.Length; i++)
		{
			if (toEnableDisable[i])
			{
				ParticleSystem.EmissionModule emission = toEnableDisable[i].emission;
				emission.enabled = false;
			}
		}
		for (int j = 0; j < toEnableOnImpact.Length; j++)
		{
			toEnableOnImpact[j].enabled = true;
		}
		PrefabPool.Release(base.gameObject);
	}

	private void UpdateFadeOut()
	{
		timeSinceFadeOut += Time.deltaTime;
		if (timeSinceFadeOut > timeAfterImpactToDestroy)
		{
			PrefabPool.Release(base.gameObject);
		}
	}

	private void StartFadeOut()
	{
		fadeOut = true;
		// The effect appears at the UI-side transform, not at the world transform the object flew
		// toward.
		GameObject impactFx = FxSpawner.SpawnFx(fxOnImpact, GetDesiredTransformUI().position, default(Quaternion));
		if (impactFx && changeColor)
		{
			// Only the child tagged ColorChange is tinted; the rest of the effect keeps its own
			// colors.
			Transform colorChangeChild = Magic.Helpers.MagicGameObject.FindChildWithTagRecursive(impactFx.transform, "ColorChange");
			if (colorChangeChild)
			{
				Magic.Visual.IColorHelper.ApplyColorToGameObject(desiredColor, colorChangeChild.gameObject, true);
			}
		}
		if (impactFx)
		{
			// Hands this flying object, not the spawned effect, to PlayerUI, and only when an
			// effect was spawned.
			PlayerUI.GetPlayerUI().AddMoveToUIFX(gameObject);
		}
		for (int i = 0; i < toEnableDisable.Length; i++)
		{
			if (toEnableDisable[i])
			{
				ParticleSystem.EmissionModule emission = toEnableDisable[i].emission;
				emission.enabled = false;
			}
		}
		for (int j = 0; j < toEnableOnImpact.Length; j++)
		{
			toEnableOnImpact[j].enabled = true;
		}
	}

	private Transform GetDesiredTransformWorld()
	{
		switch (type)
		{
		case FollowType.PlayerPortrait:
			return PlayerUI.GetPlayerUI().GetPlayerPortraitWorldPos(playerId);
		case FollowType.CheckPointGauge:
			return PlayerUI.GetPlayerUI().GetCheckPointGaugeWorldPos();
		default:
			return null;
		}
	}

	private Transform GetDesiredTransformUI()
	{
		switch (type)
		{
		case FollowType.PlayerPortrait:
			return PlayerUI.GetPlayerUI().GetPlayerPortraitUIPos(playerId);
		case FollowType.CheckPointGauge:
			return PlayerUI.GetPlayerUI().GetCheckPointGaugeUIPos();
		default:
			return null;
		}
	}

	private void Init()
	{
		// A PlayerPortrait flight needs a playerId inside playerUIData, and any other type starts
		// at once. For example, with four entries, a playerId of -1 or 4 keeps it waiting.
		if (type != FollowType.PlayerPortrait || (playerId != -1 && playerId < PlayerUI.GetPlayerUI().playerUIData.Length))
		{
			init = true;
			// The target is resolved once here and is not looked up again during the flight.
			uiToFollow = GetDesiredTransformWorld();
			for (int i = 0; i < toEnableDisable.Length; i++)
			{
				if (toEnableDisable[i])
				{
					ParticleSystem.EmissionModule emission = toEnableDisable[i].emission;
					emission.enabled = true;
				}
			}
			if (!changedColor && toChangeColor && changeColor)
			{
				desiredColor = neutralColor;
				Magic.Visual.IColorHelper.ApplyColorToGameObject(neutralColor, toChangeColor, true);
			}
			// Gauge info is made visible only for a checkpoint-gauge flight that also has a valid
			// playerId.
			if (type == FollowType.CheckPointGauge && playerId != -1 && playerId < PlayerUI.GetPlayerUI().playerUIData.Length)
			{
				PlayerUI.GetPlayerUI().SetCheckpointInfoVisibility(true, false);
			}
		}
	}

	public void ChangeColor(Color color)
	{
		if (changeColor)
		{
			changedColor = true;
			desiredColor = color;
			if (toChangeColor)
			{
				Magic.Visual.IColorHelper.ApplyColorToGameObject(color, toChangeColor, true);
			}
		}
	}
}
