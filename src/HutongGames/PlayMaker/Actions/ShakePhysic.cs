/*
 * Shakes the target for duration seconds by moving it, each physics step, to its starting point
 * plus a 2D Perlin fractal noise offset. It moves the object through Rigidbody2D.MovePosition when
 * a body exists, or through localPosition otherwise. A coroutine started on entry and stopped on
 * exit drives the motion; its first step records the start point. When time runs out, the
 * coroutine puts the object back and leaves through eventOnFinish or Finish.
 */
using UnityEngine;
using System.Collections;

namespace HutongGames.PlayMaker.Actions
{
	
	[ActionCategory("Magic/Physic")]
	[Tooltip("Shake Object using Physic")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ShakePhysic: FsmStateAction
	{
		[RequiredField]
		[CheckForComponent (typeof(Rigidbody2D))]
		public FsmOwnerDefault targetObject;

		public float duration = 1;
		
		public Magic.Visual.BrownianMotionPhysic.PositionMoveParams move;
		
		public FsmEvent eventOnFinish;
		
		Transform targetTrans;
		
		Vector2 initialPosition;
		Vector2 initialLocalPosition;


		bool init;
		
		float[] time;
		
		const float fbmNorm = 4.0f / 3; // normalize to [-1, +1]
		
		Rigidbody2D myRigid;
		
		public override void OnPreprocess ()
		{
			// The fixed-step work runs in the coroutine, so the FSM's own FixedUpdate handling
			// stays off.
			Fsm.HandleFixedUpdate = false;
		}

		float timeSinceEntered;
		
		public override void OnEnter ()
		{
			
			base.OnEnter();

			bool ok = false;
			
			GameObject target = Fsm.GetOwnerDefaultTarget(targetObject); 
			if (target != null) {
				
				myRigid = target.GetComponent<Rigidbody2D>();
				
				init = false;

				targetTrans = target.transform;

				
				// Fresh random seeds on each entry make each shake follow a different noise path.
				time = new float[6];
				Rehash();

				
				timeSinceEntered = 0;
				ok = true;
				
			}
			
			if (!ok)
				GoOut();
			
			// A coroutine left from an earlier entry is stopped before a new one starts, so two
			// never drive the object at once.
			if (run != null)
				StopCoroutine(run);
			
			run = StartCoroutine(FixedRun());
			
		}

		public override void OnExit ()
		{


			if (run != null)
				StopCoroutine(run);
		}


		WaitForFixedUpdate wait = new WaitForFixedUpdate ();
		
		Coroutine run;

		IEnumerator FixedRun() {
			while (true) {
				var dt = Time.fixedDeltaTime;
				
				if (!init) {
					GetInitPos ();
					
					init = true;
					yield return wait;
					continue;
				}
				
				
				for (int i = 0; i < 3; i++) {
					time [i] += move._positionFrequency * dt;
				}

				var p = new Vector2 (Klak.Math.Perlin.Fbm (time [0], move._positionFractalLevel),
				                     Klak.Math.Perlin.Fbm (time [1], move._positionFractalLevel));


				p *= move._positionAmplitude * fbmNorm;


				if (move._enablePositionNoise) {
					if (myRigid)
						myRigid.MovePosition (initialPosition + p);
					else
						targetTrans.transform.localPosition = initialLocalPosition + p;
				}
				
				
				
				// Example: duration 1 with fixedDeltaTime 0.02 gives about 50 noise steps after
				// the setup step, and then the position is reset.
				timeSinceEntered += dt;
				if (timeSinceEntered > duration) {
					if (myRigid)
						myRigid.MovePosition (initialPosition);
					else
						targetTrans.transform.localPosition = initialLocalPosition;
					GoOut ();
				}
				
				
				
				yield return wait;
			}
		}


		
		public void Rehash() {
			for (var i = 0; i < 6; i++)
				time[i] = Random.Range(-10000.0f, 0);			
		}

		void GoOut()
		{

			// Velocity is zeroed before leaving, whether the shake ran to its end or no target was
			// found.
			if (myRigid)
				myRigid.velocity = Vector2.zero;

			if (eventOnFinish != null)
				Fsm.Event(eventOnFinish);
			else	
				Finish();
		}
		
		public void GetInitPos()
		{
			if (targetTrans) {
				initialPosition = targetTrans.position;
				initialLocalPosition = targetTrans.localPosition;
			}
		}

		
	}
}
