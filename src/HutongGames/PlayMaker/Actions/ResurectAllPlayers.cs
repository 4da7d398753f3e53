using UnityEngine;
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Resurect all player
    /// </summary>
    [ActionCategory("Magic/General")]
	[Tooltip("Resurect all dead players on enter.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class ResurectAllPlayers : FsmStateAction
    {
		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
		{
            // Everyone comes back at the position of the object that owns this state machine.
            PlayerNetSpawner.ResurectEveryOne(Fsm.GameObject.transform.position);
		    Finish();
        }
    }
}
