/*
 * Runs once when its PlayMaker state is entered: it walks the activables array and calls Activate
 * or Deactivate on each entry, chosen by the activate flag, then finishes. Null entries are
 * skipped. An exception thrown by one activable is logged together with its stack trace, and the
 * loop goes on to the rest of the array.
 */
using UnityEngine;
using HutongGames.PlayMaker;        //required for all playmaker con
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Activate or deactivate activables
    /// </summary>
    [ActionCategory("Magic/General")]
	[Tooltip("Activate or deactivate one or more activables.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class Activate : FsmStateAction
    {
		public bool activate;
		public Activable[] activables = new Activable[0];

		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
		{
            if (activables == null)
            {
				return;
            }

			foreach (var activable in activables)
            {
                if (!activable)
                {
                    continue;
                }
                // The try sits inside the loop, so one failing element neither aborts the others
                // nor prevents Finish from being reached.
                try
                {
					if (activate)
                    {
						activable.Activate();

                    }
                    else
                    {
						activable.Deactivate();
                    }
                }
                catch (System.Exception e)
                {
					MagicDebug.DebugLogError("Error when trying to Activate " + activable + "  ." + e.Message + e.StackTrace);
                }
            }
            Finish();
        }
    }
}
