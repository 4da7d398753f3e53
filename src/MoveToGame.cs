/*
 * Pooled effect that flies from its spawn point toward a world target given by SetTarget, then
 * plays an impact effect and returns itself to the pool. Until a non-zero target is set, Update
 * only retries Init. After that it steers each frame until it is within minDistToImpact. It then
 * stops its particle emission and releases itself once timeAfterImpactToDestroy seconds have
 * passed. ChangeColor can run before Init; Init then keeps that color instead of neutralColor, and
 * the impact effect is tinted with the same color.
 */
using UnityEngine;

public class MoveToGame : MonoBehaviour, PrefabPool.IPooled
{
	[Header("Move")]
	public float speed = 5f;

	public float rotationSpeed = 5f;

	public float minDistToImpact = 1f;

	public float normalTime = 2.5f;

	public AnimationCurve rotationSpeedDependingOnTime;

	public AnimationCurve speedDependingOnTime;

	public Color neutralColor = Color.white;

	public GameObject toChangeColor;

	[Header("Impact")]
	public ParticleSystem[] toEnableDisable;

	[Magic.Helpers.FxName]
	public string fxOnImpact;

	public float timeAfterImpactToDestroy;

	private bool fadeOut;

	private bool init;

	private Vector3 target;

	private float timeSinceFadeOut;

	private Vector2 currentDirection;

	private float currentSpeed;

	private float timeSinceMove;

	private bool changedColor;

	private Color desiredColor;

	public void OnInstantiate()
	{
		// Resets all flight state on every reuse from the pool, so SetTarget and any ChangeColor
		// must be called again for each flight.
		init = false;
		target = Vector3.zero;
		fadeOut = false;
		timeSinceFadeOut = 0f;
		currentDirection = Vector2.up;
		currentSpeed = 0f;
		timeSinceMove = 0f;
		changedColor = false;
	}

	public void OnRelease()
	{
	}

	private void Update()
	{
		if (!init)
		{
			Init();
		}
		if (init)
		{
			if (fadeOut)
			{
				UpdateFadeOut();
			}
			else
			{
				UpdateMove();
				// The distance is measured in 2D, so any z difference is ignored.
				if (Vector2.Distance(target, base.transform.position) < minDistToImpact)
				{
					StartFadeOut();
				}
			}
		}
	}

	private void UpdateMove()
	{
		// Progress along both curves: with normalTime 2.5 and 1.25 s elapsed, time is 0.5; past
		// normalTime the curves are sampled beyond 1.
		float time = timeSinceMove / normalTime;
		Vector2 toTarget = target - base.transform.position;
		// The direction eases toward the target instead of snapping, so the path curves. It is not
		// renormalized, so its length can drop below 1 during a turn and shorten the step.
		currentDirection = Vector2.Lerp(currentDirection, toTarget.normalized, Time.deltaTime * rotationSpeed * rotationSpeedDependingOnTime.Evaluate(time));
		currentSpeed = speedDependingOnTime.Evaluate(time) * speed;
		// MoveTowards caps the step at the current distance to the target, so one long frame
		// cannot carry it farther than that.
		base.transform.position = Vector2.MoveTowards(base.transform.position, (Vector2)base.transform.position + currentDirection * currentSpeed * Time.deltaTime, toTarget.magnitude);
		timeSinceMove += Time.deltaTime;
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
		// The impact effect spawns at the target, not at the object's current position.
		GameObject impactFx = FxSpawner.SpawnFx(fxOnImpact, target, default(Quaternion));
		if (impactFx)
		{
			Magic.Visual.IColorHelper.ApplyColorToGameObject(desiredColor, impactFx, true);
		}
		for (int i = 0; i < toEnableDisable.Length; i++)
		{
			if (toEnableDisable[i])
			{
				ParticleSystem.EmissionModule emission = toEnableDisable[i].emission;
				emission.enabled = false;
			}
		}
	}

	public void SetTarget(Vector3 target)
	{
		this.target = target;
	}

	private void Init()
	{
		// A target exactly at the origin counts as unset, so Init keeps waiting.
		if (!(Vector3.zero == target))
		{
			init = true;
			for (int i = 0; i < toEnableDisable.Length; i++)
			{
				if (toEnableDisable[i])
				{
					ParticleSystem.EmissionModule emission = toEnableDisable[i].emission;
					emission.enabled = true;
				}
			}
			if (!changedColor && toChangeColor)
			{
				desiredColor = neutralColor;
				Magic.Visual.IColorHelper.ApplyColorToGameObject(neutralColor, toChangeColor, true);
			}
		}
	}

	public void ChangeColor(Color color)
	{
		changedColor = true;
		desiredColor = color;
		if (toChangeColor)
		{
			Magic.Visual.IColorHelper.ApplyColorToGameObject(color, toChangeColor, true);
		}
	}
}
