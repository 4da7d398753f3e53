/*
 * Makes a player pick up a chosen object at once: the object's Grabbable is handed to the player's
 * Grab state, and the player's StateMachine is switched to GrabIdle. The action finishes in the
 * same frame. Nothing happens when the player, the object, either component or the Grab state is
 * missing.
 */
using UnityEngine;
using Magic.StateMachine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("ForceGrabObject"),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ForceGrabObject: FsmStateAction
	{
        public FsmOwnerDefault player;
        public FsmGameObject toGrab;

        public ForceGrabObject()
        {

        }

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            base.OnEnter();
            GameObject playerGo = Fsm.GetOwnerDefaultTarget(player);
            if (playerGo != null && !toGrab.IsNone && toGrab.Value != null)
            {
                Grabbable grabbable = toGrab.Value.GetComponent<Grabbable>();
                StateMachine sm = playerGo.GetComponent<StateMachine>();
                if (sm && grabbable)
                {
                    // The explicit cast throws if the state registered as Grab is of another type.
                    // The override is written before TransitionTo, so it is already set when the
                    // transition happens.
                    PlayerState_Grab grab = (PlayerState_Grab) sm.GetState("Grab");
                    if (grab != null)
                    {
                        grab.overrideNextObjectToGrab = grabbable;
                        sm.TransitionTo("GrabIdle");
                    }
                }
            }

            Finish();
        }
    }
}
