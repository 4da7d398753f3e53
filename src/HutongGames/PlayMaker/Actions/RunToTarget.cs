/*
 * Sends the controller found on the owner or its parents running toward the target by moving its
 * state machine into FastRunTransition. Once the controller is back in NormalMovement,
 * targetReachedEvent is sent. The transition is built inside a delegate handed to RunWhenTrue
 * together with CinematicZoneTrigger.CanStartMovingPlayers, and that delegate sets the runStarted
 * flag the coroutine waits on. A missing owner, target or controller makes OnEnter return before
 * Finish is called.
 */
using System.Collections;
using Magic.Helpers;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller")]
	[Tooltip("Makes a controller run to an objective.")]
	public class RunToTarget : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(Custom2DController))]
		public FsmOwnerDefault playerGameObject;

		public float speedRatio = 1f;
		[Header("speed/offset")]
		public FsmVector2 followOffset;
		public float directionAtEnd;
		public bool exitWhenReachingTarget = true;
		public float tolerance = 1f;

		[Header("Follow target")]
		public FsmGameObject target;
		public FsmEvent targetReachedEvent;

		/// <summary>
		/// Shared between the RunWhenTrue delegate and WaitTargetReached. It is reset in OnEnter so
		/// a flag left over from an earlier run cannot pass the wait.
		/// </summary>
		private bool runStarted;

		public override void OnEnter()
		{
			GameObject playerGO = Fsm.GetOwnerDefaultTarget(playerGameObject);
			if (playerGO == null)
				return;

			if (target.IsNone || target.Value == null)
				return;

			Custom2DController controller = playerGO.transform.GetComponentInParent<Custom2DController>();
			if (controller == null)
				return;
			if (controller.isTransformation)
			{
				controller.ResetBehavior(true, true, true);
			}
			runStarted = false;
			controller.RunWhenTrue(delegate
			{
				FastRunTransitionParam hashtable = new FastRunTransitionParam();
				hashtable.speedRatio = speedRatio;
				hashtable.tolerance = tolerance;
				// The target position is read when the delegate runs, not when the action is
				// entered.
				hashtable.target = target.Value.transform.position;
				hashtable.directionAtEnd = directionAtEnd;
				hashtable.exitWhenReachingTarget = exitWhenReachingTarget;
				hashtable.followOffset = followOffset.Value;
				hashtable.followTarget = target.Value.transform;
				controller.stateMachine.TransitionTo("FastRunTransition", hashtable, false);
				runStarted = true;
			}, CinematicZoneTrigger.CanStartMovingPlayers);
			StartCoroutine(WaitTargetReached(controller));
			Finish();
		}

		public IEnumerator WaitTargetReached(Custom2DController player)
		{
			while (!runStarted)
			{
				yield return null;
			}
			// This is only checked after runStarted, so NormalMovement being active before the run
			// began is not taken as arrival.
			while (!player.stateMachine.IsStateActive("NormalMovement"))
			{
				yield return null;
			}
			Fsm.Event(targetReachedEvent);
		}
	}
}
