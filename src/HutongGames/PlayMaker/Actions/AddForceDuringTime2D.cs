/*
 * Starts a coroutine on the GlobalGameplayManager singleton that pushes the owner's Rigidbody2D
 * every physics step for duration seconds. Each push is vector scaled by forceCurve, sampled over
 * normalized time from 0 to 1. The action finishes right after starting the coroutine, so the
 * pushing goes on after the state ends.
 */
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Physic")]
	[Tooltip("add force during time to a rigidbody")]
	public class AddForceDuringTime2D : ComponentAction<Rigidbody2D>
	{
		[RequiredField]
		[CheckForComponent(typeof(Rigidbody2D))]
		[Tooltip("The GameObject to apply the force to.")]
		public FsmOwnerDefault gameObject;

		//not using vector3 class by default since we don't wan't z at 0
		[UIHint (UIHint.Variable)]
		[Tooltip("A Vector2 force to add. Optionally override any axis with the X, Y parameters.")]
		public FsmVector2 vector;

		public FsmAnimationCurve forceCurve;

		public float duration = 1;

		public override void OnEnter()
		{
			DoAddForce();
			Finish();
		}
		
		
		
		void DoAddForce()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null && !vector.IsNone && forceCurve.curve != null)
			{
				Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
				if (rb)
				{
					SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(AddForceDuringTime(rb));
				}
				
			}
		}

		IEnumerator AddForceDuringTime(Rigidbody2D toMove)
		{
			WaitForFixedUpdate wait = new WaitForFixedUpdate ();
			float time = 0;
			// Example: duration 1 and fixedDeltaTime 0.02 give about 50 pushes, with the curve
			// read at 0, 0.02, 0.04 and so on.
			while (time < duration) {
				toMove.AddForce(vector.Value * forceCurve.curve.Evaluate(time / duration));
				time+=Time.fixedDeltaTime;
				yield return wait;
			}
		}
	}
}
