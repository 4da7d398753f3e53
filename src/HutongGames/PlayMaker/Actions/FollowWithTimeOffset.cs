/*
 * Makes a chain of followers trail a target. Each tracked object records its own offset positions
 * over time, and each follower moves toward the oldest recorded position of the entry before it,
 * so it lags by about timeOffsetPerObject. The list of FollowerData starts with the target and is
 * resynced every update from target and followers; then the chain is walked in order.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Physic")]
	[Tooltip("Make objects follow target with time offset")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class FollowWithTimeOffset: FsmStateAction
	{		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmGameObject target;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray followers;
		
		public FsmFloat timeOffsetPerObject = 0.2f;

		public FsmFloat movementSpeed = 15;

		public FsmFloat xOffsetPerFollower = 0.5f;

		public FsmFloat yOffsetPerFollower = 2;
	
		public FsmVector3 globalOffset;
		
		public bool followZ;

		/// <summary>
		/// Entry 0 holds the target when one is set, and each later entry follows the one before
		/// it.
		/// </summary>
		private List<FollowerData> allFollowerData = new List<FollowerData>();
		
		public class FollowerData
		{
			public GameObject target;
			public float currentTime;
			public List<TimeAndPos> lastTargetPositions = new List<TimeAndPos>();
			
			public class TimeAndPos
			{
				public double time;
				public Vector2 position;
			}
		}
		
		private Custom2DController controller;
		
		public override void OnEnter()
		{
			base.OnEnter();

			allFollowerData = new List<FollowerData>();

			allFollowerData.Add (new FollowerData()
			                     {
				                     target = target.Value
			                     });

		}
		
		public override void OnExit()
		{
			base.OnExit();
			
		}
		
		GameObject lastTarget;
		
		public override void OnUpdate()
		{
			base.OnUpdate();

			if (PauseManager.IsPaused)
				return;


			// The controller is looked up only when the target object changes; its sprite
			// direction flips every follower offset.
			if (target.Value) {
				if (target.Value != lastTarget)
					controller = target.Value.transform.GetComponentInParent <Custom2DController>();
				
				lastTarget = target.Value;
			}

			
			foreach (FollowerData foll in allFollowerData){
				
				UpdateFollowerPositions(foll);
				
				
			}
			
			// With exactly one follower, its history is trimmed fully to the time window here,
			// while other entries lose at most one old sample per frame.
			if (allFollowerData.Count == 2) {
				
				allFollowerData [1].lastTargetPositions.RemoveAll (tarP =>
					tarP.time < allFollowerData [1].currentTime - timeOffsetPerObject.Value);
			}
			
			CheckExistObject ();
			
			int cpt = 0;
			FollowerData from = null;
			// Each entry is moved toward the one before it; cpt counts followers from 0, so only
			// the first follower gets globalOffset.
			foreach (FollowerData foll in allFollowerData){
				
				if (from != null) {
					MoveObjectToward (foll, from, cpt);
					cpt++;
				} 
				from = foll;
			}

		}
		
		public void CheckExistObject()
		{
			// The target is put back at the front whenever entry 0 no longer holds it, for example
			// after the target variable changes.
			if (target.Value != null && (allFollowerData.Count == 0 || allFollowerData[0].target != target.Value))
				allFollowerData.Insert (0, new FollowerData() { target = target.Value });

			foreach (object obj in followers.Values) {

				if (obj != null && !allFollowerData.Select(follData => follData.target).ContainsCustomWithAlloc (obj as GameObject))
					allFollowerData.Add (new FollowerData() { target = obj as GameObject} );

			}


			List<FollowerData> toRemove = new List<FollowerData>();

			
			foreach (var follData in allFollowerData) {

				// Entries are dropped when their object is destroyed, or when it is neither listed
				// in followers nor the current target.
				if (follData.target == null || 
				    (!followers.Values.ContainsCustom(follData.target) && follData.target != target.Value))
					toRemove.Add (follData);
			}

			allFollowerData.RemoveFrom (toRemove);
		}
		
		public void MoveObjectToward(FollowerData from, FollowerData to, int cpt) {

			if (to.lastTargetPositions.Count > 0) {
				
				Vector2 offs = globalOffset.IsNone || cpt > 0 ? 
					Vector3.zero : globalOffset.Value;
				
				// Each frame moves a follower at most movementSpeed times deltaTime, for example
				// 15 units a second, so it can fall further behind than the recorded delay when
				// the target moves fast.
				Vector3 target = Vector3.MoveTowards(from.target.transform.position, 
				                                     to.lastTargetPositions[0].position + offs, 
				                                     Time.deltaTime * movementSpeed.Value);
				
				if (!followZ)
					target.z = from.target.transform.position.z;
				
				from.target.transform.position = target;
				
				
			}

		}

		public void UpdateFollowerPositions (FollowerData data)
		{
			if (data != null && data.target) {
				data.currentTime += Time.deltaTime;

				// Example: x 0.5 and y 2 give (0.5, 2), which becomes (-0.5, -2) when the
				// controller's sprite direction is 0 or more.
				Vector2 offsetPerFollower = Vector2.right * xOffsetPerFollower.Value + 
					Vector2.up * yOffsetPerFollower.Value;

				
				if (controller && controller.GetSpriteDirection() >= 0)
					offsetPerFollower  *= -1;
				

				
				data.lastTargetPositions.Add (new FollowerData.TimeAndPos()
				                              {
					time = data.currentTime,
					position = (Vector2)data.target.transform.position + offsetPerFollower
				});

				//prendre le permier
				if (data.lastTargetPositions[0].time <data.currentTime - timeOffsetPerObject.Value) {
					data.lastTargetPositions.RemoveAt (0);
				}
			}
			
			

		}

	}

}
