/*
 * Checks each frame whether the camera component's position lies inside a 2D collider and sends
 * events. The in or not-in event is sent every frame, while enter or exit is sent only on the
 * frame the state changes. The action never finishes on its own.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Camera")]
	[Tooltip("Check if center of cam is in a trigger")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class CheckCenterOfCamTrigger : FsmStateAction
	{
		public Collider2D colliderToCheck;

		public FsmEvent enterInColliderEvent;
		public FsmEvent exitColliderEvent;
		public FsmEvent isInColliderEvent;
		public FsmEvent isNotInColliderEvent;

		private bool camInCol;

		public override void Reset()
		{
			camInCol = false;
		}

		public override void OnEnter()
		{
			// Cleared on entry so that a camera already inside fires the enter event on the first
			// update.
			camInCol = false;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			// With no collider, no event is sent.
			if (colliderToCheck)
			{
				bool inside = colliderToCheck.OverlapPoint(PlayerCamera.singleton.GetCameraCompPosition());

				if (inside)
				{
					Fsm.Event(isInColliderEvent);
				}
				else
				{
					Fsm.Event(isNotInColliderEvent);
				}

				if (!camInCol && inside)
				{
					Fsm.Event(enterInColliderEvent);
				}

				if (camInCol && !inside)
				{
					Fsm.Event(exitColliderEvent);
				}

				camInCol = inside;
			}
		}
	}
}
