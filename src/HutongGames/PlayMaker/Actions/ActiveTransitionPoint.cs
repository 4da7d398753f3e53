using UnityEngine;
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Trigger a transition point
    /// </summary>
    [ActionCategory("Magic/General")]
	[Tooltip("Unlock level so it will be available in map selector")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ActiveTransitionPoint : FsmStateAction
    {
		public FsmGameObject transitionPoint;
		public FsmFloat transitionDelay;
		
		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
		{
		    // transitionPoint must hold an object, because its Value is read without a null check.
		    TransitionPoint point = transitionPoint.Value.GetComponent<TransitionPoint>();

		    if (point)
		    {
		        // The delay is written onto the point itself, so it stays for later transitions
		        // too.
		        point.transitionDelay = transitionDelay.Value;
		        point.TransitionPlayer(null, false);
		    }

		    Finish();
        }
    }
}
