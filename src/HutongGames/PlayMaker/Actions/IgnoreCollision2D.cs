/*
 * Turns collision between two objects on or off by calling Physics2D.IgnoreCollision for every
 * pair of Collider2D in their hierarchies, inactive children included, once on entry.
 */
using System;
using UnityEngine;
using System.Linq;

namespace HutongGames.PlayMaker.Actions

{
	[ActionCategory("Magic/Physic")]
	[Tooltip("Ignore Col between 2 colliders")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class IgnoreCollision2D: FsmStateAction
	{
		public FsmOwnerDefault targetObject;
		public FsmGameObject targetObjectTwo;
		
		public FsmBool ignore = true;
		
		public IgnoreCollision2D()
		{
		}
		
		public override void OnEnter()
		{
			
			base.OnEnter();

			GameObject target = Fsm.GetOwnerDefaultTarget (targetObject); 
			if (target && !targetObjectTwo.IsNone && targetObjectTwo.Value) {
				
				var cols = target.GetComponentsInChildren<Collider2D>(true);
				var colsTwo = targetObjectTwo.Value.GetComponentsInChildren<Collider2D>(true);

				// Example: 3 colliders on one side and 4 on the other make 12 calls; setting
				// ignore to false restores collision for the same pairs.
				for (int i = 0; i < cols.Count(); i++) {
					if (!cols [i])
						continue;
					for (int e = 0; e < colsTwo.Count(); e++) {
						if (!colsTwo [e])
							continue;
						Physics2D.IgnoreCollision (cols [i], colsTwo [e], ignore.Value);
					}
				}
			}
			
			Finish ();
			
		}
		

	}
}
