/*
 * Keeps a laser going while the player holds an action button. Enabling plays the animation,
 * enables ThrowLaser and resets the timer. Each unpaused frame follows angleFollow and aims
 * ThrowLaser. The pooled object is released on death, deactivation, button release, or after
 * maxDuration seconds. player and angleFollow must be set before the first Update.
 */
using Rewired;
using UnityEngine;

public class LaserWithInput : MonoBehaviour
{
	public Transform angleFollow { get; set; }

	public Custom2DController player { get; set; }

	[Header("Links")]
	public GameObject toRelease;

	public ThrowLaser throwLaser;

	public Animation anim;

	[ActionIdProperty(typeof(RewiredActions))]
	public int actionNeeded;

	private float currentDuration;

	[Header("Value")]
	public float rotOffset = -90f;

	public float maxDuration = 2f;

	public string animToPlay = "LaserShifuAtk";

	private void OnEnable()
	{
		anim.Play(animToPlay);
		throwLaser.enabled = true;
		currentDuration = 0f;
	}

	private void OnDisable()
	{
		throwLaser.enabled = false;
	}

	private void Update()
	{
		if (PauseManager.IsTimePaused)
		{
			return;
		}
		if (player.IsDead || !player.gameObject.gameObject.activeInHierarchy || !player.PlayerInput.GetButton(actionNeeded))
		{
			PrefabPool.Release(toRelease, false);
			return;
		}
		toRelease.transform.position = angleFollow.transform.position;
		// The follow rotation is offset into ThrowLaser's angle: with the default -90, a z of 90
		// gives 0.
		throwLaser.currentAngle = angleFollow.rotation.eulerAngles.z + rotOffset;
		currentDuration += Time.deltaTime;
		if (currentDuration > maxDuration)
		{
			PrefabPool.Release(toRelease, false);
		}
	}
}
