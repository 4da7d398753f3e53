/*
 * Stores the planar distance between the owner-target GameObject and a Vector2, once or every
 * frame when everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector2)]
	[Tooltip("Get distance between two Vector2.")]
	public class GetDistanceToGameObject : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		public FsmVector2 vector;
		
		[UIHint(UIHint.Variable)]
		public FsmFloat storeResult;

		public bool everyFrame;

		public override void OnEnter()
		{
			GetDistance();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			GetDistance();
		}


		private void GetDistance()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			// Any missing input or output leaves storeResult untouched.
			if (storeResult.IsNone || go == null || vector.IsNone)
			{
				return;
			}
			// The cast drops z: an object at (3, 4, 9) and a vector of (0, 0) give 5.
			storeResult.Value = ((Vector2)go.transform.position - vector.Value).magnitude;
		}
	}
}
