/*
 * Drives the camera target along a rail given by the points of an EdgeCollider2D. A point starts
 * at the camera's current target and moves along world x or y at the given speed. Each update
 * projects its previous position onto every rail segment, picks one projection and makes it the
 * camera target, plus offset. Awake builds world-space points and per-segment angles, while
 * OnEnter and OnExit set PlayerCamera flags and movement multipliers. StopRail, hooked to the
 * before-scene-loading message, ends the ride early, and otherwise the action finishes once the
 * point passes the last rail point.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Magic;
using Magic.Helpers;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Camera")]
    [Tooltip("Set the camera to follow a rail automatically, at given speed.")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class AutoFollowCam : ComponentAction<EdgeCollider2D>
	{
		public enum FollowType { projectX, projectY }

		[RequiredField]
		public FsmOwnerDefault railObject;

		public FollowType followType;
		public FsmFloat speed = 5;
		public Vector2 offset;
		public FsmBool activateDeathIfOffCam;

		private EdgeCollider2D edgeCollider;
		private Vector2[] pathPoints;
		private float[] allAngles;
		private float lastAngle;
		private bool firstTime;
		/// <summary>
		/// These are the durations passed to PlayerCamera.ChangeAllMovementMultiplier on entering
		/// the rail and on leaving it.
		/// </summary>
		private float toRailTimeTransition = 3.5f;
		private float toNormalTimeTransition = 3.5f;
		/// <summary>
		/// Set by StopRail so that OnExit skips its multiplier call, and cleared again in OnExit.
		/// </summary>
		private bool stoppedRail;

		private List<Vector2> allSegmentPoints = new List<Vector2>();
		private List<int> insideSegmentIndex = new List<int>();

		private Vector2 currentTarget;

		private List<Vector2> testPoints = new List<Vector2>();
		private float[] allRatio;

		public override void Awake()
		{
			GameObject railGO = Fsm.GetOwnerDefaultTarget(railObject);
			if (!UpdateCache(railGO))
			{
				Finish();
				return;
			}

			edgeCollider = railGO.GetComponent<EdgeCollider2D>();
			// Only the rail object's position is added to the local collider points, so its
			// rotation and scale are not applied.
			pathPoints = edgeCollider.points.Select(pt => pt + (Vector2)railGO.transform.position).ToArray();
			// There is one angle per segment, so a rail of 3 points gives 2 segments, with indices
			// 0 and 1.
			allAngles = new float[pathPoints.Length-1];
			allRatio = new float[pathPoints.Length-1];
			for(int i = 0; i < pathPoints.Length-1; i++)
			{
				allAngles[i] = MagicGeometry.AngleFromVector2(pathPoints[i+1] - pathPoints[i], true);
			}
		}

		public override void OnEnter()
		{
			// The listener is removed again in OnExit, so it exists only while this state is
			// active.
			EventManager.AddListener(CustomMessage.BeforeSceneLoading, StopRail);
			lastAngle = 0;
			firstTime = true;

			currentTarget = (Vector2)PlayerCamera.singleton.GetCamTarget();
			if (activateDeathIfOffCam.Value)
			{
				PlayerCamera.singleton.PlayerOffCamAreKilled = true;
			}
			PlayerCamera.ChangeAllMovementMultiplier(0.1f, 1, toRailTimeTransition, PlayerCamera.AllMov.both, true);


		}

		public void StopRail(object param = null)
		{
			stoppedRail = true;
			// Hands target selection back to the camera's own update.
			PlayerCamera.singleton.GetCamTargetInUpdate = true;
			if (activateDeathIfOffCam.Value)
			{
				PlayerCamera.singleton.PlayerOffCamAreKilled = false;
			}
			Finish();
		}

		public override void OnExit()
		{
			if (!stoppedRail)
			{
				PlayerCamera.ChangeAllMovementMultiplier(0.1f, 1, toNormalTimeTransition, PlayerCamera.AllMov.both, true);
			}
			PlayerCamera.singleton.GetCamTargetInUpdate = true;
			if (activateDeathIfOffCam.Value)
			{
				PlayerCamera.singleton.PlayerOffCamAreKilled = false;
			}
			stoppedRail = false;
			EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, StopRail);
		}

		public override void OnUpdate()
		{
			if (pathPoints == null || pathPoints.Length <= 1 || Finished)
			{
				return;
			}
			// Cleared every frame so that the camera keeps the target set below instead of picking
			// its own.
			PlayerCamera.singleton.GetCamTargetInUpdate = false;
			// The projection uses the position from before this frame's step, so the camera trails
			// the moving point by one step.
			Vector2 prevTarget = currentTarget;
			if (followType == FollowType.projectX)
			{
				currentTarget += Vector2.right * speed.Value * Time.deltaTime;
			}
			if (followType == FollowType.projectY)
			{
				currentTarget += Vector2.up * speed.Value * Time.deltaTime;
			}

			allSegmentPoints.Clear();
			insideSegmentIndex.Clear();
			for (int i = 0; i < allRatio.Length; i++)
			{
				allRatio[i] = 0;
			}

			for (int i = 0; i < pathPoints.Length-1; i++)
			{
				if (followType == FollowType.projectX)
				{
					allSegmentPoints.Add(MagicGeometry.GetXProjectedOnSegment(pathPoints[i], pathPoints[i+1], prevTarget));
					// insideSegmentIndex collects the segments whose x range holds the point, and
					// the y branch does the same along y.
					if (MagicGeometry.PointXInsideSegment(pathPoints[i], pathPoints[i + 1], prevTarget))
					{
						insideSegmentIndex.Add(i);
					}
				}
				else if (followType == FollowType.projectY)
				{
					allSegmentPoints.Add(MagicGeometry.GetYProjectedOnSegment(pathPoints[i], pathPoints[i + 1], prevTarget));
					if (MagicGeometry.PointYInsideSegment(pathPoints[i], pathPoints[i + 1], prevTarget))
					{
						insideSegmentIndex.Add(i);
					}
				}
				if (firstTime)
				{
					allRatio[i] = 1;
				}
				else
				{
					allRatio[i] = Mathf.Abs(Mathf.DeltaAngle(lastAngle, allAngles[i]))/180;
					allRatio[i] *= 0;
				}
			}

			int indexOfChosenPoint = 0;
			// If no segment spans the point, the closest projection over all segments wins.
			// Otherwise only the spanning segments compete, and the winner is mapped back to its
			// index in allSegmentPoints.
			if (insideSegmentIndex.Count <= 0)
			{
				indexOfChosenPoint = MagicGeometry.GetIndexOfClosestPoint2D(prevTarget, allSegmentPoints, allRatio);
			}
			else
			{
				testPoints.Clear();
				for (int i = 0; i < insideSegmentIndex.Count; i++)
				{
					testPoints.Add(allSegmentPoints[insideSegmentIndex[i]]);
				}

				indexOfChosenPoint = allSegmentPoints.IndexOfCustom(
					testPoints[MagicGeometry.GetIndexOfClosestPoint2D(prevTarget, testPoints, allRatio)]);
			}

			Vector3 target = (Vector3)allSegmentPoints[indexOfChosenPoint] + (Vector3)offset;
			PlayerCamera.singleton.SetCamTarget(target);

			// The chosen segment's angle is kept for the next frame's weights.
			lastAngle = allAngles[indexOfChosenPoint];
			
			if (firstTime)
			{
				firstTime = false;
			}

			if (followType == FollowType.projectX)
			{
				// Finishes when the point passes the last rail point's x. Starting at x = 0 with
				// the last point at x = 50 and a speed of 5, that takes about 10 seconds.
				if (currentTarget.x > pathPoints[pathPoints.Length-1].x)
				{
					Finish();
					return;
				}
			}
			else if (followType == FollowType.projectY)
			{
				if (currentTarget.y > pathPoints[pathPoints.Length - 1].y)
				{
					Finish();
					return;
				}
			}
		}
    }
}
