using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary> 
    /// Calls an event after a given amount of time. Ideal for one-time events, or to control and combine multiple timed events.
    /// </summary>    
    [ActionCategory("Magic/General")]
	[Tooltip("Delays a State from finishing until the specified online time.")]
    public class WaitOnlineTime : FsmStateAction
    {
        [RequiredField]
        public FsmFloat time;
        public FsmEvent finishEvent;

        public override void OnUpdate()
        {
			// Waits until the pvp init is done, so an elapsed time from before the match starts
			// does not end the wait.
			if (SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetElapsedTime() >= time.Value && SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.InitDone)
            {
				// Finish comes before the event, and the event is sent only once because this
				// check passes only on a single frame.
				Finish();
				if (finishEvent!=null)
                { 
					Fsm.Event(finishEvent);
                }
            }
        }
    }
}
