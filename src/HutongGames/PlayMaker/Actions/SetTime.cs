using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Set time scale
	/// </summary>
    [ActionCategory ("Magic/General")]
    [Tooltip("Set time scale")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetTime : FsmStateAction
    {
		public FsmFloat newTimeScale;

		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
        {

            // An unset variable leaves the time scale unchanged.
            if (!newTimeScale.IsNone)
            {
                TimeManager.SetTimeScaleFromLevelDesign(newTimeScale.Value);
            }

			Finish();
        }
    }
}
