/*
 * Relays a CustomBehavior's hit notification as an FSM event while the state is active,
 * subscribing on entry and unsubscribing on exit.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Controller"), Tooltip("Send event on hit.")]
	[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class OnHit : FsmStateAction
	{

		[RequiredField]
		[UIHint(UIHint.Variable)]
		[CheckForComponent(typeof(CustomBehavior))]
		public FsmOwnerDefault controllerGameObject;
		
		public FsmEvent onHitEvent;
		
		/// <summary>
		/// Kept so OnExit removes the handler from the same component it was added to.
		/// </summary>
		private CustomBehavior controller;
		
		public override void OnEnter()
		{
            bool finish = true;
            UnityEngine.GameObject go = Fsm.GetOwnerDefaultTarget(controllerGameObject);
			if (go != null)
			{
				controller = go.GetComponent<CustomBehavior>();
	
	            if (controller != null)
	            {
					controller.OnReceiveHit += OnReceiveHit;
	
	                // The action only stays running when there is an event to send; otherwise it
	                // finishes at once, though the handler stays attached until OnExit.
	                if (onHitEvent != null)
	                {
	                    finish = false;
	                }
	            }
			}

            // finish if no component found or no event listened
            if (finish)
            {
                Finish();
            }
		}

        private void OnReceiveHit()
        {
            if (onHitEvent != null)
            {
                Fsm.Event(onHitEvent);
            }
        }
		
		public override void OnExit()
		{
			if (controller)
			{
				controller.OnReceiveHit -= OnReceiveHit;
			}

			base.OnExit();
		}
		
	}
}
