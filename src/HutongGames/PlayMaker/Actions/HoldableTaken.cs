/*
 * Polls a Holdable on the target object or its children and sends onHoldableTaken on every frame
 * that its Hold flag is true, so the event repeats until the state changes. When no Holdable is
 * found, or it is later destroyed, the next update finishes the action.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Send event when the targeted holdable is taken"),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class HoldableTaken: FsmStateAction
	{
        public FsmOwnerDefault target;
        public FsmEvent onHoldableTaken;

        Holdable holdable;

        public HoldableTaken()
        {
        }
        
        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(target);
            // When the owner is null, the field keeps whatever value it had from any earlier entry
            // of this state.
            if (go != null)
                holdable = go.GetComponentInChildren<Holdable>();
            
            base.OnEnter ();
        }

        public override void OnUpdate ()
        {
            if (holdable)
            {
                if (holdable.Hold)
                {
                    if (onHoldableTaken != null)
                    {
                        Fsm.Event(onHoldableTaken);
                    }
                }
            }
            else
            {
                Finish();
            }

        }
    }
}
