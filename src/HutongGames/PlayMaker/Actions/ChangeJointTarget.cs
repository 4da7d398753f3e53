/*
 * Rewires the Joint2D on one object so that its connected body becomes the first Rigidbody2D found
 * on the new target or its children, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Physic")]
	[Tooltip("Change target of a 2D joint")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ChangeJointTarget : FsmStateAction
	{
		[RequiredField]
		public FsmGameObject joint;
		[RequiredField]
		public FsmGameObject newTarget;

		public ChangeJointTarget()
		{
		}
		
		
		public override void OnEnter()
		{


			if (!joint.IsNone && !newTarget.IsNone) {
				GameObject jointObj = joint.Value;
				GameObject target = newTarget.Value;

				if (jointObj && target) {
					// GetComponentInChildren checks the target itself first, so a Rigidbody2D on
					// the target wins over one on a child.
					Rigidbody2D rigid = target.GetComponentInChildren<Rigidbody2D> ();
					if (rigid != null) {
						Joint2D realJoint = jointObj.GetComponent<Joint2D> ();
						if (realJoint) {
							realJoint.connectedBody = rigid;
						}
					}
				}
			}

			Finish ();
		}

		
	}
}
