/*
 * Watches a CharacterSpecificTrigger under the owner object and sends onHoldableTaken on each
 * frame that its IsActivated() returns true, so the event repeats for as long as the trigger stays
 * active. OnEnter looks up the trigger once. OnUpdate polls it and finishes the action when no
 * trigger was found or it has since been destroyed.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Destroy Destructible"),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class DestroyDestructible: FsmStateAction
	{
        public FsmOwnerDefault target;
        public FsmEvent onHoldableTaken;

        CharacterSpecificTrigger trigger;


        public DestroyDestructible()
        {
        }
        
        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(target);
            if (go != null)
            {
                // Searches the object and all its children, so the trigger may sit on a child
                // object.
                trigger = go.GetComponentInChildren<CharacterSpecificTrigger>();
            }
            else
            {
                Finish();
            }

            base.OnEnter ();
        }

        public override void OnUpdate ()
        {
            // Unity's bool conversion is false for a missing or destroyed component, which sends
            // this to Finish.
            if (trigger)
            {
                if (trigger.IsActivated())
                {
                    Fsm.Event(onHoldableTaken);
                }
            }
            else
            {
                Finish();
            }

            base.OnUpdate();
        }
    }
}
