/*
 * Aims a laser from each start point of an AdaptLaser and moves its target to the first raycast
 * hit or to the maximum distance. Update picks one of five behaviours: sweeping by an angle curve,
 * sweeping only while a player is near, turning toward the nearest player, holding a set angle, or
 * following this transform's rotation. Each behaviour enables the laser on its first call through
 * EffectiveEnableLaser, which sets startedLaser, and moves it on later calls. Losing the player
 * for over a second calls ResetLaser, which schedules EffectiveResetLaser one second later unless
 * a re-enable cancels it.
 */
using DarkTonic.MasterAudio;
using Magic.Helpers;
using VelveTec;
using System.Collections.Generic;
using UnityEngine;

public class ThrowLaser : MonoBehaviour
{
	[Header("General")]
	public LaserBehavior laserBehavior;
	public GameObject toEnable;
	public AdaptLaser adaptLaser;
	public LayerMask raycastMask;
	public bool checkOneWay;

	/// <summary>
	/// Named as strings in the ShowOnCondition attributes below.
	/// </summary>
	public bool checkPlayerNear
	{
		get
		{
			return this.laserBehavior == LaserBehavior.loopWhenPlayerNear || this.laserBehavior == LaserBehavior.followPlayer;
		}
	}

	public bool isLooping
	{
		get
		{
			return this.laserBehavior == LaserBehavior.loopWhenPlayerNear || this.laserBehavior == LaserBehavior.loop || this.laserBehavior == LaserBehavior.AngleSet || this.laserBehavior == LaserBehavior.FollowTransformRot;
		}
	}

	[Header("Laser Values")]
	public float maxLaserDistance = 200f;
	[ShowOnCondition("isLooping", false)]
	public float duration = 3.5f;
	[Header("Loop")]
	[ShowOnCondition("isLooping", false)]
	public AnimationCurve angleDuringTime;
	/// <summary>
	/// Laser direction in degrees, turned into a vector by MagicGeometry.Vector2FromAngle in
	/// MoveLaser.
	/// </summary>
	public float currentAngle { get; set; }

	[ShowOnCondition("laserBehavior", typeof(LaserBehavior), LaserBehavior.FollowTransformRot, false)]
	public float angleOffsetFromTransform = 90f;

	[ShowOnCondition("isLooping", false)]
	[Header("Anims")]
	public Animation toPlayAnim;
	public string animOnEnable;
	public string animOnDisable;

	[Header("Sounds")]
	public string startLaserSound = "GPE_Laser_Lp_Start";
	public string stopLaserSound = "GPE_Laser_Lp_Stop";
	public GameObject soundReceiver;

	/// <summary>
	/// Set by EffectiveEnableLaser and cleared by ResetLaser or OnDisable; the behaviours use it to
	/// choose between enabling and moving.
	/// </summary>
	private bool startedLaser;
	private float startedLaserSince;
	/// <summary>
	/// Grows while no player is in range; once past MIN_TIME_NO_TARGET_TO_RESET it triggers
	/// ResetLaser and restarts at zero.
	/// </summary>
	private float timeSinceNoTarget;
	private const float MIN_TIME_NO_TARGET_TO_RESET = 1f;

	[Space]
	[Header("Specific")]
	[ShowOnCondition("checkPlayerNear", false)]
	public float maxPlayerDistance = 50f;


	[ShowOnCondition("laserBehavior", typeof(LaserBehavior), LaserBehavior.followPlayer, false)]
	public float laserSpeed = 2f;
	[ShowOnCondition("laserBehavior", typeof(LaserBehavior), LaserBehavior.followPlayer, false)]
	public float startAngle = -1f;
	[ShowOnCondition("laserBehavior", typeof(LaserBehavior), LaserBehavior.followPlayer, false)]
	public float maxAngle = 270f;
	[ShowOnCondition("laserBehavior", typeof(LaserBehavior), LaserBehavior.followPlayer, false)]
	public float minAngle = 90f;
	[ShowOnCondition("laserBehavior", typeof(LaserBehavior), LaserBehavior.followPlayer, false)]
	public float speedInertia = -1;
	private float lastSpeed;

	public enum LaserBehavior
	{
		loop,
		loopWhenPlayerNear,
		followPlayer,
		AngleSet,
		FollowTransformRot
	}

	/// <summary>
	/// Buffer for one-way raycasts, so only the first three hits are considered.
	/// </summary>
	RaycastHit2D[] allHits = new RaycastHit2D[3];

	private void Update()
	{
		if (PauseManager.IsPaused) return;
		switch (this.laserBehavior)
		{
			case LaserBehavior.AngleSet:
				AngleSetBehavior();
				break;
			case LaserBehavior.loop:
				LoopBehavior();
				break;
			case LaserBehavior.loopWhenPlayerNear:
				LoopWhenPlayerNear();
				break;
			case LaserBehavior.followPlayer:
				FollowPlayer();
				break;
			case LaserBehavior.FollowTransformRot:
				// A transform rotated 0° with the default offset of 90 aims at 90°.
				currentAngle = transform.rotation.eulerAngles.z + angleOffsetFromTransform;
				AngleSetBehavior();
				break;
		}
	}

	private void OnDisable()
	{
		// Cleared first so a later enable starts fresh; the reset then runs at once rather than
		// after the Invoke delay.
		this.startedLaser = false;
		EffectiveResetLaser();
	}

	private void FollowPlayer()
	{
		List<Custom2DController> playerList = PlayerNetSpawner.SpawnedPlayers;
		if (playerList != null && playerList.Count > 0)
		{
			Custom2DController closestPlayer = TordeLinGeometry.GetClosestController(playerList, transform.position);
			// Squared distances avoid a square root; the default range of 50 compares against
			// 2500.
			if ((closestPlayer.transform.position - transform.position).sqrMagnitude < this.maxPlayerDistance * this.maxPlayerDistance)
			{
				this.timeSinceNoTarget = 0f;
				EffectiveFollowPlayer(closestPlayer.transform.position);
			}
			else
			{
				this.timeSinceNoTarget += Time.deltaTime;
				if (this.timeSinceNoTarget > MIN_TIME_NO_TARGET_TO_RESET)
				{
					ResetLaser();
					this.timeSinceNoTarget = 0f;
				}
			}
		}
		else
		{
			this.timeSinceNoTarget += Time.deltaTime;
			if (this.timeSinceNoTarget > MIN_TIME_NO_TARGET_TO_RESET)
			{
				ResetLaser();
				this.timeSinceNoTarget = 0f;
			}
		}
	}

	private void EffectiveFollowPlayer(Vector2 target)
	{
		if (this.startedLaser)
		{
			if (!this.toEnable.activeSelf)
			{
				this.toEnable.SetActive(true);
			}
			// The aim is clamped to minAngle..maxAngle, 90..270 by default, so an angle of 30
			// becomes 90.
			float targetedAngle = Mathf.Clamp(MagicGeometry.AngleFromVector2(target - (Vector2)transform.position, true), this.minAngle, this.maxAngle);
			if (this.speedInertia <= 0f)
			{
				// Turns at most deltaTime × laserSpeed degrees per frame: 0.02 s × 2 = 0.04°.
				this.currentAngle = Quaternion.RotateTowards(Quaternion.Euler(0f, 0f, this.currentAngle), Quaternion.Euler(0f, 0f, targetedAngle), Time.deltaTime * this.laserSpeed).eulerAngles.z;
			}
			else
			{
				// Rotating one degree toward the target and subtracting gives the sign of the
				// turn. The step then eases through Lerp by deltaTime × speedInertia, so changes
				// of direction build up over several frames.
				float targetSpeed = Time.deltaTime * this.laserSpeed * Mathf.Sign(Quaternion.RotateTowards(Quaternion.Euler(0f, 0f, this.currentAngle), Quaternion.Euler(0f, 0f, targetedAngle), 1f).eulerAngles.z - this.currentAngle);
				lastSpeed = Mathf.Lerp(lastSpeed, targetSpeed, Time.deltaTime * this.speedInertia);
				this.currentAngle += lastSpeed;
			}
			MoveLaser();
		}
		else
		{
			// The first call only enables the laser and sets the start angle; MoveLaser waits for
			// the next frame. When startAngle is 0 or below, as with the default −1, the laser
			// aims straight at the player instead.
			EffectiveEnableLaser();
			lastSpeed = 0f;
			if (this.startAngle > 0f)
			{
				this.currentAngle = this.startAngle;
			}
			else
			{
				this.currentAngle = Mathf.Clamp(MagicGeometry.AngleFromVector2(target - (Vector2)transform.position, true), this.minAngle, this.maxAngle);
			}
		}
	}

	private void LoopWhenPlayerNear()
	{
		List<Custom2DController> playerList = PlayerNetSpawner.SpawnedPlayers;
		if (playerList != null && playerList.Count > 0)
		{
			Custom2DController closestPlayer = TordeLinGeometry.GetClosestController(playerList, transform.position);
			if ((closestPlayer.transform.position - transform.position).sqrMagnitude < this.maxPlayerDistance * this.maxPlayerDistance)
			{
				this.timeSinceNoTarget = 0f;
				LoopBehavior();
			}
			else
			{
				this.timeSinceNoTarget += Time.deltaTime;
				if (this.timeSinceNoTarget > MIN_TIME_NO_TARGET_TO_RESET)
				{
					ResetLaser();
					this.timeSinceNoTarget = 0f;
				}
			}
		}
		else
		{
			this.timeSinceNoTarget += Time.deltaTime;
			if (this.timeSinceNoTarget > MIN_TIME_NO_TARGET_TO_RESET)
			{
				ResetLaser();
				this.timeSinceNoTarget = 0f;
			}
		}
	}

	private void ResetLaser()
	{
		if (this.startedLaser)
		{
			this.startedLaser = false;
			// Delayed hide: EffectiveEnableLaser cancels this Invoke if a target returns within
			// the second.
			Invoke("EffectiveResetLaser", MIN_TIME_NO_TARGET_TO_RESET);
		}
	}

	private void EffectiveResetLaser()
	{
		this.currentAngle = 0f;
		this.startedLaserSince = 0f;
		// The stop sound goes to soundReceiver when it is set, otherwise to this object.
		MasterAudio.FireCustomEvent(this.stopLaserSound, (this.soundReceiver != null) ? this.soundReceiver : base.gameObject, "Event from ThrowLaser ", null);
		// With an animation, only the disable clip plays; otherwise the beam is collapsed onto
		// this object and toEnable is deactivated.
		if (this.toPlayAnim)
		{
			this.toPlayAnim.Play(this.animOnDisable);
		}
		else
		{
			this.adaptLaser.target.position = base.transform.position;
			this.adaptLaser.UpdateLaser();
			this.toEnable.SetActive(false);
		}
	}

	private void EffectiveEnableLaser()
	{
		CancelInvoke("EffectiveResetLaser");
		MasterAudio.FireCustomEvent(this.startLaserSound, (this.soundReceiver != null) ? this.soundReceiver : base.gameObject, "Event from ThrowLaser", null);
		this.startedLaser = true;
		this.toEnable.SetActive(true);
		if (this.toPlayAnim)
		{
			this.toPlayAnim.Play(this.animOnEnable);
		}
	}

	private void LoopBehavior()
	{
		if (this.startedLaser)
		{
			if (!this.toEnable.activeSelf)
			{
				this.toEnable.SetActive(true);
			}
			// Time wraps modulo duration: 4.0 s with a duration of 3.5 gives 0.5, percent 0.143,
			// and the curve value times 360 is the angle.
			this.startedLaserSince = (this.startedLaserSince + Time.deltaTime) % this.duration;
			float percent = this.startedLaserSince / this.duration;
			this.currentAngle = this.angleDuringTime.Evaluate(percent) * 360f;
			MoveLaser();
			return;
		}
		EffectiveEnableLaser();
		// Starts at the curve's value for 0; a curve value of 0.25 gives 90°.
		this.currentAngle = this.angleDuringTime.Evaluate(0f) * 360f;
	}

	private void AngleSetBehavior()
	{
		if (this.startedLaser)
		{
			if (!this.toEnable.activeSelf)
			{
				this.toEnable.SetActive(true);
			}
			MoveLaser();
			return;
		}
		EffectiveEnableLaser();
		// AngleSet keeps this initial angle unless currentAngle is set through its public setter;
		// FollowTransformRot overwrites it every frame before this runs.
		this.currentAngle = this.angleDuringTime.Evaluate(0f) * 360f;
	}

	public void MoveLaser()
	{
		foreach (Transform startTransform in this.adaptLaser.startTransform)
		{
			if (!startTransform)
				continue;
			Vector2 direction = MagicGeometry.Vector2FromAngle(this.currentAngle);
			if (this.checkOneWay)
			{
				// One-way check over up to three hits. A hit counts unless its collider is used by
				// an effector and the beam points along that collider's up direction, so beams
				// pass up through such platforms but stop on them from above.
				int hits = Physics2D.RaycastNonAlloc(startTransform.position, direction, this.allHits, this.maxLaserDistance, this.raycastMask);
				int correctHit = -1;
				for (int i = 0; i < hits; i++)
				{
					if (this.allHits[i])
					{
						if (!this.allHits[i].collider.usedByEffector || Vector2.Dot(direction, this.allHits[i].transform.up) < 0f)
						{
							correctHit = i;
							break;
						}
					}
				}
				if (correctHit != -1)
				{
					this.adaptLaser.target.position = this.allHits[correctHit].point;
				}
				else
				{
					// With no acceptable hit, the target goes maxLaserDistance along the angle.
					this.adaptLaser.target.position = ((Vector2)startTransform.position + MagicGeometry.Vector2FromAngle(this.currentAngle).normalized * this.maxLaserDistance);
				}
			}
			else
			{
				RaycastHit2D hit = Physics2D.Raycast(startTransform.position, direction, this.maxLaserDistance, this.raycastMask);
				if (hit)
				{
					this.adaptLaser.target.position = hit.point;
				}
				else
				{
					this.adaptLaser.target.position = ((Vector2)startTransform.position + MagicGeometry.Vector2FromAngle(this.currentAngle).normalized * this.maxLaserDistance);
				}
			}
			// The single target is rewritten for each start transform, and UpdateLaser runs after
			// each one.
			this.adaptLaser.UpdateLaser();
			
		}
	}
}
