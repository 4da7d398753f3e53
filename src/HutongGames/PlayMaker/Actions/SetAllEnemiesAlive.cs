/*
 * Wakes every enemy in EnemyWaitForTrigger.AllWaitingControllers that is in the WaitForTrigger
 * state. Each one either switches straight to Idle and stateToGo, or plays its Alive animation and
 * moves to stateToGo once that ends. Each coroutine handles one controller on its own, and Finish
 * is called without waiting for any of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller")]
	[HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetAllEnemiesAlive : FsmStateAction
	{
		public bool skipTransition = false;
		public string stateToGo = "NormalMovement";

		public override void OnEnter()
		{
			List<AI2DController> waitingControllers = EnemyWaitForTrigger.AllWaitingControllers;

			for (int i = 0; i < waitingControllers.Count; i++)
			{
				ActivateController(waitingControllers[i]);
			}
			Finish();

		}

		void ActivateController(Custom2DController controller)
		{
			// Controllers that are destroyed, or that lack an Animator or a state machine, are
			// skipped.
			if (!controller || !controller.Animator || !controller.stateMachine)
			{
				return;
			}
			if(controller.stateMachine.IsStateActive("WaitForTrigger"))
			{


				if (skipTransition)
				{
					controller.AnimatorPlay("Idle");
					controller.stateMachine.TransitionTo(stateToGo, null, false);
				}
				else
				{
					controller.Animator.Play("Alive");
					StartCoroutine(OnAnimEnds(controller));
				}
			}
		}

		IEnumerator OnAnimEnds(Custom2DController controller)
		{
			float time = 0f;

			if (controller.Animator == null)
			{
				controller.stateMachine.TransitionTo(stateToGo, null, false);
				yield break;
			}

			// Waits up to about one second of frame time for Alive to become current. If it never
			// does, the next loop exits at once and the transition still happens.
			while (!controller.CurrentStateInfo.IsName("Alive") && time < 1f)
			{
				time += Time.deltaTime;
				yield return null;
			}
			while (controller.CurrentStateInfo.IsName("Alive"))
			{
				yield return null;
			}
			controller.stateMachine.TransitionTo(stateToGo, null, false);
		}
	}
}
