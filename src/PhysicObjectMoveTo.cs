/*
 * Steers a Rigidbody2D with forces toward a queue of objectives, handled first in, first out
 * inside FixedUpdate. Each objective is a followed Transform plus an offset, or an absolute point
 * when it has no target. Reaching it or losing its target runs the matching callback, removes it,
 * and starts a pause of waitBeforeNextTarget before the next one is picked. OnEnable clears the
 * whole queue.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody2D))]
public class PhysicObjectMoveTo : MonoBehaviour 
{
	Rigidbody2D myRigid;
	public float speed 						= 30f;
	public float reachTargetDist 			= 3f;
	public bool blockVelocityIfNoObjective 	= true;

	List<Objective> objectives = new List<Objective> ();
	Objective currentObj;
	float nextChooseTargetIn = 0f;
	bool hasTargetReference = false;
	/// <summary>
	/// Squared distance to the target when the objective was picked; it is the reference for the
	/// distance-based progress below.
	/// </summary>
	float currentMaxDist = 0f;
	float timeSinceThisTarget = 0f;

	[System.Serializable]
	public class Objective
	{
		public Transform target;
		public Vector2 offset;
		public Vector2 targetAbsolute;
		public System.Action toPerformOnReach;
		public System.Action toPerformOnTargetLost;
		public float waitBeforeNextTarget 					= 0f;
		public AnimationCurve speedCurve;
		public float speedRatio 								= 1f;
		public float time 										= -1f;
	}

	void OnEnable()
	{
		if(!myRigid)
		{
			myRigid = GetComponent<Rigidbody2D> ();
		}

		hasTargetReference = false;

		nextChooseTargetIn = 0f;
		currentObj = null;
		objectives.Clear ();
	}

	void OnDisable()
	{
		if(myRigid)
		{
			myRigid.velocity = Vector2.zero;
		}
	}

	void FixedUpdate()
	{
		if(!myRigid)
		{
			return;
		}

		if(currentObj == null)
		{
			// While waiting between objectives, the velocity is zeroed on every physics step if
			// blockVelocityIfNoObjective is set.
			if(nextChooseTargetIn > 0f)
			{
				if(blockVelocityIfNoObjective)
				{
					myRigid.velocity = Vector2.zero;
				}
					
				nextChooseTargetIn -= Time.fixedDeltaTime;
			}
			else
			{
				if(objectives.Count > 0)
				{
					currentObj = objectives[0];
					// Whether the objective follows a Transform is decided once, at pick time; an
					// objective whose target is null then uses targetAbsolute for its whole life.
					hasTargetReference = currentObj != null && currentObj.target != null;

					Vector2 targetPos = hasTargetReference ? (Vector2)currentObj.target.position + currentObj.offset : currentObj.targetAbsolute;

					Vector2 dirToTarget = targetPos - (Vector2)this.transform.position;

					currentMaxDist = dirToTarget.sqrMagnitude;
					timeSinceThisTarget = 0f;
				}
			}
		}
		else
		{
			if(hasTargetReference)
			{
				// A destroyed target compares equal to null in Unity, so a destroyed target and an
				// inactive one both count as lost.
				if((currentObj.target == null) || (currentObj.target.gameObject.activeInHierarchy == false))
				{
					if(currentObj.toPerformOnTargetLost != null)
					{
						currentObj.toPerformOnTargetLost();
					}

					EndOfCurrentObj();
					return;
				}
			}

			timeSinceThisTarget += Time.fixedDeltaTime;

			Vector2 targetPos = hasTargetReference ? (Vector2)currentObj.target.position + currentObj.offset : currentObj.targetAbsolute;

			Vector2 dirToTarget = targetPos - myRigid.position;

			// Squared distances avoid a square root; with reachTargetDist 3, anything under 9
			// squared units counts as reached.
			if(dirToTarget.sqrMagnitude < reachTargetDist * reachTargetDist)
			{
				if(blockVelocityIfNoObjective)
				{
					myRigid.velocity = Vector2.zero;
				}
					
				if(currentObj.toPerformOnReach != null)
				{
					currentObj.toPerformOnReach();
				}
				EndOfCurrentObj();
			}
			else
			{
				float ratioSpeed = 0f;
				// With a positive time, progress is the elapsed time over that time, clamped to
				// 0–1. Otherwise it is 1 − current squared distance / starting squared distance,
				// so half the starting distance gives 1 − 0.25 = 0.75; it goes negative when the
				// object is farther away than at the start.
				if(currentObj.time > 0f)
				{
					ratioSpeed = Mathf.Clamp01(timeSinceThisTarget / currentObj.time);
				}
				else
				{
					ratioSpeed = 1f - (dirToTarget.sqrMagnitude / currentMaxDist);
				}

				// A missing or keyless speed curve leaves the force unscaled.
				float finalSpeedCurveRatio = currentObj.speedCurve != null && currentObj.speedCurve.length > 0 ? currentObj.speedCurve.Evaluate(ratioSpeed) : 1f;
				// A force is added on every step instead of setting the velocity, so the actual
				// speed builds up according to the body's mass and drag.
				Vector2 AddedForce = dirToTarget.normalized * speed * currentObj.speedRatio * finalSpeedCurveRatio;
				myRigid.AddForce(AddedForce);
			}
		}
	}

	void EndOfCurrentObj()
	{
		// The pause takes effect on the next FixedUpdate. List.Remove drops only the first
		// matching entry.
		nextChooseTargetIn = currentObj.waitBeforeNextTarget;

		objectives.Remove(currentObj);

		currentObj = null;
		hasTargetReference = false;
	}

	public void AddObjective(Objective obj)
	{
		objectives.Add(obj);
	}

	/// <summary>
	/// The objective in progress is not cleared here, so it keeps running until it ends; its Remove
	/// then finds nothing to remove.
	/// </summary>
	public void ClearAllObjectives()
	{
		objectives.Clear();
	}
}
