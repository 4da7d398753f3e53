/*
 * Every checkEvery seconds, tests whether the players' centers overlap a collider, which defaults
 * to the FSM owner's own Collider2D. Each check sends an in or not-in event, plus an enter or exit
 * event when the answer changes. The last answer is kept between checks to detect those changes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/References")]
	[Tooltip("Check if center of player is in trigger")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class CheckCenterOfPlayersIn: FsmStateAction
	{
	
		
		public Collider2D colliderToCheck;

		public float checkEvery = 0.3f;

		public FsmEvent enterInColliderEvent;

		public FsmEvent exitColliderEvent;

		public FsmEvent isInColliderEvent;

		public FsmEvent isNotInColliderEvent;

		bool centerInCol;
		
		float nextCheck;

		public override void Awake()
		{
			base.Awake();
			
			if (!colliderToCheck) {
				colliderToCheck = Fsm.GameObject.GetComponent<Collider2D>();
			}

		}

		public override void Reset ()
		{
			centerInCol = false;
		}


		// Code that runs on every frame.
		public override void OnUpdate()
		{

			base.OnUpdate ();
			
			// nextCheck starts at zero, so the first update checks at once; after that, with 0.3
			// for example, frames are skipped until 0.3 seconds of deltaTime have passed.
			if (nextCheck > 0) {
				nextCheck -= Time.deltaTime;
				return;
			}

			nextCheck = checkEvery;

			if (colliderToCheck) {

				bool answ = VelveTec.TordeLinGeometry.OverlapCenterOfPlayers(colliderToCheck, false);

				if (answ) {
					Fsm.Event (isInColliderEvent);
				} else {
					Fsm.Event (isNotInColliderEvent);
				}
				 
				if (!centerInCol && answ) {
					Fsm.Event (enterInColliderEvent);
				}

				if (centerInCol && !answ) {
					Fsm.Event (exitColliderEvent);
				}

				centerInCol = answ;

			}

		}


	}
}
